/*
 * Heals the firing tank over a fixed period instead of flying. The first constructor calls Impact
 * at once, and each UpdateExploding call adds a share of totalHeal, in proportion to the frame's
 * elapsed time, to a fractional buffer. Whole points move from that buffer into the tank's hit
 * points, which are capped at 50, while a countdown spaces out the heal sound. Serialize writes
 * the buffer and the countdown after the base properties, so the string constructor can resume a
 * heal that is under way.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Conf;
using Scorched.Actors;
using Scorched.Network;
using ScorchedNetworkMessages;

namespace Scorched.Shots
{
    /// <summary>
    /// Heals the firing tank by totalHeal hit points, spread evenly over the 3 s growth time, up to
    /// a cap of 50 hit points.
    /// </summary>
    public class FieldMedic : Shot
    {
        #region Members

        SoundEffect healSoundEffect;
        /// <summary>
        /// Fixed at construction from the shooter's id; every heal goes to this tank.
        /// </summary>
        Tank tank;
        /// <summary>
        /// Hit points earned but not yet applied; after a frame that applies healing it is always
        /// below 1.
        /// </summary>
        float healBuffer = 0;
        /// <summary>
        /// Countdown until the heal sound may play again; it is decremented every frame, even while
        /// the tank is not being healed.
        /// </summary>
        TimeSpan timeTilNextHealSound;

        /// <summary>
        /// The whole heal before the cap; with the tank at 30 hit points, only 20 of the 50 take
        /// effect.
        /// </summary>
        int totalHeal = 50;

        #endregion
        #region Constructors

        public FieldMedic(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\field-medic");
            healSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\field-medic-heal");
            tank = TankList.Tanks[shooter];

            // The first heal sound waits 280 ms; later ones wait 320 ms.
            timeTilNextHealSound = new TimeSpan(0, 0, 0, 0, 280);
            ShouldPlayFireSound = false;

            // Goes straight from firing to healing, with no flight.
            Impact();
        }

        /// <summary>
        /// Rebuilds a heal that is under way. Impact is not called here, and a missing
        /// TimeTilNextHealSound pair leaves the countdown at zero, so the sound may play on the
        /// first heal.
        /// </summary>
        public FieldMedic(string serialized)
            : base(serialized)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\field-medic");
            healSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\field-medic-heal");
            tank = TankList.Tanks[Shooter];

            ShouldPlayFireSound = false;

            string[] parameters = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string parameter in parameters)
            {
                string name = parameter.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                // Each pair must have a value after the colon, or index 1 throws.
                string value = parameter.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                switch (name)
                {
                    case "HealBuffer":
                        healBuffer = float.Parse(value);
                        break;
                    case "TimeTilNextHealSound":
                        // Stored as ticks, because Serialize writes timeTilNextHealSound.Ticks.
                        timeTilNextHealSound = new TimeSpan(long.Parse(value));
                        break;
                }
            }
        }

        #endregion
        #region Serialization

        /// <summary>
        /// The names written here must match the cases read by the string constructor.
        /// </summary>
        public override String Serialize()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(SerializeBaseProperties());
            builder.Append(string.Format("{0}:{1};", "HealBuffer", healBuffer));
            builder.Append(string.Format("{0}:{1};", "TimeTilNextHealSound", timeTilNextHealSound.Ticks));

            return builder.ToString();
        }

        #endregion
        #region Properties

        protected override TimeSpan ExplodeGrowthTime
        {
            // The heal period, and also the divisor for each frame's share of totalHeal.
            get { return new TimeSpan(0, 0, 0, 0, 3000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 0.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 0.0f; }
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
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            get { return (int)(0 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0; }
        }
        #endregion
        #region Update

        public override String ToString()
        {
            return "Field Medic";
        }

        public override int Damage { get { return 0; } }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // Both clocks advance before the check, so the frame that passes 3000 ms ends the shot
            // without healing; the applied total can fall just short of totalHeal.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            timeTilNextHealSound = timeTilNextHealSound.Subtract(timeElapsed);
            
            if (CurrentExplosionTime <= ExplodeGrowthTime)
            {
                // For a dying or dead tank the buffer does not fill, and that frame's share of the
                // heal is dropped.
                if (tank.State != Tank.States.Dying && tank.State != Tank.States.Dead)
                {
                    // Heal is accumulated as a fraction, e.g. a 16 ms frame adds 50 * 16 / 3000 ≈
                    // 0.27, and whole points are applied once the buffer reaches 1.
                    healBuffer += (float)totalHeal * timeElapsed.Ticks / ExplodeGrowthTime.Ticks;

                    if (healBuffer >= 1)
                    {
                        // Heal sound is rate-limited to once every 320 ms, and plays only while
                        // the tank is under the cap.
                        if (timeTilNextHealSound <= TimeSpan.Zero && tank.HitPoints < 50)
                        {
                            AudioPlayer.PlaySound(healSoundEffect, Position);
                            timeTilNextHealSound = new TimeSpan(0, 0, 0, 0, 320);
                        }

                        // The cast truncates, so a buffer of 1.6 applies 1 point and keeps 0.6.
                        tank.HitPoints += (int)healBuffer;

                        // The cap is applied after adding, so 49 + 2 becomes 50, not 51.
                        if (tank.HitPoints > 50)
                        {
                            tank.HitPoints = 50;
                        }

                        // Keeps the fractional remainder for the next frame.
                        healBuffer -= (int)healBuffer;
                    }
                }
            }
            else
            {
                // The heal lasts exactly the growth time, then the shot ends.
                return true;
            }

            // False keeps the shot running until the growth time has passed.
            return false;
        }
        #endregion
    }
}
