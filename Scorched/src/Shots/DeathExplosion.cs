/*
 * A shot that is already exploding when created. It is a short cyan blast that grows from radius 2
 * to 8 over 500 ms, has no climax, shrinks over 250 ms and deals 20 damage. Both constructors load
 * the common explosion shader and the death explosion sound, turn off the fire sound and play the
 * explosion sound at once. Only the positional constructor sets the Exploding state itself.
 * Serialization adds nothing beyond the base properties.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Conf;
using Microsoft.Xna.Framework.Audio;
using Scorched.Shots.Common;
using Scorched.Actors;
using Scorched.Audio;

namespace Scorched.Shots
{
    public class DeathExplosion : Shot
    {
        public override string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            //Let the base class serialize the rest
            builder.Append(SerializeBaseProperties());

            return builder.ToString();
        }

        public DeathExplosion(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ShouldPlayFireSound = false;
            // Skips the flying phase so the blast starts where it is created.
            CurrentState = State.Exploding;
            AnimSpeed = 0.1f;
            ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\common");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\death-explosion");
            // Position is already set by the base constructor, so the sound plays at the blast's
            // location.
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        public DeathExplosion(string serialized)
            : base(serialized)
        {
            // Each deserialized copy also plays the explosion sound as soon as it is built.
            ShouldPlayFireSound = false;
            AnimSpeed = 0.1f;
            ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\common");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\death-explosion");
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 500); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 250); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 8.0f; }
        }

        /// <summary>
        /// Color used by the Effect for the sphere surface
        /// </summary>
        protected override Color ExplosionColor1
        {
            get { return new Color(0, 247, 247, 250); }
        }

        /// <summary>
        /// Color used by the Effect for the rings
        /// </summary>
        protected override Color ExplosionColor2
        {
            get { return new Color(0, 115, 115, 250); }
        }

        /// <summary>
        /// Color used by the glowing explosion light
        /// </summary>
        public override Color ExplosionLightColor
        {
            get { return new Color(0, 247, 247, 250); }
        }

        /// <summary>
        /// Intensity of the explosion light
        /// </summary>
        public override int ExplosionLightIntensity
        {
            // Base value 5 is scaled by the fade factor and truncated: a factor of 0.5 gives 2.
            get { return (int)(5 * ExplosionLightFadeFactor); }
        }

        /// <summary>
        /// Determines how much dirt is removed by collisions
        /// </summary>
        public override float DirtRemovalFactor
        {
            get { return 1.00f; }
        }

        public override string ToString()
        {
            return "Death Explosion";
        }

        public override int Damage
        {
            get { return 20; }
        }
    }
}
