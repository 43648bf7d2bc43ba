using System;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.Audio;
using Scorched.Conf;
using Scorched.Actors;
using Scorched.Cam;

namespace Scorched.Shots
{
    /// <summary>
    /// Laser that re-fires itself. Each finished beam spawns a copy with one fewer shot, so 10
    /// extra beams follow the first.
    /// </summary>
    public class BigLaser : Laser
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of BigLaser.
        /// </summary>
        /// <param name="shooter">The shooting tank's ID.</param>
        /// <param name="position">The starting position.</param>
        /// <param name="speed">The starting speed.</param>
        public BigLaser(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ShotsLeft = 10;
        }

        /// <summary>
        /// Deserializes a Shot.
        /// </summary>
        /// <param name="serialized">The serialized shot.</param>
        /// <returns>The deserialized shot.</returns>
        /// <remarks>
        /// Use Shot.Deserialize to deserialize a shot.  This constructor only deserializes non-abstract shots.
        /// </remarks>
        public BigLaser(string serialized)
            : base(serialized)
        {
        }

        #endregion

        #region Serialize & deserialize

        public override string Serialize()
        {
            return this.SerializeBaseProperties();
        }

        #endregion

        #region Overriden properties

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 240, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(80, 80, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(250, 250, 0, 250); }
        }

        #endregion

        #region Overriden methods

        public override string ToString()
        {
            return "Big Laser";
        }

        #endregion

        #region Update

        /// <summary>
        /// Handles updating of this shot while exploding.
        /// </summary>
        /// <param name="timeElapsed">The amount of time passed since last updating this shot.</param>
        /// <returns>Whether the shot has done its job.</returns>
        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // The explosion sound plays once, at half the growth time.
            this.CurrentExplosionTime = this.CurrentExplosionTime.Add(timeElapsed);

            this.UpdateLaser();

            if (!this.HavePlayedExplosion)
            {
                if (this.CurrentExplosionTime.Ticks > this.ExplodeGrowthTime.Ticks / 2)
                {
                    this.HavePlayedExplosion = true;
                    AudioPlayer.PlaySound(this.ExplosionSoundEffect, this.Position);
                }
            }

            // Terrain, falling and damage are applied once per beam, after growth. Every chained
            // beam repeats this at its own position.
            if (!this.TerrainAffected && this.CurrentExplosionTime > this.ExplodeGrowthTime)
            {
                this.TerrainAffected = true;
                this.AffectTerrain();
                this.SetFalling();
                this.DoDamage();
            }

            if (this.CurrentExplosionTime > this.ExplodeTotalTime)
            {
                if (this.ShotsLeft > 0) //added shots to let the laser shine for longer than one game loop.
                {
                    // The follow-up beam keeps the same impact point but starts from a randomized
                    // position. It goes straight into Exploding with a 1 ms delay and no fire
                    // sound.
                    BigLaser laser = new BigLaser(this.Shooter, this.Position, this.Speed);
                    laser.ImpactPosition = this.ImpactPosition;
                    laser.Position = this.RandomizePosition();
                    laser.ShotsLeft = this.ShotsLeft -1;
                    laser.CurrentState = State.Exploding;
                    laser.ShouldPlayFireSound = false;
                    laser.Delay = new TimeSpan(0, 0, 0, 0, 1);
                    laser.CreateLaser();
                    // Only beams with an even count left play the explosion sound, which halves
                    // the sound repeats.
                    if (laser.ShotsLeft%2 != 0)
                    {
                        laser.HavePlayedExplosion = true;
                    }
                    ShotHandler.AddShot(laser);
                    AudioPlayer.PlaySound(this.LaserSoundEffect, laser.Position);
                }
                return true;
            }

            return false;
        }

        #endregion
    }
}
