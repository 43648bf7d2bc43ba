/*
 * Implements a shield that captures enemy shots instead of letting them hit. Each AffectShots call
 * scans ShotHandler.Shots for shots that are flying, fired by another tank, not of an excluded
 * type, and within the shield radius. Each captured shot is remembered by Id, gets
 * RegisterPredictedImpact, plays the shield sound, and adds one shot of its type to the owner's
 * inventory. Captured shots are removed only after the scan finishes. In turn-based play, the turn
 * is handed on when nothing is left in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Scorched.Shields.Common;
using Scorched.Actors;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Audio;
using Scorched.Hud;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Xtinguisher : Shield
    {
        private SoundEffect soundEffect;
        /// <summary>
        /// Ids of every shot captured so far, kept for the shield's lifetime. The Contains check
        /// means a shot is captured and added to the inventory only once.
        /// </summary>
        private List<Guid> alreadyAffectedShots = new List<Guid>();

        public Xtinguisher(Tank owner)
            : base(owner)
        {
            MaxAlpha = 0.9f;
            ShieldEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Shields\x-tinguisher");
            soundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\x-tinguisher");
        }

        public override string ToString()
        {
            return "X-tinguisher";
        }

        public override float GetAbsorbFactor()
        {
            return 0.5f;
        }

        protected override void AffectShots(TimeSpan timeElapsed)
        {
            //List of all the shots, that are near the tank. - Absorb these shots.
            List<Shot> affectedShots = new List<Shot>();
            foreach (Shot s in ShotHandler.Shots)
            {
                // The exclusions compare display names exactly, so a shot type is spared only if
                // its ToString text matches one of these strings character for character.
                if (s.ToString() != "Smart Bomb" && s.ToString() != "Tracer" && s.ToString() != "Roller" && s.ToString() != "Large Roller" && s.ToString() != "Cruiser" && s.ToString() != "Mega Cruiser" && s.CurrentState == Shot.State.Flying && s.Shooter != TankId && InProximity(s) && !alreadyAffectedShots.Contains(s.Id))
                {
                    alreadyAffectedShots.Add(s.Id);
                    s.RegisterPredictedImpact();
                    AudioPlayer.PlaySound(soundEffect, s.Position);
                    affectedShots.Add(s);
                    // The shot's display name is what gets added to the owner's inventory. The HUD
                    // inventory is recalculated only when the owner is the local player's tank.
                    TankList.Tanks[TankId].Inventory.AddShot(s.ToString());
                    if (this.TankId == Player.Tank.Id)
                        Hud.Hud.CalculateVisibleInventory();
                }
            }
            // Shots are removed here, after the foreach over ShotHandler.Shots has finished,
            // rather than during that enumeration.
            if (affectedShots.Count > 0)
            {
                foreach (Shot s in affectedShots)
                    ShotHandler.RemoveShot(s);

                // This happens only in turn-based mode, and only when capturing left no shots at
                // all. The first captured shot's shooter is passed, so capturing two shots from
                // tank 3 calls NextShooter(3).
                if (!GameInfo.SimultaneousTurns && ShotHandler.Shots.Count == 0)
                    ShotHandler.NextShooter(affectedShots[0].Shooter);
            }
        }

        private bool InProximity(Shot shot)
        {
            //Checks to see if the shot is within the radius of the shield's model.
            float distance = Vector3.Distance(shot.Position, Position);

            if (distance <= Configuration.ShieldModelScale)
            {
                return true;
            }
            return false;
        }
    }
}
