/*
 * Inherits Reflect1's reflection unchanged but is drawn with a higher maximum alpha, reports
 * "Reflect 3" and returns an absorb factor of 0.5 instead of 1.0.
 */
namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    using Microsoft.Xna.Framework;
    using global::Scorched.Actors;
    using global::Scorched.Conf;
    using global::Scorched.Shots.Common;
    using Microsoft.Xna.Framework.Graphics;

    public class Reflect3 : Reflect1
    {
        public Reflect3(Tank owner)
            : base(owner)
        {
            MaxAlpha = 0.7f;
            ShieldEffect = ContentManager.Load<Effect>(@"Shaders\Shields\reflect");
        }

        public override string ToString()
        {
            return "Reflect 3";
        }

        public override float GetAbsorbFactor()
        {
            return 0.5f;
        }
    }
}
