/*
 * A shield that bounces incoming shots back upward. Each AffectShots pass picks flying shots from
 * other tanks that are close and falling steeply, and negates only their vertical speed, so (1,
 * -2, 0) becomes (1, 2, 0). The changed shots are then pushed to ShotHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework.Graphics;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Reflect1 : Common.Shield
    {
        /// <summary>
        /// Ids are never removed, so this shield reflects any given shot at most once.
        /// </summary>
        private List<Guid> alreadyAffectedShots = new List<Guid>();

        public Reflect1(Tank owner)
            : base(owner)
        {
            MaxAlpha = 0.5f;
            ShieldEffect = ContentManager.Load<Effect>(@"Shaders\Shields\reflect");           
        }

        public override string ToString()
        {
            return "Reflect 1";
        }

        public override float GetAbsorbFactor()
        {
            return 1.0f;
        }

        protected override void AffectShots(TimeSpan timeElapsed)
        {
            var shotsToUpdate = new List<Shot>();
            foreach (var shot in ShotHandler.Shots)
            {
                if (shot.ToString() != "Smart Bomb" && shot.CurrentState == Shot.State.Flying && shot.Shooter != TankId && InProximity(shot) && !alreadyAffectedShots.Contains(shot.Id))
                {
                    shot.RegisterPredictedImpact();
                    shot.Speed = new Vector3(shot.Speed.X, -1.0f * shot.Speed.Y, shot.Speed.Z);
                    shotsToUpdate.Add(shot);
                    alreadyAffectedShots.Add(shot.Id);
                }
            }

            foreach (var shot in shotsToUpdate)
            {
                ShotHandler.UpdateShot(shot);
            }
        }

        private bool InProximity(Shot shot)
        {
            float distance = Vector3.Distance(shot.Position, Position);
            // The shot must be within ShieldModelScale, moving down slower than 2.5, and steeper
            // than 45 degrees: (1, -2, 0) passes since 2 > 1, while (2, -1, 0) does not.
            if (distance <= Configuration.ShieldModelScale && shot.Speed.Y < 0.0f && shot.Speed.Y > -2.5f && Math.Abs(shot.Speed.Y) > Math.Sqrt(shot.Speed.X * shot.Speed.X + shot.Speed.Z * shot.Speed.Z))
            {
                return true;
            }
            return false;
        }

    }
}
