/*
 * Implements a shot that moves the shooter's tank instead of exploding. On its first Update, the
 * client whose HUD player fired it sets that player's MaxMoveDistance to 160 and puts the tank
 * into destination selection. Player.Update then handles the selection, and this client also plays
 * the move sound. Update returns true at once on every client, so the shot never flies or
 * explodes. It deals zero damage, gives no light, suppresses the fire sound and serializes only
 * the base properties.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Hud;
using Shot = Scorched.Shots.Common.Shot;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class MegaMoveTank : Shot
    {
        #region Constructors

        public MegaMoveTank(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\move-tank");
            // The launch sound is suppressed; the move sound in Update replaces it.
            ShouldPlayFireSound = false;
        }

        public MegaMoveTank(string serialized)
            : base(serialized)
        {
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\move-tank");
            ShouldPlayFireSound = false;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Nothing beyond the base properties is written, since this shot carries no state of its
        /// own.
        /// </summary>
        public override string Serialize()
        {
            var serializedMoveTank = new StringBuilder();
            serializedMoveTank.Append(SerializeBaseProperties());

            return serializedMoveTank.ToString();
        }

        #endregion

        #region Abstract Members Implementation

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 400); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 200); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 10f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 240, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(096, 0, 064, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // Multiplying by zero makes the light intensity 0 at every fade level.
            get { return (int)(0 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        #endregion

        #region Overrides / Overloads

        public override string ToString()
        {
            return "Mega Move Tank";
        }

        public override int Damage
        {
            get { return 0; }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Copied into Player.MaxMoveDistance, so the destination can range from 160 units ahead to
        /// 160 units behind the tank.
        /// </summary>
        private float moveDistance = 160;

        #endregion

        /// <summary>
        /// Replaces the base update without calling any flight or explosion logic, and returns true
        /// unconditionally, so the shot ends after a single update.
        /// </summary>
        protected override bool Update(TimeSpan timeElapsed)
        {
            // Only the client whose own player fired the shot starts destination selection; on the
            // other clients the shot just ends.
            if (Hud.Hud.Player != null && Hud.Hud.Player.Tank.Id == Shooter)
            {
                Hud.Hud.Player.MaxMoveDistance = moveDistance;
                Hud.Hud.Player.Tank.IsSelectingDestination = true;
                AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
            }

            return true;
        }
    }
}
