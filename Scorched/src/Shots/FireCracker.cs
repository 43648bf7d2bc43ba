/*
 * A shot that turns its first impact into a chain of small explosions. Impact records the impact
 * point and starts exploding. When an explosion ends, UpdateExploding spawns a new Firecracker at
 * a random point near that first impact, with one fewer shot left, so a fresh shot with 32 left
 * yields 33 explosions in all. Each explosion affects terrain, sets falling and does damage once,
 * after its 50 ms growth. ShotsLeft and ImpactPosition travel as name:value pairs after the base
 * properties and are parsed back by the string constructor.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using Microsoft.Xna.Framework.Audio;
using Scorched.Shots.Common;
using Scorched.Actors;
using Scorched.Audio;

namespace Scorched.Shots
{
    public class Firecracker : Shot
    {
        public override string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            //Let the base class serialize the rest
            builder.Append(SerializeBaseProperties());

            //This class' properties
            builder.Append(string.Format("{0}:{1};", "ShotsLeft", ShotsLeft));
            builder.Append(string.Format("{0}:{1};", "ImpactPositionX", ImpactPosition.X));
            builder.Append(string.Format("{0}:{1};", "ImpactPositionY", ImpactPosition.Y));
            builder.Append(string.Format("{0}:{1};", "ImpactPositionZ", ImpactPosition.Z));

            return builder.ToString();
        }

        /// <summary>
        /// Links still to spawn after this one; a link with 0 left spawns nothing.
        /// </summary>
        public int ShotsLeft;
        /// <summary>
        /// Centre of the whole chain; every spawned link copies it rather than using its own
        /// position.
        /// </summary>
        public Vector3 ImpactPosition;
        /// <summary>
        /// Each axis offset falls in [-8, 8).
        /// </summary>
        private float maxSpread = 16f;

        public Firecracker(int shooter, Vector3 position, Vector3 speed)
            :base(shooter, position, speed)
        {
            ShotsLeft = 32;
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\Firecracker");
        }

        public Firecracker(string serialized)
            : base(serialized)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\Firecracker");

            // Pairs are split on ';' and then ':'; names not matched here, such as base
            // properties, are ignored. ShotsLeft gets no default in this constructor, so it comes
            // only from the string.
            string[] pairs = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                string name = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (name == "ShotsLeft")
                {
                    ShotsLeft = int.Parse(value);
                }
                else if (name == "ImpactPositionX")
                {
                    ImpactPosition.X = float.Parse(value);
                }
                else if (name == "ImpactPositionY")
                {
                    ImpactPosition.Y = float.Parse(value);
                }
                else if (name == "ImpactPositionZ")
                {
                    ImpactPosition.Z = float.Parse(value);
                }
            }
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 50); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 80); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 50); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 0.7f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 2.1f; }
        }

        /// <summary>
        /// Color used by the Effect for the sphere surface
        /// </summary>
        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 0, 250); }
        }

        /// <summary>
        /// Color used by the Effect for the rings
        /// </summary>
        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 0, 250); }
        }

        /// <summary>
        /// Color used by the glowing explosion light
        /// </summary>
        public override Color ExplosionLightColor
        {
            get { return new Color(255, 100, 0, 250); }
        }

        /// <summary>
        /// Intensity of the explosion light
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(2 * ExplosionLightFadeFactor); }
        }

        /// <summary>
        /// Determines how much dirt is removed by collisions
        /// </summary>
        public override float DirtRemovalFactor
        {
            get { return 0.80f; }
        }

        public override string ToString()
        {
            return "Firecracker";
        }

        public override int Damage
        {
            get { return 14; }
        }

        public override void Impact()
        {
            // Spawned links are created already exploding with the centre copied in, so this sets
            // the centre for the first link.
            ImpactPosition = Position;

            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        /// <summary>
        /// Updates the explosion
        /// </summary>
        /// <param name="timeElapsed"></param>
        /// <returns>True if the current explosion is at its end</returns>
        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // The offset wraps by subtracting 1 once it passes 1: 0.98 plus a step of 0.05 becomes
            // 0.03.
            AnimOffset += AnimSpeed;
            if (AnimOffset > 1.0f)
            {
                AnimOffset--;
            }

            // The TerrainAffected flag makes terrain change, falling and damage happen once per
            // explosion, just after growth ends.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;
                AffectTerrain();
                SetFalling();
                DoDamage();
            }

            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                if (ShotsLeft > 0)
                {
                    // The constructor's ShotsLeft of 32 and its position are overwritten below.
                    Firecracker firecracker = new Firecracker(Shooter, Position, Speed);
                    firecracker.ShouldPlayFireSound = false;
                    firecracker.ImpactPosition = ImpactPosition;
                    firecracker.Position = RandomizePosition();
                    firecracker.ShotsLeft = ShotsLeft - 1;
                    // The link skips flight and explodes where it is placed.
                    firecracker.CurrentState = State.Exploding;

                    Common.ShotHandler.AddShot(firecracker);

                    // Sound plays only when this shot's ShotsLeft is a multiple of 3. For 32 down
                    // to 1 that is 30, 27, …, 3, so a full chain adds ten sounds.
                    if (ShotsLeft % 3 == 0)
                    {
                        AudioPlayer.PlaySound(ExplosionSoundEffect, firecracker.Position);
                    }
                }

                // True ends this explosion whether or not a link was spawned.
                return true;
            }
            return false;
        }

        private Vector3 RandomizePosition()
        {
            // Draws from the shooting tank's Random; a NextDouble of 0.25 gives 0.25 × 16 - 8 =
            // -4.
            float x = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - maxSpread / 2;
            float y = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - maxSpread / 2;
            float z = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - maxSpread / 2;

            return new Vector3(ImpactPosition.X + x, ImpactPosition.Y + y, ImpactPosition.Z + z);
        }
    }
}
