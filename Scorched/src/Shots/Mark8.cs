/*
 * Defines a shell that flies like Mark4 and splits once when it nears a living enemy tank, but
 * breaks into eight pieces instead of four and deals 35 damage with a gray-white blast. Flight,
 * the proximity test and IsScattered serialization all come from Mark4; this class overrides only
 * the explosion look, the damage and the split pattern.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    /// <summary>
    /// Mark4 variant that splits into eight pieces and hits harder.
    /// </summary>
    public class Mark8 : Mark4
    {
        #region Constructors

        public Mark8(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {

        }

        /// <summary>
        /// Mark4's parser restores IsScattered from its "IsScattered:value;" pair, so a rebuilt
        /// piece does not split again.
        /// </summary>
        public Mark8(string serialized)
            : base(serialized)
        {
        }

        #endregion

        #region Abstract Members Implementation

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 400); }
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
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            // After Scatter runs, this shot and all seven new pieces have IsScattered set, so each
            // blast reaches radius 7 instead of 10.
            get { return IsScattered ? 7 : 10f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(140, 140, 140, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(210, 210, 210, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(255, 255, 255, 250); }
        }

        public override int ExplosionLightIntensity
        {
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        #endregion

        #region Overrides / Overloads

        public override string ToString()
        {
            return "Mark 8";
        }

        public override int Damage
        {
            get { return 35; }
        }

        /// <summary>
        /// Eight pushes 45 degrees apart, starting straight ahead (0, 45, ..., 315). The first goes
        /// to this shot and seven new shots take the rest.
        /// </summary>
        protected override void Scatter()
        {
            AudioPlayer.PlaySound(scatterSoundEffect);
            IsScattered = true;

            // Speed is captured before it changes at i == 0, so all eight pieces add their push to
            // the same base velocity.
            Vector3 origSpeed = Speed;

            Vector3 scatterVector = new Vector3(Speed.X, Speed.Y, Speed.Z);
            // Dropping Y keeps the pushes horizontal, and a straight up or down velocity falls
            // back to the X axis so Normalize gets a nonzero vector.
            scatterVector.Y = 0;
            if (scatterVector.LengthSquared() == 0f)
            {
                scatterVector = Vector3.UnitX;
            }
            scatterVector.Normalize();
            float angle = 0f;

            for (int i = 0; i < 8; i++)
            {
                // Degrees become radians here; for example, angle 90 gives a rotation of π/2 and a
                // push of length scatterSpeed at a right angle to the heading.
                Vector3 newSpeed = Vector3.Transform(scatterVector, Matrix.CreateRotationY((angle / 360f) * 2f * (float)Math.PI)) * scatterSpeed;
                if (i == 0)
                {
                    Speed = origSpeed + newSpeed;
                }
                else
                {
                    // New pieces are created as Mark8 so they keep Mark8's damage and colors.
                    ShotHandler.AddShot(new Mark8(Shooter, Position, origSpeed + newSpeed) { IsScattered = true, ShouldPlayFireSound = false });
                }

                // Eight steps of 45 go round the circle once, so no two pieces share a direction.
                angle += 45f;
            }
        }

        #endregion
    }
}
