/*
 * Plain explosive shot with no state beyond the base properties. It deals 20 damage in a red blast
 * that grows from 1 to 6 within 180 ms and then shrinks over 100 ms. Magnetic shields test a
 * shot's name against "Smart Bomb" and skip it, so this shot is never pushed by them.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class SmartBomb : Shot
    {
        public SmartBomb(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public SmartBomb(string serialized)
            : base(serialized)
        {
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            // Only the base properties are written. The string constructor likewise relies on the
            // base alone.
            sb.Append(SerializeBaseProperties());

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 180); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 100); } }
        protected override float ExplosionInitialRadius { get { return 1.0f; } }
        protected override float ExplosionMaximumRadius { get { return 6.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 0, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(255, 100, 0, 250); } }
        public override int ExplosionLightIntensity { get { return (int)(10 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        /// <summary>
        /// Magnetic1.AffectShots compares against this exact string, so renaming it would make the
        /// shot subject to magnetic shields.
        /// </summary>
        public override string ToString()
        {
            return "Smart Bomb";
        }

        public override int Damage
        {
            get { return 20; }
        }
    }
}
