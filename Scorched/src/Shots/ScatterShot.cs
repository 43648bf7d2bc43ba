/*
 * Implements a shot that splits on its first landing. Impact on an unscattered shot lifts it 0.5
 * above the terrain and adds four scattered copies. The copies fly outward in the four X/Z sign
 * combinations with upward speed 1.5, and the shot itself is relaunched straight up. Any shot
 * already marked IsScattered explodes on impact instead, so one fired shot gives five explosions.
 * IsScattered is carried through serialization so that a rebuilt shot neither splits twice nor
 * fails to split.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.World;
using Scorched.Conf;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.Shots
{
    public class ScatterShot : Shot
    {
        private SoundEffect scatterSoundEffect;
        /// <summary>
        /// The magnitude of each child's X and Z speed. scatterYSpread is the upward speed given to
        /// the children and to the relaunched parent.
        /// </summary>
        private float scatterXandZSpeed = 0.13f;
        private float scatterYSpread = 1.5f;
        //Check if the shot is falling to the terrain or on its way up.
        public bool IsScattered; 

        public ScatterShot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            scatterSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
            IsScattered = false;
        }

        /// <summary>
        /// Entries must be "key:value" with a non-empty value. If IsScattered is absent it stays
        /// false, so the rebuilt shot would split on its next impact.
        /// </summary>
        public ScatterShot(string serialized)
            : base(serialized)
        {
            scatterSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
            string[] properties = serialized.Split(new string[] { ";" },
                                                   StringSplitOptions.RemoveEmptyEntries);
            string key;
            string value;

            foreach (string property in properties)
            {
                key = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                value = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (key == "IsScattered")
                    IsScattered = bool.Parse(value);
            }
        }

        public override string Serialize()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(SerializeBaseProperties());
            sb.Append(String.Format("{0}:{1};", "IsScattered", IsScattered));

            return sb.ToString();
        }

        public override void Impact()
        {
            if (!IsScattered)
            {
                IsScattered = true;
                // The shot is raised 0.5 above the terrain before the children copy its Position,
                // so they start from this raised point.
                Position.Y = Terrain.GetHeight(Position.Z, Position.X) + 0.5f;
                AudioPlayer.PlaySound(scatterSoundEffect, Position);

                // Atan of Z/X lies strictly between −π/2 and π/2, so scatterAngle lies between
                // −π/4 and 3π/4. Example: X=1, Z=0 gives an angle of 0, so newX = sin(π/4) × 0.13
                // ≈ 0.092. X=1, Z=1 gives sin(π/2) × 0.13 = 0.13.
                double angle = Math.Atan((double)(Speed.Z / Speed.X));
                double scatterAngle = angle + (Math.PI / 4.0);
                float newX = (float)(Math.Sin(scatterAngle) * scatterXandZSpeed);
                // Zero X and Z speeds make Z/X equal 0/0, and the resulting NaN propagates to
                // newX. X=1, Z=−1 gives sin(0) = 0. Both cases fall back to 0.13. A negative newX
                // only swaps which child goes which way.
                if (float.IsNaN(newX) || newX == 0f)
                    newX = scatterXandZSpeed;
                float newY = scatterYSpread;

                // The four speed vectors use the sign pairs (+,+), (−,+), (−,−) and (+,−) on X and
                // Z. All four children are marked scattered and explode on their next impact.
                ScatterShot shot1 = new ScatterShot(Shooter, this.Position, new Vector3(newX, newY, newX));
                shot1.IsScattered = true;
                shot1.ShouldPlayFireSound = false;
                shot1.Delay = TimeSpan.FromMilliseconds(1);
                ScatterShot shot2 = new ScatterShot(Shooter, this.Position, new Vector3(-1 * newX, newY, newX));
                shot2.IsScattered = true;
                shot2.ShouldPlayFireSound = false;
                shot2.Delay = TimeSpan.FromMilliseconds(1);
                ScatterShot shot3 = new ScatterShot(Shooter, this.Position, new Vector3(-1 * newX, newY, -1 * newX));
                shot3.IsScattered = true;
                shot3.ShouldPlayFireSound = false;
                shot3.Delay = TimeSpan.FromMilliseconds(1);
                ScatterShot shot4 = new ScatterShot(Shooter, this.Position, new Vector3(newX, newY, -1 * newX));
                shot4.IsScattered = true;
                shot4.ShouldPlayFireSound = false;
                shot4.Delay = TimeSpan.FromMilliseconds(1);

                ShotHandler.AddShot(shot1);
                ShotHandler.AddShot(shot2);
                ShotHandler.AddShot(shot3);
                ShotHandler.AddShot(shot4);

                // The parent keeps its current state. It is only given a straight-up speed, so it
                // rises and explodes on its next landing as a scattered shot.
                Speed = new Vector3(0f, scatterYSpread, 0f);
            }
            else
            {
                CurrentState = State.Exploding;
                AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
            }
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
            get { return 8f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(255, 100, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The base intensity of 5 is scaled by the fade factor and truncated to an int.
            get { return (int)(5 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Scatter Shot";
        }

        public override int Damage
        {
            get { return 14; }
        }
    }
}
