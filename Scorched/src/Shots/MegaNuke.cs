/*
 * A large nuclear explosion using the nuke shader and sound. It reaches its full radius of 20
 * immediately, because the initial and maximum radius are equal. It grows for 0.1 seconds, holds
 * for 1.2 seconds, and has no shrink phase. It removes dirt at a factor of 1 and deals 226 damage.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Actors;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class MegaNuke : Common.Shot
    {
        public MegaNuke(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\nuke");
            AnimSpeed = 0.08f;
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\nuke");
        }

        /// <summary>
        /// Repeats the asset and AnimSpeed setup of the other constructor, so a shot rebuilt from
        /// serialized text draws and sounds the same.
        /// </summary>
        public MegaNuke(string serialized)
            : base(serialized)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\nuke");
            AnimSpeed = 0.08f;
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\nuke");
        }

        public override String Serialize()
        {
            // Only the base properties are written; this shot has no extra state to save.
            StringBuilder serialized = new StringBuilder();
            serialized.Append(SerializeBaseProperties());
            return serialized.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 100); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1200); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 20f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 20f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(200, 000, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(255, 255, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(240, 100, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // Light peaks at 60 and fades with the base factor. For example, a factor of 0.5 gives
            // 30.
            get { return (int)(60 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 1f; }
        }

        public override string ToString()
        {
            return "Mega Nuke";
        }

        public override int Damage
        {
            get { return 226; }
        }
    }
}
