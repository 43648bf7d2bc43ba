/*
 * A shot that bounces along the ground. Every impact explodes it, and while its Skip count is 0 or
 * 1 the impact also spawns a new Skipper at ground height with its vertical speed mirrored, so one
 * firing gives three explosions. Skip goes through Serialize and the string constructor, so a
 * restored bounce keeps its place in the chain.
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
    public class Skipper : Common.Shot
    {
        /// <summary>
        /// Bounces already made: 0 for the fired shot, 1 and 2 for the Skippers spawned after it.
        /// </summary>
        public int Skip;
        private SoundEffect bounceSoundEffect;

        public Skipper(int shooter, Vector3 position, Vector3 speed) : base(shooter, position, speed)
        {
            this.bounceSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
        }

        public Skipper(string serialized)
            : base(serialized)
        {
            this.bounceSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");

            // Reads name:value pairs split on ';' and ':'; only Skip is taken here, and other
            // names fall through.
            var stateParams = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var statePair in stateParams)
            {
                var param = statePair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                var value = statePair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                switch (param)
                {
                    case "Skip":
                        this.Skip = int.Parse(value); break;
                }
            }
        }

        public override String Serialize()
        {
            StringBuilder text = new StringBuilder();

            text.Append(this.SerializeBaseProperties());

            text.Append(string.Format("{0}:{1};", "Skip", this.Skip));

            return text.ToString();
        }

        public override void Impact()
        {
            this.CurrentState = State.Exploding;
            AudioPlayer.PlaySound(this.ExplosionSoundEffect, this.Position);

            // Skip 0 spawns Skip 1 and Skip 1 spawns Skip 2; a Skip 2 shot only explodes.
            if (this.Skip < 2)
            {
                AudioPlayer.PlaySound(this.bounceSoundEffect, this.Position);

                // The next shot starts on the terrain at the impact's X and Z.
                var newPos = new Vector3(this.Position.X, Terrain.GetHeight(Position.Z, Position.X), this.Position.Z);
                // Mirroring Y turns the downward speed at impact into an upward one.
                var newSpeed = new Vector3(this.Speed.X, -1 * this.Speed.Y, this.Speed.Z);

                var newSkip = this.Skip + 1;

                // Only the first bounce halves the speed, so (2, -4, 0) becomes (1, 2, 0); the
                // second bounce keeps full speed.
                if (this.Skip == 0)
                {
                    newSpeed = newSpeed * 0.5f;
                }

                // The new shot has a 1 ms delay and plays no fire sound, while this shot goes on
                // with its own explosion.
                var skipper = new Skipper(this.Shooter, newPos, newSpeed) { Skip = newSkip, ShouldPlayFireSound = false, Delay = TimeSpan.FromMilliseconds(1) };
                ShotHandler.AddShot(skipper);
            } 
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 350); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }

        protected override float ExplosionInitialRadius { get { return 1f; } }
        protected override float ExplosionMaximumRadius { get { return 8f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 0, 0, 250); } } // Red
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 0, 250); } } // Red
        public override Color ExplosionLightColor { get { return new Color(255, 100, 0, 250); } } // Red

        public override int ExplosionLightIntensity { get { return (int)(5f * this.ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override String ToString()
        {
 	        return "Skipper";
        }

        public override int Damage
        {
            get { return 20; }
        }
    }
}
