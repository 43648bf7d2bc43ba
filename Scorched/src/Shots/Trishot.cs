/*
 * A plain explosive shot meant to be fired as three, with CalculateSpread giving each its launch
 * speed. It keeps no state beyond the base Shot, so it serializes only the base properties. Its
 * overrides fix a small red explosion and 20 damage.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class Trishot: Shot
    {
        /// <summary>
        /// Shots 1, 2 and 3 get 95%, 100% and 105% of the given speed, all in the same direction.
        /// For example, speed (10, 20, 0) gives (9.5, 19, 0) for shot 1. Any other number throws.
        /// </summary>
        public static Vector3 CalculateSpread(Vector3 speed, int shotNumber)
        {
            switch (shotNumber)
            {
                case 1:
                    return speed * 0.95f;

                case 2:
                    return speed;

                case 3:
                    return speed * 1.05f;

                default:
                    throw new Exception(String.Format("Illegal shotNumber for Trishot. Must be 1-3"));
            }
        }


        public Trishot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            
        }

        public Trishot(string serialized)
            : base(serialized)
        {

        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            return sb.ToString();
        }
        
        /// <summary>
        /// The blast grows for 350 ms, has no hold at full size, then shrinks for 200 ms, with its
        /// radius ranging from 1 to 6.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime
        {
            get {   return new TimeSpan(0,0,0,0,350); }
        }
        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0,0,0,0,0); }
        }
        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 200); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 1f; }
        }
        protected override float ExplosionMaximumRadius
        {
            get { return 6f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240,0,0,250); }
        }
        protected override Color ExplosionColor2
        {
            get { return new Color(96,0,0,250); }
        }
        public override Color ExplosionLightColor
        {
            get { return new Color(250, 100, 0, 250); }
        }
        public override int ExplosionLightIntensity
        {
            // The peak intensity of 5 is scaled by the fade factor and then truncated to an int.
            get { return (int)(5f * ExplosionLightFadeFactor); }
        }
        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string  ToString()
        {
            return "Trishot";
        }

        /// <summary>
        /// Fixed at 20 for each of the three shots.
        /// </summary>
        public override int Damage
        {
            get { return 20; }
        }
    }
}
