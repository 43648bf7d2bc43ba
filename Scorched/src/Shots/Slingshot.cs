/*
 * Cruiser that rolls back the way it came. Its StartRolling flips the horizontal speed before
 * normalizing, and new shells spin opposite to a Cruiser fired from the same tank. The explosion
 * is smaller, growing from 1 to 5. With no Damage override, it deals Cruiser's 18.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Audio;
using Scorched.World;
using Scorched.Conf;

namespace Scorched.Shots
{
    public class Slingshot : Cruiser
    {
        public Slingshot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            // Flipped only when fired. The string constructor restores the saved sign through
            // Cruiser instead.
            rollerRotateSign *= -1;
        }

        public Slingshot(string serialized) : base(serialized)
        {
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 400); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }
        protected override float ExplosionInitialRadius { get { return 1.0f; } }
        protected override float ExplosionMaximumRadius { get { return 5.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 0, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(255, 100, 0, 250); } }
        public override int ExplosionLightIntensity { get { return (int)(5 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override string ToString()
        {
            return "Slingshot";
        }

        /// <summary>
        /// Same as Cruiser.StartRolling except for the reversal.
        /// </summary>
        protected override void StartRolling()
        {
            IsRolling = true;
            speed.Y = 0;
            // Reversing X and Z sends the roller back toward the shooter's side. Example: a
            // landing speed of (3, -5, 4) becomes (-3, 0, -4) before scaling.
            speed *= -1;
            if (speed == Vector3.Zero) speed = Vector3.UnitX;
            speed.Normalize();
            speed *= Configuration.RollerSpeed;
            // Negating both X and Z leaves X over Z unchanged, so the yaw matches what Cruiser
            // would compute.
            rollerDirection = (float)Math.Atan(speed.X / speed.Z);
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            LastPosition = Position;
            AudioPlayer.PlaySound(rollSoundEffect, Position);
        }
    }
}
