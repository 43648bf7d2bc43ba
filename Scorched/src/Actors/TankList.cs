/*
 * Holds static lists of tanks, mines and tracers that other code shares. Setup clears only the
 * tank list and refills it with four tanks, ids 0 to 3, leaving mines and tracers as they were.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Scorched.Actors
{
    public static class TankList
    {
        public static List<Tank> Tanks = new List<Tank>();
        public static List<Mine> Mines = new List<Mine>();
        public static List<Tracer> Tracers = new List<Tracer>();

        public static void Setup()
        {
            Tanks.Clear();
            Tanks.Add(new Tank { Id = 0 });
            Tanks.Add(new Tank { Id = 1 });
            Tanks.Add(new Tank { Id = 2 });
            Tanks.Add(new Tank { Id = 3 });
        }
    }
}
