/*
 * Animates a tank's death in two phases and then spawns its death explosion. For stretchTime the
 * tank pulses: it widens on X/Z, then stretches on Y, and the pulses speed up as time passes, with
 * a sound at each half-cycle. For shakeTime after that, the tank is at normal scale and jitters
 * around the spot it held when the animation was created. On the update where LifeTime (4.6 s) is
 * exceeded, a "Death Explosion" shot is added at the tank's position.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.Actors.DeathAnimations
{
    public class Stretch : DeathAnimation
    {
        SoundEffect strechSoundEffect;
        SoundEffect shakeSoundEffect;

        float minAnimSpeed = 0.5f;
        float maxAnimSpeed = 2.7f;
        float maxScaleXz = 2f;
        float maxScaleY = 4.5f;
        Vector3 originalPosition;

        TimeSpan stretchTime = new TimeSpan(0, 0, 0, 0, 4000);
        TimeSpan shakeTime = new TimeSpan(0, 0, 0, 0, 600);
        TimeSpan timePerShake = new TimeSpan(0, 0, 0, 0, 50);

        float maxShake = 2.5f;

        bool havePlayedShakeSoundEffect;

        /// <summary>
        /// Starts at zero so the first shake-phase update subtracts below zero and shakes at once.
        /// </summary>
        TimeSpan timeTilNextShake = new TimeSpan(0, 0, 0, 0);
        float animCycle = 0;
        /// <summary>
        /// Starting above 0.5 makes the first update, whose animCycle is below 0.5, count as a
        /// crossing and play the stretch sound.
        /// </summary>
        float lastAnimCycle = 1;

        float scaleXz = 1;
        float scaleY = 1;

        protected override TimeSpan LifeTime
        {
            get { return stretchTime + shakeTime; }
        }

        public Stretch(Tank tank)
            : base(tank)
        {
            strechSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
            shakeSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\x-tinguisher");
            originalPosition = tank.Position;
        }

        public override bool Update(GameTime gameTime)
        {
            // The base call runs first, so ElapsedTime already includes this frame when the phase
            // is chosen.
            bool lifeTime = base.Update(gameTime);
            if (ElapsedTime < stretchTime)
            {
                // Pulse rate rises linearly from 0.5 to 2.7 cycles per second; for example, at 2 s
                // of 4 s it is 0.5 + 2.2 * 0.5 = 1.6.
                float animSpeed = minAnimSpeed + ((maxAnimSpeed - minAnimSpeed) * ((float)ElapsedTime.Ticks / (float)stretchTime.Ticks));
                animCycle += animSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (animCycle > 1) animCycle %= 1;

                // Fires when the cycle crosses 0.5 upward, and also when it wraps from near 1 back
                // below 0.5, so the sound plays twice per cycle.
                if (lastAnimCycle < 0.5 && animCycle > 0.5 || lastAnimCycle > 0.5 && animCycle < 0.5)
                {
                    AudioPlayer.PlaySound(strechSoundEffect, new Vector3(Tank.Position.X, Tank.Position.Y, -1*Tank.Position.Z));
                }
                lastAnimCycle = animCycle;

                if (animCycle < 0.5)
                {
                    scaleY = 1.0f;
                    // A triangle peaking at 0.25: animCycle 0.25 gives scaleXz 2, and 0.1 gives 1
                    // + 1 * (1 - 0.6) = 1.4.
                    scaleXz = 1.0f + ((maxScaleXz - 1.0f) * (float)(1 - (Math.Abs(animCycle - 0.25) / 0.25)));
                }
                else
                {
                    scaleXz = 1.0f;
                    scaleY = 1.0f + ((maxScaleY - 1.0f) * (float)(1 - (Math.Abs(animCycle - 0.75) / 0.25)));
                }


                Tank.StretchFactorXz = scaleXz;
                Tank.StretchFactorY = scaleY;
            }
            else
            {
                if (!havePlayedShakeSoundEffect)
                {
                    havePlayedShakeSoundEffect = true;
                    AudioPlayer.PlaySound(shakeSoundEffect, new Vector3(Tank.Position.X, Tank.Position.Y, -1 * Tank.Position.Z));
                }

                Tank.StretchFactorXz = 1f;
                Tank.StretchFactorY = 1f;
                timeTilNextShake = timeTilNextShake.Subtract(gameTime.ElapsedGameTime);
                if (timeTilNextShake < TimeSpan.Zero)
                {
                    timeTilNextShake = timePerShake;

                    // Offsets lie in [-1.25, 1.25) on X and Z only, and are applied to
                    // originalPosition so they never accumulate.
                    Vector3 shake = new Vector3(((float)Tank.Random.NextDouble() - 0.5f) * maxShake, 0, ((float)Tank.Random.NextDouble() - 0.5f) * maxShake);

                    Tank.Position = originalPosition + shake;
                }
            }

            if (lifeTime)
            {
                // Z is negated, as in the sound positions above.
                Vector3 p = new Vector3(Tank.Position.X, Tank.Position.Y, -1 * Tank.Position.Z);

                ShotHandler.AddShots(Shot.CreateShot(Tank.Id, "Death Explosion", p, Vector3.Zero));
            }

            return lifeTime;
        }
    }
}
