/*
 * Draws a textured sphere with a single planet shader. The constructor fixes position, rotation,
 * scale and a light position, then loads the model, shader and seven textures and uploads the
 * parameters that stay fixed. Each frame, Update pushes the world transform, combined transform,
 * camera position and elapsed time to the shader, and Draw puts that shader on every mesh part and
 * draws. Setup restarts the animation clock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scorched.Planet
{
    using static global::Scorched.Scorched;
    public class Planet
    {
        private Model Mesh;
        private Effect effect;
        private Texture2D colorMapTexture;
        private Texture2D bumpMapTexture;
        private Texture2D glowMapTexture;
        private Texture2D reflectionMapTexture;
        private Texture2D cloudMapTexture;
        private Texture2D waterMapTexture;
        private Texture2D atmosMapTexture;
        private float lightness;
        private TimeSpan time;

        public Vector3 Position;
        public float ScaleXZ;
        public float ScaleY;
        public Quaternion Rotation;

        /// <summary>
        /// The setter writes straight into the shader, so it needs LoadContent to have run first.
        /// </summary>
        public float Lightness
        {
            get
            {
                return lightness;
            }
            set
            {
                lightness = value;
                effect.Parameters["lightness"].SetValue(lightness);
            }
        }

        public Vector3 LightPosition;
        public Color AmbientColor = Color.Black;
        public float AmbientIntensity = 0.05f;
        public float cloudSpeed = 0.0025f;
        public float cloudHeight = 0.005f;
        public float cloudShadowIntensity = 0.5f;

        public Planet()
        {
            // The constructor sets the backing field rather than the property because the effect
            // is not loaded yet.
            lightness = 1f;
            Position = new Vector3(0, 0, -50);
            Rotation = new Quaternion(0, 0, 0, 1);
            SetScale();
            DateTime now = DateTime.Now;
            // The angle turns once for every 24 hours of DateTime ticks, offset by a quarter turn.
            // The light then sits on a circle of radius 1000 at height 250.
            float position = -MathHelper.PiOver2 + MathHelper.TwoPi * now.Ticks / TimeSpan.FromHours(24).Ticks;
            LightPosition = new Vector3((float)Math.Cos(position) * 1000, 250, (float)Math.Sin(position) * 1000);
            // This must come after LightPosition and Position are set, because the light direction
            // is computed from them only here.
            LoadContent();
        }

        public void Setup()
        {
            time = new TimeSpan();
        }

        protected void LoadContent()
        {
            Mesh = ContentManager.Load<Model>("Models/Planet/sphere");
            effect = ContentManager.Load<Effect>("Shaders/Planet/PlanetShader");
            colorMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_Diffuse");
            bumpMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_NormalMap");
            glowMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_Night");
            reflectionMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_ReflectionMask");
            cloudMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_Cloud");
            waterMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\WaterRipples");
            atmosMapTexture = ContentManager.Load<Texture2D>(@"Textures\Planet\Earth_Atmos");
            // LoadContent is the only place that uploads these values. Later changes to
            // LightPosition, AmbientColor, AmbientIntensity or the cloud fields never reach the
            // shader.
            effect.Parameters["lightness"].SetValue(Lightness);
            effect.Parameters["LightDirection"].SetValue(LightPosition - Position);
            effect.Parameters["AmbientColor"].SetValue(AmbientColor.ToVector4());
            effect.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
            effect.Parameters["ColorMap"].SetValue(colorMapTexture);
            effect.Parameters["BumpMap"].SetValue(bumpMapTexture);
            effect.Parameters["GlowMap"].SetValue(glowMapTexture);
            effect.Parameters["ReflectionMap"].SetValue(reflectionMapTexture);
            effect.Parameters["CloudMap"].SetValue(cloudMapTexture);
            effect.Parameters["WaveMap"].SetValue(waterMapTexture);
            effect.Parameters["AtmosMap"].SetValue(atmosMapTexture);
            effect.Parameters["cloudSpeed"].SetValue(cloudSpeed);
            effect.Parameters["cloudHeight"].SetValue(cloudHeight);
            effect.Parameters["cloudShadowIntensity"].SetValue(cloudShadowIntensity);
        }

        /// <summary>
        /// Call this again after a resolution change, since it reads the current screen size.
        /// </summary>
        public void SetScale()
        {
            ScaleY = 7 * 3;
            // The projection always uses a 4:3 aspect, so the horizontal scale is corrected for
            // the real screen shape. At 1024x768 the aspect is 4/3 and ScaleXZ = 21. At 1920x1080,
            // ScaleXZ = 21 × 1.333 / 1.778 ≈ 15.75.
            ScaleXZ = ScaleY * (4 / 3f) / (Conf.Configuration.ScreenWidth / (float)Conf.Configuration.ScreenHeight);
        }

        public void Update(GameTime gameTime)
        {
            time = time + gameTime.ElapsedGameTime;
            Vector3 cameraPosition = new Vector3(0, 0, 0);
            Quaternion cameraRotation = new Quaternion(0, 0, 0, 1);
            Matrix view = Matrix.CreateLookAt(cameraPosition,
                cameraPosition + Vector3.Transform(Vector3.Forward,
                Matrix.CreateFromQuaternion(cameraRotation)), Vector3.Up);
            view = Matrix.Invert(Matrix.CreateFromQuaternion(cameraRotation) * Matrix.CreateTranslation(cameraPosition));
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60.0f), 4.0f / 3.0f, 0.5f, 2000f);
            // The order is scale, then rotate, then translate, so the planet is scaled along its
            // own axes before being placed at Position.
            Matrix world = Matrix.CreateScale(ScaleXZ, ScaleY, ScaleXZ) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);
            Matrix worldViewProjection = world * view * projection;
            effect.Parameters["world"].SetValue(world);
            effect.Parameters["wvp"].SetValue(worldViewProjection);
            effect.Parameters["CameraPosition"].SetValue(cameraPosition);
            // The shader clock runs at three times game time.
            effect.Parameters["time"].SetValue((float)time.TotalSeconds * 3);
        }

        public void Draw()
        {
            for (int techniqueIndex = 0; techniqueIndex < effect.CurrentTechnique.Passes.Count; techniqueIndex++)
            {
                for (int meshIndex = 0; meshIndex < Mesh.Meshes.Count; meshIndex++)
                {
                    ModelMesh mesh = Mesh.Meshes[meshIndex];
                    for (int index = 0; index < mesh.MeshParts.Count; index++)
                    {
                        // This replaces whatever effect the model was loaded with, so the planet
                        // shader's parameters apply when the mesh draws.
                        mesh.MeshParts[index].Effect = effect;
                    }
                    mesh.Draw();
                }
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            // The axis is first carried into the planet's current orientation, which makes it a
            // local axis.
            axis = Vector3.Transform(axis, Matrix.CreateFromQuaternion(Rotation));
            // The result is normalized so that rounding error from repeated rotations does not
            // build up.
            Rotation = Quaternion.Normalize(Quaternion.CreateFromAxisAngle(axis, angle) * Rotation);
        }
    }
}
