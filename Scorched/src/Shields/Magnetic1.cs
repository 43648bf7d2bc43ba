/*
 * Shield that pushes nearby enemy shots upward. Each AffectShots call scans ShotHandler.Shots and
 * picks every flying shot fired by another tank that is inside a cylinder above the shield. It
 * raises that shot's vertical speed and writes the changed shot back through
 * ShotHandler.UpdateShot. Shots whose name is "Smart Bomb" are skipped. The first time a shot is
 * caught, its predicted impact is registered once, tracked by shot Id. A sound repeats while shots
 * are being pushed. Magnetic3 reuses all of this with different numbers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shields.Common;
using Scorched.Shots.Common;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Magnetic1 : Shield
    {
        /// <summary>
        /// Upward speed added per second of elapsed time. Subclasses such as Magnetic3 overwrite it
        /// in their constructors.
        /// </summary>
        protected float MagneticSpeedPerSecond;

        /// <summary>
        /// Detection cylinder, measured from the shield's Position: horizontal radius proximityXz
        /// in the X/Z plane, vertical band from magneticBase to magneticHeight above it.
        /// </summary>
        private float proximityXz;
        private float magneticBase;
        private float magneticHeight;
        private SoundEffect soundEffect;
        /// <summary>
        /// Time counted toward the next replay of the sound. It starts at the full Duration so the
        /// first caught shot plays the sound at once.
        /// </summary>
        private TimeSpan soundPlayedFor;

        public Magnetic1(Tank owner) : base(owner)
        {
            MaxAlpha = 0.85f;
            ShieldEffect = ContentManager.Load<Effect>(@"Shaders\Shields\magnetic");
            soundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\shield-magnetic");
            soundPlayedFor = soundEffect.Duration;
            MagneticSpeedPerSecond = 16;

            proximityXz = 10;
            magneticBase = 6;
            magneticHeight = 35;
        }

        public override string ToString()
        {
            return "Magnetic 1";
        }

        public override float GetAbsorbFactor()
        {
            return 1;
        }

        /// <summary>
        /// Ids of shots already given RegisterPredictedImpact, so each caught shot registers only
        /// once. The list is emptied only on a tick where no shot qualifies.
        /// </summary>
        private readonly List<Guid> alreadyRegisteredShots = new List<Guid>();

        protected override void AffectShots(TimeSpan timeElapsed)
        {
            bool noApplicableShotsFound = true;
            var shotsToUpdate = new List<Shot>();
            foreach (Shot shot in ShotHandler.Shots)
            {
                // All four conditions must hold: the shot is not "Smart Bomb", it is still flying,
                // it was not fired by this shield's tank, and it is inside the detection cylinder.
                if (shot.ToString() != "Smart Bomb" && shot.CurrentState == Shot.State.Flying && shot.Shooter != TankId && InProximity(shot))
                {
                    noApplicableShotsFound = false;
                    if(!alreadyRegisteredShots.Contains(shot.Id))
                    {
                        alreadyRegisteredShots.Add(shot.Id);
                        shot.RegisterPredictedImpact();
                    }
                    var newSpeed = new Vector3(shot.Speed.X, shot.Speed.Y, shot.Speed.Z);
                    // Uses the Milliseconds component of the elapsed time. With the default 16 per
                    // second and a 20 ms tick, Y grows by 16 * 20 / 1000 = 0.32. The result is
                    // capped at Configuration.MaxShotSpeed.
                    newSpeed.Y = newSpeed.Y + MagneticSpeedPerSecond* timeElapsed.Milliseconds / 1000;
                    if (newSpeed.Y > Conf.Configuration.MaxShotSpeed)
                    {
                        newSpeed.Y = Conf.Configuration.MaxShotSpeed;
                    }
                    // A shot with no horizontal speed at all is given a small X component of 0.01.
                    if (newSpeed.X == 0 && newSpeed.Z == 0)
                    {
                        newSpeed.X = 0.01f;
                    }
                    shot.Speed = newSpeed;
                    shotsToUpdate.Add(shot);

                    // Elapsed time is added once per caught shot, so several shots in range
                    // advance the counter faster. After a play the counter restarts at 70 ms, so
                    // the next play comes Duration minus 70 ms later.
                    soundPlayedFor = soundPlayedFor.Add(timeElapsed);
                    if (soundPlayedFor >= soundEffect.Duration)
                    {
                        AudioPlayer.PlaySound(soundEffect, shot.Position);
                        soundPlayedFor = TimeSpan.FromMilliseconds(70);
                    }
                }
            }
            // Forgetting all Ids once nothing is in range means a shot that leaves and later
            // re-enters registers its predicted impact again.
            if (noApplicableShotsFound)
            {
                alreadyRegisteredShots.Clear();
            }
            // The changed shots are written back only after the loop over ShotHandler.Shots has
            // finished.
            foreach (Shot shot in shotsToUpdate)
            {
                ShotHandler.UpdateShot(shot);
            }
        }

        private bool InProximity(Shot shot)
        {
            // Example with the default numbers: a shot 20 units above the shield and 8 units away
            // horizontally lies between 6 and 35 and within 10, so it returns true. A shot 4 units
            // above fails the height test, whatever its distance.
            if (shot.Position.Y >= Position.Y + magneticBase && shot.Position.Y <= (Position.Y + magneticHeight))
            {
                float d = Vector2.Distance(new Vector2(shot.Position.X, shot.Position.Z), new Vector2(Position.X, Position.Z));
                if (d <= proximityXz)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
