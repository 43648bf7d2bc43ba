// Type: Scorched.Actors.DeathAnimations.Wings
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.World;
using System;

namespace Scorched.Actors.DeathAnimations
{
    /// <summary>
    /// Lifts the tank straight up at ySpeed units per second while it drifts randomly in X and Z,
    /// and flaps two wing models on a repeating cycle. Update returns true once the tank's Y
    /// position reaches removeOnYPos.
    /// </summary>
    public class Wings : DeathAnimation
    {
        // Models
        private Model modelWing;

        // Scale
        private float wingScale = 7;

        // Positions
        private float wingX;
        private float wingY;
        private float wingZ;
        /// <summary>
        /// Flap pose, rewritten every Update from the cycle position and read by Draw.
        /// </summary>
        private float wingPitch;

        // Colors
        private Color ambientColor = Color.White;
        private Vector3 diffuseColor;

        // Moves
        private float xSpeed;
        private float ySpeed = 17;
        private float zSpeed;
        /// <summary>
        /// Amplitude of the random drift: each of xSpeed and zSpeed is drawn from (-0.5..0.5) * 7,
        /// so from -3.5 to 3.5 units per second.
        /// </summary>
        private float xZSpeed = 7;

        // Cycle Time
        private TimeSpan cycleTime = new TimeSpan(0, 0, 0, 0, 800);
        /// <summary>
        /// Position within the current flap cycle, kept in the range 0 to cycleTime.
        /// </summary>
        private TimeSpan currentCycleTime = TimeSpan.Zero;

        private TimeSpan timeBetweenXzChange = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Starts at zero so the first Update picks a drift direction at once.
        /// </summary>
        private TimeSpan timeToNextXzChange;

        private int removeOnYPos = 200;

        public Wings(Tank tank)
            : base(tank)
        {
            modelWing = Scorched.ContentManager.Load<Model>("Models\\wing");

            // Initialize Times
            timeToNextXzChange = TimeSpan.Zero;

            // Scales each channel of white by Weather.Lightness; with Lightness 0.5 the ambient
            // becomes (0.5, 0.5, 0.5).
            ambientColor = new Color(ambientColor.R / 255f * World.Weather.Lightness, ambientColor.G / 255f * World.Weather.Lightness, ambientColor.B / 255f * World.Weather.Lightness);
            Vector3 sun = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            // Normalizing the sum of ambient and sun colour gives a unit-length diffuse colour. At
            // night it is replaced by zero below.
            diffuseColor = Vector3.Normalize(ambientColor.ToVector3() + sun);
            if (Weather.TimeOfDay == Weather.TimesOfDay.Night)
            {
                diffuseColor = Vector3.Zero;
            }
        }       

        protected override TimeSpan LifeTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 6000); }
        }

        // Update
        public override bool Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Recalculate x, z speed
            timeToNextXzChange = timeToNextXzChange.Subtract(gameTime.ElapsedGameTime);
            // Every 500 ms of game time the countdown expires, is reset, and a new random X and Z
            // drift is drawn from Tank.Random.
            if (timeToNextXzChange <= TimeSpan.Zero)
            {
                timeToNextXzChange = timeBetweenXzChange;

                xSpeed = ((float)Tank.Random.NextDouble() - 0.5f) * xZSpeed;
                zSpeed = ((float)Tank.Random.NextDouble() - 0.5f) * xZSpeed;
            }                        

            // Progress in cycle time  
            currentCycleTime = currentCycleTime.Add(gameTime.ElapsedGameTime);
            // Wraps the cycle position modulo 800 ms; for example, 830 ms becomes 30 ms, which
            // keeps the sine phase continuous.
            if (currentCycleTime > cycleTime)
                currentCycleTime = TimeSpan.FromMilliseconds(currentCycleTime.TotalMilliseconds % cycleTime.TotalMilliseconds);

            // Move tank
            float moveFactor = (float)Math.Sin(currentCycleTime.TotalMilliseconds / cycleTime.TotalMilliseconds * Math.PI * 2);
            // Each step is scaled by the elapsed seconds so the climb does not depend on frame
            // rate; at 60 fps Y rises by 17/60, about 0.28, per frame.
            Tank.Position = new Vector3(Tank.Position.X + xSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds,
                                            Tank.Position.Y + ySpeed * (float)gameTime.ElapsedGameTime.TotalSeconds,
                                            Tank.Position.Z + zSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);

            // Move wings
            wingX = 1.4f;
            // moveFactor runs from -1 to 1 over a cycle, so wingY spans 3.3 to 5.1, wingZ spans
            // 0.4 to 3.2, and pitch spans plus or minus 25 degrees. At 200 ms, moveFactor is 1,
            // giving wingY 3.3, wingZ 3.2 and a pitch of 25 degrees.
            wingY = 4.2f - (0.9f * moveFactor);
            wingZ = 1.8f + (1.4f * moveFactor);
            wingPitch = (float)((Math.PI * 25 / 180) * moveFactor);

            // Remove?
            if (Tank.Position.Y >= removeOnYPos)
                return true;
            else
                return false;
        }

        // Draw     
        public override void Draw()
        {
            // Colors and light
            Color amb = Color.White;
            // Each frame, Draw builds its lighting from a white ambient plus the sun colour,
            // normalized, rather than from the fields set in the constructor.
            Vector3 sun = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            Vector3 diff = Vector3.Normalize(amb.ToVector3() + sun);
            // Culling is turned off so both faces of the wing mesh are drawn; it is set back to
            // counter-clockwise culling after the two wings.
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Light direction points from the sun towards the tank.
            Vector3 lightAt = new Vector3(Tank.Position.X, Tank.Position.Y, Tank.Position.Z) - Weather.SunPosition;
            lightAt = Vector3.Normalize(lightAt);

            // Right Wing            
            foreach (ModelMesh mesh in modelWing.Meshes)
            {
                // The world matrix scales the wing, raises it 6.3, pitches it by 270 degrees plus
                // the flap angle, offsets it by the flap pose, yaws it by the tank's rotation plus
                // 90 degrees, and moves it to the tank with Z negated. Matrix order matters
                // because each transform acts on the result of the previous one.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // First, enable lighting
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = amb.ToVector3();
                    effect.DirectionalLight0.DiffuseColor = diff;
                    effect.DirectionalLight0.Direction = lightAt;
                    effect.DirectionalLight0.Enabled = true;
                    effect.Alpha = 1;

                    // Then set the world, view and projection matrices
                    effect.World = Matrix.CreateScale(wingScale) *
                        Matrix.CreateTranslation(0, 6.3f, 0) *
                        Matrix.CreateFromYawPitchRoll(0, ((float)Math.PI * 270 / 180) + wingPitch, 0) *
                        Matrix.CreateTranslation(wingX, wingY, wingZ) *
                        Matrix.CreateFromYawPitchRoll((float)(MathHelper.ToRadians(Tank.Rotate) + MathHelper.ToRadians(90)), 0, 0) *
                        Matrix.CreateTranslation(Tank.Position.X, Tank.Position.Y, -1f * Tank.Position.Z);
                    effect.Projection = Camera.ProjectionMatrix;
                    effect.View = Camera.ViewMatrix;
                }
                // Draws the mesh once every effect of it has its lighting and matrices set.
                mesh.Draw();
            }

            // Left Wing
            foreach (ModelMesh mesh in modelWing.Meshes)
            {
                // Same setup as the right wing, except the X offset is fixed at -0.7 and the yaw
                // has an extra half turn (π), which places the wing mirrored on the other side of
                // the tank.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // First, enable lighting
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = amb.ToVector3();
                    effect.DirectionalLight0.DiffuseColor = diff;
                    effect.DirectionalLight0.Direction = lightAt;
                    effect.DirectionalLight0.Enabled = true;
                    effect.Alpha = 1;
                    // Then set the world, view and projection matrices
                    effect.World = Matrix.CreateScale(wingScale) *
                        Matrix.CreateTranslation(0, 6.3f, 0) *
                        Matrix.CreateFromYawPitchRoll(0, ((float)Math.PI * 270 / 180) + wingPitch, 0) *
                        Matrix.CreateTranslation(-0.7f, wingY, wingZ) *
                        Matrix.CreateFromYawPitchRoll((float)(MathHelper.ToRadians(Tank.Rotate) + MathHelper.ToRadians(90) + Math.PI), 0, 0) *
                        Matrix.CreateTranslation(Tank.Position.X, Tank.Position.Y, -1f * Tank.Position.Z);
                    effect.Projection = Camera.ProjectionMatrix;
                    effect.View = Camera.ViewMatrix;
                }
                mesh.Draw();
            }
            // Restores counter-clockwise culling so that later drawing culls back faces again.
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            
        }        
    }            
    
}
