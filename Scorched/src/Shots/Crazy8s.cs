/*
 * Implements a bouncing shot that explodes where it lands and then respawns as a new shot. Impact
 * only switches the shot to Exploding. When UpdateExploding finds the explosion finished, it adds
 * a fresh Crazy8s at terrain height, sending it back the way the old shot came, with random
 * horizontal and vertical speeds. The child's Skip is one higher, and no child is spawned once
 * Skip reaches 7. That gives 8 explosions from one fired shot: Skip 0 through 7. Skip is carried
 * through serialization as a "Skip:n;" entry after the base properties.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Shots.Common;
using Scorched.Conf;
using Scorched.Audio;
using Scorched.Actors;
using Scorched.World;

namespace Scorched.Shots
{
    public class Crazy8s : Shot
    {
        private SoundEffect bounceSoundEffect;
        /// <summary>
        /// The horizontal bounce speed is drawn uniformly between bounceXZMin and bounceXZMax, and
        /// the vertical speed between bounceYMin and bounceYMax.
        /// </summary>
        private float bounceXZMin = 0.1f;
        private float bounceXZMax = 0.4f;
        private float bounceYMin = 0.5f;
        private float bounceYMax = 2.5f;
        //Need to know how many times the shot has skipped, to limit the number of bounces
        public int Skip; 

        public Crazy8s(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            bounceSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
        }

        /// <summary>
        /// The input is split into semicolon-separated "key:value" entries, and only Skip is read
        /// here. Every entry must have a non-empty value after the colon, or indexing [1] throws.
        /// If Skip is absent it stays 0.
        /// </summary>
        public Crazy8s(string serialized)
            : base(serialized)
        {
            bounceSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");

            string[] properties = serialized.Split(new string[] { ";" },
                                                   StringSplitOptions.RemoveEmptyEntries);
            string key;
            string value;

            foreach (string property in properties)
            {
                key = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                value = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (key == "Skip")
                    Skip = int.Parse(value);
            }
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(SerializeBaseProperties());
            // Writes, for example, "Skip:3;", which the string constructor above parses back.
            sb.Append(string.Format("{0}:{1};", "Skip", Skip));

            return sb.ToString();
        }

        /// <summary>
        /// Speed is left as it is because UpdateExploding reads it later to choose the reversed
        /// bounce direction.
        /// </summary>
        public override void Impact()
        {
            //The impact of shot, just changes the state of the shot so that it can explode without a speed vector
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 350); }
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
            get { return new Color(96, 0, 64, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The base intensity of 10 is scaled by the fade factor and truncated: a factor of
            // 0.55 gives 5.
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Crazy 8´s";
        }

        public override int Damage
        {
            get { return 14; }
        }


        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            //Updates the exploding radius
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            AnimOffset += AnimSpeed;
            if (AnimOffset > 1f)
                AnimOffset--;

            // Terrain change, falling and damage run once per shot. This happens on the first
            // update after 350 ms of explosion time, and TerrainAffected blocks any repeat.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;
                AffectTerrain();
                SetFalling();
                DoDamage();
            }

            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                //After the shot has exploded, check to see if we should skip/bounce again
                if (this.Skip < 7)
                {
                    AudioPlayer.PlaySound(bounceSoundEffect, Position);
                    // The child starts on the terrain surface below the explosion.
                    // Terrain.GetHeight is called with Z first and X second, as everywhere in
                    // these shots.
                    Vector3 offsetPosition = new Vector3(Position.X,
                                                         Terrain.GetHeight(Position.Z, Position.X),
                                                         Position.Z);
                    // Reverses the horizontal direction. After straight vertical flight there is
                    // none, and the next bounce goes straight up again.
                    Vector2 temp = new Vector2(Speed.X * -1f, Speed.Z * -1f);
                    // The zero check avoids normalizing a zero vector, which would produce NaN
                    // components.
                    if (temp != Vector2.Zero) temp.Normalize();

                    // Example: with the old Speed X=3 and Z=4, temp normalizes to (-0.6, -0.8). A
                    // random draw of 0.5 gives distance 0.1 + 0.3 × 0.5 = 0.25, so newX = -0.15
                    // and newZ = -0.2. Draws come from the shooter tank's Random.
                    float distance = bounceXZMin + (bounceXZMax - bounceXZMin) *
                        (float)TankList.Tanks[Shooter].Random.NextDouble();
                    float newX = temp.X * distance;
                    float newZ = temp.Y * distance;

                    // With a draw of 0.5, newSpeed = 0.5 + 2.0 × 0.5 = 1.5.
                    float newSpeed = bounceYMin + (bounceYMax - bounceYMin) *
                        (float)TankList.Tanks[Shooter].Random.NextDouble();
                    Vector3 settedSpeed = new Vector3(newX, newSpeed, newZ);

                    int skip = Skip + 1;

                    // This tests the current shot's Skip, not the incremented value, so only the
                    // first bounce is halved. For example, (-0.15, 1.5, -0.2) becomes (-0.075,
                    // 0.75, -0.1).
                    if (Skip == 0)
                        settedSpeed *= new Vector3(.5f, .5f, .5f);

                    Crazy8s shot = new Crazy8s(Shooter, offsetPosition, settedSpeed);
                    shot.Skip = skip;
                    // The bounce sound played above replaces the firing sound for every spawned
                    // child.
                    shot.ShouldPlayFireSound = false;
                    ShotHandler.AddShot(shot);
                }
                
                return true;
            }

            return false;
        }
    }
}
