/*
 * Defines a repeating shot. Each time one lands and finishes its terrain work, it fires a fresh
 * copy from the original spawn point with the original speed, until the count in ShotsLeft runs
 * out. The spawn point, spawn speed and count travel with the shot: Serialize appends them after
 * the base properties as name:value; pairs, and the string constructor reads them back, so a copy
 * rebuilt from text keeps repeating. Each landing does 20 damage and makes a magenta explosion
 * that grows from radius 2 to 17.
 */
using System;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Scorched.Audio;

namespace Scorched.Shots
{
    public class Timewarp : Shot
    {
        public Vector3 SpawnPosition;
        public Vector3 SpawnSpeed;
        /// <summary>
        /// Number of shots left in the chain, including this one; each landing lowers it by one.
        /// </summary>
        public int ShotsLeft;

        public Timewarp(int shooter, Vector3 position, Vector3 speed, int shotsLeft)
            : base(shooter, position, speed)
        {
            SpawnPosition = position;
            SpawnSpeed = speed;
            ShotsLeft = shotsLeft;
        }

        public Timewarp(String serialized)
            : base(serialized)
        {
            // Parses every name:value pair in the whole string, base properties included, and
            // ignores names it does not know. A spawn field missing from the string keeps its
            // default of zero. A pair with nothing after the colon makes the [1] index throw.
            string[] propertyList = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string property in propertyList)
            {
                string pName = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string pValue = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (pName == "SpawnPositionX")
                {
                    SpawnPosition.X = float.Parse(pValue);
                }
                else if (pName == "SpawnPositionY")
                {
                    SpawnPosition.Y = float.Parse(pValue);
                }
                else if (pName == "SpawnPositionZ")
                {
                    SpawnPosition.Z = float.Parse(pValue);
                }
                else if (pName == "SpawnSpeedX")
                {
                    SpawnSpeed.X = float.Parse(pValue);
                }
                else if (pName == "SpawnSpeedY")
                {
                    SpawnSpeed.Y = float.Parse(pValue);
                }
                else if (pName == "SpawnSpeedZ")
                {
                    SpawnSpeed.Z = float.Parse(pValue);
                }
                else if (pName == "ShotsLeft")
                {
                    ShotsLeft = int.Parse(pValue);
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            // These names must match the strings the string constructor compares, or those values
            // come back as zero.
            sb.Append(string.Format("{0}:{1};", "SpawnPositionX", SpawnPosition.X));
            sb.Append(string.Format("{0}:{1};", "SpawnPositionY", SpawnPosition.Y));
            sb.Append(string.Format("{0}:{1};", "SpawnPositionZ", SpawnPosition.Z));
            sb.Append(string.Format("{0}:{1};", "SpawnSpeedX", SpawnSpeed.X));
            sb.Append(string.Format("{0}:{1};", "SpawnSpeedY", SpawnSpeed.Y));
            sb.Append(string.Format("{0}:{1};", "SpawnSpeedZ", SpawnSpeed.Z));
            sb.Append(string.Format("{0}:{1};", "ShotsLeft", ShotsLeft));

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 700); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 400); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 17f; }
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
            get { return (int)(17 * ExplosionLightFadeFactor); }
        }

        // default is 1.0 = 100%, 0.5 = 50% etc.
        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Timewarp";
        }

        public override int Damage
        {
            get { return 20; }
        }

        protected override void AffectTerrain()
        {
            // The base terrain work runs first, so each landing affects the ground before the next
            // shot is queued.
            base.AffectTerrain();

            // A chain started with ShotsLeft 3 spawns a shot carrying 2, then one carrying 1, and
            // the third landing reaches 0 and stops, three shots in all. Each new shot starts from
            // SpawnPosition with SpawnSpeed, not from where this one landed, and the fire sound
            // plays at that spawn point.
            ShotsLeft--;
            if (ShotsLeft > 0)
            {
                AudioPlayer.PlaySound(Scorched.ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\fire"), SpawnPosition);
                ShotHandler.AddShot(new Timewarp(Shooter, SpawnPosition, SpawnSpeed, ShotsLeft));
            }
        }
    }
}
