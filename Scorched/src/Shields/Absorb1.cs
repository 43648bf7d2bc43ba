/*
 * A shield for a tank that is drawn at half its maximum alpha, shows as "Absorb 1", and always
 * reports an absorb factor of 1.0.
 */
using System;
using Scorched.Shields.Common;
using Scorched.Actors;

namespace Scorched.Shields
{
    public class Absorb1 : Shield
    {
        public Absorb1(Tank owner)
            : base(owner)
        {
            MaxAlpha = 0.5f;
        }

        public override String ToString()
        {
            return "Absorb 1";
        }

        public override float GetAbsorbFactor()
        {
            return 1.0f;
        }
    }
}
