/*
 * Defines a burrowing shot that falls under gravity until it first enters the ground, then
 * registers an impact, plays a bury sound and keeps moving with speed and gravity scaled by
 * ShotUndergroundSpeedFactor until it reaches the bottom. The isBurying flag selects both the
 * physics and the trace style, and it is kept through Serialize and the string constructor.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;
namespace Scorched.Shots
{
    public class GroundHog : Shot
    {
        /// <summary>
        /// Set on first ground contact and never cleared in this class.
        /// </summary>
        private bool isBurying;
        private SoundEffect burySoundEffect;

        public GroundHog(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");
        }

        public GroundHog(string serialized)
            : base(serialized)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");

            // Scans the 'identifier:value;' pairs written by Serialize and keeps only IsBurying;
            // an entry with nothing after ':' throws IndexOutOfRangeException.
            string[] splitted = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string propertyValue in splitted)
            {
                string identifier = propertyValue.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = propertyValue.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (identifier == "IsBurying")
                {
                    this.isBurying = bool.Parse(value);
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder result = new StringBuilder();
            result.Append(SerializeBaseProperties());
            result.Append(string.Format("{0}:{1};", "IsBurying", this.isBurying));

            return result.ToString();
        }

        /// <summary>
        /// The explosion grows for 400 ms from radius 2 to 10, has no climax, then shrinks over 200
        /// ms.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, 400);
            }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, 000);
            }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, 200);
            }
        }

        protected override float ExplosionInitialRadius
        {
            get
            {
                return 2.0f;
            }
        }

        protected override float ExplosionMaximumRadius
        {
            get
            {
                return 10;
            }
        }
        protected override Color ExplosionColor1
        {
            get
            {
                return new Color(240, 00, 00, 250);
            }
        }

        protected override Color ExplosionColor2
        {
            get
            {
                return new Color(96, 00, 00, 250);
            }
        }

        public override Color ExplosionLightColor
        {
            get
            {
                return new Color(240, 155, 240, 250);
            }
        }

        public override int ExplosionLightIntensity
        {
            get
            {
                return 0;
            }
        }

        public override float DirtRemovalFactor
        {
            get
            {
                return 0.8f;
            }
        }

        public override string ToString()
        {
            return "GroundHog";
        }

        public override int Damage
        {
            get { return 42; }
        }


        protected override void CalculateNextPos(TimeSpan elapsedTime)
        {
            // Gravity scales with elapsed time, but speed is added to Position once per call, so
            // speed is a per-update step. Underground, the gravity step is multiplied by
            // ShotUndergroundSpeedFactor, the same factor applied to speed on entry.
            float dy = (float)elapsedTime.TotalSeconds * Configuration.GravityPerSec;

            if (this.isBurying)
            {
                dy *= Configuration.ShotUndergroundSpeedFactor;
            }

            speed.Y -= dy;
            Position += speed;
        }

        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            // Tracing happens before the ground check, so the entry step is still traced as
            // airborne.
            if (this.isBurying)
            {
                AddUndergroundTracePoint();
            }
            else
            {
                AddTracePoint();
            }

            // Returns true only when out of bounds; every other path returns false.
            if (OutOfBounds())
            {
                return true;
            }

            // The !isBurying test makes this run only on the first update underground, and the
            // shot keeps moving afterwards.
            if (IsUnderGround() && !isBurying)
            {
                this.Speed *= Configuration.ShotUndergroundSpeedFactor;
                AudioPlayer.PlaySound(burySoundEffect, this.Position);
                isBurying = true;
                RegisterImpact();
            }

            // Y is clamped to 0 before Impact(false), so the shot does not end below the bottom.
            if (HitBottom())
            {
                this.Position.Y = 0;
                Impact(false);
            }

            return false;
        }
    }
}
