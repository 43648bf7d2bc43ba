/*
 * A cyan explosion that does no damage and leaves the terrain alone. Instead, each tank it hits
 * gets a new "Shield Disarm Hit" shot at its position, fired by the same shooter. The explosion
 * grows slowly from radius 2 to 16 over 4 seconds, holds for 0.3 seconds, and gives off no light.
 * Both constructors load the same shader and sound, so a deserialized shot behaves like a fired
 * one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Actors;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class ShieldDisarm : Common.Shot
    {
        public ShieldDisarm(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\shield-disarm");
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-disarm");
        }

        public ShieldDisarm(string serialized)
            : base(serialized)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\shield-disarm");
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-disarm");
        }

        public override String Serialize()
        {
            StringBuilder serialized = new StringBuilder();
            serialized.Append(SerializeBaseProperties());
            return serialized.ToString();
        }

        /// <summary>
        /// The 4-second growth makes the cyan sphere spread slowly before the short climax.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 4000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 300); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 16f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(0, 255, 255, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(0, 255, 255, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(250, 250, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The zero multiplier keeps the light intensity at 0 whatever the fade factor is.
            get { return (int)(0 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0f; }
        }

        public override string ToString()
        {
            return "Shield Disarm";
        }

        public override int Damage
        {
            get { return 0; }
        }

        protected override void AffectTerrain()
        {            
        }

        /// <summary>
        /// Replaces normal damage: each tank listed by TanksHit is used as an index into
        /// TankList.Tanks.
        /// </summary>
        protected override void DoDamage()
        {            
            List<int> tanksHit = TanksHit();
            foreach (int tankId in tanksHit)
            {
                Vector3 position = TankList.Tanks[tankId].Position;
                // Z is negated for the spawned shot, in the same way that drawing code negates
                // Tank.Position.Z when placing objects at a tank.
                position.Z *= -1;
                // The new shot has zero speed, so it starts at the tank and keeps the original
                // shooter id.
                global::Scorched.Shots.Common.ShotHandler.AddShots(Common.Shot.CreateShot(Shooter, "Shield Disarm Hit", position, Vector3.Zero));
            }
        }
    }
}
