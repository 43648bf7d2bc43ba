/*
 * Animates a dirt explosion as a sphere that grows, drops dirt on the terrain once, then sinks and
 * fades. Both constructors load the same dirt shader, tint and sound, and serialization keeps only
 * the base properties. UpdateExploding advances CurrentExplosionTime and moves Position, and
 * SetShaderParameters reads both to set the sphere's size, place and alpha. The timing overrides
 * split the explosion into growth, climax and shrink phases for both methods.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Cam;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    /// <summary>
    /// Shot that throws a large dirt mound of radius 24 and deals no damage.
    /// </summary>
    public class BigDirtball : Shot
    {
        public BigDirtball(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
        }

        /// <summary>
        /// Rebuilds a shot from the string made by Serialize, which holds only base properties, so
        /// the shader, tint and sound must be loaded again here exactly as in the other
        /// constructor.
        /// </summary>
        public BigDirtball(string serialized) : base(serialized) 
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
        }

        public override string Serialize()
        {
            return SerializeBaseProperties();
        }

        /// <summary>
        /// Growth lasts 2 s, climax 0 s and shrink 1.5 s, so sinking and fading begin as soon as
        /// growth ends.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 2000); } }

        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }

        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 1500); } }

        protected override float ExplosionInitialRadius { get { return 1f; } }

        protected override float ExplosionMaximumRadius { get { return 24.0f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 0, 240, 250); } }

        protected override Color ExplosionColor2 { get { return new Color(96, 0, 64, 250); } }

        public override Color ExplosionLightColor { get { return new Color(0, 0, 0, 250); } }

        /// <summary>
        /// Zero intensity means the explosion casts no light, whatever ExplosionLightColor holds.
        /// </summary>
        public override int ExplosionLightIntensity { get { return 0; } }

        /// <summary>
        /// The negative factor makes the base terrain routine add dirt, at 0.4 of the removal
        /// amount.
        /// </summary>
        public override float DirtRemovalFactor { get { return -0.4f; } }

        public override string ToString()
        {
            return "Big Dirtball";
        }

        public override int Damage { get { return 0; } }

        /// <summary>
        /// After growth the terrain gets its dirt exactly once, and after that the sphere sinks
        /// each frame until the total time ends.
        /// </summary>
        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // CurrentExplosionTime is shared with SetShaderParameters, so it is advanced before
            // either phase check is made.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // Is explosion growth phase done?
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                // The flag is set before AffectTerrain runs, so later frames skip this branch and
                // go on to the falling branch instead.
                TerrainAffected = true;

                // Affect Terrain
                AffectTerrain();
            }
            else if (CurrentExplosionTime > ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                // start falling
                Position.Y -= (float)(Configuration.DirtFallSpeedPerSec * timeElapsed.TotalSeconds);
            }

            // Exploding is total completed
            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                // Returning true tells the caller the explosion has ended; every earlier frame
                // returns false.
                return true;
            }

            return false;
        }

        protected override void SetShaderParameters()
        {
            float alpha;

            // Radius grows from 1 to 24 over 2 s, so at 1 s it is 12.5. Alpha then fades from 1 to
            // 0 over 1.5 s.
            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                // Example: at 0.5 s the ratio is 0.25, so the radius is 1 + 23 * 0.25 = 6.75.
                long currentTicks = CurrentExplosionTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeGrowthTime.Ticks;
                this.ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * ratio;
                alpha = 1.0f;
            }
            else if (CurrentExplosionTime.Ticks < ExplodeGrowthTime.Add(ExplodeClimaxTime).Ticks)
            {
                this.ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f;
            }
            else
            {
                // Ticks are counted from the end of growth and climax. Example: at 2.75 s this
                // gives 0.75 s, a ratio of 0.5 and an alpha of 0.5.
                long currentTicks = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeShrinkTime.Ticks;
                this.ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f - ratio;
            }

            // Pitching the sphere by a quarter turn tilts the model before it is scaled.
            Matrix rotation = Matrix.CreateFromYawPitchRoll(0, MathHelper.PiOver2, 0);
            Matrix scaling = Matrix.CreateScale(this.ExplosionRadius);
            Matrix translation = Matrix.CreateTranslation(Position.X, Position.Y, Position.Z); 
            // XNA multiplies row vectors, so each vertex is rotated first, then scaled by the
            // radius, then moved to Position.
            Matrix world = rotation * scaling * translation;
            this.ExplosionEffect.Parameters["world"].SetValue(world);
            this.ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            this.ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            // Position.Y is lowered each frame by UpdateExploding, so the translation above makes
            // the drawn sphere sink while alpha fades it out.
            this.ExplosionEffect.Parameters["alpha"].SetValue(alpha);
        }
    }
}
