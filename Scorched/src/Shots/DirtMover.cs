/*
 * A shot that, on impact, sets its centre below the ground and reshapes the terrain into a
 * cone-shaped hollow while drawing a growing cone effect. Impact places the centre 6 units under
 * the surface and switches to exploding. AffectTerrain, the override of the base terrain hook,
 * rewrites heights inside a 10-unit radius, then refreshes normals, shadows and the cross-section.
 * SetShaderParameters animates the cone across 3500 ms of growth and 3500 ms of shrink.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Cam;
using Scorched.Audio;
using Scorched.World;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class DirtMover : Shot
    {
        public DirtMover(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionModel = ContentManager.Load<Model>("Models\\cone");
            this.ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt-mover");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\common-shot");
        }

        /// <summary>
        /// Loads the same cone model, shader and sound as the other constructor. Nothing else is
        /// read, because Serialize writes only base properties.
        /// </summary>
        public DirtMover(string serialized) : base(serialized) 
        {
            this.ExplosionModel = ContentManager.Load<Model>("Models\\cone");
            this.ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt-mover");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\common-shot");
        }

        public override string Serialize()
        {
            return SerializeBaseProperties();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 3500); } }

        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }

        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 3500); } }

        protected override float ExplosionInitialRadius { get { return 2.0f; } }

        protected override float ExplosionMaximumRadius { get { return 10.0f; } }

        protected override Color ExplosionColor1 { get { return new Color(100, 100, 100, 250); } }

        protected override Color ExplosionColor2 { get { return new Color(190, 190, 190, 250); } }

        public override Color ExplosionLightColor { get { return new Color(255, 255, 255, 250); } }

        public override int ExplosionLightIntensity { get { return (int)(10 * ExplosionLightFadeFactor); } }

        /// <summary>
        /// With a factor of 1.0, AffectTerrain sets carved points exactly to the cone height.
        /// </summary>
        public override float DirtRemovalFactor { get { return 1.0f; } }

        public override string ToString()
        {
            return "Dirt Mover";
        }

        public override int Damage { get { return 0; } }

        /// <summary>
        /// Puts the centre 6 below the terrain at the impact point, where it becomes the cone's tip
        /// for AffectTerrain, then switches to exploding and plays the sound.
        /// </summary>
        public override void Impact()
        {
            // Flush impact to dirt
            Position.Y = Terrain.GetHeight(Position.Z, Position.X) - 6.0f;
            this.CurrentState = State.Exploding;

            // Play exploding audio
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        /// <summary>
        /// Scans a square 2 units wider than the radius on each side: it starts at X - 12 and -Z -
        /// 12 with size 24, and the inclusive loops visit 25 × 25 points. Rows follow -Z, so
        /// GetHeight takes the negated row as world Z, while UpdateDirtVertx takes the row itself.
        /// </summary>
        protected override void AffectTerrain()
        {
            Rectangle boundingBox = new Rectangle(
                (int)(Position.X - ExplosionMaximumRadius) - 2,
                (int)(-1 * Position.Z - ExplosionMaximumRadius) - 2,
                (int)(ExplosionMaximumRadius * 2 + 4),
                (int)(ExplosionMaximumRadius * 2 + 4));

            for (int z = 0; z <= boundingBox.Height; z++)
            {
                for (int x = 0; x <= boundingBox.Width; x++)
                {
                    float dz = Math.Abs(boundingBox.Top + z - (-1 * Position.Z));
                    float dx = Math.Abs(boundingBox.Left + x - (Position.X));
                    float distance = (float)Math.Sqrt((dz * dz) + (dx * dx));

                    // Only points within 10 units horizontally change. The target surface is a
                    // cone that rises one unit per unit of distance from the tip, capped at the
                    // tip plus 10.
                    if (distance <= ExplosionMaximumRadius)
                    {
                        float desiredHeight = Position.Y + distance;
                        float maxDesiredHeight = Position.Y + ExplosionMaximumRadius;
                        float currentHeight = Terrain.GetHeight(-1 * (boundingBox.Y + z), (boundingBox.X + x));
                        float heightAdjustment = 0.0f;

                        // Worked case with flat ground at 20: the tip is 14 and the cap 24. At
                        // distance 4 the cone is at 18, below the ground, so the adjustment is 2
                        // and the height becomes 18. At distance 8 the cone is at 22, above the
                        // ground, so the height stays 20. Where the ground rises past the cap, it
                        // is lowered only by cap minus cone.
                        if (!(desiredHeight > currentHeight))
                        {
                            if (maxDesiredHeight > currentHeight)
                            {
                                heightAdjustment = (currentHeight - desiredHeight) * DirtRemovalFactor;
                            }
                            else
                            {
                                heightAdjustment = (maxDesiredHeight - desiredHeight) * DirtRemovalFactor;
                            }
                        }

                        // Every point inside the radius is written back, and points needing no
                        // change keep their current height.
                        Terrain.UpdateDirtVertx(boundingBox.Y + z, (boundingBox.X + x), currentHeight - heightAdjustment);
                    }
                }
            }

            // Normals are recomputed over the same box only after all heights have changed; the
            // shadow map and cross-section are refreshed after that.
            Terrain.UpdateNormals(boundingBox.Top, boundingBox.Bottom, boundingBox.Left, boundingBox.Right);

            ShadowMap.UpdateShadowMap();
            CrossSection.UpdateCrossSection(Position, ExplosionMaximumRadius);
        }

        /// <summary>
        /// Radius grows from 2 to 10 over 3500 ms, so 1750 ms gives 6, and the cone is raised by
        /// half its radius. invisibleUnderY is -1 during growth, and during shrink it moves from
        /// 0.5 down to -0.5 as the ratio goes from 0 to 1.
        /// </summary>
        protected override void SetShaderParameters()
        {
            float invisibleUnderY = -1.0f;

            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                long currentTicks = CurrentExplosionTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeGrowthTime.Ticks;
                this.ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * ratio;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                this.ExplosionRadius = ExplosionMaximumRadius;
            }
            else
            {
                long currentTicks = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeShrinkTime.Ticks;
                this.ExplosionRadius = ExplosionMaximumRadius;
                invisibleUnderY = 0.5f - ratio;
            }

            Matrix rotation = Matrix.CreateFromYawPitchRoll(0, MathHelper.PiOver2, 0);
            Matrix scaling = Matrix.CreateScale(this.ExplosionRadius);
            Matrix translation = Matrix.CreateTranslation(Position.X, Position.Y + this.ExplosionRadius / 2f, Position.Z);
            Matrix world = rotation * scaling * translation;

            this.ExplosionEffect.Parameters["world"].SetValue(world);
            this.ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            this.ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            this.ExplosionEffect.Parameters["color1"].SetValue(ExplosionColor1.ToVector4());
            this.ExplosionEffect.Parameters["color2"].SetValue(ExplosionColor2.ToVector4());
            this.ExplosionEffect.Parameters["invisibleUnderY"].SetValue(invisibleUnderY);
            this.ExplosionEffect.Parameters["animOffset"].SetValue(this.AnimOffset);
        }
    }
}
