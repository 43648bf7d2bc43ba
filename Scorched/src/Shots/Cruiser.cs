/*
 * Shell that flies until it goes below ground and then rolls across the terrain. From then on,
 * each UpdateFlying tick snaps the roller to the ground height, spins it according to slope and
 * time, and reduces a distance budget. The roller explodes when it comes within range of a tank or
 * mine, or when the budget reaches zero. Rolling state, last position, direction and spin are
 * written as "name:value;" pairs, so a deserialized shell carries on rolling where it left off.
 * MegaCruiser and Slingshot inherit this behaviour. Slingshot replaces StartRolling with its own
 * version.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Cruiser : Shot
    {
        /// <summary>
        /// A rolling shell explodes within 3 units of any tank or within 3 units of any mine.
        /// </summary>
        private float detonationRange = 3;
        private float mineDetonationRange = 3;
        private Model modelRoller;
        private Vector3 rollerColor = Color.WhiteSmoke.ToVector3();
        private float rollerScale = 0.8f;
        private float rollerHeight = 0.4f;
        /// <summary>
        /// False while the shell is in the air. StartRolling sets it once, and it switches
        /// UpdateFlying, Draw and the serialized state over to rolling.
        /// </summary>
        protected bool IsRolling;
        /// <summary>
        /// Position at the end of the previous rolling tick. Both the slope used for spin and the
        /// distance taken off DistanceLeft are measured from it.
        /// </summary>
        protected Vector3 LastPosition;
        /// <summary>
        /// Yaw in radians used when drawing the roller. StartRolling sets it from the horizontal
        /// speed.
        /// </summary>
        protected float rollerDirection;
        /// <summary>
        /// Spin angle in degrees, turned into a pitch when drawing.
        /// </summary>
        private float rollerRotate;
        protected SoundEffect rollSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\roller");
        /// <summary>
        /// Total ground distance the roller may cover before it explodes by itself.
        /// </summary>
        protected float DistanceLeft = 800;
        /// <summary>
        /// Spin direction, +1 or -1. Kept at +1 if the shooter's tank is not found.
        /// </summary>
        protected int rollerRotateSign = 1;

        public Cruiser(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            modelRoller = ContentManager.Load<Model>(@"Models\roller");
            foreach (Tank tank in TankList.Tanks)
            {
                if (tank.Id == shooter)
                {
                    // A shooter's turret rotation from 90 through 269 degrees gives +1. Anything
                    // else gives -1.
                    if (tank.Rotate >= 90.0f && tank.Rotate <= 269.0f)
                    {
                        rollerRotateSign = 1;
                        break;
                    }
                    rollerRotateSign = -1;
                    break;
                }
            }
        }

        public Cruiser(string serialized) : base(serialized)
        {
            modelRoller = ContentManager.Load<Model>(@"Models\roller");

            // Restores the rolling state from "name:value" pairs. Names it does not know are
            // skipped here.
            string[] pairs = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pair in pairs)
            {
                string propName = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propValue = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                if (propName == "IsRolling")
                {
                    IsRolling = bool.Parse(propValue);
                }
                else if (propName == "DistanceLeft")
                {
                    DistanceLeft = float.Parse(propValue);
                }
                else if (propName == "LastPositionX")
                {
                    LastPosition.X = float.Parse(propValue);
                }
                else if (propName == "LastPositionY")
                {
                    LastPosition.Y = float.Parse(propValue);
                }
                else if (propName == "LastPositionZ")
                {
                    LastPosition.Z = float.Parse(propValue);
                }
                else if (propName == "RollerDirection")
                {
                    rollerDirection = float.Parse(propValue);
                }
                else if (propName == "RollerRotate")
                {
                    rollerRotate = float.Parse(propValue);
                }
                else if (propName == "RollerRotateSign")
                {
                    rollerRotateSign = int.Parse(propValue);
                }
            }
        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format(@"{0}:{1};", "IsRolling", IsRolling));
            sb.Append(string.Format(@"{0}:{1};", "DistanceLeft", DistanceLeft));
            sb.Append(string.Format(@"{0}:{1};", "LastPositionX", LastPosition.X));
            sb.Append(string.Format(@"{0}:{1};", "LastPositionY", LastPosition.Y));
            sb.Append(string.Format(@"{0}:{1};", "LastPositionZ", LastPosition.Z));
            sb.Append(string.Format(@"{0}:{1};", "RollerDirection", rollerDirection));
            sb.Append(string.Format(@"{0}:{1};", "RollerRotate", rollerRotate));
            sb.Append(string.Format(@"{0}:{1};", "RollerRotateSign", rollerRotateSign));

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 400); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 000); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }
        protected override float ExplosionInitialRadius { get { return 2.0f; } }
        protected override float ExplosionMaximumRadius { get { return 7.0f; } }
        protected override Color ExplosionColor1 { get { return new Color(240, 0, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(96, 0, 0, 250); } }
        public override Color ExplosionLightColor { get { return new Color(255, 100, 0, 250); } }
        public override int ExplosionLightIntensity { get { return (int)(7 * ExplosionLightFadeFactor); } }

        public override float DirtRemovalFactor { get { return 0.8f; } }

        public override string ToString()
        {
            return "Cruiser";
        }

        public override int Damage
        {
            get { return 18; }
        }

        /// <summary>
        /// Returning true tells the caller the shell left the playing area. Otherwise the shell
        /// keeps updating.
        /// </summary>
        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            if (OutOfBounds())
            {
                return true;
            }

            if (!IsRolling)
            {
                // Trace points and the underground test apply only while the shell is in the air.
                // Once it rolls, the rolling logic takes over.
                AddTracePoint();
                if (IsUnderGround())
                {
                    StartRolling();
                    // Runs after StartRolling, so the roller is already placed on the ground and
                    // marked as rolling.
                    RegisterImpact();
                }
            }
            else
            {
                UpdateRolling(timeElapsed);
            }

            return false;
        }

        protected virtual void StartRolling()
        {
            IsRolling = true;
            // Drops the vertical part and scales the speed to RollerSpeed. A shell that lands
            // straight down has no horizontal speed here, so it rolls along X.
            speed.Y = 0;
            if (speed == Vector3.Zero) speed = Vector3.UnitX;
            speed.Normalize();
            // Scaled after normalizing, so every roller moves at exactly RollerSpeed whatever its
            // launch speed.
            speed *= Configuration.RollerSpeed;
            // Atan of X over Z returns a yaw between -π/2 and π/2, so opposite headings give the
            // same yaw. With Z = 0 the float division yields infinity, and the yaw becomes ±π/2.
            rollerDirection = (float)Math.Atan(speed.X / speed.Z);
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            LastPosition = Position;
            AudioPlayer.PlaySound(rollSoundEffect, Position);
        }

        protected virtual void UpdateRolling(TimeSpan timeElapsed)
        {
            // The roller is snapped to the terrain height every tick, so it follows hills instead
            // of keeping a fixed height.
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            float dist = Vector3.Distance(LastPosition, Position);
            float h = Math.Abs(Position.Y - LastPosition.Y);
            // Slope of the last step, with a floor of 0.1 so flat ground still spins the roller.
            // Example: moving 2 units while climbing 0.5 gives 0.25.
            float diffFactor = h/dist;
            if (diffFactor < 0.1)
            {
                diffFactor = 0.1f;
            }
            rollerRotate += rollerRotateSign * (float)(timeElapsed.TotalSeconds * Configuration.RollerRotationSpeed) * diffFactor;
            // Negative angles are wrapped by adding 360. Positive angles are allowed to grow
            // without bound.
            if (rollerRotate < 0)
            {
                rollerRotate = 360 + rollerRotate;
            }

            // The same step length that gave the slope is subtracted from the budget. A
            // DistanceLeft of 800 at RollerSpeed 10 lasts about 80 seconds on the ground.
            DistanceLeft -= Vector3.Distance(Position, LastPosition);
            if (IsInTankProximity() || DistanceLeft <= 0)
            {
                Impact();
            }
            LastPosition = Position;
        }

        private bool IsInTankProximity()
        {
            foreach (var tank in TankList.Tanks)
            {
                Vector3 pos = tank.Position;
                // Tank Z is negated before the distance test, while mine positions are compared as
                // stored.
                pos.Z *= -1;
                if (Vector3.Distance(Position, pos) <= detonationRange)
                {
                    return true;
                }
            }
            foreach (var mine in TankList.Mines)
            {
                if (Vector3.Distance(Position, mine.Position) <= mineDetonationRange)
                {
                    return true;
                }
            }

            return false;
        }

        public override void Draw()
        {
            // The flight trace is always drawn. The roller appears only while rolling, and the
            // explosion only while exploding.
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
            Vector3 pos = Position;
            var sunPos = new Vector3(Weather.SunPosition.X, Weather.SunPosition.Y, Weather.SunPosition.Z);

            var lightDirection = Vector3.Normalize(sunPos - pos);
            Vector3 ambientColor = rollerColor*Weather.Lightness;
            ambientColor += rollerColor*0.3f; //rollers should always be shown to easier find the, even in the night
            Vector3 sunColor = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            // White light tinted by the sun color and normalized to unit length. At night it is
            // zeroed, so only the ambient term lights the roller.
            Vector3 diffuseColor = Vector3.Normalize(Color.White.ToVector3() + sunColor);
            if (Weather.TimeOfDay == Weather.TimesOfDay.Night)
            {
                diffuseColor = Vector3.Zero;
            }
            foreach (ModelMesh mesh in modelRoller.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = ambientColor;
                    effect.DirectionalLight0.DiffuseColor = diffuseColor;
                    effect.DirectionalLight0.SpecularColor = diffuseColor;
                    effect.DirectionalLight0.Direction = lightDirection;
                    effect.DirectionalLight0.Enabled = true;
                    // Order: yaw by rollerDirection and pitch by the spin angle, then scale by
                    // 0.8, then lift 0.4 above the terrain point.
                    effect.World = 
                        Matrix.CreateFromYawPitchRoll(rollerDirection, MathHelper.ToRadians(rollerRotate), 0) *
                        Matrix.CreateScale(rollerScale)*
                        Matrix.CreateTranslation(Position.X, Position.Y + rollerHeight, Position.Z);
                    effect.Projection = Camera.ProjectionMatrix;
                    effect.View = Camera.ViewMatrix;
                }
                mesh.Draw();
            }
        }
    }
}
