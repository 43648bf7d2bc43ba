// Type: Scorched.Actors.Mine
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.World;
using System;

namespace Scorched.Actors
{
    /// <summary>
    /// A mine model that grows from nothing to full size in 500 ms after creation and, while
    /// IsFalling is set, drops at a constant speed until it rests on the terrain.
    /// </summary>
    public class Mine
    {
        private Model modelMine;
        public Vector3 Position;
        /// <summary>
        /// Starts at 0, so the mine is invisible until Update has run.
        /// </summary>
        private float scale;
        private TimeSpan growthTime = new TimeSpan(0, 0, 0, 0, 500);
        private TimeSpan timeLived;
        public bool IsFalling;
        private Vector3 color = new Vector3(1, 1, 1);
        public float Rotate;

        public Mine(Vector3 position, float rotate)
        {
                   
            modelMine = Scorched.ContentManager.Load<Model>("Models\\mine");
            Position = position;
            Rotate = rotate;
            IsFalling = false;
        }

        public void Update(GameTime gameTime)
        {
            // Growth is proportional to time lived: after 250 of the 500 ms, scale is half of
            // MineModelScale. It is clamped so that it never overshoots, and growth stops once
            // full size is reached.
            if (scale < Configuration.MineModelScale)
            {
                timeLived = timeLived.Add(gameTime.ElapsedGameTime);
                scale = Configuration.MineModelScale * timeLived.Ticks / growthTime.Ticks;
                if (scale > Configuration.MineModelScale)
                    scale = Configuration.MineModelScale;
            }

            if (IsFalling)
            {
                Position.Y -= (float)(Configuration.FallSpeed * gameTime.ElapsedGameTime.TotalSeconds);

                // Terrain height is queried with Z first and X second.
                float groundHeight = Terrain.GetHeight(Position.Z, Position.X);

                // Snaps onto the ground and stops falling once the mine reaches or passes the
                // surface.
                if (Position.Y <= groundHeight)
                {
                    Position.Y = groundHeight;
                    IsFalling = false;
                }
            }
        }

        public void Draw()
        {         
            // Light direction points from the sun towards the mine.
            Vector3 lightAt = -1 * Vector3.Normalize(Weather.SunPosition - new Vector3(Position.X, Position.Y, Position.Z));
            Vector3 ambient = color * (Weather.Lightness);
            ambient = ambient + Weather.SunLightColor * 0.3f;
            Vector3 sun = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            // Diffuse is the normalized sum of the white mine colour and the sun colour. At night
            // it is zero, leaving only the ambient term.
            Vector3 diff = Vector3.Normalize(color + sun);           
            if (Weather.TimeOfDay == Weather.TimesOfDay.Night)            
                diff = Vector3.Zero;
            
            foreach (ModelMesh mesh in modelMine.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // First, enable lighting
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(1, 1, 1) * (Weather.Lightness);
                    effect.DirectionalLight0.DiffuseColor = diff;
                    effect.DirectionalLight0.SpecularColor = diff;
                    effect.DirectionalLight0.Direction = lightAt;
                    effect.DirectionalLight0.Enabled = true;
                    effect.Alpha = 1;
                    // The model is pitched 90 degrees and yawed by Rotate, then scaled by the
                    // current growth scale, then lifted by MineHeightAboveGround at Position.
                    effect.World = Matrix.CreateFromYawPitchRoll(Rotate, (float)(Math.PI / 2), 0) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(Position.X, Position.Y + Configuration.MineHeightAboveGround, 1f * Position.Z);
                    effect.Projection = Camera.ProjectionMatrix;
                    effect.View = Camera.ViewMatrix;
                }
                mesh.Draw();
            }
        }
    }
}
