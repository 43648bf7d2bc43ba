/*
 * Defines a small, quick explosion for a shot type. The explosion grows from radius 1 to 8 in 200
 * ms, has no hold at full size and shrinks over 100 ms. It uses red colours, a fading orange
 * light, 10 damage and a dirt removal factor of 0.8. The Shot base class does all simulation,
 * drawing and terrain work using these values. Serialize adds nothing beyond the base properties,
 * so the string constructor rebuilds the same state.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Scorched.Utils;
using Scorched.World;

using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class Minigun : Shot 
    {

        public static TimeSpan MinigunDelay = TimeSpan.FromMilliseconds(450);
        public static int Shots = 8;

        public Minigun(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed) {
        }
        public Minigun(string serialized)
            : base(serialized) {
        }

        public override string Serialize() {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime {
            get { return new TimeSpan(0, 0, 0, 0, 200); }
        }

        protected override TimeSpan ExplodeClimaxTime {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime {
            get { return new TimeSpan(0, 0, 0, 0, 100); }
        }

        protected override float ExplosionInitialRadius {
            get { return 1.0f; }
        }

        protected override float ExplosionMaximumRadius {
            get { return 8.0f; }
        }

        protected override Color ExplosionColor1 {
            get {
                return new Color(240, 0, 0, 250);
            }
        }

        protected override Color ExplosionColor2 {
            get {
                return new Color(96, 0, 0, 250);
            }
        }

        public override Color ExplosionLightColor {
            get { return new Color(255, 100, 0, 250); }
        }

        public override int ExplosionLightIntensity {
            // The cast truncates, so the light steps down in whole units: a fade factor of 0.5
            // gives 2, and any factor below 0.2 gives 0.
            get { return (int)(5 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor {
            get { return 0.8f; }
        }

        public override string ToString() {
            return "Minigun";
        }

        public override int Damage {
            get { return 10; }
        }
    }
}
