/*
 * Models a shell that splits into eight fragments when it flies within detonateRange of a living
 * tank other than the shooter. Each frame, UpdateFlying moves the shot and ends it if it goes out
 * of bounds. It triggers impact once the shot is underground. While IsScattered is false, it also
 * checks tank proximity, then spawns seven scattered Pineapples at the current position and turns
 * itself into the eighth. IsScattered chooses between the large and small explosion timing,
 * radius, light and damage. Serialize and the serialized constructor carry it, so a restored shot
 * keeps its mode.
 */
using System;
using System.Linq;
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
    public class Pineapple : Shot
    {
        /// <summary>
        /// Set on fragments, and on the parent once it splits. After that the shot never splits
        /// again and uses the smaller explosion values.
        /// </summary>
        public bool IsScattered;

        private float detonateRange = 40.0f;
        private SoundEffect scatterSoundEffect;

        public Pineapple(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
        }

        public Pineapple(string serialized)
            : base(serialized)
        {
            scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\bounce");
            // Properties are read as name:value pairs separated by ';'. The switch ignores any
            // name other than IsScattered.
            string[] properties = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string property in properties)
            {
                string name = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string data = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                switch (name)
                {
                    case ("IsScattered"): IsScattered = Boolean.Parse(data); break;
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder serialized = new StringBuilder();
            serialized.Append(SerializeBaseProperties());
            // Written in the same form the serialized constructor parses, for example
            // IsScattered:True;
            serialized.Append(String.Format("{0}:{1};", "IsScattered", IsScattered));
            return serialized.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get
            {
                // Fragments explode faster than a whole shell: 300 ms growth and 150 ms shrink
                // against 1080 ms and 540 ms, with no climax phase in either case.
                if (IsScattered) { return new TimeSpan(0, 0, 0, 0, 300); }
                else { return new TimeSpan(0, 0, 0, 0, 1080); }
            }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 00); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get
            {
                if (IsScattered) { return new TimeSpan(0, 0, 0, 0, 150); }
                else { return new TimeSpan(0, 0, 0, 0, 540); }
            }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get
            {
                // Radius 8 for a fragment against 30 for the whole shell. Damage and light use the
                // same split, 39 against 118 and 10 against 25.
                if (IsScattered) { return 8.0f; }
                else { return 30.0f; }
            }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 240, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(80, 80, 0, 250); }
        }

        public override Microsoft.Xna.Framework.Color ExplosionLightColor
        {
            get { return new Color(250, 250, 00, 250); }
        }

        public override int ExplosionLightIntensity
        {
            get
            {
                // Scaled by ExplosionLightFadeFactor and truncated to an int.
                if (IsScattered) { return (int)(10 * ExplosionLightFadeFactor); }
                else { return (int)(25 * ExplosionLightFadeFactor); }
            }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Pineapple";
        }

        public override int Damage
        {
            get
            {
                if (IsScattered) { return 39; }
                else { return 118; }
            }
        }

        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            AddTracePoint();
            if (OutOfBounds())
            {
                // Leaving the bounds ends the shot at once, without an impact.
                return true;
            }
            // Nothing returns after Impact, so the proximity check below still runs in the same
            // frame.
            if (IsUnderGround())
            {
                Impact();
                RegisterImpact();
            }
            // Only an unsplit shell can split, and only while a living enemy tank is in range.
            if (!IsScattered)
            {
                if (IsInTankProximity())
                {
                    AudioPlayer.PlaySound(scatterSoundEffect);
                    // Twenty-four values are drawn from the shooter tank's Random in a fixed
                    // order: eight headings in 0..2π, eight horizontal speeds in 0..0.75, and
                    // eight vertical speeds in -0.375..0.375. Every split therefore advances that
                    // generator by the same amount.
                    double angle1 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle2 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle3 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle4 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle5 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle6 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle7 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;
                    double angle8 = TankList.Tanks[Shooter].Random.NextDouble() * Math.PI * 2;

                    float maxReflect = 0.75f;
                    float random1 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random2 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random3 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random4 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random5 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random6 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random7 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float random8 = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxReflect;
                    float vheightRand1 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand2 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand3 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand4 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand5 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand6 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand7 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;
                    float vheightRand8 = (float)(TankList.Tanks[Shooter].Random.NextDouble() - 0.5) * maxReflect;

                    // The heading becomes X = sin and Z = cos of the angle, times the horizontal
                    // speed. For example, angle π/2 with speed 0.5 gives (0.5, v, 0). These speeds
                    // replace the incoming one, so fragments do not keep the shell's momentum.
                    Vector3 reflectedSpeed1 = new Vector3((float)Math.Sin(angle1) * random1, vheightRand1, (float)Math.Cos(angle1) * random1);
                    Vector3 reflectedSpeed2 = new Vector3((float)Math.Sin(angle2) * random2, vheightRand2, (float)Math.Cos(angle2) * random2);
                    Vector3 reflectedSpeed3 = new Vector3((float)Math.Sin(angle3) * random3, vheightRand3, (float)Math.Cos(angle3) * random3);
                    Vector3 reflectedSpeed4 = new Vector3((float)Math.Sin(angle4) * random4, vheightRand4, (float)Math.Cos(angle4) * random4);
                    Vector3 reflectedSpeed5 = new Vector3((float)Math.Sin(angle5) * random5, vheightRand5, (float)Math.Cos(angle5) * random5);
                    Vector3 reflectedSpeed6 = new Vector3((float)Math.Sin(angle6) * random6, vheightRand6, (float)Math.Cos(angle6) * random6);
                    Vector3 reflectedSpeed7 = new Vector3((float)Math.Sin(angle7) * random7, vheightRand7, (float)Math.Cos(angle7) * random7);
                    Vector3 reflectedSpeed8 = new Vector3((float)Math.Sin(angle8) * random8, vheightRand8, (float)Math.Cos(angle8) * random8);
                    // Seven new fragments start at the current position, already scattered and
                    // with no fire sound. This shot becomes the eighth fragment below.
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed2) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed3) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed4) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed5) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed6) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed7) { IsScattered = true, ShouldPlayFireSound = false });
                    ShotHandler.AddShot(new Pineapple(Shooter, Position, reflectedSpeed8) { IsScattered = true, ShouldPlayFireSound = false });

                    // Setting the flag before reusing this shot stops it from splitting again on
                    // the next frame.
                    IsScattered = true;
                    speed = reflectedSpeed1;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if any tank other than the shooter, and neither dead nor dying, lies within
        /// detonateRange.
        /// </summary>
        private bool IsInTankProximity()
        {
            foreach (Tank	tank in TankList.Tanks)
            {
                if (tank.Id != Shooter &&
                    tank.State != Actors.Tank.States.Dead &&
                    tank.State != Actors.Tank.States.Dying)
                {
                    Vector3 tankPosition = tank.Position;
                    // The tank's Z is negated to match the shot's Z sign before the distance is
                    // measured.
                    tankPosition.Z *= -1;

                    if (Vector3.Distance(Position, tankPosition) <= detonateRange)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
