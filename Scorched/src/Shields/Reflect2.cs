/*
 * A Reflect1 shield variant. It keeps the base behaviour but sets the maximum alpha to 0.6, loads
 * the reflect shader, names itself "Reflect 2" and returns an absorb factor of 0.75.
 */
#region Directives
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
#endregion

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Reflect2 : Reflect1
    {
        #region Constructor
        public Reflect2(Tank owner)
            : base(owner)
        {
            this.MaxAlpha = 0.6f;
            this.ShieldEffect = ContentManager.Load<Effect>("Shaders\\Shields\\reflect");
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return "Reflect 2";
        }
        public override float GetAbsorbFactor()
        {
            return 0.75f;
        }
        #endregion
    }
}
