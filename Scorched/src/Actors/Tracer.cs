/*
 * Shows a marker model at a fixed position and yaw that grows taller and flickers in brightness
 * for its first two seconds, then stays a steady near-white until eight seconds have passed.
 * Update must run every frame: it adds the frame's elapsed time to timeLived, which alone drives
 * the color, the height and the end of life. Its true result tells the caller the marker has
 * expired. Draw renders whatever state Update left, lit from World.Weather and seen through
 * Cam.Camera.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scorched.Actors
{
    public class Tracer
    {
        private Vector3 position;
        public Vector3 Position
        {
            get { return position; }
        }

        private float rotate;
        /// <summary>
        /// Vertical scale of the model. It is 0 until the first Update, so the model is flat before
        /// then, and it grows up to Conf.Configuration.TracerModelScale.
        /// </summary>
        private float scaleY;

        private Microsoft.Xna.Framework.Graphics.Model modelTracer;
        private Vector3 tracerColor;

        private bool isAnimating = true;

        private TimeSpan growthTime = new TimeSpan(0, 0, 0, 0, 640);
        private TimeSpan flashTime = new TimeSpan(0, 0, 0, 0, 2000);
        private TimeSpan lifeTime = new TimeSpan(0, 0, 0, 0, 8000);
        private TimeSpan timeLived;

        private float scaleXZ = 0.5f;

        public Tracer(Vector3 position, float rotate)
        {
            this.modelTracer = Scorched.ContentManager.Load<Microsoft.Xna.Framework.Graphics.Model>(@"Models\mine");
            this.position = position;
            this.rotate = rotate;
        }

        public bool Update(GameTime gameTime)
        {
            timeLived = timeLived.Add(gameTime.ElapsedGameTime);

            // update animation
            if (isAnimating)
            {
                // The brightness ramps six times over flashTime. At 500 ms the ratio is 1.5, 147 *
                // 1.5 = 220.5, and modulo 147 gives 73.5. The next line maps that to (73.5 + 100)
                // / 255, about 0.68, so the value runs from 100/255 up to just under 247/255.
                float colorf = (147 * (timeLived.Ticks * 6f / flashTime.Ticks)) % 147;
                colorf = (colorf + 100) / 255;
                tracerColor = new Vector3(colorf, colorf, colorf);

                if (scaleY < Conf.Configuration.TracerModelScale)
                {
                    // Growth is linear over growthTime: at 320 ms scaleY is half the configured
                    // scale, and from 640 ms on it is clamped to the full value.
                    scaleY = (Conf.Configuration.TracerModelScale * timeLived.Ticks / growthTime.Ticks);
                    if (scaleY > Conf.Configuration.TracerModelScale)
                    {
                        scaleY = Conf.Configuration.TracerModelScale;
                    }
                }

                // After flashTime the animation stops for good, so neither the flicker nor the
                // growth resumes.
                if (timeLived >= flashTime)
                {
                    isAnimating = false;
                    tracerColor = new Vector3(0.97f, 0.97f, 0.97f);
                }
            }

            // The true result at or after eight seconds is the only expiry signal; Update itself
            // releases nothing.
            if (timeLived >= lifeTime)
            {
                return true;
            }

            return false;
        }

        public void Draw()
        {
            Vector3 lightDir = Vector3.Normalize(World.Weather.SunPosition - new Vector3(position.X, position.Y, position.Z));

            Vector3 modelColor = tracerColor * World.Weather.Lightness;
            modelColor += World.Weather.SunLightColor * 0.3f;

            Vector3 sunColor = new Vector3(World.Weather.SunLightColor.X, World.Weather.SunLightColor.Y, World.Weather.SunLightColor.Z);
            // Diffuse and specular light mix the tracer color with the sunlight color, normalized
            // to unit length. At night this light is zeroed, so only the ambient term, scaled by
            // World.Weather.Lightness, lights the model.
            Vector3 moonColor = Vector3.Normalize(tracerColor + sunColor);

            // at nights the moon is to dark to do any lighthing
            if (World.Weather.TimeOfDay == World.Weather.TimesOfDay.Night)
            {
                moonColor = Vector3.Zero;
            }

            foreach (Microsoft.Xna.Framework.Graphics.ModelMesh mesh in modelTracer.Meshes)
            {
                foreach (Microsoft.Xna.Framework.Graphics.BasicEffect be in mesh.Effects)
                {
                    be.LightingEnabled = true;
                    be.AmbientLightColor = tracerColor * World.Weather.Lightness;
                    be.DirectionalLight0.DiffuseColor = moonColor;
                    be.DirectionalLight0.SpecularColor = moonColor;
                    be.DirectionalLight0.Direction = lightDir;
                    be.DirectionalLight0.Enabled = true;
                    be.Alpha = 1f;
                    // The model is rotated first (yaw from rotate, a quarter turn of pitch), then
                    // scaled, then moved up by 0.49 * scaleY, so the lift follows its current
                    // height.
                    be.World = Matrix.CreateFromYawPitchRoll(rotate, (float)Math.PI / 2, 0) *
                                Matrix.CreateScale(scaleXZ, scaleY, scaleXZ) * Matrix.CreateTranslation(new Vector3(position.X, position.Y + 0.49f * scaleY, 1f * position.Z));
                    be.Projection = Cam.Camera.ProjectionMatrix;
                    be.View = Cam.Camera.ViewMatrix;
                }
                mesh.Draw();
            }
        }
    }
}
