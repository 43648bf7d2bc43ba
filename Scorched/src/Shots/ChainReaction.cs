/*
 * A shot whose explosion, once it has run its course, spawns a copy of itself at a random point
 * near the first impact, counting down until no shots are left. Impact records where the shot hit
 * and starts the explosion. UpdateExploding grows the blast, applies terrain change, falling and
 * damage once the growth time has passed, and after the total time hands a child with one fewer
 * shot left to ShotHandler. Children copy the parent's ImpactPosition rather than their own
 * position, so each spawn scatters around the same centre. ShotsLeft and ImpactPosition are
 * written after the base properties in the serialized form.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.Audio;
using Scorched.Actors;
using Microsoft.Xna.Framework.Graphics;

namespace Scorched.Shots
{
    /// <summary>
    /// Explodes into another shot, which again explodes into another shot.
    /// </summary>
    public class ChainReaction : Shot
    {
        /// <summary>
        /// Explosions still to spawn after this one; starting from 16, the first shot plus children
        /// carrying 15 down to 0 gives 17 explosions in all.
        /// </summary>
        public int ShotsLeft;
        /// <summary>
        /// Centre of the scatter: set by Impact and passed unchanged from parent to child.
        /// </summary>
        public Vector3 ImpactPosition;

        /// <summary>
        /// Width of the cube children land in, so each axis offset falls in [-8.5, 8.5).
        /// </summary>
        private float maxSpread = 17;


        public ChainReaction(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ShotsLeft = 16;
        }

        public ChainReaction(string serialized)
            : base(serialized)
        {
            // Tokens have the form key:value separated by semicolons; keys other than the four
            // below are skipped here.
            string[] tokens = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            string key, value;

            foreach (string token in tokens)
            {
                key = token.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                value = token.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (key == "ShotsLeft") ShotsLeft = int.Parse(value);
                else if (key == "ImpactPositionX") ImpactPosition.X = float.Parse(value);
                else if (key == "ImpactPositionY") ImpactPosition.Y = float.Parse(value);
                else if (key == "ImpactPositionZ") ImpactPosition.Z = float.Parse(value);
            }
        }

        /// <summary>
        /// Method that returns a string containing serialized class data.
        /// </summary>
        /// <returns>A string containing the serialized class data.</returns>
        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            // Base properties come first, then the same four keys the string constructor reads
            // back.
            sb.Append(SerializeBaseProperties());

            sb.Append(string.Format("{0}:{1};", "ShotsLeft", ShotsLeft));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionX", ImpactPosition.X));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionY", ImpactPosition.Y));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionZ", ImpactPosition.Z));

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 100); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 160); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 100); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 1.5f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 5.0f; }
        }

        protected override Microsoft.Xna.Framework.Color ExplosionColor1
        {
            get { return new Microsoft.Xna.Framework.Color(240, 0, 0, 250); }
        }

        protected override Microsoft.Xna.Framework.Color ExplosionColor2
        {
            get { return new Microsoft.Xna.Framework.Color(96, 0, 0, 250); }
        }

        public override Microsoft.Xna.Framework.Color ExplosionLightColor
        {
            get  {  return new Color(255, 100, 0, 250);  }
        }

        /// <summary>
        /// The shot's explosion light intensity.
        /// </summary>
        public override int ExplosionLightIntensity
        {
            // Scales a peak of 5 by the fade factor and truncates, so a factor of 0.5 gives 2.
            get { return (int)(5.0f * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Chain Reaction";
        }

        public override int Damage
        {
            get
            {
                return 14;
            }
        }

        /// <summary>
        /// Mark the shot as exploding
        /// </summary>
        public override void Impact()
        {
            // Stored before the explosion starts so every later child scatters around this point.
            ImpactPosition = Position;
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            //Animate the explosion
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            AnimOffset += AnimSpeed;
            if (AnimOffset > 1) AnimOffset -= 1;

            //Once the explosion has grown, remove terrain, let things fall and do damage.
            if (!TerrainAffected)
            {
                // TerrainAffected makes terrain removal, falling and damage happen only once per
                // explosion, after the 100 ms growth phase.
                if (CurrentExplosionTime > ExplodeGrowthTime)
                {
                    TerrainAffected = true;
                    AffectTerrain();
                    SetFalling();
                    DoDamage();
                }
            }

            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                // A shot with zero left simply ends, which stops the chain.
                if (ShotsLeft > 0)
                {
                    ChainReaction cr = new ChainReaction(this.Shooter, this.Position, this.Speed);
                    cr.ImpactPosition = this.ImpactPosition;
                    cr.Position = RandomizePosition();

                    cr.ShotsLeft = ShotsLeft - 1;
                    // The child starts already exploding, skipping flight and Impact, so its
                    // copied ImpactPosition is kept.
                    cr.CurrentState = State.Exploding;
                    cr.ShouldPlayFireSound = false;

                    ShotHandler.AddShot(cr);

                    // Sound plays only on even counts to thin out the noise: starting from 16 it
                    // plays at 16, 14, …, 2, eight times for sixteen children.
                    if (ShotsLeft % 2 == 0)
                    {
                        AudioPlayer.PlaySound(ExplosionSoundEffect, cr.Position);
                    }
                }
                // Returns true once the full explosion time has passed, whether or not a child was
                // spawned.
                return true;
            }
            return false;
        }

        private Vector3 RandomizePosition()
        {
            // Each axis maps NextDouble into a band centred on zero; for example 0.25 gives 0.25 ×
            // 17 − 8.5 = −4.25. The shooter's tank supplies the random generator.
            float distX = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - (maxSpread / 2);
            float distY = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - (maxSpread / 2);
            float distZ = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - (maxSpread / 2);


            Vector3 position = new Vector3(
                   ImpactPosition.X + distX,
                   ImpactPosition.Y + distY,
                   ImpactPosition.Z + distZ
                   );

            return position;
        }
    }
}
