/*
 * A shield drawn at maximum alpha 0.7 that names itself "Absorb 2" and returns an absorb factor of
 * 0.75.
 */
using Scorched.Shields.Common;

namespace Scorched.Shields
{
    public class Absorb2 : Shield
    {
        public Absorb2(Actors.Tank owner) : base(owner)
        {
            this.MaxAlpha = 0.7f;
        }

        public override string ToString()
        {
            return "Absorb 2";
        }

        public override float GetAbsorbFactor()
        {
            return 0.75f;
        }
    }
}
