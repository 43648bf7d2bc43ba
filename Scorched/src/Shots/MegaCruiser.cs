/*
 * Cruiser variant with a bigger, yellow explosion. It keeps all of Cruiser's flying, rolling,
 * detonation and serialization behaviour and changes only the numbers: radius 2 growing to 10,
 * light intensity 10 and damage 30 in place of Cruiser's 18.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class MegaCruiser : Cruiser
    {
        public MegaCruiser(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        /// <summary>
        /// No Serialize override, so Cruiser's pairs round-trip unchanged.
        /// </summary>
        public MegaCruiser(string serialized) : base(serialized)
        {
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 400); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }
        protected override float ExplosionInitialRadius { get { return 2.0f; } }
        protected override float ExplosionMaximumRadius { get { return 10.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 64, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(240, 240, 155, 250); } }
        /// <summary>
        /// Light strength starts from 10 times the base fade factor, truncated to an int.
        /// </summary>
        public override int ExplosionLightIntensity { get { return (int)(10 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override string ToString()
        {
            return "Mega Cruiser";
        }

        /// <summary>
        /// 30 damage against Cruiser's 18, for a larger blast radius.
        /// </summary>
        public override int Damage
        {
            get { return 30; }
        }
    }
}
