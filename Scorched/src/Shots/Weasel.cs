/*
 * Defines a burrowing shot that falls under gravity until it enters the ground and then turns
 * back: underground, gravity is reversed and scaled, so the shot slows, climbs and calls Impact
 * when it surfaces. Ground entry registers an impact, plays the bury sound and scales speed. The
 * isBurying flag selects the physics and trace style and survives Serialize and the string
 * constructor; if the shot reaches the bottom first, it ends in Impact(false).
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Shots.Common;
using Scorched.Conf;
using Scorched.Audio;

namespace Scorched.Shots
{
    public class Weasel : Shot
    {
        /// <summary>
        /// Set once on first ground contact; after that, leaving the ground triggers Impact.
        /// </summary>
        private bool isBurying;
        private SoundEffect burySoundEffect;

        public Weasel(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");
        }

        public Weasel(string serialized)
            : base(serialized)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");

            // Keeps only IsBurying from the 'identifier:value;' pairs written by Serialize; an
            // entry with nothing after ':' throws IndexOutOfRangeException.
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
            // Restoring this flag lets a deserialized shot keep climbing rather than fall again.
            result.Append(string.Format("{0}:{1};", "IsBurying", this.isBurying));

            return result.ToString();
        }

        /// <summary>
        /// The explosion grows for 400 ms from radius 2 to 15, has no climax, then shrinks over 200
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
                return 15;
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
            return "Weasel";
        }

        public override int Damage
        {
            get { return 42; }
        }


        protected override void CalculateNextPos(TimeSpan elapsedTime)
        {
            float dy = (float)elapsedTime.TotalSeconds * Configuration.GravityPerSec;

            // Underground, the scaled gravity step is added, pushing upward. Entering at -4 per
            // update with a step of 0.5, speed.Y reaches 0 after eight updates and then turns
            // positive, so the shot climbs back out.
            if (this.isBurying)
            {
                dy *= Configuration.ShotUndergroundSpeedFactor;
                speed.Y += dy;
            }
            else
            {
                speed.Y -= dy;
            }

            // Speed is added once per call without time scaling, so it is a per-update
            // displacement.
            Position += speed;
        }

        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            if (this.isBurying)
            {
                AddUndergroundTracePoint();
            }
            else
            {
                AddTracePoint();
            }

            if (OutOfBounds())
            {
                return true;
            }

            // Runs only on the first update inside the ground.
            if (IsUnderGround() && !isBurying)
            {
                this.Speed *= Configuration.ShotUndergroundSpeedFactor;
                AudioPlayer.PlaySound(burySoundEffect, this.Position);
                isBurying = true;
                RegisterImpact();
            }

            // In the entry update IsUnderGround is still true, so this fires only on a later
            // update, once the shot has come back out.
            if (isBurying && !IsUnderGround())
            {
                Impact();
            }

            if (HitBottom())
            {
                // Y is clamped to 0 before Impact(false), so the shot does not end below the
                // bottom.
                this.Position.Y = 0;
                Impact(false);
            }

            return false;
        }
    }
}
