/*
 * Defines the basic single-projectile shot: it adds no state of its own and only sets fixed
 * explosion values and damage for the shared Shot base. The explosion grows for 400 ms from radius
 * 2 to 14, then shrinks over 200 ms, with no time at full size. Serialization writes only the base
 * properties, which the string constructor passes back to the base.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class SingleShot : Shot
    {
        #region Constructor/Setup

        public SingleShot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public SingleShot(string serialized)
            : base(serialized)
        {
        }

        #endregion

        public override string Serialize()
        {
            StringBuilder serializer = new StringBuilder();

            // No fields of its own, so the base properties are the whole serialized form.
            serializer.Append(SerializeBaseProperties());

            return serializer.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 400); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            // Zero climax: the explosion starts shrinking as soon as it reaches full size.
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
            get { return 14.0f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 240, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0  , 64, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // A peak of 10 scaled by the base fade factor and truncated. For example, a factor of
            // 0.55 gives 5.5, which truncates to 5.
            get { return (int)((float)10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Single Shot";
        }

        public override int Damage
        {
            get { return 14; }
        }
    }
}
