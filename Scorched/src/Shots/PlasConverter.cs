/*
 * Defines a shot whose explosion deals no damage, removes no dirt and gives no light, and instead
 * paints the terrain it touches with the plastic colour. On each update, UpdateExploding grows the
 * radius linearly from 2 toward 24 over 4000 ms. AffectTerrain then recolours every terrain vertex
 * whose height lies inside that sphere around Position, and the terrain buffers are refreshed.
 * Once ExplodeTotalTime is passed, normals, shadow map and cross section are rebuilt for the whole
 * area, and true ends the explosion.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Scorched.Utils;
using Scorched.World;

using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class PlasConverter : Shot
    {

        public PlasConverter(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed) {
        }
        public PlasConverter(string serialized)
            : base(serialized) {
        }

        public override string Serialize() {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime {
            get { return new TimeSpan(0, 0, 0, 0, 4000); }
        }

        protected override TimeSpan ExplodeClimaxTime {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius {
            get { return 24.0f; }
        }

        protected override Color ExplosionColor1 {
            get {
                return new Color(240, 0, 240, 250);
            }
        }

        protected override Color ExplosionColor2 {
            get {
                return new Color(96, 0, 64, 250);
            }
        }

        public override Color ExplosionLightColor {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity {
            get { return 0; }
        }

        public override float DirtRemovalFactor {
            get { return 0.0f; }
        }

        public override string ToString() {
            return "PlasConverter";
        }

        public override int Damage {
            get { return 0; }
        }

        /// <summary>
        /// Empty, so this override draws no explosion sphere; the effect shows only through the
        /// recoloured terrain.
        /// </summary>
        protected override void DrawExplosion() {
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed) {

            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            long millisecondsSpentExplodeGrow = CurrentExplosionTime.Ticks;
            // This is the fraction of the growth time elapsed, in ticks on both sides. After 1000
            // of the 4000 ms it is 0.25, giving a radius of 2 + 22 × 0.25 = 7.5.
            float percentageDone = (float)millisecondsSpentExplodeGrow / (float)ExplodeGrowthTime.Ticks;
            ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * percentageDone;

            AffectTerrain();

            // Vertex colours change on every update, so the buffers are refreshed each time, while
            // normals, shadow map and cross section are rebuilt only once, at the end.
            Terrain.UpdateBuffers();
            
            if (CurrentExplosionTime > ExplodeTotalTime) {
                // Terrain rows run along negative Z, so -Position.Z is the centre row; the box
                // covers the radius plus a two-cell margin on each side.
                Rectangle affectedTerrain = new Rectangle((int)(Position.X - ExplosionRadius) - 2, (int)(-1.0f * Position.Z - ExplosionRadius) - 2, (int)(ExplosionRadius * 2) + 4, (int)(ExplosionRadius * 2) + 4);
                Terrain.UpdateNormals(affectedTerrain.Top, affectedTerrain.Bottom, affectedTerrain.Left, affectedTerrain.Right);
                ShadowMap.UpdateShadowMap();
                CrossSection.UpdateCrossSection(Position, ExplosionMaximumRadius);

                return true;
            }

            return false;
        }

        protected override void AffectTerrain() {
            Rectangle surroundingTerrain = new Rectangle((int)(Position.X - ExplosionRadius) - 2, (int)(-Position.Z - ExplosionRadius) - 2, (int)(ExplosionRadius * 2) + 4, (int)(ExplosionRadius * 2) + 4);
            // Both loops use <=, so the scan covers Width + 1 columns and Height + 1 rows.
            for (int j = 0; j <= surroundingTerrain.Height; j++)
            {
                for (int i = 0; i <= surroundingTerrain.Width; i++)
                {

                    float differenceHeight = System.Math.Abs(surroundingTerrain.Top + j - -1.0f * Position.Z);
                    float differenceWidth = System.Math.Abs(surroundingTerrain.Left + i - Position.X);

                    float distanceFromCenter = (float)System.Math.Sqrt((differenceHeight * differenceHeight) + (differenceWidth * differenceWidth));

                    if (distanceFromCenter <= ExplosionRadius)
                    {
                        // This is half the vertical extent of the sphere at this horizontal
                        // distance. With radius 5 and a cell 3 units away it is √(25 − 9) = 4, so
                        // the band runs from Y − 4 to Y + 4.
                        float heightFromCenter = (float)System.Math.Sqrt((ExplosionRadius * ExplosionRadius) - (differenceWidth * differenceWidth) - (differenceHeight * differenceHeight));

                        //fulhet har att göra med att vi ehler måste veta terränghöjden i varje index, inte i indexens origo
                        float HeightDown = Position.Y - heightFromCenter;
                        float HeightUp = Position.Y + heightFromCenter;


                        // Raising the lower bound to 0.01 means terrain lower than 0.01 never
                        // falls inside the band and is never recoloured.
                        if (HeightDown < 0.01f)
                        {
                            HeightDown = 0.01f;
                        }
                        float terrainHeight = Terrain.GetHeight(-1 * (surroundingTerrain.Top + j), (surroundingTerrain.Left + i));
                        // Only vertices whose surface height lies within the band change colour;
                        // no height is altered.
                        if (HeightDown <= terrainHeight && HeightUp >= terrainHeight)
                        {
                            Terrain.UpdateDirtVertx(surroundingTerrain.Top + j, surroundingTerrain.Left + i, Terrain.ColorPlastic);

                        }
                    }
                }
            }
        }
    }
}
