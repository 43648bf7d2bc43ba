/*
 * Models a shot that deals no damage but slowly sinks a cone-shaped pit into the terrain beneath
 * it while a flashing ring is drawn. Impact sorts the grid points around the impact point into
 * buckets by whole-unit distance. The serialized constructor does the same for a shot restored
 * mid-explosion. Each UpdateExploding call lowers the points in those buckets toward a depth that
 * grows with time, empties a bucket once it has reached its target, and cycles the ring colour.
 * After growth, the depth sent to the shader jumps at random and falling is triggered once.
 * DrawExplosion and SetShaderParameters render the ring from the shared ringColor, invisible and
 * currentDepth fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Scorched.Cam;
using Scorched.World;
using Scorched.Audio;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class PileDriver : Shot
    {
        /// <summary>
        /// Full pit depth. crossSectionDepth scales it down with distance, and SetShaderParameters
        /// lowers the ring model by 25.5, half this value.
        /// </summary>
        private float explosionDepth = 51.0f;
        /// <summary>
        /// Points grouped by truncated distance from the impact point, with the index as the
        /// distance. The array therefore needs ExplosionMaximumRadius + 1 slots, 15 for radius 14.
        /// Slots 0 and 1 stay empty because nearer points go into slot 2.
        /// </summary>
        private List<Point>[] affectedPoints;
        /// <summary>
        /// Depth below Position.Y. During growth it follows elapsed time; afterwards it is
        /// randomised every flashingRingUpdateTime. Either way it feeds the shader.
        /// </summary>
        private float currentDepth;

        private float ringHeight = 0.6f;
        /// <summary>
        /// Countdown to the next random currentDepth after growth. It starts at zero, so the first
        /// update after growth picks a depth at once.
        /// </summary>
        private TimeSpan flashingRingTimeLeft;
        private TimeSpan ringColorCycleTime = new TimeSpan(0, 0, 0, 0, 300);
        private TimeSpan flashingRingUpdateTime = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// Position in the ring colour cycle, 0..399. Values up to 240 become the blue channel, and
        /// higher values hide the ring.
        /// </summary>
        private int color;
        private Color ringColor = new Color(0, 240, 240, 255);
        private bool invisible;
        private Random random = new Random();

        public PileDriver(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionModel = ContentManager.Load<Model>("Models\\piledriver");
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\piledriver");
            // Buckets start empty. They are filled only by Impact, or by the serialized
            // constructor when the shot is already exploding.
            affectedPoints = new List<Point>[(int)ExplosionMaximumRadius + 1];
            for (int i = 0; i < affectedPoints.Length; i++)
            {
                affectedPoints[i] = new List<Point>();
            }
        }

        public PileDriver(string serialized)
            : base(serialized)
        {
            ExplosionModel = ContentManager.Load<Model>("Models\\piledriver");
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\piledriver");
            affectedPoints = new List<Point>[(int)ExplosionMaximumRadius + 1];
            for (int i = 0; i < affectedPoints.Length; i++)
            {
                affectedPoints[i] = new List<Point>();
            }

            // A shot restored while exploding has no buckets yet, so they are rebuilt exactly as
            // Impact builds them.
            if (CurrentState == State.Exploding)
            {
                Rectangle area = new Rectangle((int)(Position.X - ExplosionMaximumRadius) - 2,
                    (int)(-Position.Z - ExplosionMaximumRadius) - 2,
                    (int)(ExplosionMaximumRadius * 2) + 4,
                    (int)(ExplosionMaximumRadius * 2) + 4);
                for (int i = 0; i <= area.Height; i++)
                {
                    for (int j = 0; j <= area.Width; j++)
                    {
                        float vertical = Math.Abs(area.Top + i - (-1 * Position.Z));
                        float horizontal = Math.Abs(area.Left + j - Position.X);
                        int distanceToExpPos = (int)Math.Sqrt(vertical * vertical + horizontal * horizontal);
                        if (distanceToExpPos < 2) { distanceToExpPos = 2; }
                        if (distanceToExpPos <= ExplosionMaximumRadius)
                        {
                            affectedPoints[distanceToExpPos].Add(new Point(area.X + j, area.Y + i));
                        }
                    }
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder serialized = new StringBuilder();
            // Only base properties are stored. Buckets are rebuilt on load, and ring state starts
            // over.
            serialized.Append(SerializeBaseProperties());
            return serialized.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            // The pit takes 10 s to reach full depth. With a 2 s climax and a shrink time of 0,
            // nothing happens after the flashing phase.
            get { return new TimeSpan(0, 0, 0, 0, 10000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 2000); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            // Initial and maximum radius are equal, so the radius never grows. The value 14 also
            // fixes the bucket count and the size of the scanned square.
            get { return 14.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 14.0f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 240, 0); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 64, 0); }
        }

        public override Microsoft.Xna.Framework.Color ExplosionLightColor
        {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // No light and, below, no damage: this shot acts only through the terrain it removes.
            get { return 0; }
        }

        public override float DirtRemovalFactor
        {
            get { return 1f; }
        }

        public override int Damage
        {
            get { return 0; }
        }

        public override string ToString()
        {
            return "Pile Driver";
        }

        public override void Impact()
        {
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);

            // A square of side 2*14+4 = 32 around the impact point, with -Z used as the row axis.
            // The loops use <=, so 33 rows and 33 columns are scanned, leaving a margin past the
            // radius.
            Rectangle area = new Rectangle((int)(Position.X - ExplosionMaximumRadius) - 2,
                (int)(-Position.Z - ExplosionMaximumRadius) - 2,
                (int)(ExplosionMaximumRadius * 2) + 4,
                (int)(ExplosionMaximumRadius * 2) + 4);
            for (int i = 0; i <= area.Height; i++)
            {
                for (int j = 0; j <= area.Width; j++)
                {
                    float vertical = Math.Abs(area.Top + i - (-1 * Position.Z));
                    float horizontal = Math.Abs(area.Left + j - Position.X);
                    // Distance is truncated. For example, a point 3 across and 4 down lands in
                    // bucket 5. Distances 0 and 1 go into bucket 2, and anything past 14 is
                    // skipped.
                    int distanceToExpPos = (int)Math.Sqrt(vertical * vertical + horizontal * horizontal);
                    if (distanceToExpPos < 2) { distanceToExpPos = 2; }
                    if (distanceToExpPos <= ExplosionMaximumRadius)
                    {
                        affectedPoints[distanceToExpPos].Add(new Point(area.X + j, area.Y + i));
                    }
                }
            }
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // Update ring color
            color += (int)((400f * (timeElapsed.Ticks) / ringColorCycleTime.Ticks));
            // The increment adds 400 per 300 ms cycle, for example 20 for a 15 ms frame, and drops
            // any fraction each frame. The modulo keeps the value within one cycle.
            color = color % 400;
            // About 60% of each cycle (0..240) shows the ring at that blue level. The remainder
            // hides it, which gives the flashing.
            if (color <= 240)
            {
                ringColor.B = (byte)color;
                invisible = false;
            }
            else
            {
                invisible = true;
            }

            if (CurrentExplosionTime <= ExplodeGrowthTime)
            {
                // Update terrain affected
                currentDepth = explosionDepth * CurrentExplosionTime.Ticks / ExplodeGrowthTime.Ticks;
                // currentDepth rises linearly to 51 over the growth time, for example 25.5 at 5 s.
                for (int distance = 0; distance < affectedPoints.Length; distance++)
                {
                    // The target depth falls linearly with the bucket index. Bucket 2 reaches
                    // 51*(1-2/15) = 44.2 and bucket 14 only 3.4, which shapes the cone. Each
                    // bucket sinks with currentDepth until it reaches its own target.
                    float crossSectionDepth = explosionDepth * (1 - (float)distance / (float)affectedPoints.Length);
                    foreach (Point point in affectedPoints[distance])
                    {
                        float newHeight;
                        if (currentDepth < crossSectionDepth)
                        {
                            newHeight = Position.Y - currentDepth;
                        } else
                        {
                            newHeight = Position.Y - crossSectionDepth;
                        }
                        // Heights are floored at 0.01 so the pit never reaches zero.
                        if (newHeight < 0.01f) { newHeight = 0.01f; }
                        // Terrain is updated only when the reported height is above the target, so
                        // this step never raises it.
                        if (Terrain.GetHeight(-1 * point.Y, point.X) > newHeight)
                        {
                            Terrain.UpdateDirtVertx(point.Y, point.X, newHeight, Terrain.ColorDirt);
                        }
                    }
                    // Once currentDepth has passed a bucket's target, its points are final. The
                    // bucket is cleared so later frames skip them.
                    if (affectedPoints[distance].Count > 0 && currentDepth >= crossSectionDepth)
                    {
                        affectedPoints[distance].Clear();
                    }
                }
                // Buffers and the cross-section view are refreshed every growth frame, so the
                // sinking is visible as it happens.
                Terrain.UpdateBuffers();
                if (Camera.CrossSectionMode) { CrossSection.UpdateCrossSection(); }
            }
            else
            {
                // Flashing danger sign effect
                flashingRingTimeLeft = flashingRingTimeLeft.Subtract(timeElapsed);
                // Every 100 ms after growth, the depth passed to the shader is set to a random
                // value in 0..51, which moves the ring up and down.
                if (flashingRingTimeLeft <= TimeSpan.Zero)
                {
                    flashingRingTimeLeft = flashingRingUpdateTime;
                    currentDepth = (float)(random.NextDouble() * explosionDepth);
                }

                // Actual damage afterwards
                if (!TerrainAffected)
                {
                    // The flag makes this branch run once. AffectTerrain does nothing here because
                    // the pit was already dug during growth, and SetFalling follows.
                    TerrainAffected = true;
                    AffectTerrain();
                    SetFalling();
                }
            }

            // Returning true ends the explosion once ExplodeTotalTime has passed.
            if (CurrentExplosionTime > ExplodeTotalTime) { return true; }
            return false;
        }

        protected override void AffectTerrain()
        {
            // Terrain has already been affected earlier
        }

        protected override void DrawExplosion()
        {
            SetShaderParameters();
            // Culling is turned off so both faces of the ring are drawn, then restored to
            // CullCounterClockwise for later drawing.
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            foreach (ModelMesh mesh in ExplosionModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = ExplosionEffect;
                }
                mesh.Draw();
            }
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        protected override void SetShaderParameters()
        {
            // The model is pitched by 90 degrees and lowered 25.5 below the shot.
            Matrix world = Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.PiOver2, 0.0f) *
                Matrix.CreateScale(1.0f) *
                Matrix.CreateTranslation(Position.X, Position.Y - 25.5f, Position.Z);
            
            ExplosionEffect.Parameters["world"].SetValue(world);
            ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            ExplosionEffect.Parameters["color1"].SetValue(ringColor.ToVector4());
            ExplosionEffect.Parameters["ringHeight"].SetValue(ringHeight);
            // The shader receives an absolute height, Position.Y minus the depth, not the depth
            // itself.
            ExplosionEffect.Parameters["currentDepth"].SetValue(Position.Y - currentDepth);
            ExplosionEffect.Parameters["invisible"].SetValue(invisible);
        }
    }
}
