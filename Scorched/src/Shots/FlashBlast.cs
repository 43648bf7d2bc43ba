/*
 * A yellow flash explosion that deals damage but leaves the terrain untouched. It grows from
 * radius 2 to 8 over 0.5 seconds, holds for 0.9 seconds, and has no shrink phase. It serializes
 * only the base shot properties, because it adds no state of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Actors;

namespace Scorched.Shots
{
    public class FlashBlast : Common.Shot
    {
        public FlashBlast(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public FlashBlast(string serialized)
            : base(serialized)
        {
        }

        public override String Serialize()
        {
            return SerializeBaseProperties();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 500); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 900); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 8f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 240, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(80, 80, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(250, 250, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // Scales a peak of 10 by the fade factor and truncates to int. For example, a factor
            // of 0.55 gives 5.
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0f; }
        }

        public override string ToString()
        {
            return "Flash Blast";
        }

        public override int Damage
        {
            get { return 54; }
        }

        /// <summary>
        /// Left empty, matching a DirtRemovalFactor of 0, so the blast does not change the ground.
        /// </summary>
        protected override void AffectTerrain()
        {            
        }

        protected override void SetShaderParameters()
        {
            base.SetShaderParameters();
            // The base parameters are set first, and then ring drawing is switched off for this
            // explosion.
            ExplosionEffect.Parameters["drawRings"].SetValue(false);
        }
    }
}
