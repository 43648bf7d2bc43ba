/*
 * Stronger Magnetic1: it keeps the same detection, sound and shot handling, but pushes at 45 per
 * second instead of 16, draws with a higher MaxAlpha and returns an absorb factor of 0.5.
 */
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Magnetic3 : Magnetic1
    {
        public Magnetic3(Tank owner) : base(owner)
        {
            MaxAlpha = 1.15f;
            ShieldEffect = ContentManager.Load<Effect>(@"Shaders\Shields\magnetic");
            // Overwrites the value the base constructor set, which had already run.
            MagneticSpeedPerSecond = 45;
        }

        public override string ToString()
        {
            return "Magnetic 3";
        }

        public override float GetAbsorbFactor()
        {
            return 0.5f;
        }
    }
}
