#region usings
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
#endregion

namespace Scorched.World
{
    using static global::Scorched.Scorched;
    public static class Terraformer
    {
        public static bool ShouldUpdateShadowMap = false;
        private static float baseHeight = 20;
        private static Thread terraformThread;
        public static void Terraform()
        {
            // A build still running is waited for first, so two threads never write the terrain at
            // once.
            AbortThread();
            terraformThread = new Thread(TerraformThreadMethod);
            terraformThread.Start();
        }
        public static void AbortThread()
        {
            if (terraformThread != null &&
                terraformThread.IsAlive)
            {
                terraformThread.Join();
            }
        }
        public static void TerraformThreadMethod()
        {
            TerraformerSettings settings = GameInfo.TerraformerSettings;
            Terrain.Setup(GraphicsManager.GraphicsDevice, ContentManager, Conf.Configuration.WorldSize);
            for (int i = 0; i < settings.NumberOfHills; i++)
            {
                int x = settings.Random.Next(0, Terrain.HeightMapSize);
                int y = settings.Random.Next(0, Terrain.HeightMapSize);
                // Random.Next excludes the upper bound, so MaxRadius and MaxHeight are never drawn
                // themselves.
                int hillRadius = settings.Random.Next(settings.MinRadius, settings.MaxRadius);
                int hillHeight = settings.Random.Next(settings.MinHeight, settings.MaxHeight);
                double steepness = settings.MinSteepness + settings.Random.NextDouble() * (settings.MaxSteepness - settings.MinSteepness);
                double pointyness = settings.MinPointyness + settings.Random.NextDouble() * (settings.MaxPointyness - settings.MinPointyness);
                CreateHill(false, x, y, hillRadius, hillHeight, settings.MaxHeight, steepness, pointyness, Terrain.ColorNormal);
            }
            for (int i = 0; i < settings.DissortNumberOfHills; i++)
            {
                int x = settings.Random.Next(0, Terrain.HeightMapSize);
                int y = settings.Random.Next(0, Terrain.HeightMapSize);
                int hillRadius = settings.Random.Next(settings.DissortMinRadius, settings.DissortMaxRadius);
                int hillHeight = settings.Random.Next(settings.DissortMinHeight, settings.DissortMaxHeight);
                double steepness = settings.DissortMinSteepness + settings.Random.NextDouble() * (settings.DissortMaxSteepness - settings.DissortMinSteepness);
                double pointyness = settings.DissortMinPointyness + settings.Random.NextDouble() * (settings.DissortMaxPointyness - settings.DissortMinPointyness);
                CreateHill(true, x, y, hillRadius, hillHeight, settings.DissortMaxHeight, steepness, pointyness, Terrain.ColorNormal);
            }
            // Edges are fixed before normals are rebuilt, so the lighting sees the final heights.
            Terrain.Anchor();
            Terrain.UpdateNormals(0, Terrain.HeightMapSize, 0, Terrain.HeightMapSize);
            // This flag is the only signal that the terrain is finished; it is set after all
            // heights and normals are written.
            ShouldUpdateShadowMap = true;
        }
        
        /*
         * isAdditive		- adds the hill on top of the existing height
         * xPos				- the position of the hill in the x axis
         * zPos				- the position of the hill in the z axis
         * hillRadius		- the radius of the hill
         * hillHeight		- the height of the hill, at most its radius
         * hillMaxHeight	- the max height in the map
         * steepness		- the steepness of the hill
         * pointyness		- the base of the curve's power
         * color			- the color of the raised vertices
         */
        private static void CreateHill(bool isAdditive, int xPos, int zPos, int hillRadius, int hillHeight, int hillMaxHeight, double steepness, double pointyness, Color color)
        {
            // Capping the height at the radius keeps lengthRatio at 1 or above, so a hill never
            // rises past hillMaxHeight.
            if (hillHeight > hillRadius)
            {
                hillHeight = hillRadius;
            }
            int xStart = xPos - hillRadius;//left edge
            int xEnd = xPos + hillRadius;//right edge
            int zStart = zPos - hillRadius;//top edge
            int zEnd = zPos + hillRadius;//bottom edge
            // Clamping the box to the map lets hills near the border be cut off instead of
            // indexing outside the map. The end bounds are exclusive.
            if (xStart < 0) xStart = 0;
            if (xEnd > Terrain.HeightMapSize) xEnd = Terrain.HeightMapSize;
            if (zStart < 0) zStart = 0;
            if (zEnd > Terrain.HeightMapSize) zEnd = Terrain.HeightMapSize;
            for (int x = xStart; x < xEnd; x++)
            {
                for (int z = zStart; z < zEnd; z++)
                {
                    int xx = xPos - x;
                    int zz = zPos - z;
                    double d = Math.Sqrt(xx * xx + zz * zz);
                    // Only cells inside the circle are touched; the corners of the bounding box
                    // are skipped.
                    if (d <= hillRadius)
                    {
                        double foot = d / hillRadius;
                        // Dividing by this ratio is what turns hillHeight into a share of
                        // hillMaxHeight. For example, radius 40 and height 10 gives a ratio of 4,
                        // so the hill peaks near a quarter of the max.
                        double lengthRatio = (((double)hillRadius) / ((double)hillHeight));
                        float height = (float)(CurveFunction(foot, pointyness, steepness, lengthRatio) * hillMaxHeight);
                        if (isAdditive)
                            Terrain.UpdateDirtVertx(z, x, height + Terrain.GetHeight(-1 * z, x), color);
                        else
                            if (Terrain.GetHeight(-1 * z, x) < (height + baseHeight))
                                Terrain.UpdateDirtVertx(z, x, height + baseHeight, color);
                    }
                }
            }
        }
        /// <summary>
        /// Logistic curve in x, divided by c. With 0 &lt; a &lt; 1 (pointyness) and b &gt; 0 it
        /// falls as x goes from 0 to 1. Any a and b give 0.5 / c at x = 0.5. At x = 0 it is near
        /// 1 / c, so the peak tops out at about hillMaxHeight * hillHeight / hillRadius.
        /// </summary>
        private static double CurveFunction(double x, double a, double b, double c)
        {
            return (1 / (1 + Math.Pow(a, (-1 * b * (x - 0.5)))) / c);
        }
    }
}
