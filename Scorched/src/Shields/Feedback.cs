/*
 * A shield that sends incoming shots back: any eligible shot flying within the shield radius has
 * its velocity reversed once, with a bounce sound. AffectShots records reversed shot ids so the
 * same shot is not flipped again while it stays inside, and forgets them once a pass finds no shot
 * nearby. Shots it changed are handed to ShotHandler.UpdateShot after the scan.
 */
using Scorched.Actors;
using Scorched.Conf;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;
using Scorched.Audio;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Feedback : Common.Shield
    {
        private SoundEffect soundEffect;
        /// <summary>
        /// Ids of shots already reversed. The list is cleared only on a pass with no eligible shot
        /// in range.
        /// </summary>
        private List<Guid> alreadyAffectedShots = new List<Guid>();

        public Feedback(Tank owner) : base(owner)
        {
            MaxAlpha = 1.2f;
            ShieldEffect = ContentManager.Load<Effect>("Shaders\\Shields\\Feedback");
            soundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
        }

        public override string ToString()
        {
            return "Feedback";
        }

        public override float GetAbsorbFactor()
        {
            return 0.5f;
        }

        protected override void AffectShots(TimeSpan timeElapsed)
        {
            List<Shots.Common.Shot> shotsToUpdate = new List<Shots.Common.Shot>();
            bool stoppedAffecting = true;
            foreach (Shots.Common.Shot shot in ShotHandler.Shots)
            {
                // Shots with these display names are never reversed by this shield.
                if (shot.ToString() == "Smart Bomb" || shot.ToString() == "Roller" || shot.ToString() == "Large Roller" || shot.ToString() == "Cruiser" || shot.ToString() == "Mega Cruiser" || shot.ToString() == "Homing Missile" || shot.ToString() == "Homing Weasel")
                {
                    continue;
                }
                // Only flying shots fired by another tank and within range count. Any such shot
                // keeps the id list from being cleared.
                if (shot.CurrentState == Shots.Common.Shot.State.Flying && shot.Shooter != TankId && InProximity(shot))
                {
                    stoppedAffecting = false;
                    if (!alreadyAffectedShots.Contains(shot.Id))
                    {                            
                        shot.RegisterPredictedImpact();
                        float x = shot.Speed.X * -1;
                        float y = shot.Speed.Y * -1;
                        float z = shot.Speed.Z * -1;
                        // A shot moving straight up or down gets a small X speed, so the reversed
                        // shot keeps some horizontal motion.
                        if (x == 0 && z == 0)
                        {
                            x = 0.01f;
                        }
                        shot.Speed = new Vector3(x, y, z);
                        AudioPlayer.PlaySound(soundEffect, shot.Position);
                        shotsToUpdate.Add(shot);
                        alreadyAffectedShots.Add(shot.Id);
                    }
                }
            }

            if (stoppedAffecting)
            {
                alreadyAffectedShots.Clear();
            }

            foreach (Shots.Common.Shot shot in shotsToUpdate)
            {
                ShotHandler.UpdateShot(shot);
            }
        }

        private bool InProximity(Shots.Common.Shot shot)
        {
            float distance = Vector3.Distance(shot.Position, Position);
            // The range check is inclusive: a shot exactly ShieldModelScale away counts as in
            // range.
            if (distance <= Configuration.ShieldModelScale)
            {
                return true;
            }
            return false;
        }
    }
}
