using System;
using System.Text;
using Scorched.Audio;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.Shots
{
    /// <summary>
    /// Rapid-fire weapon. It adds no serialized fields of its own beyond the base shot properties.
    /// </summary>
    public class Tommygun : Shot
    {
        public static TimeSpan TommygunDelay = TimeSpan.FromMilliseconds(450);
        /// <summary>
        /// Together with TommygunDelay and MaxDeviation, this sets how a burst is fired. These are
        /// static, so changing one changes every Tommygun.
        /// </summary>
        public static int Shots = 8; // Adjust the number of shots the Tommygun fires
        public static float MaxDeviation = 0.22f; // Adjust the maximum change in direction of each shot from the tank's angle

        public Tommygun(int shooter, Vector3 position, Vector3 speed) : base(shooter, position, speed) { }

        public Tommygun(string serialized) : base(serialized) { }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 200); } } //Adjust the time it takes for the explosion to grow to its final size
        /// <summary>
        /// A zero climax means the blast starts shrinking as soon as it reaches full size: 200 ms
        /// to grow, then 100 ms to shrink.
        /// </summary>
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } } //Adjust the time it stays at its final size
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 100); } } //Adjust the time it takes for the explosion to disappear after stopping growing
        protected override float ExplosionInitialRadius { get { return 1; } } //Adjust the radius of the explosion effect when it first appears
        protected override float ExplosionMaximumRadius { get { return 8; } } //Adjust the maximum size of the explosion effect
        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } } //Start color for the gradient colors of the (billboarded) explosion effect.
        protected override Color ExplosionColor2 { get { return new Color(80, 80, 0, 250); } } //End color for the gradient colors of the (billboarded) explosion effect. If you want a color change fade across the explosion change this value to something other than color1.
        public override Color ExplosionLightColor { get { return new Color(250, 250, 0, 250); } } //The dynamic light placed @ the center of the explosion
        /// <summary>
        /// The light fades with the explosion, and the int cast drops it to 0 once the factor falls
        /// below 0.2.
        /// </summary>
        public override int ExplosionLightIntensity { get { return (int)(5 * ExplosionLightFadeFactor); } } //The dynamic light's intensity         

        public override float DirtRemovalFactor { get { return 0.8f; } }//HACK Links to logical aspect of the shot. As long as this is the naming it is easier to know.

        public override string ToString()
        {
            return "Tommygun";
        }

        /// <summary>
        /// Damage per shot. A full burst of 8 shots can deal up to 112.
        /// </summary>
        public override int Damage { get { return 14; } }
    }
}
