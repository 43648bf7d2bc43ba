/*
 * A harmless shot that spirals in toward a fixed centre, leaving a short-lived trace, for the span
 * between Displacer.WarpInDelay and Displacer.DisplaceDelay. Each flying step adds to the total
 * elapsed time and shrinks the orbit radius linearly from MaxDistance to zero. It shortens the
 * orbit period in the same ratio, so the shot spins faster as it closes in, and then places the
 * shot on that orbit. Its explosion has zero size, duration, damage, dirt removal and light, so it
 * ends without a blast. The centre and both timers round-trip through Serialize and the string
 * constructor.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Cam;
using Scorched.Audio;
using Scorched.Shields;
using Scorched.Shields.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class DisplacerEffectShot : Shot
    {
        /// <summary>
        /// The lifetime is the gap between the two Displacer delays. If that gap is zero or
        /// negative, the first flying step ends the shot.
        /// </summary>
        private TimeSpan lifeTime = Displacer.DisplaceDelay.Subtract(Displacer.WarpInDelay);
        private Vector3 centerPosition;
        private TimeSpan timeElapsedTotal;
        /// <summary>
        /// Time into the current orbit, wrapped back below the current period on each step.
        /// </summary>
        private TimeSpan timeElapsedCurrentCycle;


        private static TimeSpan CycleTime = TimeSpan.FromMilliseconds(3500);
        private static float MaxDistance = 30f;
        private static TimeSpan TracerLifeTime = new TimeSpan(0, 0, 0, 0, 100);
        private SoundEffect warpInSoundEffect;
        /// <summary>
        /// OffsetRadians is the starting angle. The sign of RotateSign picks the spin direction and
        /// also flips the Z swing.
        /// </summary>
        public float OffsetRadians = 0;
        public int RotateSign = 1;
        public bool ShouldPlaySoundEffects = false;

        public DisplacerEffectShot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\Laser");
            this.warpInSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\zap");
            Trace = new Trace(TracerLifeTime);

            this.centerPosition = position;
            this.timeElapsedTotal = TimeSpan.Zero;
            this.timeElapsedCurrentCycle = TimeSpan.Zero;
        }
        public DisplacerEffectShot(string serialized)
            : base(serialized)
        {
            this.ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\Laser");
            this.warpInSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\zap");
            Trace = new Trace(TracerLifeTime);

            // Reads name:value pairs split on ';' and ':', and skips names not checked below. A
            // pair with no value throws on index 1.
            string[] pairs = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                string name = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = pair.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (name == "CenterPositionX")
                {
                    centerPosition.X = float.Parse(value);
                }
                else if (name == "CenterPositionY")
                {
                    centerPosition.Y = float.Parse(value);
                }
                else if (name == "CenterPositionZ")
                {
                    centerPosition.Z = float.Parse(value);
                }
                else if (name == "TimeElapsedTotal")
                {
                    // Times are stored as ticks, matching what Serialize writes.
                    timeElapsedTotal = new TimeSpan(long.Parse(value));
                }
                else if (name == "TimeElapsedCurrentCycle")
                {
                    timeElapsedCurrentCycle = new TimeSpan(long.Parse(value));
                }
            }
        }
        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            sb.Append(string.Format("{0}:{1};", "CenterPositionX", centerPosition.X));
            sb.Append(string.Format("{0}:{1};", "CenterPositionY", centerPosition.Y));
            sb.Append(string.Format("{0}:{1};", "CenterPositionZ", centerPosition.Z));
            sb.Append(string.Format("{0}:{1};", "TimeElapsedTotal", timeElapsedTotal.Ticks));
            sb.Append(string.Format("{0}:{1};", "TimeElapsedCurrentCycle", timeElapsedCurrentCycle.Ticks));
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
            get { return 0f; }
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
        /// <summary>
        /// Always 0, so ShotHandler never gives this shot a dynamic light slot.
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(0 * ExplosionLightFadeFactor); }
        }
        public override float DirtRemovalFactor
        {
            get { return 0f; }
        }
        public override string ToString()
        {
            return "Displacer Effect Shot";
        }
        public override int Damage
        {
            get { return 0; }
        }
        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            // The warp-in sound plays only on the first flying step, while the total is still
            // zero.
            if (ShouldPlaySoundEffects && timeElapsedTotal == TimeSpan.Zero)
            {
                AudioPlayer.PlaySound(this.warpInSoundEffect, centerPosition);
            }
            timeElapsedTotal = timeElapsedTotal.Add(timeElapsed);
            // Returning true ends the flight; the end sound plays just before.
            if (timeElapsedTotal >= lifeTime)
            {
                if (ShouldPlaySoundEffects)
                {
                    AudioPlayer.PlaySound(this.ExplosionSoundEffect, centerPosition);
                }
                return true;
            }
            // Example: a quarter of the way through the lifetime, the radius is 30 × 0.75 = 22.5
            // and the period is 3500 ms × 0.75 = 2625 ms. Halfway, they are 15 and 1750 ms.
            float currentDistance = MaxDistance * (1 - ((float)timeElapsedTotal.Ticks / (float)lifeTime.Ticks));
            timeElapsedCurrentCycle = timeElapsedCurrentCycle.Add(timeElapsed);
            TimeSpan currentCycleTime = TimeSpan.FromTicks((long)(CycleTime.Ticks * (currentDistance / MaxDistance)));
            // A loop is used instead of one subtraction because near the end a single step can
            // span several of the shortened periods.
            while (timeElapsedCurrentCycle > currentCycleTime)
            {
                timeElapsedCurrentCycle = timeElapsedCurrentCycle.Subtract(currentCycleTime);
            }
            // Each full period is one 2π turn, offset by OffsetRadians and reversed when
            // RotateSign is negative.
            float radiansTurned = OffsetRadians + ((float)MathHelper.Pi * 2 * RotateSign * ((float)timeElapsedCurrentCycle.Ticks / (float)currentCycleTime.Ticks));

            float posX = centerPosition.X + ((float)Math.Cos(radiansTurned) * currentDistance);
            float posY = centerPosition.Y + ((float)Math.Sin(radiansTurned) * currentDistance);
            // Z uses the same sine as Y, times RotateSign, so Y and Z move together, with Z
            // mirrored for the other spin direction.
            float posZ = centerPosition.Z + ((float)Math.Sin(radiansTurned) * RotateSign * currentDistance);
            Position = new Vector3(posX, posY, posZ);
            // Each new position becomes a trace point that lives 100 ms, which gives the short
            // tail.
            Trace.AddPoint(new TracePoint(Position, Configuration.TracerColor, TracerLifeTime));
            return false;
        }
        public override void Draw()
        {
            base.Draw();
        }
    }
}
