// Type: Scorched.Shields.Magnetic2
using Microsoft.Xna.Framework.Graphics;
using Scorched;
using Scorched.Actors;
using Scorched.Conf;
using System;

namespace Scorched.Shields
{
    public class Magnetic2 : Magnetic1
    {       
        /// <summary>
        /// A stronger Magnetic1: fully opaque, using the magnetic shader, at speed 31 per second.
        /// </summary>
        public Magnetic2(Tank owner) : base (owner)
        {
            MaxAlpha = 1;
            ShieldEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Shields\\magnetic");
            MagneticSpeedPerSecond = 31;
        }

        public override string ToString()
        {
            return "Magnetic 2";
        }
         /// <summary>
         /// Reports an absorb factor of 0.75.
         /// </summary>
         public override float GetAbsorbFactor()
        {
            return 0.75f;
        }
    }
}
