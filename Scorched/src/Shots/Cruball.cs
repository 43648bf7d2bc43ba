/*
 * A shot that flies like a plain projectile, then on touching the ground becomes a ball rolling
 * along the terrain. The roll ends when the ball comes near a tank or mine, or uses up its travel
 * budget, and a dirt-tinted explosion with a negative dirt-removal factor follows. UpdateFlying
 * drives both phases: before contact it records the trace and watches for the ground, and
 * afterwards it hands each step to UpdateRolling. UpdateRolling snaps the ball to the terrain,
 * spins the model and spends DistanceLeft. IsRolling, LastPosition and the roller angles are
 * shared by the update, draw and serialize paths, and Serialize and the string constructor carry
 * them as key:value pairs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Cam;
using Scorched.Audio;
using Scorched.World;
using Scorched.Shots.Common;
using Scorched.Actors;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Cruball : Shot
    {
        private Model modelRoller;
        /// <summary>
        /// False while airborne; set once by StartRolling, after which UpdateFlying and Draw switch
        /// to their rolling paths.
        /// </summary>
        protected bool IsRolling;
        /// <summary>
        /// Position at the previous rolling step. Each step measures travel and slope against it,
        /// then overwrites it.
        /// </summary>
        protected Vector3 LastPosition;
        /// <summary>
        /// Yaw in radians used to orient the drawn roller, set once from the ground speed in
        /// StartRolling.
        /// </summary>
        protected float rollerDirection;
        /// <summary>
        /// Accumulated spin in degrees, applied as pitch when drawing.
        /// </summary>
        private float rollerRotate;
        /// <summary>
        /// Tanks within 6.5 units and mines within 3 units end the roll, as checked in
        /// IsInTankProximity.
        /// </summary>
        private float detonationRange = 6.5f;
        private float mineDetonationRange = 3.0f;
        private Vector3 rollerColor = Color.WhiteSmoke.ToVector3();
        private float rollerScale = 0.8f;
        /// <summary>
        /// Drawing offset that lifts the model 0.4 above the terrain point the ball follows.
        /// </summary>
        private float rollerHeight = 0.4f;
        protected SoundEffect rollSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\roller");
        /// <summary>
        /// Travel budget while rolling. Each step subtracts its 3D distance, and reaching zero or
        /// below detonates the ball.
        /// </summary>
        protected float DistanceLeft = 800.0f;
        /// <summary>
        /// +1 or -1, chosen from the shooter's facing, sets which way rollerRotate turns.
        /// </summary>
        protected int rollerRotateSign = 1;

        /// <summary>
        /// Loads the dirt explosion shader tinted (40,13,0), its sound and the roller model, then
        /// finds the shooting tank to fix the spin direction. A Rotate from 90 to 269 inclusive
        /// gives +1 (for example 180), and anything else (for example 0 or 300) gives -1. If no
        /// tank has the shooter's id, the field default of +1 stays.
        /// </summary>
        public Cruball(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
            modelRoller = ContentManager.Load<Model>("Models\\roller");

            foreach (Tank t in TankList.Tanks)
            {
                if (t.Id == shooter)
                {
                    if (t.Rotate >= 90f && t.Rotate <= 269f)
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

        /// <summary>
        /// Rebuilds a shot from Serialize output. After the base constructor runs, the string is
        /// split on ';' into key:value pieces, and only the eight roller keys are read; other keys,
        /// base ones included, are skipped. Every piece needs a ':' followed by a value, or the [1]
        /// index throws.
        /// </summary>
        public Cruball(string serialized) : base(serialized) 
        {
            ExplosionEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\dirt");
            ExplosionEffect.Parameters["color"].SetValue(new Color(40, 13, 0).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\dirtball");
            modelRoller = ContentManager.Load<Model>("Models\\roller");

            string[] properties = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            string[] keyValuePair;
            string key;
            string value;

            foreach (string line in properties)
            {
                keyValuePair = line.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                key = keyValuePair[0];
                value = keyValuePair[1];

                if (key == "IsRolling")
                {
                    IsRolling = Boolean.Parse(value);
                }
                else if (key == "DistanceLeft")
                {
                    DistanceLeft = Single.Parse(value);
                }
                else if (key == "LastPositionX")
                {
                    LastPosition.X = Single.Parse(value);
                }
                else if (key == "LastPositionY")
                {
                    LastPosition.Y = Single.Parse(value);
                }
                else if (key == "LastPositionZ")
                {
                    LastPosition.Z = Single.Parse(value);
                }
                else if (key == "RollerDirection")
                {
                    rollerDirection = Single.Parse(value);
                }
                else if (key == "RollerRotate")
                {
                    rollerRotate = Single.Parse(value);
                }
                else if (key == "RollerRotateSign")
                {
                    rollerRotateSign = Int32.Parse(value);
                }
            }
        }


        /// <summary>
        /// Appends the roller state after the base properties, using exactly the key names the
        /// string constructor checks, so the two must change together. Booleans are written as True
        /// or False, which Boolean.Parse reads back.
        /// </summary>
        public override string Serialize()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(SerializeBaseProperties());
            sb.Append(String.Format("{0}:{1};", "IsRolling", IsRolling));
            sb.Append(String.Format("{0}:{1};", "DistanceLeft", DistanceLeft));
            sb.Append(String.Format("{0}:{1};", "LastPositionX", LastPosition.X));
            sb.Append(String.Format("{0}:{1};", "LastPositionY", LastPosition.Y));
            sb.Append(String.Format("{0}:{1};", "LastPositionZ", LastPosition.Z));
            sb.Append(String.Format("{0}:{1};", "RollerDirection", rollerDirection));
            sb.Append(String.Format("{0}:{1};", "RollerRotate", rollerRotate));
            sb.Append(String.Format("{0}:{1};", "RollerRotateSign", rollerRotateSign));
            return sb.ToString();
        }

        /// <summary>
        /// The explosion grows for 1900 ms, has no climax, and shrinks for 1400 ms. UpdateExploding
        /// and SetShaderParameters split the explosion time at these bounds.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 1900); } }

        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }

        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 1400); } }

        protected override float ExplosionInitialRadius { get { return 1f; } }

        protected override float ExplosionMaximumRadius { get { return 21.0f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 0, 240, 250); } }

        protected override Color ExplosionColor2 { get { return new Color(96, 0, 64, 250); } }

        public override Color ExplosionLightColor { get { return new Color(0, 0, 0, 250); } }

        public override int ExplosionLightIntensity { get { return 0; } }

        /// <summary>
        /// A negative factor, unlike DirtMover's 1.0. It takes effect through the inherited
        /// AffectTerrain.
        /// </summary>
        public override float DirtRemovalFactor { get { return -0.6f; } }

        public override string ToString()
        {
            return "Cruball";
        }

        public override int Damage { get { return 0; } }

        /// <summary>
        /// Returning true ends the flight only when the shot leaves the bounds; false keeps updates
        /// coming. Position is advanced first in both phases, so UpdateRolling compares the new
        /// position against LastPosition.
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
                AddTracePoint();

                if (IsUnderGround())
                {
                    // StartRolling runs before RegisterImpact, so the ball is already on the
                    // terrain with its rolling speed set when the impact is recorded. From the
                    // next step on, no more trace points are added.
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

        protected virtual void StartRolling()
        {
            IsRolling = true;
            // Vertical speed is dropped before normalizing so rolling speed is always exactly
            // RollerSpeed along the ground. Straight-down speed rolls along X.
            speed.Y = 0;
            if (speed == Vector3.Zero) speed = Vector3.UnitX;
            speed.Normalize();
            speed *= Configuration.RollerSpeed;
            // Atan of X/Z gives the same yaw for opposite headings: (1,0,1) and (-1,0,-1) both
            // give π/4, and a Z of 0 gives ±π/2. The spin direction therefore comes from
            // rollerRotateSign, not from this angle.
            rollerDirection = (float)Math.Atan(speed.X / speed.Z);
            // Snapping to the ground and copying to LastPosition makes the first rolling step
            // measure from the contact point rather than from below the surface.
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            LastPosition = Position;

            // play rolling sound
            AudioPlayer.PlaySound(rollSoundEffect, Position);
        }

        /// <summary>
        /// Keeps the ball on the terrain, spins it faster on steeper steps, spends distance, and
        /// detonates near a tank or mine or when the budget runs out.
        /// </summary>
        protected virtual void UpdateRolling(TimeSpan timeElapsed)
        {
            Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            float walkDistance = Vector3.Distance(LastPosition, Position);
            float diffHeight = Math.Abs(Position.Y - LastPosition.Y);
            // Slope is rise over travel: moving 2 units with a 0.5 height change gives 0.25. The
            // 0.1 floor keeps the ball spinning on flat ground.
            float heigthAngle = diffHeight / walkDistance;

            if (heigthAngle < 0.1)
            {
                heigthAngle = 0.1f;
            }

            // Spin per step is sign × seconds × RollerRotationSpeed × slope. Only negative angles
            // are wrapped, so -5 becomes 355, while positive angles keep growing.
            rollerRotate += rollerRotateSign * (float)(timeElapsed.TotalSeconds * Configuration.RollerRotationSpeed) * heigthAngle;

            if (rollerRotate < 0)
            {
                rollerRotate = 360f + rollerRotate;
            }

            // Uses the 3D distance, so climbing counts against the budget; 800 less a 2-unit step
            // leaves 798.
            DistanceLeft -= Vector3.Distance(Position, LastPosition);
            

            if (IsInTankProximity() || DistanceLeft <= 0)
            {
                Impact();
            }

            // Updated after the checks so the next step measures from here.
            LastPosition = Position;
        }

        /// <summary>
        /// Tests every tank, the shooter's included, then every mine. Tank Z is negated before
        /// comparing, so a tank at Z 10 is measured as if it sat at Z -10. Mine positions are used
        /// as stored.
        /// </summary>
        private bool IsInTankProximity()
        {
            Vector3 tankPos;

            foreach (Tank t in TankList.Tanks)
            {
                tankPos = t.Position;
                tankPos.Z *= -1;

                if (Vector3.Distance(Position, tankPos) <= detonationRange)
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

        /// <summary>
        /// The trace is drawn in every state, the roller once rolling, and the explosion while
        /// exploding, so the roller and the explosion can appear together.
        /// </summary>
        public override void Draw()
        {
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

        /// <summary>
        /// Lights the roller from the sun. Ambient is the base colour times Lightness plus a fixed
        /// 30% of it, so the roller never goes fully dark. At night the directional light is
        /// zeroed, leaving only ambient light.
        /// </summary>
        private void DrawRoller()
        {
            Vector3 lightVector = Vector3.Normalize(Weather.SunPosition - new Vector3(this.Position.X, this.Position.Y, this.Position.Z));
            Vector3 ambientColor = rollerColor * Weather.Lightness;
            ambientColor += (rollerColor * .30f);
            Vector3 diffuseAmount = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);
            Vector3 diffuseColor = Vector3.Normalize(Color.White.ToVector3() + diffuseAmount);

            if (Weather.TimeOfDay == Weather.TimesOfDay.Night)
            {
                diffuseColor = Vector3.Zero;
            }

            foreach (ModelMesh mm in this.modelRoller.Meshes)
            {
                foreach (BasicEffect be in mm.Effects)
                {
                    be.LightingEnabled = true;
                    be.AmbientLightColor = ambientColor;
                    be.DirectionalLight0.DiffuseColor = diffuseColor;
                    be.DirectionalLight0.SpecularColor = diffuseColor;
                    be.DirectionalLight0.Direction = lightVector;
                    be.DirectionalLight0.Enabled = true;
                    // Yaw orients the roller's axis and pitch applies the spin converted to
                    // radians; the model is then scaled by 0.8 and lifted by rollerHeight.
                    be.World = Matrix.CreateFromYawPitchRoll(rollerDirection, MathHelper.ToRadians(rollerRotate), 0) * Matrix.CreateScale(rollerScale) * Matrix.CreateTranslation(Position.X, Position.Y + rollerHeight, Position.Z);
                    be.Projection = Camera.ProjectionMatrix;
                    be.View = Camera.ViewMatrix;
                }

                mm.Draw();
            }
        }

        /// <summary>
        /// AffectTerrain runs once, on the first step past 1900 ms, guarded by TerrainAffected.
        /// Because of the else, the fall starts on the following step. With a zero climax the fall
        /// then continues every step until the total time is exceeded and true is returned.
        /// </summary>
        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // Is explosion growth phase done?
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;

                // Affect Terrain
                AffectTerrain();
            }
            else if (CurrentExplosionTime > ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                // start falling
                Position.Y -= (float)(Configuration.DirtFallSpeedPerSec * timeElapsed.TotalSeconds);
            }

            // Exploding is total completed
            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Radius grows linearly from 1 to 21 during growth, so 950 ms gives ratio 0.5 and radius
        /// 11. It then holds at 21 while alpha fades from 1 toward 0 across the shrink phase,
        /// reaching 0.5 at 700 ms into shrink. With a zero climax the middle bound equals the
        /// growth bound, so time moves straight from growth to fade.
        /// </summary>
        protected override void SetShaderParameters()
        {
            float alpha;

            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                long currentTicks = CurrentExplosionTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeGrowthTime.Ticks;
                this.ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * ratio;
                alpha = 1.0f;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                this.ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f;
            }
            else
            {
                long currentTicks = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float ratio = (float)currentTicks / (float)ExplodeShrinkTime.Ticks;
                this.ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f - ratio;
            }

            // Pitching by π/2 turns the explosion mesh before it is scaled to the radius and moved
            // to the shot.
            Matrix rotation = Matrix.CreateFromYawPitchRoll(0, MathHelper.PiOver2, 0);
            Matrix scaling = Matrix.CreateScale(this.ExplosionRadius);
            Matrix translation = Matrix.CreateTranslation(Position.X, Position.Y, Position.Z); 
            Matrix world = rotation * scaling * translation;
            this.ExplosionEffect.Parameters["world"].SetValue(world);
            this.ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            this.ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            this.ExplosionEffect.Parameters["alpha"].SetValue(alpha);
        }


    }
}
