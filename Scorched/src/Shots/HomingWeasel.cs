/*
 * A shot that burrows instead of exploding when it first reaches the ground. On entry it slows,
 * plays the bury sound, registers an impact and reverses gravity so it climbs back up. While
 * underground, coming within 5 units of a living tank other than the shooter stops it dead, so it
 * then rises straight up. It explodes when it leaves the ground again or hits bottom. isHoming and
 * isBurying are serialized as name:value pairs after the base properties, so a copy resumes in the
 * same phase.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Shots.Common;
using Scorched.Actors;

namespace Scorched.Shots
{
    public class HomingWeasel : Shot
    {
        public override string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            //Let the base class serialize the rest
            builder.Append(SerializeBaseProperties());

            builder.Append(string.Format("{0}:{1};", "IsHoming", isHoming));
            builder.Append(string.Format("{0}:{1};", "IsBurying", isBurying));

            return builder.ToString();
        }

        /// <summary>
        /// Set once when a target comes in range, so the stop happens only once.
        /// </summary>
        bool isHoming;
        bool isBurying;
        SoundEffect burySoundEffect;
        /// <summary>
        /// Horizontal reach of the proximity check.
        /// </summary>
        float homingRange = 5f;

        public HomingWeasel(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");
        }

        public HomingWeasel(string serialized)
            :base(serialized)
        {
            burySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\bury");

            // Names other than the two flags, such as base properties, are ignored.
            string[] pairs = serialized.Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                string name = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if(name == "IsHoming")
                {
                    isHoming = bool.Parse(value);
                }
                else if (name == "IsBurying")
                {
                    isBurying = bool.Parse(value);
                }
            }
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0,0,0,0, 400); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 200); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 15.0f; }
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
            get { return new Color(240, 155, 240, 250); }
        }
        /// <summary>
        /// Intensity of the exaplosion light
        /// </summary>
        public override int ExplosionLightIntensity
        {
            // This shot emits no explosion light.
            get { return 0; }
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
            return "Homing Weasel";
        }

        public override int Damage
        {
            get { return 56; }
        }

        /// <summary>
        /// Calculate next position, with respect to eventual underground status
        /// </summary>
        protected override void CalculateNextPos(TimeSpan elapsedTime)
        {
            // Gravity impulse for this update: elapsed seconds times GravityPerSec.
            float impulse = (float)elapsedTime.TotalSeconds * Configuration.GravityPerSec;

            if (isBurying)
            {
                // Underground the impulse is scaled and added rather than subtracted, pushing the
                // shot upward.
                impulse *= Configuration.ShotUndergroundSpeedFactor;
                speed.Y += impulse;
            }
            else
            {
                speed.Y -= impulse;
            }

            // The whole speed is added each update; only the gravity impulse depends on elapsed
            // time.
            Position += speed;
        }

        /// <summary>
        /// Updates the status of the shot, calculates a new position and handles collisions
        /// while in its flying status.
        /// </summary>
        /// <param name="timeElapsed">The TimeSpan that has passed since the last update call.</param>
        /// <returns>True if the shot has travelled out of bounds.</returns>
        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);

            if (isBurying)
            {
                AddUndergroundTracePoint();

                // With speed zeroed, only the upward underground impulse moves it, so it rises
                // vertically from where it stopped.
                if (!isHoming && IsInTankProximity())
                {
                    Speed = Vector3.Zero;
                    isHoming = true;
                }
            }
            else
            {
                AddTracePoint();
            }

            // Leaving the bounds ends flight before any ground checks.
            if (OutOfBounds())
            {
                return true;
            }

            // On the first update below ground, speed is cut by the underground factor and the
            // shot switches to burying.
            if (IsUnderGround() && !isBurying)
            {
                Speed *= Configuration.ShotUndergroundSpeedFactor;
                AudioPlayer.PlaySound(burySoundEffect, Position);
                isBurying = true;
                RegisterImpact();
            }

            // Entry and exit cannot happen in the same update, since the shot was just found
            // underground.
            if (isBurying && !IsUnderGround())
            {
                Impact();
            }

            // Reaching the bottom clamps Y to 0 and calls Impact(false).
            if (HitBottom())
            {
                Position = new Vector3(Position.X, 0, Position.Z);
                Impact(false);
            }

            // False is returned after an impact too; only going out of bounds returns true.
            return false;
        }

        private bool IsInTankProximity()
        {
            foreach (Tank tank in TankList.Tanks)
            {
                // The shooter, dead tanks and dying tanks are skipped.
                if (tank.Id != Shooter && tank.State != Tank.States.Dead && tank.State != Tank.States.Dying)
                {
                    // Distance is taken in the X/Z plane with the tank's Z negated and height
                    // ignored: tank (3, y, -4) and shot (0, y, 0) are 5 apart, which is in range.
                    Vector2 tankPos = new Vector2(tank.Position.X, tank.Position.Z * -1);
                    Vector2 shotPos = new Vector2(Position.X, Position.Z);
                    if (Vector2.Distance(tankPos, shotPos) <= homingRange)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
