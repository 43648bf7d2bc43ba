/*
 * A shot that destroys its own shooter. The gameplay constructor calls Impact at once, which moves
 * the shot to the tank's PositionNegZ, marks the tank Dead, zeroes and removes its active shield
 * and starts the explosion with its sound, so the shot never flies. The string constructor skips
 * Impact, so a restored shot does not repeat those steps. Zero growth and shrink times keep the
 * blast at radius 28 for the whole 3000 ms climax.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class SelfDestruct : Common.Shot
    {
        public SelfDestruct(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\nuke");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\self-destruct");
            this.AnimSpeed = 0.08f;

            this.ShouldPlayFireSound = false;

            // Runs after the effect and sound are loaded, because Impact plays
            // ExplosionSoundEffect.
            this.Impact();
        }

        public SelfDestruct(string serialized)
            : base(serialized)
        {
            this.ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\nuke");
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\self-destruct");
            this.AnimSpeed = 0.08f;

            this.ShouldPlayFireSound = false;
        }

        public override String Serialize()
        {
            StringBuilder text = new StringBuilder();

            text.Append(this.SerializeBaseProperties());

            return text.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 3000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }

        protected override float ExplosionInitialRadius { get { return 28f; } }
        protected override float ExplosionMaximumRadius { get { return 28f; } }

        protected override Color ExplosionColor1 { get { return new Color(200, 0, 0, 250); } } // Dark Red
        protected override Color ExplosionColor2 { get { return new Color(255, 255, 0, 250); } } // Yellow
        public override Color ExplosionLightColor { get { return new Color(240, 100, 0, 250); } } // Orange

        /// <summary>
        /// Light is 60 times the fade factor, twelve times the 5 used by the smaller shots here.
        /// </summary>
        public override int ExplosionLightIntensity { get { return (int)(60f * this.ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 1f; } }

        public override String ToString()
        {
 	        return "Self-Destruct";
        }

        public override void Impact()
        {
            var tank = Actors.TankList.Tanks[this.Shooter];

            // The position and speed given to the constructor are replaced, so the blast centres
            // on the tank.
            this.Position = tank.PositionNegZ;
            tank.State = Tank.States.Dead;
            if (tank.Inventory.ActiveShield != null)
            {
                // HitPoints is zeroed before the shield is removed by its name with a count of 99.
                tank.Inventory.ActiveShield.HitPoints = 0;
                tank.Inventory.RemoveShield(tank.Inventory.ActiveShield.ToString(), 99);
            }
            this.CurrentState = State.Exploding;
            AudioPlayer.PlaySound(this.ExplosionSoundEffect, this.Position);
        }

        public override int Damage
        {
            get { return 130; }
        }
    }
}
