/*
 * Defines a terrain-shaping shot as a Shot subclass that only supplies constants: a gray explosion
 * growing from radius 2 to 19 over two seconds, no time at its peak, a half-second shrink, no
 * damage and a dirt removal factor of 0.8. Both constructors load the same shader and sound, so a
 * shot rebuilt from a serialized string renders and sounds like one fired locally. The base class
 * uses these values to drive the flight, the explosion and the terrain work.
 */
using System;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;

namespace Scorched.Shots
{
    public class MountainMover : Shot
    {
        public MountainMover(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionEffect = Scorched.ContentManager.Load<Microsoft.Xna.Framework.Graphics.Effect>(@"Shaders\Explosions\mountain-mover");
            this.ExplosionSoundEffect = Scorched.ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\mountain-mover");
        }

        public MountainMover(String serialized)
            : base(serialized)
        {
            this.ExplosionEffect = Scorched.ContentManager.Load<Microsoft.Xna.Framework.Graphics.Effect>(@"Shaders\Explosions\mountain-mover");
            this.ExplosionSoundEffect = Scorched.ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\mountain-mover");
        }

        /// <summary>
        /// Adds nothing beyond the base properties, because this shot keeps no state of its own.
        /// </summary>
        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 2000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            // With zero climax time the explosion goes straight from growing to shrinking.
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 500); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 19f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(140, 140, 140, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(210, 210, 210, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(255, 255, 255, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The int cast truncates, so once 3 * ExplosionLightFadeFactor falls below 1 the
            // intensity is 0.
            get { return (int)(3 * ExplosionLightFadeFactor); }
        }

        // default is 1.0 = 100%, 0.5 = 50% etc.
        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Mountain Mover";
        }

        /// <summary>
        /// The shot does no damage and acts only through its dirt removal and explosion settings.
        /// </summary>
        public override int Damage
        {
            get { return 0; }
        }
    }
}
