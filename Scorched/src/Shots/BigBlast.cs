/*
 * Shot whose explosion deals 84 damage but leaves the terrain unchanged. AffectTerrain is empty,
 * and DirtRemovalFactor is 0. Only the base properties are serialized, because the class holds no
 * state of its own. The explosion grows from radius 2 to 12 over 800 ms, holds for 900 ms and has
 * no shrink phase. It is drawn in yellow with rings turned off.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class BigBlast : Shot
    {
        public BigBlast(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public BigBlast(string serialized) : base(serialized)
        {
        }

        public override string Serialize()
        {
            return SerializeBaseProperties();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 800); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 900); } }
        /// <summary>
        /// Zero shrink time: after the climax the explosion ends with no shrinking phase.
        /// </summary>
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override float ExplosionInitialRadius { get { return 2.0f; } }
        protected override float ExplosionMaximumRadius { get { return 12.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(80, 80, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(250, 250, 0, 250); } }
        /// <summary>
        /// Light strength scales from 12 by the fade factor supplied by the base class, truncated
        /// to an int.
        /// </summary>
        public override int ExplosionLightIntensity { get { return (int)(12 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.0f; } }

        public override string ToString()
        {
            return "Big Blast";
        }

        public override int Damage
        {
            get { return 84; }
        }

        /// <summary>
        /// Left empty so the blast does not alter the ground.
        /// </summary>
        protected override void AffectTerrain()
        {
        }

        protected override void SetShaderParameters()
        {
            base.SetShaderParameters();
            // Set after the base call, so it overrides whatever the base chose for the ring
            // drawing.
            ExplosionEffect.Parameters["drawRings"].SetValue(false);
        }
    }
}
