/*
 * Animates a tank's death as a white flag waving on a pole in the tank's colour, and plays a
 * surrender sound when the animation is created. The constructor builds the pole and flag vertex
 * arrays once, dimmed by the weather's lightness. Each Update maps the time within a repeating
 * 2-second cycle to two angles: a sideways sway and a flip of the flag around the pole. Draw uses
 * those angles to place the pole at the tank and the flag at the pole's top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Cam;
using Scorched.World;
using Scorched.Audio;

namespace Scorched.Actors.DeathAnimations
{
    using static global::Scorched.Scorched;
    public class Surrender : DeathAnimation
    {
        private BasicEffect flagEffect;
        private VertexPositionColor[] flagPoleX;
        private VertexPositionColor[] flagPoleZ;
        private VertexPositionColor[] flag;
        private Color flagPoleColor;
        private float flagPoleLength = 7;
        private float flagPoleWidth = 0.6f;
        private Color flagColor = Color.White;
        private SoundEffect soundEffect;
        /// <summary>
        /// Time within the current wave cycle, wrapped back below cycleTime in Update.
        /// </summary>
        private TimeSpan currentCycleTime = TimeSpan.Zero;
        private TimeSpan cycleTime = new TimeSpan(0, 0, 0, 0, 2000);
        /// <summary>
        /// Full sway range; the pole swings from -60 to +60 degrees around its centre.
        /// </summary>
        private float maxWaveRotate = MathHelper.ToRadians(120);
        private float rotateZ, rotateY;
        /// <summary>
        /// Fraction of the cycle over which the flag flips half a turn around the pole.
        /// </summary>
        private float startRotateYAt = 0.15f;
        /// <summary>
        /// Suppresses the first flip so the flag starts already turned, until the first return flip
        /// begins.
        /// </summary>
        private bool justSpawned = true;

        public Surrender(Tank tank) : base(tank)
        {
            soundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\death-surrender");

            flagEffect = new BasicEffect(GraphicsManager.GraphicsDevice);
            flagEffect.TextureEnabled = false;
            flagEffect.VertexColorEnabled = true;
            flagEffect.LightingEnabled = false;

            // Both colours are scaled by Weather.Lightness. The flag starts as white, so each of
            // its channels becomes the lightness value itself.
            flagPoleColor = new Color(tank.Color.X * Weather.Lightness, tank.Color.Y * Weather.Lightness, tank.Color.Z * Weather.Lightness);
            flagColor = new Color(((flagColor.R / 255f) * Weather.Lightness), ((flagColor.G / 255f) * Weather.Lightness), ((flagColor.B / 255f) * Weather.Lightness));

            CreateFlagPole();
            CreateFlag();

            AudioPlayer.PlaySound(soundEffect, tank.PositionNegZ);
        }

        protected override TimeSpan LifeTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 4000); }
        }

        /// <summary>
        /// Builds two crossed quads, 0.6 wide and 7 tall, one across X and one across Z, so the
        /// pole has visible width from any side. Each quad is a 4-vertex strip, which gives 2
        /// triangles.
        /// </summary>
        private void CreateFlagPole()
        {
            Vector3 widthOffsetX = new Vector3(flagPoleWidth / 2, 0, 0);
            Vector3 widthOffsetZ = new Vector3(0, 0, flagPoleWidth / 2);
            Vector3 from = new Vector3(0, 0, 0);
            Vector3 to = new Vector3(0, flagPoleLength, 0);

            flagPoleX = new VertexPositionColor[4];
            flagPoleZ = new VertexPositionColor[4];
            flagPoleX[0] = new VertexPositionColor(from + widthOffsetX, flagPoleColor);
            flagPoleX[1] = new VertexPositionColor(from - widthOffsetX, flagPoleColor);
            flagPoleX[2] = new VertexPositionColor(to + widthOffsetX, flagPoleColor);
            flagPoleX[3] = new VertexPositionColor(to - widthOffsetX, flagPoleColor);
            flagPoleZ[0] = new VertexPositionColor(from + widthOffsetZ, flagPoleColor);
            flagPoleZ[1] = new VertexPositionColor(from - widthOffsetZ, flagPoleColor);
            flagPoleZ[2] = new VertexPositionColor(to + widthOffsetZ, flagPoleColor);
            flagPoleZ[3] = new VertexPositionColor(to - widthOffsetZ, flagPoleColor);
        }

        /// <summary>
        /// Eleven vertices alternating between the lower and upper edges form a 9-triangle strip
        /// that narrows towards the tip. The coordinates are in pole lengths, because Draw scales
        /// them by flagPoleLength, so the flag is about 6.65 units long.
        /// </summary>
        private void CreateFlag()
        {
            flag = new VertexPositionColor[11];
            flag[0] = new VertexPositionColor(new Vector3(0.0f, -0.55f, 0), flagColor);
            flag[1] = new VertexPositionColor(new Vector3(0, -0.0f, 0), flagColor);
            flag[2] = new VertexPositionColor(new Vector3(0.2f, -0.51f, 0), flagColor);
            flag[3] = new VertexPositionColor(new Vector3(0.2f, -0.05f, 0), flagColor);
            flag[4] = new VertexPositionColor(new Vector3(0.4f, -0.44f, 0), flagColor);
            flag[5] = new VertexPositionColor(new Vector3(0.4f, -0.1f, 0), flagColor);
            flag[6] = new VertexPositionColor(new Vector3(0.6f, -0.39f, 0), flagColor);
            flag[7] = new VertexPositionColor(new Vector3(0.6f, -0.15f, 0), flagColor);
            flag[8] = new VertexPositionColor(new Vector3(0.8f, -0.42f, 0), flagColor);
            flag[9] = new VertexPositionColor(new Vector3(0.8f, -0.28f, 0), flagColor);
            flag[10] = new VertexPositionColor(new Vector3(0.95f, -0.5f, 0), flagColor);
        }

        public override bool Update(GameTime gameTime)
        {
            bool finish = base.Update(gameTime);
            currentCycleTime = currentCycleTime.Add(gameTime.ElapsedGameTime);
            if(currentCycleTime > cycleTime)
            {
                // Wraps the accumulated time. For example, 2300 ms becomes 300 ms.
                currentCycleTime = TimeSpan.FromMilliseconds(currentCycleTime.TotalMilliseconds % cycleTime.TotalMilliseconds);
            }
            float timeRatio = (float)(currentCycleTime.TotalMilliseconds / cycleTime.TotalMilliseconds);
            // Shifts the phase a quarter cycle, so that at time 0 the ratio is 0.25: the sway peak
            // and the start of a flip.
            timeRatio += 0.25f;
            if (timeRatio > 1)
            {                
                timeRatio -= 1;
            }

            // Between 0.25 and 0.40 the yaw ramps from 0 to pi. Between 0.75 and 0.90 it ramps
            // from -pi back to 0, which is the same orientation as pi, so the flag never jumps.
            // Outside 0.25 to 0.75 the yaw is held at 0, and inside it at pi. At spawn,
            // justSpawned blocks the first ramp, so the flag holds at pi instead.
            if (!justSpawned && timeRatio >= 0.25 && timeRatio <= 0.25 + startRotateYAt)
            {
                var startTimeRatio = (timeRatio - 0.25f) / startRotateYAt;
                rotateY = (startTimeRatio * MathHelper.Pi);
            }
            else if (timeRatio > 0.75 && timeRatio < 0.75 + startRotateYAt)
            {
                justSpawned = false;
                var endTimeRatio = (timeRatio - 0.75f) / startRotateYAt;
                rotateY = -1f * (1 - endTimeRatio) * MathHelper.Pi;
            }
            else if(timeRatio < 0.25 || timeRatio > 0.75)
            {
                rotateY = 0;
            }
            else
            {
                rotateY = MathHelper.Pi;
            }

            // Maps the phase to a 0..1 sine wave, then to the sway angle. A ratio of 0.25 gives
            // +60 degrees and 0.75 gives -60, so each flip starts at an end of the swing.
            timeRatio = ((float)Math.Sin(timeRatio * MathHelper.Pi * 2) + 1) / 2;
            rotateZ = (timeRatio * maxWaveRotate) - (maxWaveRotate / 2);
            return finish;
        }

        public override void Draw()
        {
            flagEffect.View = Camera.ViewMatrix;
            flagEffect.Projection = Camera.ProjectionMatrix;

            // The pole is turned 45 degrees, tilted by the sway angle as pitch about its base, and
            // moved to the tank with Z negated and raised 0.5.
            flagEffect.World = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(45), 0, 0) *
                                Matrix.CreateFromYawPitchRoll(0, rotateZ, 0) *
                                Matrix.CreateTranslation(new Vector3(Tank.Position.X, Tank.Position.Y + 0.5f, -1 * Tank.Position.Z));

            // The quads and the flag are single sheets, so back-face culling is turned off to show
            // both sides. It is set back to counter-clockwise culling after drawing.
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            flagEffect.CurrentTechnique.Passes[0].Apply();
            // A triangle strip of n vertices has n - 2 triangles.
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, flagPoleX, 0, flagPoleX.Length - 2);
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, flagPoleZ, 0, flagPoleZ.Length - 2);

            // The flag is scaled to pole length, flipped by rotateY, and lifted to the pole's top
            // before the same sway and placement, so it stays attached as the pole swings.
            flagEffect.World = Matrix.CreateScale(flagPoleLength) *
                                Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(90) + rotateY, 0, 0) *
                                Matrix.CreateTranslation(new Vector3(0, flagPoleLength, 0)) *
                                Matrix.CreateFromYawPitchRoll(0, rotateZ, 0) *
                                Matrix.CreateTranslation(new Vector3(Tank.Position.X, Tank.Position.Y + 0.5f, -1 * Tank.Position.Z));

            // Applied again so that the new World matrix takes effect for the flag.
            flagEffect.CurrentTechnique.Passes[0].Apply();
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, flag, 0, flag.Length - 2);
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
