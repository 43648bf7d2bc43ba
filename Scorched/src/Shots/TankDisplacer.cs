/*
 * Defines a shot that does no damage and has a dirt removal factor of 0, but moves a tank it hits
 * by queuing a Teleport shot for that tank. On impact it drops to the ground and enters the
 * exploding state. The first exploding update runs DoDamage and returns true at once. All of its
 * explosion times and its light intensity are zero, so the explosion has no duration and gives no
 * light.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.World;

namespace Scorched.Shots
{
    public class TankDisplacer : Shot
    {
        public TankDisplacer(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        public TankDisplacer(String serialized)
            : base(serialized)
        {
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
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
            get { return 0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 1f; }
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
            // Zero times the fade factor, so this shot never lights its surroundings.
            get { return (int)(0f * ExplosionLightFadeFactor); }
        }

        // default is 1.0 = 100%, 0.5 = 50% etc.
        public override float DirtRemovalFactor
        {
            get { return 0.0f; }
        }

        public override String ToString()
        {
            return "Tank Displacer";
        }

        public override int Damage
        {
            get { return 0; }
        }

        public override void Impact()
        {
            // Terrain.GetHeight takes Z before X. This places the shot on the ground under its
            // impact point before it explodes.
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            CurrentState = State.Exploding;
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // Performs the displacement in the first exploding update and returns true straight
            // away, without running the base explosion update.
            DoDamage();
            return true;
        }

        protected override void DoDamage()
        {
            // Only the first tank TanksHit lists is moved, and an empty list does nothing. The
            // Teleport receives that tank's Id as shooter, its PositionNegZ and zero speed.
            List<int> tanksHit =  TanksHit();
            if (tanksHit.Count > 0)
            {
                Tank tank = TankList.Tanks[tanksHit[0]];
                ShotHandler.AddShot(new Teleport(tank.Id, tank.PositionNegZ, Vector3.Zero));
            }
        }
    }
}
