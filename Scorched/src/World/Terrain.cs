/*
 * Holds the single terrain as static state: the height map, the terrain and shadow-map shaders,
 * and GPU vertex buffers built from the map. Setup must run first. UpdateDirtVertx edits the map.
 * UpdateNormals also calls UpdateBuffers, which wakes a worker thread that builds triangle
 * stripes. The next Draw takes those stripes, uploads them into whichever of two buffer sets is
 * not being drawn, and switches to it. The height, normal and colour lookups negate z before
 * indexing the map.
 */
#region Directives
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System.Threading;
using Scorched.Cam;
using Scorched.Shots.Common;
#endregion

namespace Scorched.World
{
    using static global::Scorched.Scorched;
    public static class Terrain
    {
        #region Fields
        private static GraphicsDevice device;
        private static Effect terrainEffect;
        private static Effect shadowMapEffect;
        private static int worldSize;
        /// <summary>
        /// Scales map units to world units by worldSize / HeightMapSize; a world size of 1000 with
        /// the 500-wide map gives a scale of 2.
        /// </summary>
        public static Matrix WorldMatrix;

        #region Terrain Buffers
        /// <summary>
        /// vertexBuffer is null until the first upload and after that is one of the two sets below;
        /// FillBuffers writes the other set and then switches. Each array has one buffer per
        /// stripe.
        /// </summary>
        public static DynamicVertexBuffer[] vertexBuffer;
        public static DynamicVertexBuffer[] vertexBufferOne;
        public static DynamicVertexBuffer[] vertexBufferTwo;
        /// <summary>
        /// Set by UpdateBuffers and cleared by the worker before each build, so a request that
        /// arrives during a build makes the worker loop once more.
        /// </summary>
        public static bool BuffersDirty;
        private static Thread updateBufferThread;
        /// <summary>
        /// Stripes that the update thread built and Draw has not yet put into a buffer.
        /// </summary>
        private static VertexPositionNormalColored[][] builtStripes;
        #endregion

        public static HeightMap HeightMap;
        /// <summary>
        /// The map's resolution; WorldMatrix divides by it, so changing it changes both map detail
        /// and the world scale.
        /// </summary>
        public static int HeightMapSize = 500;

        // Colors on heightmap
        public static Color ColorNormal = new Color(0, 0, 0, 0);
        /// <summary>
        /// Each material colour sets exactly one channel to 255: dirt red, lava green, plastic blue
        /// and molten lava alpha; ColorNormal has every channel at zero.
        /// </summary>
        public static Color ColorDirt = new Color(255, 0, 0, 0);
        public static Color ColorLava = new Color(0, 255, 0, 0);
        public static Color ColorPlastic = new Color(0, 0, 255, 0);
        public static Color ColorMoltenLava = new Color(0, 0, 0, 255);
        #endregion

        #region Getter / Setter for static aim parameters
        /// <summary>
        /// These aim values are copied into the terrain shader on every call to
        /// SetShaderParameters.
        /// </summary>
        public static bool AimVisible {get;set;}
        public static Vector3 AimDirectionVector {get;set;}
        public static Vector3 AimRandomPointOnLine { get;set;}
        #endregion

        #region SetUp
        /// <summary>
        /// Initialisiert die für das Spieldfeld notwendigen Variablen
        /// </summary>
        public static void Setup(GraphicsDevice device, ContentManager content, int worldSize)
        {
           #region Defaults
            Terrain.device = device;
            Terrain.worldSize = worldSize;

            // Die Grafik kann auf eine gewünschte Spielfeldgröße skaliert werden.
            WorldMatrix = Matrix.CreateScale((float)worldSize / HeightMapSize);

            // Load Textures and Effects
            HeightMap = new HeightMap(HeightMapSize, true);
            #endregion

            #region Textures
            Texture2D textureDirt0 = content.Load<Texture2D>("Textures\\\\dirt0");
            Texture2D textureLava0 = content.Load<Texture2D>("Textures\\\\lava0");
            Texture2D textureMoltenLava0 = content.Load<Texture2D>("Textures\\\\moltenlava0");
            Texture2D textureNormal0 = content.Load<Texture2D>("Textures\\\\normal0");
            Texture2D texturePlastic0 = content.Load<Texture2D>("Textures\\\\plastic0");
            #endregion

            #region Setup shader
            terrainEffect = content.Load<Effect>("Shaders\\Terrain\\Terrain");
            terrainEffect.Parameters["worldSize"].SetValue((float)worldSize);
            terrainEffect.Parameters["textureScaleDirt0"].SetValue(25.0f);
            terrainEffect.Parameters["textureScaleLava0"].SetValue(50.0f);
            terrainEffect.Parameters["textureScaleMoltenLava0"].SetValue(50.0f);
            terrainEffect.Parameters["textureScaleNormal0"].SetValue(2.0f);
            terrainEffect.Parameters["textureScalePlastic0"].SetValue(50.0f);
            terrainEffect.Parameters["TextureDirt0"].SetValue(textureDirt0);
            terrainEffect.Parameters["TextureLava0"].SetValue(textureLava0);
            terrainEffect.Parameters["TextureMoltenLava0"].SetValue(textureMoltenLava0);
            terrainEffect.Parameters["TextureNormal0"].SetValue(textureNormal0);
            terrainEffect.Parameters["TexturePlastic0"].SetValue(texturePlastic0);
            terrainEffect.Parameters["lavaMagnitude"].SetValue(0.0125f);
            terrainEffect.Parameters["lavaWavesX"].SetValue(3);
            terrainEffect.Parameters["lavaWavesY"].SetValue(3);

            shadowMapEffect = content.Load<Effect>("Shaders\\Terrain\\ShadowMap");
            #endregion

            #region Thread
            // Created but not started here; UpdateBuffers starts it the first time it is needed. A
            // background thread, so a rebuild cannot keep the process alive after the game ends.
            updateBufferThread = new Thread(UpdateBufferThreadMethod) { IsBackground = true };
            #endregion
        }

        /// <summary>
        /// Set the shadow map
        /// </summary>
        public static void SetShadowMap(Texture shadowMap)
        {
            // Needs terrainEffect, so Setup must run first.
            terrainEffect.Parameters["TextureShadow0"].SetValue(shadowMap);
        }
        #endregion

        #region Shader Settings
        public static void SetShaderParameters(float fadeLightness)
        {
            double cycleRadians;
            // cycleRadians runs from 0 to π during even wall-clock seconds and from π to 2π during
            // odd ones, one full cycle every two seconds; at second 7, millisecond 500 it is 1.5π.
            if (DateTime.Now.Second % 2 == 0) cycleRadians = MathHelper.Pi * DateTime.Now.Millisecond / 1000;
            else cycleRadians = MathHelper.Pi + MathHelper.Pi * DateTime.Now.Millisecond / 1000;

            terrainEffect.Parameters["world"].SetValue(WorldMatrix);
            // Normals are transformed by the inverse transpose of the world matrix, which keeps
            // them perpendicular to the surface under scaling.
            terrainEffect.Parameters["worldInverseTranspose"].SetValue(Matrix.Invert(Matrix.Transpose(WorldMatrix)));
            terrainEffect.Parameters["sunPosition"].SetValue(Weather.SunPosition);
            terrainEffect.Parameters["sunLightColor"].SetValue(new Vector4(Weather.SunLightColor, 1.0f));
            terrainEffect.Parameters["sunWorldViewProj"].SetValue(ShadowMap.SunWorldViewProj);
            terrainEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            terrainEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrixTerrain);
            terrainEffect.Parameters["cycleRadians"].SetValue((float)cycleRadians);
            terrainEffect.Parameters["dynLightsPos"].SetValue(ShotHandler.GetExplosionsPosition());
            terrainEffect.Parameters["dynLightsRadius"].SetValue(ShotHandler.GetExplosionsRadius());
            terrainEffect.Parameters["dynLightsColors"].SetValue(ShotHandler.GetExplosionLightColor());
            terrainEffect.Parameters["dynLightsIntensity"].SetValue(ShotHandler.GetExplosionLightIntensity());
            terrainEffect.Parameters["aimVisible"].SetValue(Terrain.AimVisible);
            terrainEffect.Parameters["aimDirectionVector"].SetValue(Terrain.AimDirectionVector);
            terrainEffect.Parameters["aimRandomPointOnLine"].SetValue(Terrain.AimRandomPointOnLine);
            terrainEffect.Parameters["aimThickness"].SetValue(Conf.Configuration.AimThickness);
            // Without a player tank the shader gets the origin.
            terrainEffect.Parameters["myTankPos"].SetValue(Player.Tank != null ? Player.Tank.PositionNegZ : Vector3.Zero);
            terrainEffect.Parameters["fadeLightness"].SetValue(fadeLightness);
        }
        #endregion

        #region Draw
        public static void Draw(float fadeLightness)
        {
            // Uploading first means stripes the worker finished since the last frame show in this
            // frame; until the first upload vertexBuffer is null and nothing is drawn.
            FillBuffers();
            if (vertexBuffer == null) return;

            SetShaderParameters(fadeLightness);
            terrainEffect.CurrentTechnique.Passes[0].Apply();
            
            // Ein VertexBuffer ist auf 8140 Vertices beschränkt, deshalb soviele VertexBuffer
            // wie nötig erzeugen und hier abarbeiten.
            for (int i = 0; i < vertexBuffer.Length; i++)
            {
                // A slot stays null when its stripe had two or fewer vertices and never got a
                // buffer.
                if (vertexBuffer[i] != null)
                {
                    device.SetVertexBuffer(vertexBuffer[i]);
                    // A strip of n vertices forms n − 2 triangles; 1000 vertices draw 998.
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vertexBuffer[i].VertexCount - 2);
                }
            }
        }

        #region DrawShadowMap
        public static void DrawShadowMap()
        {
            shadowMapEffect.Parameters["sunWorldViewProj"].SetValue(ShadowMap.SunWorldViewProj);
            
            // The shadow pass builds fresh stripes from the height map on every call and draws
            // them directly, not through the GPU buffers. Stripes with fewer than three vertices
            // form no triangle and are skipped.
            VertexPositionNormalColored[][] heightStripes = HeightMap.GetAsStripes();
            shadowMapEffect.CurrentTechnique.Passes[0].Apply();
            for (int i = 0; i < heightStripes.Length; i++)
            {
                if (heightStripes[i] != null && heightStripes[i].Length - 2 >= 1)
                {
                    device.DrawUserPrimitives<VertexPositionNormalColored>(PrimitiveType.TriangleStrip, heightStripes[i], 0, heightStripes[i].Length - 2);
                }
            }
        }
        #endregion

        public static void Anchor()
        {
            HeightMap.Anchor();
        }

        #region Update the Buffers
        /// <summary>
        /// Gibt eine Anfrage an den Updatethread. Dieser baut die Streifen, mit denen Draw das
        /// Buffer, welches gerade nicht im Einsatz ist, füllt.
        /// </summary>
        public static void UpdateBuffers()
        {
            BuffersDirty = true;
            // An unstarted worker is started. A stopped one is replaced, because a finished Thread
            // cannot be started again. A running worker is left alone and relies on its loop
            // checking BuffersDirty again.
            if (updateBufferThread.ThreadState.HasFlag(ThreadState.Unstarted)) updateBufferThread.Start();
            else if (updateBufferThread.ThreadState.HasFlag(ThreadState.Stopped))
            {
                updateBufferThread = new Thread(UpdateBufferThreadMethod) { IsBackground = true };
                updateBufferThread.Start();
            }
        }
        private static void UpdateBufferThreadMethod()
        {
            while (BuffersDirty)
            {
                // The flag is cleared before the build, so a request made during the build sets it
                // again and the loop runs once more.
                BuffersDirty = false;
                // MonoGame's OpenGL device runs a buffer upload from another thread on the game
                // thread, one a frame; so this thread builds the stripes and Draw uploads them.
                builtStripes = HeightMap.GetAsStripes();
            }
        }
        private static void FillBuffers()
        {
            // Interlocked.Exchange takes the stripes and leaves null in a single atomic step, so
            // each built set is uploaded only once; a set the worker writes afterwards waits for
            // the next frame.
            VertexPositionNormalColored[][] heightStripes = Interlocked.Exchange(ref builtStripes, null);
            if (heightStripes != null)
            {
                // Before the first upload vertexBuffer and vertexBufferOne are both null and
                // therefore equal, so the first upload goes into set two.
                if (vertexBuffer == vertexBufferOne)
                {
                    // The slot array gets as many entries as this stripe set has stripes; each
                    // buffer is created once, sized to its stripe's vertex count at that time.
                    if (vertexBufferTwo == null) vertexBufferTwo = new DynamicVertexBuffer[heightStripes.Length];

                    for (int i = 0; i < heightStripes.Length; i++)
                    {
                        if (heightStripes[i] != null && heightStripes[i].Length > 2)
                        {
                            if (vertexBufferTwo[i] == null) vertexBufferTwo[i] = new DynamicVertexBuffer(device, VertexPositionNormalColored.VertexDeclaration, heightStripes[i].Length, BufferUsage.WriteOnly);
                            try
                            {
                                // Exceptions from SetData are swallowed, so a failed upload leaves
                                // that buffer's previous contents and drawing continues.
                                vertexBufferTwo[i].SetData(heightStripes[i]);
                            }
                            catch (Exception) { }
                        }
                    }

                    vertexBuffer = vertexBufferTwo;
                }
                else
                {
                    if (vertexBufferOne == null) vertexBufferOne = new DynamicVertexBuffer[heightStripes.Length];

                    for (int i = 0; i < heightStripes.Length; i++)
                    {
                        if (heightStripes[i] != null && heightStripes[i].Length > 2)
                        {
                            if (vertexBufferOne[i] == null) vertexBufferOne[i] = new DynamicVertexBuffer(device, VertexPositionNormalColored.VertexDeclaration, heightStripes[i].Length, BufferUsage.WriteOnly);
                            try
                            {
                                vertexBufferOne[i].SetData(heightStripes[i]);
                            }
                            catch (Exception) { }
                        }
                    }
                    vertexBuffer = vertexBufferOne;
                }
            }
        }
        #endregion
        #endregion


        #region Utilities
        /// <summary>
        /// Gibt die Höhe des Geländes anhand von Float-Werten an.
        /// </summary>
        public static float GetHeight(float z, float x)
        {
            // A point with integer coordinates on both axes reads the map directly. Any other
            // point is interpolated on one of the two triangles of its cell, which the diagonal
            // from (x1, z1) to (x2, z2) divides. Example: with offsets x 0.7 and z 0.2, the first
            // branch applies. If the heights at p1, p2 and p3 are 0, 4 and 6, the result is 0 + (6
            // − 4)·0.2 + (4 − 0)·0.7 = 3.2.
            z *= -1;
            if (z == Math.Floor(z + 0.00001) && x == Math.Floor(x + 0.00001)) return HeightMap.GetHeight((int)z, (int)x);
            else
            {
                int z1 = (int)z;
                int z2 = z1 + 1;
                int x1 = (int)x;
                int x2 = x1 + 1;

                Vector3 p1 = new Vector3(x1, HeightMap.GetHeight(z1, x1), z1);
                Vector3 p3 = new Vector3(x2, HeightMap.GetHeight(z2, x2), z2);

                if (x - p1.X >= z - p1.Z)
                {
                    Vector3 p2 = new Vector3(x2, HeightMap.GetHeight(z1, x2), z1);
                    return p1.Y + (p3.Y - p2.Y) * (z - p1.Z) / (p3.Z - p2.Z) + (p2.Y - p1.Y) * (x - p1.X) / (p2.X - p1.X);
                }
                else
                {
                    Vector3 p2 = new Vector3(x1, HeightMap.GetHeight(z2, x1), z2);
                    return p1.Y + (p3.Y - p2.Y) * (x - p1.X) / (p3.X - p2.X) + (p2.Y - p1.Y) * (z - p1.Z) / (p2.Z - p1.Z);
                }
            }
        }

        /// <summary>
        /// Gibt die Normale an einem Higtmap-X,Z-Koordinatenpaar zurück
        /// </summary>
        public static Vector3 GetNormal(float z, float x)
        {
            // Integer points read the stored normal. For any other point the cell's corner points
            // are built with world Z (−z). The third corner is (x1, z2) when the point is at least
            // as close to (x1, z1) as to (x2, z2), and (x2, z1) otherwise. The normal is the
            // normalised cross product of the two triangle edges.
            z *= -1;
            if (z == Math.Floor(z + 0.00001) && x == Math.Floor(x + 0.00001)) return HeightMap.GetNormal((int)z, (int)x);
            else
            {
                int z1 = (int)z;
                int z2 = z1 + 1;
                int x1 = (int)x;
                int x2 = x1 + 1;

                Vector3 p1 = new Vector3(x1, HeightMap.GetHeight(z1, x1), -z1);
                Vector3 p3 = new Vector3(x2, HeightMap.GetHeight(z2, x2), -z2);

                Vector3 p2;
                double a = Math.Sqrt((x - x1) * (x - x1) + (z1 - z) * (z1 - z)); // Kante A
                double b = Math.Sqrt((x2 - x) * (x2 - x) + (z - z2) * (z - z2)); // Kante C

                if (a <= b) p2 = new Vector3(x1, HeightMap.GetHeight(z2, x1), -z2);
                else p2 = new Vector3(x2, HeightMap.GetHeight(z1, x2), -z1);

                Vector3 normal = Vector3.Cross(p3 - p1, p2 - p1);
                // The normal is turned round when it points down, so it always points upward, in
                // world axes like the normals kept in the height map.
                if (normal.Y < 0) normal = -normal;
                return Vector3.Normalize(normal);
            }
        }

        /// <summary>
        /// Gibt die Farbe des Terrains an einem Punkt zurück
        /// </summary>
        public static Color GetColor(int x, int z)
        {
            // The integer overload negates z and passes both coordinates straight to the map.
            z *= -1;
            return HeightMap.GetColor(z, x);
        }

        /// <summary>
        /// Gibt die Farbe des Terrains an einem Punkt zurück
        /// </summary>
        public static Color GetColor(float x, float z)
        {
            z *= -1f;
            int newX;
            // Each coordinate is rounded to the nearest integer, with an exact .5 rounding down: x
            // 3.5 gives 3 and 3.6 gives 4.
            if (x % 1 <= 0.5) newX = (int)x;
            else newX = (int)(x + 1f);

            int newZ;
            if (z % 1 <= 0.5) newZ = (int)z;
            else newZ = (int)(z + 1f);

            return HeightMap.GetColor(newZ, newX);
        }

        /// <summary>
        /// Setzt die Farbe des Terrains an einem Punkt
        /// </summary>
        public static void UpdateDirtVertx(int z, int x, Color color)
        {
            // These overloads pass null for whichever of height or colour is not being set. None
            // of them asks for a buffer rebuild; UpdateNormals does that.
            HeightMap.UpdateVertx(z, x, null, color);
        }

        /// <summary>
        /// Setzt die Höhe des Terrains an einem Punkt
        /// </summary>
        public static void UpdateDirtVertx(int z, int x, float y)
        {
            HeightMap.UpdateVertx(z, x, y, null);
        }

        /// <summary>
        /// Setzt Höhe und Farbe des Terrains an einem Punkt
        /// </summary>
        public static void UpdateDirtVertx(int z, int x, float y, Color color)
        {
            HeightMap.UpdateVertx(z, x, y, color);
        }

        /// <summary>
        /// Berechnet die Normalen für das Terrain neu
        /// </summary>
        public static void UpdateNormals(int hStart, int hEnd, int wStart, int wEnd)
        {
            // Recomputes the normals for the given rectangle, then asks for a rebuild. The change
            // appears once the worker has built new stripes and a later Draw has uploaded them.
            HeightMap.UpdateNormals(hStart, hEnd, wStart, wEnd);
            UpdateBuffers();
        }
        #endregion Utilities
    }
}
