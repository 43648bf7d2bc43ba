/*
 * Shot that bounces along the ground. Each impact explodes and, up to a limit, spawns a new
 * SuperSkipper at ground height with its vertical speed mirrored. The chain carries on through
 * those new shots, each a separate shot added to ShotHandler. The bounce counter Skip is
 * serialized as a "Skip:value;" pair and read back by the string constructor.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class SuperSkipper : Shot
    {
        /// <summary>
        /// Number of bounces before this shot. The original shot has 0, and each spawned shot has
        /// one more.
        /// </summary>
        public int Skip;
        SoundEffect bounceSoundEffect;

        public SuperSkipper(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            bounceSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
        }

        public SuperSkipper(string serialized)
            : base(serialized)
        {
            bounceSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");

            // Only the Skip pair is read here. The base constructor handles the base properties.
            string[] pairs = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pair in pairs)
            {
                string propName = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propValue = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (propName == "Skip")
                {
                    Skip = int.Parse(propValue);
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format(@"{0}:{1};", "Skip", Skip));

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the base impact. Sets the exploding state, plays the explosion sound, then may
        /// spawn the next bounce.
        /// </summary>
        public override void Impact()
        {
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
            // Shots with Skip 0 through 3 each spawn one more. The shot with Skip 4 only explodes,
            // so a full chain makes five explosions.
            if (Skip < 4)
            {
                AudioPlayer.PlaySound(bounceSoundEffect, Position);
                // The new shot starts on the terrain surface below the impact point.
                Vector3 pos = new Vector3(Position.X, Terrain.GetHeight(Position.Z, Position.X), Position.Z);
                Vector3 speed = new Vector3(Speed.X, -1.0f*Speed.Y, Speed.Z);
                int skip = Skip + 1;
                if (Skip == 0)
                {
                    // Only the first bounce halves the whole speed vector. Example: (4, -10, 2) is
                    // mirrored to (4, 10, 2) and halved to (2, 5, 1). Later bounces keep their
                    // speed.
                    speed *= 0.5f;
                }
                var shot = new SuperSkipper(Shooter, pos, speed)
                               { Skip = skip, ShouldPlayFireSound = false, Delay = TimeSpan.FromMilliseconds(1) };
                ShotHandler.AddShot(shot);
            }
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 400); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 250); } }
        protected override float ExplosionInitialRadius { get { return 1.5f; } }
        protected override float ExplosionMaximumRadius { get { return 8.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(80, 80, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(255, 250, 0, 250); } }
        public override int ExplosionLightIntensity { get { return (int)(6 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override string ToString()
        {
            return "Super Skipper";
        }

        public override int Damage
        {
            // Each shot in the chain deals its own 28 damage on its own explosion.
            get { return 28; }
        }
    }
}
