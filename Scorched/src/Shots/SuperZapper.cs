/*
 * A Zapper with yellow beam and explosion colours and a ZapRange of 40 instead of 20. It therefore
 * locks onto tanks twice as far away, and it inherits all flight, zap timing, drawing and
 * serialization from Zapper.
 */
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class SuperZapper : Zapper 
    {
        #region Constructors

        public SuperZapper(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {

        }

        public SuperZapper(string serialized)
            : base(serialized)
        {

        }

        #endregion

        #region Abstract Members Implementation

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 240, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(080, 080, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(250, 250, 0, 250); }
        }

        #endregion

        #region Overrides / Overloads

        public override string ToString()
        {
            return "Super Zapper";
        }

        #endregion

        #region Subclassing

        /// <summary>
        /// Read by Zapper's proximity check as the full 3D distance at which a tank is zapped.
        /// </summary>
        protected override float ZapRange
        {
            get { return 40f; }
        }

        #endregion
    }
}
