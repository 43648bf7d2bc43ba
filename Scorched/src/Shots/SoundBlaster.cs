/*
 * Defines a shot whose explosion, drawn with its own effect, grows from radius 5 to 40 over 1500
 * ms, holds there for 1800 ms, and calls DoDamage once when growth ends. Both constructors load
 * the same shader and sound and set AlwaysDoMaxDamage, so a deserialized shot behaves like a
 * freshly fired one. It has a DirtRemovalFactor of 0, a light intensity of 0, and serializes only
 * the base properties. UpdateExploding advances the timer and animation offset each frame, and
 * SetShaderParameters turns the elapsed time into radius, alpha and matrices for the shader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Scorched.World;
using Scorched.Utils;
using System.Linq;
using Scorched.Actors;
using Scorched.Cam;
using Scorched.Conf;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class SoundBlaster : Shot
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of SoundBlaster.
        /// </summary>
        /// <param name="shooter">The shooting tank's ID.</param>
        /// <param name="position">The starting position.</param>
        /// <param name="speed">The starting speed.</param>
        public SoundBlaster(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\sound-blaster");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\sound-blaster");
            this.AlwaysDoMaxDamage = true;
        }

        /// <summary>
        /// Deserializes a Shot.
        /// </summary>
        /// <param name="serialized">The serialized shot.</param>
        /// <returns>The deserialized shot.</returns>
        /// <remarks>
        /// Use Shot.Deserialize to deserialize a shot.  This constructor only deserializes non-abstract shots.
        /// </remarks>
        public SoundBlaster(string serialized)
            : base(serialized)
        {
            this.ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\sound-blaster");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\sound-blaster");
            this.AlwaysDoMaxDamage = true;
        }

        #endregion

        #region Serialize & deserialize

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.SerializeBaseProperties());
            return sb.ToString();

        }

        #endregion

        #region Shot properties

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1500); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1800); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 5.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 40.0f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(6, 9, 204, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(240, 0, 160, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(160, 0, 255, 250); }
        }

        /// <summary>
        /// Multiplying by 0 makes the intensity 0, whatever the fade factor is.
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(0 * this.ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.0f; }
        }

        #endregion

        #region Overriden methods

        public override string ToString()
        {
            return "Sound Blast'er";
        }

        #endregion

        #region Properties

        public override int Damage
        {
            get { return 40; }
        }

        #endregion

        #region Update

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            this.CurrentExplosionTime = this.CurrentExplosionTime.Add(timeElapsed);

            // AnimOffset feeds the shader's animOffset, and subtracting 1 once it passes 1 keeps
            // it cycling; for example, 0.95 + 0.1 = 1.05 becomes 0.05, provided AnimSpeed is at
            // most 1.
            this.AnimOffset += this.AnimSpeed;
            if (this.AnimOffset > 1) this.AnimOffset--;

            // TerrainAffected serves as a done-once flag, so damage is applied in the first frame
            // past the 1500 ms growth time and no terrain call is made here.
            if (!this.TerrainAffected && this.CurrentExplosionTime > this.ExplodeGrowthTime)
            {
                this.TerrainAffected = true;
                this.DoDamage();
            }

            // Returning true tells the caller the shot has finished.
            if (this.CurrentExplosionTime > this.ExplodeTotalTime)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Protected methods

        protected override List<int> TanksHit()
        {
            List<int> hit = new List<int>();

            foreach (Tank tank in TankList.Tanks)
            {
                // A tank counts as hit when it is alive, within 6 units of the shot vertically,
                // and its distance to the shot, with the shot's Z negated, minus TankModelScale is
                // at most the 40-unit maximum radius. For example, a tank 43 units away is hit
                // once TankModelScale is 3 or more.
                if (tank.HitPoints > 0 && Math.Abs(this.Position.Y - tank.Position.Y) <= 6.0f &&
                    Vector3.Distance(new Vector3(this.Position.X, this.Position.Y, -1 * this.Position.Z), tank.Position) -
                    Configuration.TankModelScale <= this.ExplosionMaximumRadius)
                {
                    hit.Add(tank.Id);
                }
            }

            return hit;
        }

        protected override void SetShaderParameters()
        {
            float alpha;
            // During growth the radius rises linearly with elapsed time; at 750 ms progress is 0.5
            // and the radius is 5 + 35 * 0.5 = 22.5.
            if (this.CurrentExplosionTime < this.ExplodeGrowthTime)
            {
                long growthTimeElapsed = this.CurrentExplosionTime.Ticks;
                float progress = (float)growthTimeElapsed / (float)this.ExplodeGrowthTime.Ticks;

                this.ExplosionRadius = this.ExplosionInitialRadius + (this.ExplosionMaximumRadius - this.ExplosionInitialRadius) * progress;
                alpha = 1.0f;
            }
            else if (this.CurrentExplosionTime < this.ExplodeGrowthTime.Add(this.ExplodeClimaxTime))
            {
                // From 1500 ms to 3300 ms the radius stays at 40 and alpha stays at 1.
                this.ExplosionRadius = this.ExplosionMaximumRadius;
                alpha = 1.0f;
            }
            else
            {
                long shrinkTimeElapsed = this.CurrentExplosionTime.Ticks - this.ExplodeGrowthTime.Ticks - this.ExplodeClimaxTime.Ticks;
                float progress = (float)shrinkTimeElapsed / (float)this.ExplodeShrinkTime.Ticks;

                this.ExplosionRadius = this.ExplosionMaximumRadius - (this.ExplosionMaximumRadius - this.ExplosionInitialRadius) * progress;
                alpha = 1 - progress;
            }

            // XNA multiplies row vectors left to right, so the mesh is first turned a quarter turn
            // in pitch, then scaled to the radius in X and Z and to 4 in Y, then moved to the
            // shot's position.
            Matrix transform = Matrix.CreateFromYawPitchRoll(0, MathHelper.PiOver2, 0) * Matrix.CreateScale(this.ExplosionRadius, 4, this.ExplosionRadius) * Matrix.CreateTranslation(this.Position.X, this.Position.Y, this.Position.Z);

            // These names must match the parameters declared in the loaded sound-blaster effect.
            this.ExplosionEffect.Parameters["world"].SetValue(transform);
            this.ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            this.ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);

            this.ExplosionEffect.Parameters["color1"].SetValue(this.ExplosionColor1.ToVector4());
            this.ExplosionEffect.Parameters["color2"].SetValue(this.ExplosionColor2.ToVector4());
            this.ExplosionEffect.Parameters["alpha"].SetValue(alpha);

            this.ExplosionEffect.Parameters["animOffset"].SetValue(this.AnimOffset);
        }

        #endregion
    }
}
