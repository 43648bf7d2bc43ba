/*
 * A shot type that only supplies constants to the base Shot: 600 ms explosion growth, no climax,
 * 300 ms shrink, radius 2 to 19, red colours and an orange light, dirt removal factor 0.8 and 42
 * damage. It adds no fields of its own, so serialization writes only the base properties.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class BigShot : Common.Shot
    {
        public BigShot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public BigShot(string serialized)
            : base(serialized)
        {
        }

        public override string Serialize()
        {
            // No extra state exists, so the string constructor has nothing further to parse.
            return SerializeBaseProperties();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 600); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            // Zero climax means the explosion goes straight from growth to shrink.
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 300); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 19; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(255, 100, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The peak of 20 is scaled by the base's ExplosionLightFadeFactor.
            get { return (int)(20 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Big Shot";
        }

        #region " Damage "

        public override int Damage
        {
            get
            {
                return 42;
            }
        }

        #endregion
    }
}
