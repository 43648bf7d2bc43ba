using System;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scorched.Shots
{
    /// <summary>
    /// Large blast that leaves terrain untouched. Both the AffectTerrain override and the zero dirt
    /// factor keep the ground as it is.
    /// </summary>
    public class MegaBlast : Shot
    {
        public MegaBlast(int shooter, Vector3 position, Vector3 speed) : base(shooter, position, speed) { }

        public MegaBlast(String serialized) : base(serialized) { }

        public override String Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 1100); } } //Adjust the time it takes for the explosion to grow to its final size
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 900); } } //Adjust the time it stays at its final size
        /// <summary>
        /// A zero shrink time means the blast vanishes straight after 900 ms at its full 17-unit
        /// radius.
        /// </summary>
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 0); } } //Adjust the time it takes for the explosion to disappear after stopping growing
        protected override float ExplosionInitialRadius { get { return 2; } } //Adjust the radius of the explosion effect when it first appears
        protected override float ExplosionMaximumRadius { get { return 17; } } //Adjust the maximum size of the explosion effect
        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } } //Start color for the gradient colors of the (billboarded) explosion effect.
        protected override Color ExplosionColor2 { get { return new Color(80, 80, 0, 250); } } //End color for the gradient colors of the (billboarded) explosion effect. If you want a color change fade across the explosion change this value to something other than color1.
        public override Color ExplosionLightColor { get { return new Color(250, 250, 0, 250); } } //The dynamic light placed @ the center of the explosion
        public override int ExplosionLightIntensity { get { return (int)(15 * ExplosionLightFadeFactor); } } //The dynamic light's intensity 

        public override Single DirtRemovalFactor { get { return 0.0f; } }//HACK Links to logical aspect of the shot. As long as this is the naming it is easier to know.

        public override string ToString()
        {
            return "Mega Blast";
        }

        /// <summary>
        /// Equal to a full 8-shot Tommygun burst (8 * 14).
        /// </summary>
        public override int Damage { get { return 112; } }

        protected override void AffectTerrain()
        {
            //Don't affect the terrain with the explosion
        }

        protected override void SetShaderParameters()
        {
            // Base parameters are set first, then drawRings is turned off so this explosion draws
            // no rings.
            base.SetShaderParameters();
            ExplosionEffect.Parameters["drawRings"].SetValue(false);
        }
    }
}
