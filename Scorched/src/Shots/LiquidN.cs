/*
 * A plastic liquid shot with an amount of 750 and a damage of 40. When it solidifies, it does not
 * paint the solid material; it returns each covered point to the lower of its current and recorded
 * height, in its recorded colour.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Actors;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.Conf;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;
using Scorched.World;

namespace Scorched.Shots
{
    public class LiquidN : LiquidShot
    {
        public LiquidN(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public LiquidN(string serialized)
            : base(serialized)
        {
        }

        /// <summary>
        /// Writes the base properties first and then the liquid ones. LiquidShot's parsing
        /// constructor ignores names it does not know, so both sets read back.
        /// </summary>
        public override String Serialize()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(SerializeBaseProperties());
            builder.Append(SerializeLiquidBaseProperties());

            return builder.ToString();
        }

        public override string ToString()
        {
            return "Liquid N";
        }

        public override int Damage { get { return 40; } }
        public override Color LiquidMaterial { get { return Terrain.ColorPlastic; } }
        public override Color SolidMaterial { get { return Terrain.ColorPlastic; } }
        public override float Amount { get { return 750; } }

        /// <summary>
        /// This fully replaces LiquidShot.Solidify, so neither the solid painting nor the reward
        /// payout runs here, and the sound is played without a null check.
        /// </summary>
        protected override bool Solidify()
        {
            AudioPlayer.PlaySound(SolidifySoundEffect, Position);

            foreach (AffectedPoint affectedPoint in AffectedGround)
            {
                float pointHeight = Terrain.GetHeight(affectedPoint.Z * -1, affectedPoint.X);

                // OriginalY 0 is treated as unrecorded, as on the initial impact point, and the
                // current height is used instead. For example, a point recorded at 5 that the pool
                // raised to 7 drops back to 5.
                if (pointHeight < affectedPoint.OriginalY || affectedPoint.OriginalY == 0)
                {
                    affectedPoint.OriginalY = pointHeight;
                }

                // A point recorded as molten lava is restored as plain lava.
                if (affectedPoint.OriginalColor == Terrain.ColorMoltenLava)
                {
                    affectedPoint.OriginalColor = Terrain.ColorLava;
                }

                Terrain.UpdateDirtVertx(affectedPoint.Z, affectedPoint.X, affectedPoint.OriginalY, affectedPoint.OriginalColor);
            }
            Terrain.UpdateBuffers();
            return true;
        }
    }
}
