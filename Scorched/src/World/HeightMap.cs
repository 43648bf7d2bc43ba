/*
 * Holds the terrain as horizontal stripes of vertices ready for triangle-strip drawing, and keeps
 * a height, color and normal for each grid point of the map. Row h of the jagged array pairs point
 * (w, h) at even indexes with point (w, h + 1) at odd indexes. Each inner point is therefore
 * stored twice: as the odd element of row h - 1 and as the even element of row h. The getters read
 * whichever copy exists, UpdateVertx writes both, and UpdateNormals rebuilds both normals after
 * heights change. The constructor builds every row at height 20, either as a square or clipped to
 * a circle.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Scorched.World
{
    /// <summary>
    /// The vertex layout is 12 bytes of position, 4 bytes of packed color and 12 bytes of normal,
    /// 28 bytes in all. The field order matches the offsets 0, 12 and 16 in VertexDeclaration.
    /// </summary>
    public struct VertexPositionNormalColored : IVertexType
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;

        public VertexPositionNormalColored(Vector3 position, Color color, Vector3 normal)
        {
            this.Position = position;
            this.Color = color;
            this.Normal = normal;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        public static int SizeInBytes = sizeof(float) * 3 + 4 + sizeof(float) * 3;
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(4 * 3, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(4 * 3 + 4, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
        );
    }

    public class HeightMap
    {
        /// <summary>
        /// GetVertex returns this for indexes outside the array; this class never assigns it.
        /// </summary>
        public static VertexPositionNormalColored OutOfBounds;

        private int size;
        /// <summary>
        /// One stripe per row h, with two elements per column. Rows may differ in length and start
        /// column, and an empty row has length 0.
        /// </summary>
        private VertexPositionNormalColored[][] heightmap;

        public HeightMap(int size, bool isRound)
        {
            this.size = size;

            CreateHeightmap(isRound);
        }

        private void CreateHeightmap(bool isRound)
        {
            heightmap = new VertexPositionNormalColored[size][];

            #region map shape
            for (int h = 0; h < size; ++h)
            {
                // wStart begins above any real column and wEnd below any, so a row with no column
                // inside the circle ends with wEnd < wStart, and CreateStripe makes it empty.
                int wStart = size;
                int wEnd = 0;

                for (int w = 0; w < size; ++w)
                {
                    if (isRound == true)
                    {
                        double horizontalDistance = 0;
                        if (h <= size / 2)
                        {
                            // Both distances are measured from the map center at size / 2.
                            horizontalDistance = size / 2d - h;
                        }
                        else
                        {
                            horizontalDistance = h - size / 2d;
                        }

                        double veriticalDistance = 0;
                        if (w <= size / 2)
                        {
                            veriticalDistance = size / 2d - w;
                        }
                        else
                        {
                            veriticalDistance = w - size / 2d;
                        }

                        double distanceToCenter = Math.Sqrt(horizontalDistance * horizontalDistance + veriticalDistance * veriticalDistance);
                        // Keeps the leftmost and rightmost columns within radius size / 2. With
                        // size 500, row 0 is 250 from the center, so only w = 250 qualifies and
                        // its stripe is empty. Row 250 takes w = 0 to 499, giving 499 column
                        // pairs.
                        if (distanceToCenter <= size / 2f)
                        {
                            if (w < wStart)
                            {
                                wStart = w;
                            }
                            if (w > wEnd)
                            {
                                wEnd = w;
                            }
                        }
                    }
                    else
                    {
                        // A square map gives every row size columns, with x running from 0 to size
                        // - 1.
                        wStart = 0;
                        wEnd = size;
                    }
                }

                // Every row starts flat at height 20.
                CreateStripe(h, wStart, wEnd, 20);
            }
            #endregion
        }

        /// <summary>
        /// Builds (wEnd - wStart) columns, each as an even/odd vertex pair; if wEnd is not above
        /// wStart the row is empty.
        /// </summary>
        private void CreateStripe(int h, int wStart, int wEnd, float y)
        {
            int wsize = Math.Max(0, (wEnd - wStart) * 2);

            heightmap[h] = new VertexPositionNormalColored[wsize];
            for (int w = 0; w < wsize; w += 2)
            {
                // The even element sits at z = -h and the odd one at z = -(h + 1), both at x =
                // wStart + w / 2, so the stripe joins row h to row h + 1. The other methods read
                // the x of a row's first element to find its start column.
                heightmap[h][w] = new VertexPositionNormalColored(new Vector3(wStart + w / 2, y, h * -1), Terrain.ColorNormal, Vector3.Up);
                heightmap[h][w + 1] = new VertexPositionNormalColored(new Vector3(wStart + w / 2, y, (h + 1) * -1), Terrain.ColorNormal, Vector3.Up);
            }
        }

        /// <summary>
        /// Sets every vertex farther than 247.5 from the point (250, -250) in x and z to height
        /// 0.1, with normal (-1, -1, 0) and the normal color. For example, x = 0, z = -250 lies 250
        /// away and is pinned, while the center is not.
        /// </summary>
        public void Anchor()
        {
            for (int h = 0; h < heightmap.Length; h++)
            {
                if (heightmap[h] != null)
                {
                    for (int w = 0; w < heightmap[h].Length; w++)
                    {
                        float differenceW = heightmap[h][w].Position.X - 500/2;
                        float differenceH = heightmap[h][w].Position.Z + 500/2;
                        double distanceToCenter = Math.Sqrt(differenceW * differenceW + differenceH * differenceH);
                        if (distanceToCenter > 247.5)
                        {
                            heightmap[h][w].Position.Y = 0.1f;
                            heightmap[h][w].Normal = new Vector3(-1, -1, 0);
                            heightmap[h][w].Color = Terrain.ColorNormal;
                        }
                    }
                }
            }
        }

        public bool PositionExists(int h, int w)
        {
            // Checks array indexes, not map coordinates; here w indexes the stripe's elements.
            if ((h >= 0 && h < heightmap.Length) && (w >= 0 && w < heightmap[h].Length))
            {
                return true;
            }

            return false;
        }

        public VertexPositionNormalColored GetVertex(int h, int w)
        {
            if (PositionExists(h, w) == true)
            {
                return heightmap[h][w];
            }

            return HeightMap.OutOfBounds;
        }

        public VertexPositionNormalColored[][] GetAsStripes()
        {
            // Returns the live array, so changes made through it alter the map directly.
            return heightmap;
        }

        public void UpdateNormals(int hStart, int hEnd, int wStart, int wEnd)
        {
            // Only the row range is clamped, to 0 through 499. Columns outside a row are skipped
            // by the diff checks below.
            if (hStart < 0)
            {
                hStart = 0;
            }

            if (hEnd >= 500)
            {
                hEnd = 499;
            }

            // foreach vertex
            for (int h = hStart; h <= hEnd; h++)
            {
                for (int w = wStart; w <= wEnd; w++)
                {
                    // check if the upper row contains this vertex (each 2 elements in array is one vertex in map)
                    int upper = -1;
                    // The point's copy in row h - 1 is the odd element at 2 * (w - start) + 1,
                    // where start is that row's first x.
                    if (h > 0 && heightmap[h - 1].Length > 0)
                    {
                        int wUpperStart = (int) heightmap[h - 1][0].Position.X;
                        int diff = w - wUpperStart;
                        if (diff >= 0 && diff * 2 < heightmap[h - 1].Length)
                        {
                            upper = (diff * 2) + 1;
                        }
                    }

                    // check if the lower row contains this vertex (each 2 elements in array is one vertex in map)
                    int lower = -1;
                    // Its copy in row h is the even element at 2 * (w - start).
                    if (h < heightmap.Length && heightmap[h].Length > 0)
                    {
                        int wLowerStart = (int) heightmap[h][0].Position.X;
                        int diff = w - wLowerStart;
                        if (diff >= 0 && diff * 2 < heightmap[h].Length)
                        {
                            lower = diff * 2;
                        }
                    }

                    Vector3 v1 = Vector3.Zero; // old upper left
                    Vector3 v2 = Vector3.Zero; // old upper middle
                    Vector3 v3 = Vector3.Zero; // old upper right
                    Vector3 v4 = Vector3.Zero; // new upper left
                    Vector3 v5 = Vector3.Zero; // new upper middle
                    Vector3 v6 = Vector3.Zero; // new upper right

                    // Each term is the cross product of two edges running from the point to
                    // neighbors in the same stripe, ordered so that on flat ground every term is
                    // (0, 1, 0). For the upper copy, the edges to the previous odd element and to
                    // the even element above give (-1,0,0) × (0,0,1) = (0,1,0). Terms whose
                    // neighbors fall outside the row stay zero.
                    if (upper > -1)
                    {
                        var vertx = heightmap[h - 1][upper].Position;

                        if (PositionExists(h - 1, upper - 2) && PositionExists(h - 1, upper - 1))
                        {
                            v1 = Vector3.Cross(heightmap[h - 1][upper - 2].Position - vertx, heightmap[h - 1][upper - 1].Position - vertx);
                        }
                        if (PositionExists(h - 1, upper - 1) && PositionExists(h - 1, upper + 1))
                        {
                            v2 = Vector3.Cross(heightmap[h - 1][upper - 1].Position - vertx, heightmap[h - 1][upper + 1].Position - vertx);
                        }
                        if (PositionExists(h - 1, upper + 1) && PositionExists(h - 1, upper + 2))
                        {
                            v3 = Vector3.Cross(heightmap[h - 1][upper + 1].Position - vertx, heightmap[h - 1][upper + 2].Position - vertx);
                        }
                    }

                    // The lower stripe reverses the operand order because its neighbors lie on the
                    // other side of the point; this keeps these terms pointing up as well.
                    if (lower > -1)
                    {
                        var vertx = heightmap[h][lower].Position;

                        if (PositionExists(h, lower - 2) && PositionExists(h, lower - 1))
                        {
                            v4 = Vector3.Cross(heightmap[h][lower - 1].Position - vertx, heightmap[h][lower - 2].Position - vertx);
                        }
                        if (PositionExists(h, lower - 1) && PositionExists(h, lower + 1))
                        {
                            v5 = Vector3.Cross(heightmap[h][lower + 1].Position - vertx, heightmap[h][lower - 1].Position - vertx);
                        }
                        if (PositionExists(h, lower + 1) && PositionExists(h, lower + 2))
                        {
                            v6 = Vector3.Cross(heightmap[h][lower + 2].Position - vertx, heightmap[h][lower + 1].Position - vertx);
                        }
                    }

                    // calculate new normal
                    Vector3 rNormal = v1 + v2 + v3 + v4 + v5 + v6;
                    // The sum of up to six terms is normalized, so on flat ground the result is
                    // (0, 1, 0) however many terms exist.
                    rNormal.Normalize();

                    // set normal to vertices
                    if (upper > -1)
                    {
                        // Both copies get the same normal, so the two stripes shade the shared
                        // point alike.
                        heightmap[h - 1][upper].Normal = rNormal;
                    }

                    if (lower > -1)
                    {
                        heightmap[h][lower].Normal = rNormal;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the odd copy from row h - 1 first and falls back to the even copy in row h.
        /// Returns -1 when the point lies in neither row, for example outside a round map.
        /// </summary>
        public float GetHeight(int h, int w)
        {
            if (h > 0 && h <= heightmap.Length && heightmap[h - 1].Length > 0)
            {
                int wUpperStart = (int) heightmap[h - 1][0].Position.X;
                int diff = w - wUpperStart;
                if (diff >= 0 && diff * 2 < heightmap[h - 1].Length)
                {
                    return heightmap[h - 1][diff * 2 + 1].Position.Y;
                }
            }

            if (h >= 0 && h < heightmap.Length && heightmap[h] != null && heightmap[h].Length > 0)
            {
                int wLowerStart = (int) heightmap[h][0].Position.X;
                int diff = w - wLowerStart;
                if (diff >= 0 && diff * 2 < heightmap[h].Length)
                {
                    return heightmap[h][diff * 2].Position.Y;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same lookup order as GetHeight; a point in neither row yields the zero vector.
        /// </summary>
        public Vector3 GetNormal(int h, int w)
        {
            if (h > 0 && heightmap[h - 1].Length > 0)
            {
                int wUpperStart = (int) heightmap[h - 1][0].Position.X;
                int diff = w - wUpperStart;
                if (diff >= 0 && diff * 2 < heightmap[h - 1].Length)
                {
                    return heightmap[h - 1][diff * 2 + 1].Normal;
                }
            }

            if (h < heightmap.Length && heightmap[h].Length > 0)
            {
                int wLowerStart = (int) heightmap[h][0].Position.X;
                int diff = w - wLowerStart;
                if (diff >= 0 && diff * 2 < heightmap[h].Length)
                {
                    return heightmap[h][diff * 2].Normal;
                }
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Uses the same lookup order as GetHeight; a point in neither row yields white.
        /// </summary>
        public Color GetColor(int h, int w)
        {
            if (h > 0 && h <= heightmap.Length && heightmap[h - 1].Length > 0)
            {
                int wUpperStart = (int) heightmap[h - 1][0].Position.X;
                int diff = w - wUpperStart;
                if (diff >= 0 && diff * 2 < heightmap[h - 1].Length)
                {
                    return heightmap[h - 1][diff * 2 + 1].Color;
                }
            }

            if (h >= 0 && h < heightmap.Length && heightmap[h].Length > 0)
            {
                int wLowerStart = (int) heightmap[h][0].Position.X;
                int diff = w - wLowerStart;
                if (diff >= 0 && diff * 2 < heightmap[h].Length)
                {
                    return heightmap[h][diff * 2].Color;
                }
            }

            return Color.White;
        }

        /// <summary>
        /// Sets the height and color of point (w, h) in both stripes that hold it. A null y or
        /// color leaves that part as it is, a negative h or w does nothing, and a point outside a
        /// row's columns is skipped in that row.
        /// </summary>
        public void UpdateVertx(int h, int w, float? y, Color? color)
        {
            if (h < 0 || w < 0)
            {
                return;
            }

            // Negative heights are raised to 0; a null y compares false here and stays null.
            if (y < 0)
            {
                y = 0;
            }

            // h - 1, because every shifted heightmap stripe from the second stripe and later does not have this value anymore
            if (h > 0 && h - 1 < heightmap.Length && heightmap[h - 1].Length > 0)
            {
                int wUpperStart = (int) heightmap[h - 1][0].Position.X;
                int diff = w - wUpperStart;
                if (diff >= 0 && diff * 2 < heightmap[h - 1].Length)
                {
                    // uneven
                    if (y != null)
                    {
                        heightmap[h - 1][diff * 2 + 1].Position.Y = (float) y;
                    }

                    if (color != null)
                    {
                        heightmap[h - 1][diff * 2 + 1].Color = (Color) color;
                    }
                }
            }

            if (h < heightmap.Length && heightmap[h].Length > 0)
            {
                int wLowerStart = (int) heightmap[h][0].Position.X;
                int diff = w - wLowerStart;
                if (diff >= 0 && diff * 2 < heightmap[h].Length)
                {
                    // even
                    if (y != null)
                    {
                        heightmap[h][diff * 2].Position.Y = (float) y;
                    }

                    if (color != null)
                    {
                        heightmap[h][diff * 2].Color = (Color) color;
                    }
                }
            }
        }
    }
}
