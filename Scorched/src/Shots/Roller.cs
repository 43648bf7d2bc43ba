/*
 * Fires a shot that flies until it meets the ground, then rolls along the terrain. It explodes
 * when it nears a tank or mine, uses up its travel allowance or climbs too steeply. UpdateFlying
 * drives both stages. StartRolling turns the flight speed into a fixed rolling speed headed
 * downhill, and UpdateRolling keeps the shot on the ground, spins its model and checks the stop
 * conditions on each update. LastPosition links consecutive rolling updates, so StartRolling must
 * set it before the first UpdateRolling. Serialize and the string constructor keep the rolling
 * state across a save.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.World;
using Scorched.Cam;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Audio;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Roller : Shot
    {
        /// <summary>
        /// Distance from a tank at which a rolling shot sets itself off; mineDetonationRange does
        /// the same for mines.
        /// </summary>
        float detonationRange = 3f;
        float mineDetonationRange = 3f;
        Vector3 rollerColor = Color.WhiteSmoke.ToVector3();
        float rollerScale = 0.8f;
        float rollerHeight = 0.4f;

        Model modelRoller;
        /// <summary>
        /// Loaded in the field initializer, so both constructors have it.
        /// </summary>
        SoundEffect rollSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\roller");

        protected bool IsRolling = false;
        protected Vector3 LastPosition;
        /// <summary>
        /// Model yaw from the rolling direction; rollerRotate is the spin in degrees, and
        /// rollerRotateSign gives its direction, +1 or -1.
        /// </summary>
        protected float rollerDirection;
        protected float rollerRotate;
        protected int rollerRotateSign = 1;
        /// <summary>
        /// Travel allowance in world units; each rolling update subtracts the distance covered.
        /// </summary>
        protected float DistanceLeft = 800;

        public Roller(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            modelRoller = ContentManager.Load<Model>(@"Models\roller");

            // The spin direction follows the shooting tank's Rotate: 90 to 269 gives +1 and any
            // other value gives -1. With no tank of that Id, it stays +1.
            foreach (Tank t in TankList.Tanks)
            {
                if (t.Id == shooter)
                {
                    if (t.Rotate >= 90 && t.Rotate <= 269)
                    {
                        rollerRotateSign = 1;
                    }
                    else
                    {
                        rollerRotateSign = -1;
                    }
                    break;
                }
            }
        }
        public Roller(string serialized)
            : base(serialized)
        {
            modelRoller = ContentManager.Load<Model>(@"Models\roller");

            // Uses the same Name:value; scheme as Serialize; the spin sign is restored here rather
            // than taken from the shooter's tank.
            string[] values = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string value in values)
            {
                string ident = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string val = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (ident == "IsRolling") IsRolling = bool.Parse(val);
                else if (ident == "DistanceLeft") DistanceLeft = float.Parse(val);
                else if (ident == "LastPositionX") LastPosition.X = float.Parse(val);
                else if (ident == "LastPositionY") LastPosition.Y = float.Parse(val);
                else if (ident == "LastPositionZ") LastPosition.Z = float.Parse(val);
                else if (ident == "RollerDirection") rollerDirection = float.Parse(val);
                else if (ident == "RollerRotate") rollerRotate = float.Parse(val);
                else if (ident == "RollerRotateSign") rollerRotateSign = int.Parse(val);

            }

        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format("{0}:{1};", "IsRolling", IsRolling));
            sb.Append(string.Format("{0}:{1};", "DistanceLeft", DistanceLeft));
            // LastPosition is written as three entries and read back one component at a time.
            sb.Append(string.Format("{0}:{1};", "LastPositionX", LastPosition.X));
            sb.Append(string.Format("{0}:{1};", "LastPositionY", LastPosition.Y));
            sb.Append(string.Format("{0}:{1};", "LastPositionZ", LastPosition.Z));
            sb.Append(string.Format("{0}:{1};", "RollerDirection", rollerDirection));
            sb.Append(string.Format("{0}:{1};", "RollerRotate", rollerRotate));
            sb.Append(string.Format("{0}:{1};", "RollerRotateSign", rollerRotateSign));

            return sb.ToString();
        }


        // Explosion specific....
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
            get { return 7f; }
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
            // Scales 7 by the fade factor and truncates; for example, a factor of 0.5 gives 3.
            get { return (int)(7 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Roller";
        }

        public override int Damage
        {
            get { return 28; }
        }



        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            // Going out of bounds ends the shot at once, in either stage.
            CalculateNextPos(timeElapsed);
            if (OutOfBounds())
            {
                return true;
            }

            if (!IsRolling)
            {
                AddTracePoint();
                // The first ground contact switches to rolling before the impact is registered; a
                // rolling shot adds no more trace points.
                if (IsUnderGround())
                {
                    StartRolling();
                    RegisterImpact();
                }
            }
            else
            {
                UpdateRolling(timeElapsed);
            }

            return false;
        }

        private void StartRolling()
        {
            IsRolling = true;

            // Only the horizontal direction is kept, and it is set to the configured rolling speed
            // whatever the flight speed was.
            speed.Y = 0;
            // A shot falling straight down has no horizontal speed here; it is given one along X,
            // and the check below turns it downhill.
            if (speed == Vector3.Zero) speed = Vector3.UnitX;
            speed.Normalize();
            speed *= Configuration.RollerSpeed;

            Vector3 normal = Terrain.GetNormal(Position.Z, Position.X);
            Vector3 speedInv = speed * -1;

            // Each delta compares the heading of the terrain normal's horizontal part with the
            // heading of the speed or of its reverse, and the closer one is kept. Example: a
            // normal heading of 0 and a speed heading of pi give |deltaK| = pi and deltaP = 0, so
            // the speed is reversed.
            double deltaK = Math.Atan2(normal.X, normal.Z) - Math.Atan2(speed.X, speed.Z);
            double deltaP = Math.Atan2(normal.X, normal.Z) - Math.Atan2(speedInv.X, speedInv.Z);
            // Both gaps are taken the short way round the circle, within -pi..pi.
            deltaK = Math.IEEERemainder(deltaK, 2 * Math.PI);
            deltaP = Math.IEEERemainder(deltaP, 2 * Math.PI);

            // Computed before the reversal: negating both components leaves X/Z and its atan
            // unchanged, so the reversal is shown by flipping rollerRotateSign instead. With
            // speed.Z at 0, the float division gives infinity and atan gives ±pi/2.
            rollerDirection = (float)Math.Atan(speed.X / speed.Z);

            if (Math.Abs(deltaK) > Math.Abs(deltaP))
            {
                speed *= -1;
                rollerRotateSign *= -1;
            }

            // The shot is put on the surface, and LastPosition is set so the first UpdateRolling
            // measures from here.
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            LastPosition = Position;

            AudioPlayer.PlaySound(rollSoundEffect, Position);
        }

        protected virtual void UpdateRolling(TimeSpan timeElapsed)
        {
            // CalculateNextPos moved the shot; its height is put back on the terrain at the new
            // spot.
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);

            float distance = Vector3.Distance(LastPosition, Position);
            float deltaHeight = Math.Abs(Position.Y - LastPosition.Y);
            // The slope is height change per distance covered, floored at 0.1, so flat ground
            // still spins the model slowly and steeper ground spins it faster.
            float inclineTolerance = deltaHeight / distance;

            if (inclineTolerance < 0.1)
            {
                inclineTolerance = 0.1f;
            }
            // Example: a slope of 0.5 over a 0.1 s step adds 0.05 * RollerRotationSpeed degrees in
            // the sign's direction.
            rollerRotate += rollerRotateSign * (float)(timeElapsed.TotalSeconds * Configuration.RollerRotationSpeed) * inclineTolerance;

            // Positive spin wraps by modulo; negative spin gets 360 added once it drops below 0,
            // which keeps small steps within 0 to 360.
            if (rollerRotateSign == 1)
            {
                rollerRotate %= 360;
            }
            else if (rollerRotate < 0)
            {
                rollerRotate = 360 + rollerRotate;
            }

            DistanceLeft -= Vector3.Distance(Position, LastPosition);

            // The stop conditions are a tank or mine in range, the allowance used up, or a signed
            // rise per second above RollerTolerance; going downhill never trips the last one.
            // Example: rising 0.5 in 0.02 s is 25 per second.
            if (IsInTankProximity() || DistanceLeft <= 0 || (Position.Y - LastPosition.Y) / timeElapsed.TotalSeconds > Configuration.RollerTolerance)
            {
                Impact();
            }
            // Set after the checks, so the next update measures from here.
            LastPosition = Position;
        }

        private bool IsInTankProximity()
        {
            Vector3 tmpPos;

            foreach (Tank t in TankList.Tanks)
            {
                tmpPos = t.Position;
                // Tank positions are compared with Z negated, while mine positions are used as
                // stored; every tank in the list counts, including the shooter.
                tmpPos.Z *= -1;

                if (Vector3.Distance(Position, tmpPos) <= detonationRange)
                {
                    return true;
                }
            }

            foreach (Mine m in TankList.Mines)
            {
                if (Vector3.Distance(Position, m.Position) <= mineDetonationRange)
                {
                    return true;
                }

            }

            return false;
        }

        public override void Draw()
        {
            // The trace is always drawn, the model only while rolling and the explosion only in
            // the Exploding state.
            DrawTrace();

            if (IsRolling)
            {
                DrawRoller();
            }

            if (CurrentState == State.Exploding)
            {
                DrawExplosion();
            }

        }
        private void DrawRoller()
        {

            // The light direction points from the roller toward the sun.
            Vector3 modelDirection = Vector3.Normalize(Weather.SunPosition - new Vector3(Position.X, Position.Y, Position.Z));

            // Ambient is the roller colour times lightness plus a fixed 0.3 share, so the model is
            // never fully dark.
            Vector3 ambient = rollerColor * Weather.Lightness;
            ambient += rollerColor * 0.3f;
            Vector3 sunspec = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            // White plus the sun colour, normalized to unit length; for example, a white sun gives
            // (2,2,2), scaled to about 0.58 per channel. At night, the directional light is set to
            // black.
            Vector3 suncolor = Vector3.Normalize(Color.White.ToVector3() + sunspec);

            if (Weather.TimeOfDay == World.Weather.TimesOfDay.Night)
            {
                suncolor = Vector3.Zero;
            }

            foreach (ModelMesh mm in modelRoller.Meshes)
            {
                foreach (BasicEffect be in mm.Effects)
                {
                    be.LightingEnabled = true;
                    be.AmbientLightColor = ambient;
                    be.DirectionalLight0.DiffuseColor = suncolor;
                    be.DirectionalLight0.SpecularColor = suncolor;
                    be.DirectionalLight0.Direction = modelDirection;
                    be.DirectionalLight0.Enabled = true;

                    // Yaw turns the model to the rolling direction and pitch applies the spin,
                    // converted from degrees; the model is then scaled and lifted rollerHeight
                    // above the ground point.
                    be.World = Matrix.CreateFromYawPitchRoll(rollerDirection, MathHelper.ToRadians(rollerRotate), 0f) * Matrix.CreateScale(rollerScale) * Matrix.CreateTranslation(Position.X, Position.Y + rollerHeight, Position.Z);
                    be.Projection = Camera.ProjectionMatrix;
                    be.View = Camera.ViewMatrix;
                }
                mm.Draw();
            }
        }
    }
}
