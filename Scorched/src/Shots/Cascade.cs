/*
 * A shot that splits into eight explosions. On its first impact the unscattered shell lifts itself
 * just above the terrain, spawns seven scattered child Cascades with upward random speeds and
 * fixed explosion radii, and relaunches itself with a random speed and radius 6. Scattered shots,
 * children and parent alike, explode on a later impact only while falling. Each instance picks red
 * or yellow colours at random, and Serialize and the string constructor carry that choice, the
 * scatter flag and the radius as name:value pairs after the base properties.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Cascade : Common.Shot
    {
        private SoundEffect scatterSoundEffect;

        /// <summary>
        /// False only on the original shell, and it decides whether Impact scatters or explodes.
        /// </summary>
        public bool IsScattered;
        /// <summary>
        /// Feeds ExplosionMaximumRadius; on a new shell it stays 0 until Impact sets 6.
        /// </summary>
        public float InstanceExplosionMaximumRadius;

        private float maxScatterSpeedXz = 0.35f;
        private float maxScatterSpeedY = 2.0f;

        private Color explosionColor1;
        private Color explosionColor2;
        private Color explosionLightColor;

        public Cascade(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
            this.IsScattered = false;
            // Next(0, 2) yields 0 or 1, an even red-or-yellow choice taken from the shooter tank's
            // Random.
            if (Actors.TankList.Tanks[this.Shooter].Random.Next(0, 2) == 0)
            {
                this.explosionColor1 = new Color(240, 0, 0, 250); // Red
                this.explosionColor2 = new Color(96, 0, 0, 250); // Red
                this.explosionLightColor = new Color(255, 100, 0, 250); // Red
            }
            else
            {
                this.explosionColor1 = new Color(240, 240, 0, 250); // Yellow
                this.explosionColor2 = new Color(80, 80, 0, 250); // Yellow
                this.explosionLightColor = new Color(250, 250, 00, 250); // Yellow
            }
        }

        public Cascade(string serialized)
            : base(serialized)
        {
            this.scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
            
            // Pairs whose names are not listed below, including the base ones, fall through the
            // switch; a pair with nothing after its colon yields one element, and indexing [1]
            // then throws.
            var stateParams = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var statePair in stateParams)
            {
                var param = statePair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                var value = statePair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                switch (param)
                {
                    case "IsScattered":
                        this.IsScattered = bool.Parse(value); break;
                    case "ColorType":
                        // Only "0" restores red; any other value gives yellow, which matches
                        // Serialize.
                        if (value == "0")
                        {
                            this.explosionColor1 = new Color(240, 0, 0, 250); // Red
                            this.explosionColor2 = new Color(96, 0, 0, 250); // Red
                            this.explosionLightColor = new Color(255, 100, 0, 250); // Red
                        }
                        else
                        {
                            this.explosionColor1 = new Color(240, 240, 0, 250); // Yellow
                            this.explosionColor2 = new Color(80, 80, 0, 250); // Yellow
                            this.explosionLightColor = new Color(250, 250, 00, 250); // Yellow
                        }
                        break;
                    case "InstanceExplosionMaximumRadius":
                        this.InstanceExplosionMaximumRadius = float.Parse(value); break;
                }
            }
        }

        public override String Serialize()
        {
            StringBuilder text = new StringBuilder();

            text.Append(this.SerializeBaseProperties());

            text.Append(string.Format("{0}:{1};", "IsScattered", this.IsScattered));
            // The colour is stored as 0 for red, whose first colour has green 0, and as 1 for
            // yellow, whose green is 240.
            text.Append(string.Format("{0}:{1};", "ColorType", this.explosionColor1.G == 0 ? 0 : 1));
            text.Append(string.Format("{0}:{1};", "InstanceExplosionMaximumRadius", this.InstanceExplosionMaximumRadius));

            return text.ToString();
        }

        public override void Impact()
        {
            if (!this.IsScattered)
            {
                this.IsScattered = true;
                // Puts the shell half a unit above the terrain at its X and Z, so the children
                // start above ground.
                this.Position.Y = Terrain.GetHeight(this.Position.Z, this.Position.X) + 0.5f;
                AudioPlayer.PlaySound(this.scatterSoundEffect, this.Position);

                // The seven children take radii 5, 10, 9, 6, 6, 8 and 6.
                for (int i = 0; i < 7; i++)
                {
                    float explosionMaximumRadius;

                    switch (i)
                    {
                        case 0: explosionMaximumRadius = 5f; break;
                        case 1: explosionMaximumRadius = 10f; break;
                        case 2: explosionMaximumRadius = 9f; break;
                        case 3: explosionMaximumRadius = 6f; break;
                        case 4: explosionMaximumRadius = 6f; break;
                        case 5: explosionMaximumRadius = 8f; break;
                        default: explosionMaximumRadius = 6f; break;
                    }

                    // NextDouble lies in [0, 1), so X and Z fall in [-0.175, 0.175) and Y in [1,
                    // 2), so every child starts moving upward.
                    var scatterSpeed = new Vector3(
                        (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedXz - this.maxScatterSpeedXz / 2,
                        (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedY / 2 + this.maxScatterSpeedY / 2,
                        (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedXz - this.maxScatterSpeedXz / 2);

                    // Children start out scattered, so a later impact can explode them; they have
                    // a 1 ms delay and play no fire sound.
                    var shot = new Cascade(this.Shooter, this.Position, scatterSpeed) { IsScattered = true, ShouldPlayFireSound = false, InstanceExplosionMaximumRadius = explosionMaximumRadius, Delay = TimeSpan.FromMilliseconds(1) };
                    ShotHandler.AddShot(shot);
                }

                // The parent's own Y speed lies in [-1, 1), so unlike the children it may start
                // downward.
                this.Speed = new Vector3(
                            (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedXz - this.maxScatterSpeedXz / 2,
                            (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedY - this.maxScatterSpeedY / 2,
                            (float)Actors.TankList.Tanks[this.Shooter].Random.NextDouble() * this.maxScatterSpeedXz - this.maxScatterSpeedXz / 2);
                this.InstanceExplosionMaximumRadius = 6f;
            }
            else
            {
                // An impact while rising is ignored, so a scattered shot keeps going until it hits
                // while descending.
                if (this.Speed.Y < 0)
                {
                    this.CurrentState = State.Exploding;
                    AudioPlayer.PlaySound(this.ExplosionSoundEffect, this.Position);
                }
            }
        }

        /// <summary>
        /// The explosion grows for 350 ms, has no hold and shrinks for 200 ms.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 350); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }

        protected override float ExplosionInitialRadius { get { return 2f; } }
        protected override float ExplosionMaximumRadius { get { return this.InstanceExplosionMaximumRadius; } }

        protected override Color ExplosionColor1 { get { return this.explosionColor1; } }
        protected override Color ExplosionColor2 { get { return this.explosionColor2; } }
        public override Color ExplosionLightColor { get { return this.explosionLightColor; } }

        /// <summary>
        /// Light is 5 times the fade factor, truncated to an integer.
        /// </summary>
        public override int ExplosionLightIntensity { get { return (int)(5f * this.ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override String ToString()
        {
 	        return "Cascade";
        }

        public override int Damage
        {
            get { return 42; }
        }
    }
}
