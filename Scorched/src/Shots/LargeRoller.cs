/*
 * Defines a roller variant that reuses all of Roller's movement, construction and serialization.
 * It overrides only the explosion timing (400 ms growth, no climax, 200 ms shrink), the radii,
 * colors, light and display name. Serialize simply forwards to Roller, so the type adds no
 * serialized fields.
 */
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class LargeRoller : Roller
    {
        public LargeRoller(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public LargeRoller(string serialized)
            : base(serialized)
        {
        }

        public override string Serialize()
        {
            return base.Serialize();
        }

        protected override System.TimeSpan ExplodeGrowthTime
        {
            get { return new System.TimeSpan(0, 0, 0, 0, 400); }
        }

        protected override System.TimeSpan ExplodeClimaxTime
        {
            get { return new System.TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override System.TimeSpan ExplodeShrinkTime
        {
            get { return new System.TimeSpan(0, 0, 0, 0, 200); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 14f; }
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
            // The base intensity of 14 is scaled by the fade factor and truncated to an int.
            get { return (int)(14f * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            // Xtinguisher excludes shots whose name equals this exact string, so it cannot capture
            // this shot.
            return "Large Roller";
        }
    }
}
