/*
 * An explosion shot with no flight. The gameplay constructor loads its sound, turns off the fire
 * sound and calls Impact, which this class does not override, while the string constructor only
 * restores the base properties. Its green explosion grows from radius 2 to 9 over 300 ms and
 * shrinks over another 300 ms, deals 99 damage, removes dirt at factor 1 and tells the explosion
 * shader not to draw rings.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class ShieldDisarmHit : Common.Shot
    {
        public ShieldDisarmHit(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-disarm-hit");

            this.ShouldPlayFireSound = false;

            // Impact comes last so ExplosionSoundEffect is already loaded when it runs.
            this.Impact();
        }

        /// <summary>
        /// No Impact call here, so restoring the shot does not trigger its impact again.
        /// </summary>
        public ShieldDisarmHit(string serialized)
            : base(serialized)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-disarm-hit");

            this.ShouldPlayFireSound = false;
        }

        public override String Serialize()
        {
            StringBuilder text = new StringBuilder();

            text.Append(this.SerializeBaseProperties());

            return text.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 300); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 300); } }

        protected override float ExplosionInitialRadius { get { return 2f; } }
        protected override float ExplosionMaximumRadius { get { return 9f; } }

        protected override Color ExplosionColor1 { get { return new Color(0, 115, 0, 250); } } // Dark Green
        protected override Color ExplosionColor2 { get { return new Color(0, 247, 0, 250); } } // Light Green
        public override Color ExplosionLightColor { get { return new Color(0, 240, 0, 250); } } // Light Green

        public override int ExplosionLightIntensity { get { return (int)(5f * this.ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 1f; } }

        public override String ToString()
        {
 	        return "Shield Disarm Hit";
        }

        public override int Damage
        {
            get { return 99; }
        }

        protected override void SetShaderParameters()
        {
            base.SetShaderParameters();

            // Set after the base parameters so this value is the one the shader receives.
            this.ExplosionEffect.Parameters["drawRings"].SetValue(false);
        }
    }
}
