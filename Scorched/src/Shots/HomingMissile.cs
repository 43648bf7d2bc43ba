using System;
using System.Linq;
using System.Text;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    /// <summary>
    /// A missile that stops dead and switches to homing once it passes within homingRange of a live
    /// tank other than the shooter. isHoming travels in the serialized form so the peers agree.
    /// </summary>
    public class HomingMissile : Shot
    {
        private SoundEffect homingSoundEffect;

        private Boolean isHoming;
        private Single homingRange = 5;

        public HomingMissile(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            homingSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");

            isHoming = false;
        }

        public HomingMissile(string serialized) : base(serialized)
        {
            homingSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");

            // The base string is parsed again here. Only the IsHoming key is read, and other keys
            // pass through.
            string[] propertyPairs = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string v in propertyPairs)
            {
                String property = v.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                // A pair with nothing after ':' has only one part, so indexing [1] throws.
                String value = v.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (property == "IsHoming") isHoming = Boolean.Parse(value);
            }
        }

        public override String Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());

            // Appended after the base fields in the same key:value; format that the constructor
            // parses.
            sb.Append(string.Format("{0}:{1};", "IsHoming", isHoming));

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 300); } } //Adjust the time it takes for the explosion to grow to its final size
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } } //Adjust the time it stays at its final size
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } } //Adjust the time it takes for the explosion to disappear after stopping growing
        protected override float ExplosionInitialRadius { get { return 2; } } //Adjust the radius of the explosion effect when it first appears
        protected override float ExplosionMaximumRadius { get { return 8; } } //Adjust the maximum size of the explosion effect
        protected override Color ExplosionColor1 { get { return new Color(240, 0, 240, 250); } } //Start color for the gradient colors of the (billboarded) explosion effect.
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 64, 250); } } //End color for the gradient colors of the (billboarded) explosion effect. If you want a color change fade across the explosion change this value to something other than color1.
        public override Color ExplosionLightColor { get { return new Color(240, 155, 240, 250); } } //The dynamic light placed @ the center of the explosion
        public override int ExplosionLightIntensity { get { return (int)(10 * ExplosionLightFadeFactor); } } //The dynamic light's intensity 

        public override float DirtRemovalFactor { get { return 0.8f; } }//HACK Links to logical aspect of the shot. As long as this is the naming it is easier to know.

        public override string ToString()
        {
            return "Homing Missile";
        }

        /// <summary>
        /// Low direct damage, paid for by the homing behaviour.
        /// </summary>
        public override int Damage { get { return 6; } }

        protected override Boolean UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            AddTracePoint();

            // Leaving bounds ends the flight without an impact.
            if (OutOfBounds())
                return true;
            // Impact is called but the method still returns false. The proximity check below runs
            // in the same tick.
            if (IsUnderGround()) //explode at the first piece of ground hit
                Impact();

            // Fires only once. Zeroing the speed freezes the missile, and the sound marks the
            // switch.
            if (!isHoming && IsInTankProximity())
            {
                Speed = Vector3.Zero;
                isHoming = true;
                AudioPlayer.PlaySound(homingSoundEffect);
            }

            return false;
        }

        private Boolean IsInTankProximity()
        {
            foreach (Tank t in TankList.Tanks)
            {
                if (t.Id != Shooter && (t.State != Tank.States.Dead && t.State != Tank.States.Dying))
                {
                    // The tank's Z is negated before the comparison but the shot's is not, so the
                    // two Z axes are treated as opposite. Height is ignored and only the
                    // horizontal distance counts.
                    Vector2 tankPos = new Vector2(t.Position.X, (t.Position.Z * -1));
                    Vector2 shotPos = new Vector2(this.Position.X, this.Position.Z);
                    if (Vector2.Distance(tankPos, shotPos) <= homingRange)
                    {
                        return true;
                    }
                }
            }
            return false;

        }
    }
}
