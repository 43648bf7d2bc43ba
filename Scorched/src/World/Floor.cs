/*
 * Draws one large flat quad at y = -0.1 with a floor shader. Setup must run before Draw: it keeps
 * the graphics device, loads the base and detail textures and the shader, sets the parameters that
 * never change, and builds the quad. Each Draw then refreshes the camera matrices and lightness,
 * applies the first pass and draws the quad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Cam = Scorched.Cam;

namespace Scorched.World
{
    public static class Floor
    {
        private static GraphicsDevice device;
        private static Effect effect;
        private static VertexDeclaration vertexDeclaration;

        private static VertexPositionColor[] vertices;
        private static int worldSize;

        public static void Setup(GraphicsDevice device, Microsoft.Xna.Framework.Content.ContentManager content, int worldSize)
        {
            Floor.device = device;
            Floor.worldSize = worldSize;

            Texture2D textureBase = content.Load <Texture2D>("Textures\\\\floorBase0");
            Texture2D textureDetail = content.Load <Texture2D>("Textures\\\\floorDetail0");

            effect = content.Load <Effect>("Shaders\\Terrain\\Floor");
            // worldSize goes only to the shader; the quad's own size below is fixed at ±1800.
            effect.Parameters["worldSize"].SetValue((float) worldSize);
            effect.Parameters["textureScaleBase0"].SetValue(1f);
            effect.Parameters["textureScaleDetail0"].SetValue(100f);
            effect.Parameters["TextureBase0"].SetValue(textureBase);
            effect.Parameters["TextureDetail0"].SetValue(textureDetail);

            LoadFloor();
        }

        private static void LoadFloor()
        {
            // Four corners at y = -0.1 spanning -1800 to 1800 in X and Z, ordered so that a
            // triangle strip covers the square with two triangles.
            vertices = new VertexPositionColor[4];
            vertices[0] = new VertexPositionColor(new Vector3(-1800, -0.1f, 1800), Color.CornflowerBlue);
            vertices[1] = new VertexPositionColor(new Vector3(-1800, -0.1f, -1800), Color.CornflowerBlue);
            vertices[2] = new VertexPositionColor(new Vector3(1800, -0.1f, 1800), Color.CornflowerBlue);
            vertices[3] = new VertexPositionColor(new Vector3(1800, -0.1f, -1800), Color.CornflowerBlue);
        }

        /// <summary>
        /// Runs on every draw, so the shader always gets the current camera matrices and
        /// Weather.Lightness.
        /// </summary>
        public static void SetShaderParameters(float fadeLightness)
        {
            effect.Parameters["world"].SetValue(Matrix.Identity);
            effect.Parameters["view"].SetValue(Cam.Camera.ViewMatrix);
            effect.Parameters["proj"].SetValue(Cam.Camera.ProjectionMatrix);
            effect.Parameters["lightness"].SetValue(Weather.Lightness);
            effect.Parameters["fadeLightness"].SetValue(fadeLightness);
        }

        public static void Draw(float fadeLightness)
        {
            SetShaderParameters(fadeLightness);
            effect.CurrentTechnique.Passes[0].Apply();
            // The primitive count is vertices.Length - 2, which is 2 for this 4-vertex strip.
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, vertices.Length - 2);
        }
    }
}
