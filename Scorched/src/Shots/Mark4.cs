/*
 * Implements a shot that flies normally but splits once it passes near an enemy tank. When it
 * comes within scatterRange, measured horizontally, of a living tank other than the shooter,
 * Scatter plays a sound. It then bends this shot's velocity and adds three new Mark4 shots, each
 * pushed 90° apart around the vertical axis. All four are marked IsScattered, so none splits again
 * and each explodes with radius 7 instead of 10. IsScattered is written by Serialize and read by
 * the string constructor, so a shot rebuilt from a message keeps that state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Mark4 : Common.Shot
    {
        #region Constructors

        public Mark4(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-magnetic");
        }

        /// <summary>
        /// Rebuilds a shot from the text Serialize produces; the base constructor reads the shared
        /// fields, and this loop picks IsScattered out of the semicolon-separated name:value pairs.
        /// </summary>
        public Mark4(string serialized)
            : base(serialized)
        {
            scatterSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\shield-magnetic");

            // Parse properties from string
            string[] properties = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string property in properties)
            {
                // An entry with nothing after its colon leaves no [1] element, so that index
                // throws.
                string propertyName = property.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propertyValue = property.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                // Names other than IsScattered belong to the base class and are skipped here.
                if (propertyName == "IsScattered")
                {
                    IsScattered = bool.Parse(propertyValue);
                }
            }
        }

        #endregion

        #region Serialization

        public override string Serialize()
        {
            var serializedMark4 = new System.Text.StringBuilder();
            serializedMark4.Append(SerializeBaseProperties());
            // Writes e.g. "IsScattered:True;", in the name:value; form that the string constructor
            // splits on.
            serializedMark4.Append(string.Format("{0}:{1};", "IsScattered", IsScattered));

            return serializedMark4.ToString();
        }

        #endregion
        
        #region Abstract Members Implementation

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 400); }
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
            // Fragments produced by Scatter explode smaller than an unsplit shot.
            get { return IsScattered ? 7 : 10f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 240, 000, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(080, 080, 000, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(250, 250, 000, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // Light strength is 10 scaled by the fade factor, truncated to an integer.
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        #endregion

        #region Overrides / Overloads

        public override string ToString()
        {
            return "Mark 4";
        }

        public override int Damage
        {
            get { return 28; }
        }

        /// <summary>
        /// Order per frame: move, record the trace, report removal if out of bounds, impact if
        /// underground, then check for splitting. It returns true only when the shot left the
        /// bounds.
        /// </summary>
        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            AddTracePoint();

            if (OutOfBounds())
            {
                return true;
            }

            if (IsUnderGround())
            {
                Impact();
            }

            // Checking IsScattered first limits splitting to once per shot and stops the fragments
            // from splitting at all.
            if (!IsScattered && IsInTankProximity())
            {
                Scatter();
            }

            return false;
        }

        #endregion

        #region Member Variables

        public bool IsScattered;

        #endregion

        #region Shot-Specific

        /// <summary>
        /// Distance is taken in the X/Z plane only, with the tank's Z negated to match the shot's
        /// coordinates; the shooter and dead or dying tanks are skipped.
        /// </summary>
        private bool IsInTankProximity()
        {
            foreach (var tank in TankList.Tanks)
            {
                if (tank.Id != Shooter && tank.State != Tank.States.Dead && tank.State != Tank.States.Dying)
                {
                    Vector2 tankPos = new Vector2(tank.Position.X, tank.Position.Z * -1);
                    Vector2 shotPos = new Vector2(Position.X, Position.Z);
                    if (Vector2.Distance(tankPos, shotPos) <= scatterRange)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Subclassing

        protected SoundEffect scatterSoundEffect;
        /// <summary>
        /// scatterRange is the horizontal trigger distance; scatterSpeed is the length of the
        /// sideways push added to each fragment's velocity.
        /// </summary>
        protected float scatterRange = 32f;
        protected float scatterSpeed = 0.25f;

        /// <summary>
        /// Four iterations push along the horizontal heading turned by 45°, 135°, 225° and 315°.
        /// The first reuses this shot, and the other three become new shots from the same shooter
        /// and position.
        /// </summary>
        protected virtual void Scatter()
        {
            AudioPlayer.PlaySound(scatterSoundEffect);
            IsScattered = true;

            // The original velocity is kept because the first iteration overwrites Speed, while
            // the later fragments must still start from the unchanged value.
            Vector3 origSpeed = Speed;

            Vector3 scatterVector = new Vector3(Speed.X, Speed.Y, Speed.Z);
            // A purely vertical velocity has no horizontal direction once Y is zeroed, so any axis
            // will do.
            scatterVector.Y = 0;
            if (scatterVector.LengthSquared() == 0f)
            {
                scatterVector = Vector3.UnitX;
            }
            scatterVector.Normalize();
            float angle = 45f;

            for (int i = 0; i < 4; i++)
            {
                // Converts degrees to radians (45 gives π/4) and rotates about Y; each push has
                // length 0.25 and is added to the original velocity.
                Vector3 newSpeed = Vector3.Transform(scatterVector, Matrix.CreateRotationY((angle / 360f) * 2f * (float)Math.PI)) * scatterSpeed;
                if (i == 0)
                {
                    Speed = origSpeed + newSpeed;
                }
                else
                {
                    // New fragments start already scattered and without a fire sound, so they
                    // neither split again nor repeat the launch sound.
                    ShotHandler.AddShot(new Mark4(Shooter, Position, origSpeed + newSpeed) { IsScattered = true, ShouldPlayFireSound = false });
                }

                angle += 90f;
            }
        }

        #endregion
    }
}
