/*
 * Dirt-adding shot whose explosion raises terrain instead of removing it and deals no damage.
 * UpdateExploding accumulates time and, once growth has passed, calls AffectTerrain a single time.
 * AffectTerrain raises heights inside a sphere around the shot and then refreshes normals, shadows
 * and the cross section. The cone then sinks as Position.Y drops, and SetShaderParameters turns
 * the elapsed time into its radius and alpha.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using Scorched.World;

namespace Scorched.Shots {
    public class DirtSlinger : Common.Shot {
        /// <summary>
        /// Both constructors load the same model, shader and sound and set the shader colour, so a
        /// deserialized shot draws like a fired one.
        /// </summary>
        public DirtSlinger(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed) {
                ExplosionModel = Scorched.ContentManager.Load<Model>("Models\\cone");
                ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
                ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
                ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\common-shot");
        }
        public DirtSlinger(string serialized)
            : base(serialized) {
            ExplosionModel = Scorched.ContentManager.Load<Model>("Models\\cone");
            ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\common-shot");
        }

        /// <summary>
        /// There are no extra fields, so only the base properties are written.
        /// </summary>
        public override string Serialize() {
            return SerializeBaseProperties();
        }

        /// <summary>
        /// Growth and shrink last 3.5 s each with no climax, so the terrain changes on the first
        /// update after 3.5 s.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 3500); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 3500); } }

        protected override float ExplosionInitialRadius { get { return 2.0f; } }
        protected override float ExplosionMaximumRadius { get { return 14.0f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 0, 240, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 64, 250); } }
        public override Color ExplosionLightColor { get { return new Color(0, 0, 0, 250); } }
        public override int ExplosionLightIntensity { get { return 0; } }

        /// <summary>
        /// Negative, so elevationDifference in AffectTerrain comes out negative, and subtracting it
        /// from terrainY raises the ground.
        /// </summary>
        public override float DirtRemovalFactor { get { return -0.6f; } }

        public override string ToString() {
            return "Dirtslinger";
        }
        public override int Damage {
            get {
                return 0;
            }
        }

        protected override void AffectTerrain() {
            // Square covering the sphere's footprint plus a 2-unit margin, with rows taken from
            // -Z; e.g. X=50, Z=-30 gives left 34, top 14, and width and height 32.
            Rectangle area = new Rectangle((int)(Position.X - ExplosionMaximumRadius) - 2,
                                           (int)(-1 * Position.Z - ExplosionMaximumRadius) - 2,
                                           (int)(ExplosionMaximumRadius * 2) + 4,
                                           (int)(ExplosionMaximumRadius * 2) + 4);

            // Bounds are inclusive, so a 32-wide area visits 33 by 33 points.
            for (int i = 0; i <= area.Height; i++) {
                for (int j = 0; j <= area.Width; j++) {
                    float distZ = Math.Abs(area.Top + (i) - (-1 * Position.Z));
                    float distX = Math.Abs(area.Left + (j) - Position.X);
                    float distT = (float)Math.Sqrt((distZ * distZ) + (distX * distX));

                    if (distT <= ExplosionMaximumRadius) {
                        float topSide = Position.Y + distT; //upper side for circle
                        float bottomSide = Position.Y + ExplosionMaximumRadius; //bottom side for circle

                        float terrainY = Terrain.GetHeight(-1 * (area.Y + i), area.X + (j));
                        float elevationDifference = 0.0f;

                        // Ground below topSide gets the whole span from topSide to bottomSide,
                        // scaled by the factor; at the centre, distT=0 gives 14 * -0.6 = -8.4,
                        // raising it by 8.4.
                        if (topSide > terrainY) {
                            elevationDifference = (bottomSide - topSide) * DirtRemovalFactor;
                        }
                        else if (bottomSide > terrainY) {
                            // Ground between topSide and bottomSide gets only the gap from its
                            // height up to bottomSide.
                            elevationDifference = (bottomSide - (terrainY)) * DirtRemovalFactor;
                        }
                        else {
                            elevationDifference = 0;
                        }

                        // Only negative differences are written, which means raising; ground at or
                        // above bottomSide is left alone.
                        if (elevationDifference < 0) {
                            Terrain.UpdateDirtVertx(area.Y + (i), area.X + (j), (terrainY - elevationDifference), Terrain.ColorDirt);
                        }
                    }
                }
            }

            // Refreshing normals, shadows and the cross section keeps lighting and the side view
            // matched to the new heights.
            Terrain.UpdateNormals(area.Top, area.Bottom, area.Left, area.Right);
            ShadowMap.UpdateShadowMap();
            CrossSection.UpdateCrossSection(Position, ExplosionMaximumRadius);
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed) {
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // TerrainAffected limits the terrain change to one call; on that frame the else branch
            // is skipped, so sinking starts on the next update.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime) {
                TerrainAffected = true;
                AffectTerrain();
            }
            else {
                if (CurrentExplosionTime > (ExplodeGrowthTime.Add(ExplodeClimaxTime))) {
                    // Lowering Position moves the cone down, because SetShaderParameters builds
                    // the world matrix from it.
                    Position.Y -= (float)(Configuration.DirtFallSpeedPerSec * timeElapsed.TotalSeconds);
                }
            }

            if (CurrentExplosionTime > ExplodeTotalTime) {
                return true;
            }

            return false;
        }

        protected override void SetShaderParameters() {
            float alpha;

            // The radius grows linearly from 2 to 14; at 1750 ms percent is 0.5 and the radius is
            // 8.
            if (CurrentExplosionTime < ExplodeGrowthTime) { //growth phase
                long currTime = CurrentExplosionTime.Ticks;
                float percent = (float)currTime / (float)ExplodeGrowthTime.Ticks;
                ExplosionRadius = ExplosionInitialRadius + ((ExplosionMaximumRadius - ExplosionInitialRadius) * percent);
                alpha = 1.0f;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime)) { //climax phase
                ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f;
            }
            else {//Fading out
                // The radius stays at its maximum while alpha falls linearly; at 5250 ms, 1750 of
                // 3500 ms have passed, so alpha is 0.5.
                long currTime = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float percent = (float)currTime / (float)ExplodeShrinkTime.Ticks;
                ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f - percent;
            }

            // The cone is pitched a quarter turn, scaled by the current radius, then moved to
            // Position.
            Matrix world = Matrix.CreateFromYawPitchRoll(0, (float)Math.PI / 2, 0) * Matrix.CreateScale(ExplosionRadius) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            ExplosionEffect.Parameters["world"].SetValue(world);
            ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            ExplosionEffect.Parameters["alpha"].SetValue(alpha);
        }
    }
}
