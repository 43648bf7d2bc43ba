/*
 * A harmless marker shot: it deals no damage, gives no light, removes no dirt and draws no
 * explosion. When it reaches the exploding phase it takes the horizontal direction of its speed,
 * turns it into a rotation angle, and adds an Actors.Tracer 2.5 units above the shot to
 * TankList.Tracers.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Tracer : Common.Shot
    {
        public Tracer(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\Tracer");
        }

        public Tracer(string serialized)
            : base(serialized)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\Tracer");
        }

        public override String Serialize()
        {
            StringBuilder text = new StringBuilder();

            text.Append(this.SerializeBaseProperties());

            return text.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 500); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }

        protected override float ExplosionInitialRadius { get { return 2f; } }
        protected override float ExplosionMaximumRadius { get { return 10f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 0, 240, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 64, 250); } }
        public override Color ExplosionLightColor { get { return new Color(240, 155, 240, 250); } }

        public override int ExplosionLightIntensity { get { return 0; } }

        public override float DirtRemovalFactor { get { return 0f; } }

        public override String ToString()
        {
 	        return "Tracer";
        }

        public override int Damage
        {
            get { return 0; }
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // Only the horizontal part of the speed sets the direction.
            var newDirection = this.speed;
            newDirection.Y = 0;
            // A purely vertical speed leaves the direction zero, and the tracer gets a quarter turn.
            if (newDirection != Vector3.Zero) newDirection.Normalize();

            float rot;
            // Acos returns 0 to π, so the reference vector depends on the sign of X: Forward (0,
            // 0, -1) when X <= 0 and Backward (0, 0, 1) otherwise. Heading along -Z gives 0, and
            // heading along +X or -X gives π/2.
            if (this.speed.X <= 0)
            {
                rot = (float)Math.Acos(Vector3.Dot(Vector3.Forward, newDirection));
            }
            else
            {
                rot = (float)Math.Acos(Vector3.Dot(Vector3.Backward, newDirection));
            }

            // The shot's own position is raised by 2.5, and the marker is placed there.
            this.Position.Y += 2.5f;

            TankList.Tracers.Add(new Actors.Tracer(this.Position, rot));

            return true;
        }

        /// <summary>
        /// Left empty so no explosion graphic is shown; the marker added in UpdateExploding is the
        /// only visible result.
        /// </summary>
        protected override void DrawExplosion()
        {
        }
    }
}
