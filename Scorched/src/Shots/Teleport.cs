/*
 * A shot that moves its shooter rather than hitting anything; the live constructor calls Impact at
 * once. UpdateExploding then widens the shooter's tank during a 900 ms growth phase. When the
 * shrink phase begins it moves the tank to a random spot inside a circle, narrows it back over the
 * next 900 ms, and finally plays the closing sound and resets the stretch. hasTeleported is
 * serialized, so a copy built from a string keeps whether the move already happened.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.Audio;
using Scorched.Actors;
using Microsoft.Xna.Framework.Audio;
using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Teleport : Shot
    {
        private SoundEffect teleportMove;
        private bool hasTeleported;
        private Tank tank;
        /// <summary>
        /// Extra XZ stretch at the end of growth, giving a stretch factor of 2.0 there.
        /// </summary>
        private float maxTankStretch = 1.0f;

        public Teleport(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {            
            tank = TankList.Tanks[shooter];
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\teleport");
            teleportMove = ContentManager.Load<SoundEffect>(@"SoundEffects\teleport-move");            
            Impact();
        }

        public Teleport(string serialized)
            : base(serialized)
        {
            tank = TankList.Tanks[Shooter];
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\teleport");
            teleportMove = ContentManager.Load<SoundEffect>(@"SoundEffects\teleport-move");
            // Parses semicolon-separated key:value pairs as Serialize writes them; keys other than
            // HasTeleported are ignored here.
            var parts = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);            
            string key, value;
            foreach (var part in parts)
            {
                key = part.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                value = part.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                
                if (key == "HasTeleported")
                {
                    hasTeleported = Boolean.Parse(value);
                }
            }
        }

        public override string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            // Appends, for example, "HasTeleported:True;" after the base properties, which
            // Boolean.Parse reads back.
            sb.Append(string.Format("{0}:{1};", "HasTeleported", hasTeleported));
            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 900); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 900); }
        }

        /// <summary>
        /// Radius, light intensity, dirt removal and damage are all zero.
        /// </summary>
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
            get
            {
                return new Color(240, 155, 240, 250);
            }
        }

        public override int ExplosionLightIntensity
        {
            get { return (int)(0.0f * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.0f; }
        }

        public override string ToString()
        {
            return "Teleport";
        }

        public override int Damage
        {
            get { return 0; }
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // Time accumulates across calls. During growth, at 450 ms the stretch is 1 + 1.0 * 450
            // / 900 = 1.5.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            if (CurrentExplosionTime <= ExplodeGrowthTime)
            {
                tank.StretchFactorXz = 1.0f + maxTankStretch * CurrentExplosionTime.Ticks / ExplodeGrowthTime.Ticks;
            }
            else if (CurrentExplosionTime <= (ExplodeGrowthTime + ExplodeShrinkTime))
            {
                // The move happens on the first update past 900 ms; the flag keeps later frames
                // from moving the tank again.
                if (!hasTeleported)
                {
                    tank.Position = RandomizePosition();                    
                    AudioPlayer.PlaySound(teleportMove, tank.Position);
                    hasTeleported = true;
                }
                // Divides by the total 1,800 ms, so at 1,800 ms the factor is 1 + 1 - 1 = 1.0.
                tank.StretchFactorXz = 1.0f + maxTankStretch - maxTankStretch * CurrentExplosionTime.Ticks / (ExplodeGrowthTime.Ticks + ExplodeShrinkTime.Ticks);
            }
            else
            {
                // After 1,800 ms: the closing sound plays at the shot position, the stretch is
                // reset, and the method returns true; every earlier call returns false.
                AudioPlayer.PlaySound(ExplosionSoundEffect, Position);                
                tank.StretchFactorXz = 1.0f;
                return true;
            }

            return false;
        }

        private Vector3 RandomizePosition()
        {
            // Rejection sampling picks integer x and z from 0 to 499 and retries until the point
            // lies within 220 of (250, 250). For example, (250, 470) passes at exactly 220, while
            // (10, 10) is about 339 away and is retried.
            float x, z, nx, nz;
            do
            {
                x = TankList.Tanks[Shooter].Random.Next(0, 500);
                z = TankList.Tanks[Shooter].Random.Next(0, 500);
                nx = x - 250.0f;
                nz = z - 250.0f;
            }
            while (Math.Sqrt(nx * nx + nz * nz) > 220.0f);

            // The height is looked up with -z and x in that argument order, and the tank is placed
            // 3 units above it.
            return new Vector3(x, Terrain.GetHeight(-1.0f * z, x) + 3, z);
        }
    }
}
