/*
 * Runs a tank's smoke-and-shake death sequence as a two-phase timer. The first phase lasts 3
 * seconds: it plays a fire sound once, spawns drifting smoke clouds every 75 ms and fades and
 * removes old ones. The second phase lasts 0.4 seconds: it plays a second sound once and jiggles
 * the tank around the position captured at construction. When the shake time runs out, Update adds
 * a "Death Explosion" shot at the tank and returns true. Draw renders each live cloud as a
 * textured quad turned toward the camera, with alpha and size taken from the cloud.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Shots.Common;

namespace Scorched.Actors.DeathAnimations
{
    public class Smoke : DeathAnimation
    {
        /// <summary>
        /// Four corners of a triangle-strip quad one unit wide and half a unit tall, with its
        /// bottom edge at the origin, so each cloud rises from its own position.
        /// </summary>
        VertexPositionTexture[] billboard;
        Texture2D billboardTexture;
        BasicEffect billboardEffect;

        SoundEffect soundEffectSmoke;
        SoundEffect soundEffectShake;
        bool havePlayedSmokeSoundEffect;
        bool havePlayedShakeSoundEffect;

        /// <summary>
        /// Anchor for the shake phase: every shake offset is added to this position, not to the
        /// current one, so the tank never drifts.
        /// </summary>
        Vector3 originalPosition;

        /// <summary>
        /// Remaining time of the smoke phase, followed by the shake phase. Both count down in
        /// Update, and any overshoot of the first is carried into the second.
        /// </summary>
        TimeSpan smokeTimeLife = TimeSpan.FromMilliseconds(3000.0);
        TimeSpan shakeTimeLife = TimeSpan.FromMilliseconds(400.0);

        /// <summary>
        /// Time for a cloud to fade from alpha 1 to 0. It is static so the nested SmokeCloud can
        /// read it.
        /// </summary>
        static TimeSpan smokeLifeTime = TimeSpan.FromMilliseconds(2000.0);

        /// <summary>
        /// Random spawn and motion ranges: spawn offsets fall in [-2, 2) on each axis around a
        /// point 2 units above the tank, and horizontal speed falls in [-2, 2).
        /// </summary>
        float smokeOriginY = 2;
        float smokeOffsetMax = 4;
        float smokeXzSpeedMax = 4;
        float smokeYSpeedMin = 5.5f;
        float smokeYSpeedMax = 7.5f;
        float smokeInitialSize = 4;
        float smokeGrowthMin = 8;
        float smokeGrowthMax = 15;

        TimeSpan timeBetweenSmokeClouds = TimeSpan.FromMilliseconds(75);

        /// <summary>
        /// A new random shake offset is chosen every 50 ms, within ±1.25 on X and Z.
        /// </summary>
        TimeSpan timePerShake = new TimeSpan(0, 0, 0, 0, 50);
        float maxShake = 2.5f;

        List<SmokeCloud> smoke = new List<SmokeCloud>();
        /// <summary>
        /// Starts at zero, so the first smoke frame with any elapsed time goes negative and spawns
        /// a cloud at once.
        /// </summary>
        TimeSpan timeTilNextSmokeCloud = TimeSpan.Zero;
        /// <summary>
        /// Also starts at zero, so the tank shakes on the first frame of the shake phase.
        /// </summary>
        TimeSpan timerTilNextShake = new TimeSpan(0, 0, 0, 0);
        
        protected override TimeSpan LifeTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 14500); }
        }
		
        /// <summary>
        /// One smoke puff that moves in a straight line, grows linearly and fades at a fixed rate.
        /// </summary>
        private class SmokeCloud
        {
            public Vector3 Speed;
            public float GrowthSpeed;

            public Vector3 Position;
            public float Size;
            public float Alpha;

            public SmokeCloud()
            {
            }

            /// <summary>
            /// Advances the cloud by the elapsed time and returns true once alpha drops below zero,
            /// which tells the caller to remove it. Starting at alpha 1, that takes just over 2
            /// seconds.
            /// </summary>
            public bool Update(TimeSpan timeElapsed)
            {
                Position = Position + new Vector3(Speed.X * (float)timeElapsed.TotalSeconds, 
                    Speed.Y * (float)timeElapsed.TotalSeconds, 
                    Speed.Z * (float)timeElapsed.TotalSeconds);

                Size = Size + (float)(timeElapsed.TotalSeconds * GrowthSpeed);

                float fade = (float)(timeElapsed.TotalMilliseconds / Smoke.smokeLifeTime.TotalMilliseconds);
                Alpha -= fade;
                if (Alpha < 0)
                    return true;

                return false;
            }
        }

        #region Construction/Setup

        public Smoke(Tank tank)
            : base(tank)
        {
			billboardTexture = Scorched.ContentManager.Load<Texture2D>("Textures\\smoke");

            billboardEffect = new BasicEffect(Scorched.GraphicsManager.GraphicsDevice);
            billboardEffect.World = Matrix.Identity;
            billboardEffect.TextureEnabled = true;
            billboardEffect.Texture = billboardTexture;
            billboardEffect.VertexColorEnabled = false;
            billboardEffect.LightingEnabled = false;
			
			// Texture U is reversed relative to X: the left corners use U = 1. The two bottom
			// corners use V = 1.
			billboard = new VertexPositionTexture[4];
            billboard[0] = new VertexPositionTexture(new Vector3(-0.5f, 0.0f, 0.0f), new Vector2(1.0f, 1.0f));
            billboard[1] = new VertexPositionTexture(new Vector3(0.5f, 0.0f, 0.0f), new Vector2(0.0f, 1.0f));
            billboard[2] = new VertexPositionTexture(new Vector3(-0.5f, 0.5f, 0.0f), new Vector2(1.0f, 0.0f));
            billboard[3] = new VertexPositionTexture(new Vector3(0.5f, 0.5f, 0.0f), new Vector2(0.0f, 0.0f));

            soundEffectSmoke = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\death-fire");
            soundEffectShake = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\x-tinguisher");

            // Captured before any shaking, so shakes stay centred on where the tank died.
            originalPosition = tank.Position;
		}

        #endregion

        #region Update/Draw

        /// <summary>
        /// Updates all of the smokeclouds, and generates new ones (if the death animations lasts that long)
        /// Also controls shakes
        /// </summary>
        public override bool Update(GameTime gameTime)
        {
            base.Update(gameTime);

            bool finished = false;

            // Smoke phase. Once smokeTimeLife goes negative it stays negative, so later frames
            // take the else branch.
            if (smokeTimeLife > TimeSpan.Zero)
            {
                if (!havePlayedSmokeSoundEffect)
                {
                    havePlayedSmokeSoundEffect = true;
                    AudioPlayer.PlaySound(soundEffectSmoke, new Vector3((float)Tank.Position.X, (float)Tank.Position.Y, (float)Tank.Position.Z * -1f));
                }

                smokeTimeLife = smokeTimeLife.Subtract(gameTime.ElapsedGameTime);
                // Overshoot example: with 10 ms of smoke left and a 16 ms frame, smokeTimeLife
                // becomes -6 ms and the shake shrinks from 400 ms to 394 ms. The phases together
                // therefore last exactly 3.4 seconds.
                if (smokeTimeLife < TimeSpan.Zero)
                {
                    // add the timespan of the shake that was removed until now (beacuse we're setting it to zero, even though the smoketime-left is most likely < 0
                    shakeTimeLife = shakeTimeLife.Subtract(smokeTimeLife.Negate()); 
                }
            }
            else
            {
                if (!havePlayedShakeSoundEffect)
                {
                    havePlayedShakeSoundEffect = true;
                    AudioPlayer.PlaySound(soundEffectShake, new Vector3((float)Tank.Position.X, (float)Tank.Position.Y, (float)Tank.Position.Z * -1f));
                }
                shakeTimeLife = shakeTimeLife.Subtract(gameTime.ElapsedGameTime);
            }


            // The sequence ends when the shake time is used up. That frame skips cloud updates and
            // only fires the explosion below.
            if (shakeTimeLife <= TimeSpan.Zero)
            {
                finished = true;
            }

            if (!finished)
            {
                // Update all the smoke clouds
                //  Remove the clouds that are finished
                List<SmokeCloud> cloudsToRemove = new List<SmokeCloud>();
                // Finished clouds are collected first and removed afterward, because removing from
                // a list inside its own foreach throws.
                foreach (SmokeCloud cloud in smoke)
                {
                    bool remove = cloud.Update(gameTime.ElapsedGameTime);
                    if (remove)
                    {
                        cloudsToRemove.Add(cloud);
                    }
                }

                foreach (SmokeCloud cloud in cloudsToRemove)
                {
                    smoke.Remove(cloud);
                }


                if (smokeTimeLife > TimeSpan.Zero)
                {
                    // Update when to generate new smoke clouds
                    timeTilNextSmokeCloud = timeTilNextSmokeCloud.Subtract(gameTime.ElapsedGameTime);

                    // Spawns one cloud per 75 ms interval that elapsed this frame. Example: with
                    // the timer at 0 and a 200 ms frame, it reaches -200, and clouds aged 200, 125
                    // and 50 ms are created before the timer settles at +25.
                    while (timeTilNextSmokeCloud.Ticks < 0)
                    {
                        TimeSpan cloudAlreadyElapsedTime = timeTilNextSmokeCloud.Negate();

                        // A cloud older than its fade time would already be invisible, so none is
                        // made, but the timer still advances.
                        if (cloudAlreadyElapsedTime < smokeLifeTime)
                        {
                            SmokeCloud newCloud = new SmokeCloud();

                            // The starting alpha accounts for the cloud's age: a cloud aged 200 ms
                            // starts at 1 - 200/2000 = 0.9.
                            newCloud.Alpha = (float)(1 - (cloudAlreadyElapsedTime.TotalMilliseconds / smokeLifeTime.TotalMilliseconds));
                            newCloud.GrowthSpeed = (float)(smokeGrowthMin + (Tank.Random.NextDouble() * (smokeGrowthMax - smokeGrowthMin)));
                            newCloud.Size = smokeInitialSize;
                            // Z is negated here, as it is for the sound and explosion positions,
                            // to turn the tank's Z into the world Z the clouds are drawn in.
                            newCloud.Position = new Vector3(
                                (float)(Tank.Position.X + (smokeOffsetMax * Tank.Random.NextDouble()) - smokeOffsetMax / 2),
                                (float)(Tank.Position.Y + smokeOriginY + (smokeOffsetMax * Tank.Random.NextDouble()) - smokeOffsetMax / 2),
                                (float)((float)(-1) * Tank.Position.Z + (smokeOffsetMax * Tank.Random.NextDouble()) - smokeOffsetMax / 2)
                            );

                            // Vertical speed is always positive, between 5.5 and 7.5 units per
                            // second, so every cloud rises.
                            newCloud.Speed = new Vector3(
                                (float)((smokeXzSpeedMax * Tank.Random.NextDouble()) - smokeXzSpeedMax / 2),
                                (float)(smokeYSpeedMin + (Tank.Random.NextDouble() * (smokeYSpeedMax - smokeYSpeedMin))),
                                (float)((smokeXzSpeedMax * Tank.Random.NextDouble()) - smokeXzSpeedMax / 2)
                            );

                            // Moves the late-spawned cloud forward by its age, so clouds created
                            // in one long frame end up spread along their paths rather than
                            // stacked.
                            newCloud.Update(cloudAlreadyElapsedTime);

                            smoke.Add(newCloud);
                        }

                        timeTilNextSmokeCloud = timeTilNextSmokeCloud.Add(timeBetweenSmokeClouds);
                    }

                }
                else
                {
                    // Update when the tank shall shake
                    timerTilNextShake = timerTilNextShake.Subtract(gameTime.ElapsedGameTime);

                    // Shakes are applied on the timer, not every frame; between them the tank
                    // holds its last offset.
                    if (timerTilNextShake < TimeSpan.Zero)
                    {
                        timerTilNextShake = timePerShake;

                        // Change the tanks position
                        Vector3 shake = new Vector3(
                            ((float)Tank.Random.NextDouble() - 0.5f) * maxShake,
                            0,
                            ((float)Tank.Random.NextDouble() - 0.5f) * maxShake
                        );

                        // The offset is only horizontal: Y is unchanged.
                        Tank.Position = originalPosition + shake;
                    }
                }
            }

            if (finished)
            {
                // Apply the final shot of the tank
                Vector3 explodePos = new Vector3(Tank.Position.X, Tank.Position.Y, Tank.Position.Z * -1);

                // Spawns the final explosion in world space, with no speed, credited to the dying
                // tank's Id.
                ShotHandler.AddShots(Shot.CreateShot(this.Tank.Id, "Death Explosion", explodePos, Vector3.Zero));
                                
            }

            return finished;
        }

        /// <summary>
        /// Each cloud is drawn one at a time, with its own world matrix and alpha on the shared
        /// effect.
        /// </summary>
        public override void Draw()
        {
            // Draw all the smoke clouds
            foreach (SmokeCloud cloud in smoke)
            {
                // Culling is off so the quad shows whichever way its winding faces after the
                // billboard transform. Depth testing is off so translucent clouds are not hidden
                // by each other or by the depth buffer.
                Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                billboardEffect.View = Camera.ViewMatrix;
                billboardEffect.Projection = Camera.ProjectionMatrix;
                billboardEffect.Alpha = cloud.Alpha;
                // Scaling comes before the billboard matrix, so a cloud of size 4 draws as a 4 × 2
                // quad centred horizontally on its position.
                billboardEffect.World =
                    Matrix.CreateScale(cloud.Size) *
                    Matrix.CreateBillboard(cloud.Position, Camera.Position, Vector3.Up, Camera.LookAt);

                billboardEffect.CurrentTechnique.Passes[0].Apply();

                // Four strip vertices make two triangles, hence Length - 2.
                Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip,
                    billboard, 0, billboard.Length - 2);

                // Restores the states the rest of the scene uses, so other drawing is not left
                // with culling and depth testing off.
                Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        #endregion
    }
}
