/*
 * A shot with zero damage and no dirt removal that, when it explodes, turns into a mine. Its
 * exploding update derives a yaw angle from the horizontal speed, adds a Mine at the shot's
 * position to TankList.Mines, and returns true after that single call. The explosion timings and
 * colours are set, but DrawExplosion is overridden to draw nothing.
 */
using System;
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
    public class CruiserMine : Shot
    {
        #region Constructors

        public CruiserMine(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\roller");
        }

        /// <summary>
        /// Unlike LiquidShot's parsing constructor, this one also loads the explosion sound.
        /// </summary>
        public CruiserMine(string serialized) : base(serialized)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\roller");
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The mine has no extra state, so it writes only the base properties.
        /// </summary>
        public override String Serialize()
        {
            return SerializeBaseProperties();
        }

        #endregion

        #region Properties

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 500); }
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
            get { return 2; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 10; }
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
        #region Draw

        #endregion
        #region Update

        public override String ToString()
        {
            return "Cruiser Mine";
        }

        public override int Damage { get { return 0; } }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            Vector3 direction = speed;
            direction.Y = 0;
            // With no horizontal speed the direction stays zero, and the mine gets a quarter turn.
            if (direction != Vector3.Zero) direction.Normalize();
            
            float rotation;

            // Acos only spans 0 to π, so a positive X speed measures the angle from Backward and
            // adds π to cover the other half turn. For example, a direction of (-1,0,0) gives π/2,
            // and a direction of (1,0,0) gives π/2+π.
            if (speed.X <= 0)
            {
                rotation = (float)Math.Acos((double)Vector3.Dot(Vector3.Forward, direction));
            }
            else
            {
                rotation = (float)(Math.Acos((double)Vector3.Dot(Vector3.Backward, direction)) + Math.PI);
            }

            TankList.Mines.Add(new Mine(Position,rotation));
            return true;
        }
        
        protected override void DrawExplosion()
        {
            
        }

        #endregion
    }
}
