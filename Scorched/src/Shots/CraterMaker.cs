using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Scorched.Shots.Common;
using Scorched.Actors;
using Scorched.Audio;

namespace Scorched.Shots
{
    /// <summary>
    /// Uses the base shader with rings turned off and 4 gradients; it grows for 1800 ms and then
    /// holds at full size for 700 ms without shrinking.
    /// </summary>
    public class CraterMaker : Shot
    {
        public override string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            //Let the base class serialize the rest
            builder.Append(SerializeBaseProperties());

            return builder.ToString();
        }

        public CraterMaker(int shooter, Vector3 position, Vector3 speed)
            :base(shooter, position, speed)
        {
        }

        public CraterMaker(string serialized)
            : base(serialized)
        {
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1800); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 700); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 17f; }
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
            get { return new Color(255, 100, 0, 250); }
        }

        /// <summary>
        /// Intensity of the explosion light
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(20 * ExplosionLightFadeFactor); }
        }

        /// <summary>
        /// Determines how much dirt is removed by collisions
        /// </summary>
        public override float DirtRemovalFactor
        {
            get { return 1.00f; }
        }

        public override string ToString()
        {
            return "Crater Maker";
        }

        public override int Damage
        {
            get { return 56; }
        }

        /// <summary>
        /// Set shader parameters to be sent to the GPU
        /// </summary>
        protected override void SetShaderParameters()
        {
            // The base sets its parameters first, so these two values override anything it wrote
            // to the same names.
            base.SetShaderParameters();

            ExplosionEffect.Parameters["drawRings"].SetValue(false);
            ExplosionEffect.Parameters["noOfGradients"].SetValue(4.0f);
        }
    }
}
