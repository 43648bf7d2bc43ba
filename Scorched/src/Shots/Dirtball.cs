/*
 * Dirtball shot that loads a dirt shader and sound, and times its blast as 1000 ms of growth, no
 * climax and 1000 ms of fading. UpdateExploding advances the shared explosion clock, piles terrain
 * once when growth ends and then lowers the dirt sphere. SetShaderParameters reads that same clock
 * to work out the radius and alpha it sends to the shader, so it depends on UpdateExploding having
 * advanced the time first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    /// <summary>
    /// Shot that piles dirt instead of digging: the negative removal factor adds terrain, and it
    /// deals no damage.
    /// </summary>
    public class Dirtball : Common.Shot
    {
        /// <summary>
        /// Both constructors load the same effect and sound and set the same colour parameter, so a
        /// change to one must be mirrored in the other.
        /// </summary>
        public Dirtball(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 00).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
        }

        /// <summary>
        /// The base constructor restores the shared state from the string that Serialize produced.
        /// </summary>
        public Dirtball(string serialized)
            : base(serialized)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 00).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
        }

        public override String Serialize()
        {
            // Only base properties are written, because Dirtball keeps no state of its own beyond
            // them.
            return SerializeBaseProperties();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            // With zero climax time, the fade begins as soon as growth ends, at 1000 ms.
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1000); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 1f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 12f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 240, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 64, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(0, 0, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            get { return 0; }
        }

        public override float DirtRemovalFactor
        {
            // A magnitude of 0.6 means the heap is smaller than a factor of 1 would give.
            get { return -0.6f; }
        }

        public override string ToString()
        {
            return "Dirtball";
        }

        public override int Damage
        {
            get { return 0; }
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // The clock is advanced before the checks, so every threshold below compares against
            // this update's time.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            // Terrain is changed once, when growth ends; the flag stops it repeating on later
            // updates.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;
                // Because the sink step is an else-if, the sphere does not move on the same update
                // that changes the terrain.
                AffectTerrain();
            }
            else if (CurrentExplosionTime > ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                // After growth the dirt sphere sinks at the configured fall speed while it fades
                // out; with zero climax time this begins on the update after the terrain change.
                Position.Y -= (float)(Configuration.DirtFallSpeedPerSec * timeElapsed.TotalSeconds);
            }
            // The blast ends once the clock passes the base total time, and returning true reports
            // that the explosion has finished.
            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                return true;
            }
            return false;
        }

        protected override void SetShaderParameters()
        {
            float alpha = 1;
            // Radius grows linearly from 1 to 12 over 1000 ms; for example at 500 ms it is 1 + 11
            // * 0.5 = 6.5.
            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                var timeElapsed = CurrentExplosionTime.Ticks;
                var timeRemaining = ExplodeGrowthTime.Ticks;

                // In this branch the clock is below the growth time, so the ratio stays between 0
                // and 1.
                var timeRatio = ((float)timeElapsed / (float)timeRemaining);
                ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * timeRatio;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                ExplosionRadius = ExplosionMaximumRadius;
            }
            else
            {
                // During shrink the radius stays at maximum and only alpha drops from 1 to 0 over
                // the 1000 ms shrink time.
                var timeElapsed = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                var timeRemaining = ExplodeShrinkTime.Ticks;
                var timeRatio = ((float)timeElapsed / (float)timeRemaining);
                ExplosionRadius = ExplosionMaximumRadius;
                // For example, at 1500 ms the fade has run 500 of 1000 ms, so alpha is 1 - 0.5 =
                // 0.5.
                alpha = 1 - timeRatio;
            }

            // The matrix turns the model 90 degrees in pitch, scales it evenly by the radius, and
            // then moves it to the shot position.
            Matrix world = Matrix.CreateFromYawPitchRoll(0, MathHelper.ToRadians(90), 0) *
                Matrix.CreateScale(ExplosionRadius) *
                Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);

            ExplosionEffect.Parameters["world"].SetValue(world);
            ExplosionEffect.Parameters["view"].SetValue(Cam.Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Cam.Camera.ProjectionMatrix);
            // Alpha is 1 throughout growth and drops only in the last branch above.
            ExplosionEffect.Parameters["alpha"].SetValue(alpha);
        }
    }
}
