/*
 * Lava shot that solidifies and erupts again several times. Every time the base Lava calls
 * Solidify, the flooded ground is painted with the lava color and ShotsLeft drops by one. While
 * shots remain, the flood restarts from a single grid point at its current position with a full
 * Amount. The count travels through Serialize as a "ShotsLeft:value;" pair after the base and
 * liquid properties, and the string constructor reads it back.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class CrimsonFlood : Lava
    {
        /// <summary>
        /// Remaining eruptions, counting the current one. The flood stops when it reaches 0.
        /// </summary>
        public int ShotsLeft;

        private SoundEffect solidifyExplodeSoundEffect;

        public CrimsonFlood(int shooter, Vector3 position, Vector3 speed, int shotsLeft) : base(shooter, position, speed)
        {
            solidifyExplodeSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\liquid-solidifyexplode");

            ShotsLeft = shotsLeft;
        }

        public CrimsonFlood(string serialized) : base(serialized)
        {
            solidifyExplodeSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\liquid-solidifyexplode");

            // Walks every "name:value" pair and keeps only ShotsLeft. The base constructor reads
            // the remaining pairs.
            string[] pairs = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pair in pairs)
            {
                string propName = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propValue = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (propName == "ShotsLeft")
                {
                    ShotsLeft = int.Parse(propValue);
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            sb.Append(SerializeLiquidBaseProperties());
            // Appended last, after the base and liquid properties, so all three sets share one
            // semicolon-separated string.
            sb.Append(string.Format(@"{0}:{1};", "ShotsLeft", ShotsLeft));

            return sb.ToString();
        }

        public override string ToString()
        {
            return "Crimson Flood";
        }

        protected override bool Solidify()
        {
            // Every cell the flood touched becomes lava-colored terrain before the count changes.
            foreach (AffectedPoint ap in AffectedGround)
            {
                Terrain.UpdateDirtVertx(ap.Z, ap.X, Terrain.ColorLava);
            }

            ShotsLeft--;

            // Rebuilds the terrain buffers once, after all cells are recolored, rather than once
            // per cell.
            Terrain.UpdateBuffers();

            // Return false keeps the flood going. Return true ends it with the plain solidify
            // sound. With ShotsLeft 3, two calls return false and the third returns true.
            if (ShotsLeft > 0)
            {
                AudioPlayer.PlaySound(solidifyExplodeSoundEffect, Position);
                // Drops the position onto the terrain height and resets the flooded area and
                // liquid amount, so the next round starts fresh from here.
                Position.Y = Terrain.GetHeight(Position.Z, Position.X);
                AffectedGround.Clear();
                AffectedGroundHashCodes.Clear();
                AmountLeft = Amount;

                // The grid Z index is the negated world Z. Each index is truncated, then bumped up
                // when the fractional remainder exceeds 0.5. Example: X = 3.7 gives 3, and the
                // remainder 0.7 raises it to 4.
                int z = -1 * (int)Position.Z;
                int x = (int)Position.X;
                if (Position.Z % 1.0f > 0.5)
                {
                    z++;
                }
                if (Position.X % 1.0f > 0.5)
                {
                    x++;
                }
                var point = new AffectedPoint { X = x, Z = z };
                AffectedGround.Add(point);
                // The hash-code set is updated with the list so both stay in step.
                AffectedGroundHashCodes.Add(point.GetHashCode());
                return false;
            }
            else
            {
                AudioPlayer.PlaySound(SolidifySoundEffect, Position);
                return true;
            }
        }
    }
}
