/*
 * A laser shot that skips flight and starts directly in the exploding state. During
 * ExplodeGrowthTime the beam's top extends from the firing position along the normalized direction
 * to 100 units. It then holds for the climax time, and during the shrink time its base slides up
 * toward the top. Each exploding update rebuilds two crossed quads for DrawExplosion and calls the
 * base DoDamage. TanksHit, used for damage, tests only the beam's tip, and tanksHitAllTime lets
 * each tank be reported at most once per beam. Serialize and the string constructor carry the base
 * and top positions and that hit list as key:value; entries appended after the base properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.Actors;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.Shots
{
    public class LaserBeam : Common.Shot
    {
        SoundEffect hitSoundEffect;
        Vector3 basePosition;
        Vector3 topPosition;
        /// <summary>
        /// Vector3.Zero means the tip touched no living tank on the last TanksHit call.
        /// </summary>
        Vector3 laserHitPosition;
        VertexPositionColor[] laserX;
        VertexPositionColor[] laserZ;
        /// <summary>
        /// Full beam length in world units, reached at the end of growth.
        /// </summary>
        float length = 100f;

        TimeSpan soundEffectLoopTime = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// Wall-clock time, not game time, so the hit sound repeats at most every 300 ms of real
        /// time.
        /// </summary>
        DateTime lastPlayedSoundEffect = DateTime.Now;

        float laserWidth = 0.5f;

        /// <summary>
        /// Ids of every tank the beam has already reported, kept so none is returned by TanksHit
        /// twice.
        /// </summary>
        List<int> tanksHitAllTime = new List<int>();

        public LaserBeam(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            this.ExplosionEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Explosions\laserbeam");
            this.hitSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laserbeam-hit");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laserbeam");

            // Normalized so that speed * newLength below is a distance in world units and speed
            // acts only as a direction.
            this.speed.Normalize();
            this.basePosition = position;
            this.topPosition = basePosition;
            this.AlwaysDoMaxDamage = true;
            ShouldPlayFireSound = false; // turned off so that the explosion sound effect can remain looping
            AnimSpeed = 0.23f;
            // Base and top are equal here, so the first quads have zero length until the beam
            // grows.
            UpdateLaser();
            // Set directly, so UpdateFlying is never needed.
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(this.ExplosionSoundEffect, Position);
        }

        public LaserBeam(string serialized)
            : base(serialized)
        {
            this.ExplosionEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Explosions\laserbeam");
            this.hitSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laserbeam-hit");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laserbeam");

            this.speed.Normalize();
            this.AlwaysDoMaxDamage = true;
            ShouldPlayFireSound = false; // turned off so that the explosion sound effect can remain looping
            AnimSpeed = 0.23f;
            CurrentState = State.Exploding;

            // Each ';' entry is split on ':' into key [0] and value [1]. An entry with nothing
            // after ':' throws on [1], and keys not matched below are ignored here.
            string[] splitStage1 = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string keyValueSet in splitStage1)
            {
                string key = keyValueSet.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = keyValueSet.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (key == "BasePositionX")
                {
                    this.basePosition.X = float.Parse(value);
                }
                else if (key == "BasePositionY")
                {
                    this.basePosition.Y = float.Parse(value);
                }
                else if (key == "BasePositionZ")
                {
                    this.basePosition.Z = float.Parse(value);
                }
                else if (key == "TopPositionX")
                {
                    this.topPosition.X = float.Parse(value);
                }
                else if (key == "TopPositionY")
                {
                    this.topPosition.Y = float.Parse(value);
                }
                else if (key == "TopPositionZ")
                {
                    this.topPosition.Z = float.Parse(value);
                }
                else if (key == "TanksHitAllTime")
                {
                    // Ids are space-separated with a trailing space, as Serialize writes them;
                    // RemoveEmptyEntries drops the empty last piece.
                    string[] splitStage2 = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string tankId in splitStage2)
                    {
                        this.tanksHitAllTime.Add(int.Parse(tankId));
                    }
                }
            }

            // Rebuilds the quads from the restored positions so the beam can be drawn immediately.
            UpdateLaser();
        }

        public override string Serialize()
        {
            StringBuilder tanksHitAllTime = new StringBuilder();
            foreach (int tankId in this.tanksHitAllTime)
            {
                // For example, hits on tanks 3 and 5 produce "3 5 ".
                tanksHitAllTime.Append(string.Format("{0} ", tankId));
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format("{0}:{1};", "BasePositionX", this.basePosition.X));
            sb.Append(string.Format("{0}:{1};", "BasePositionY", this.basePosition.Y));
            sb.Append(string.Format("{0}:{1};", "BasePositionZ", this.basePosition.Z));
            sb.Append(string.Format("{0}:{1};", "TopPositionX", this.topPosition.X));
            sb.Append(string.Format("{0}:{1};", "TopPositionY", this.topPosition.Y));
            sb.Append(string.Format("{0}:{1};", "TopPositionZ", this.topPosition.Z));
            // An entry needs a value, so the list is left out while no tank has been hit.
            if (tanksHitAllTime.Length > 0)
                sb.Append(string.Format("{0}:{1};", "TanksHitAllTime", tanksHitAllTime.ToString()));
            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 5000); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1500); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 500); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 0; }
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
            get { return 0; }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Laser Beam";
        }

        #region " Damage "

        public override int Damage
        {
            get
            {
                return 62;
            }
        }

        #endregion

        #region " Update "

        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            // The beam starts in the exploding state, so there is nothing to move here.
            return false;
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            this.CurrentExplosionTime += timeElapsed;
            // Steps 0.23 per update rather than per unit of time, and wraps to 1 when it goes
            // negative: 1, 0.77, 0.54, 0.31, 0.08, then 1 again.
            AnimOffset -= AnimSpeed;
            if (AnimOffset < 0) AnimOffset = 1;

            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                // The top moves out in proportion to elapsed growth; at 2.5 s of 5 s, newLength is
                // 100 * 0.5 = 50.
                float newLength = length * this.CurrentExplosionTime.Ticks / ExplodeGrowthTime.Ticks;
                topPosition = Position + speed * newLength;
            }
            else if (CurrentExplosionTime >= ExplodeGrowthTime + ExplodeClimaxTime)
            {
                if (CurrentExplosionTime < ExplodeTotalTime)
                {
                    // The base follows the same ramp over the shrink time; at 0.25 s of 0.5 s it
                    // is 50 units out, and at the end it meets the top.
                    float newLength = length * (this.CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks) / ExplodeShrinkTime.Ticks;
                    basePosition = Position + speed * newLength;
                }
                else
                {
                    // Returns before the redraw, damage and sound steps once CurrentExplosionTime
                    // reaches ExplodeTotalTime.
                    return true;
                }
            }
            // The quads must be rebuilt from this update's positions before drawing.
            UpdateLaser();
            DoDamage();
            // This relies on the value last set by TanksHit.
            if (laserHitPosition != Vector3.Zero)
            {
                if (DateTime.Now.Subtract(lastPlayedSoundEffect) >= soundEffectLoopTime)
                {
                    lastPlayedSoundEffect = DateTime.Now;
                    AudioPlayer.PlaySound(hitSoundEffect, laserHitPosition);
                }
            }
            return false;
        }

        protected void UpdateLaser()
        {
            // Half-width offsets on X and on Z give two perpendicular quads, each 0.5 wide,
            // sharing the beam's axis.
            Vector3 laserWidthOffset1 = new Vector3(laserWidth / 2, 0, 0);
            Vector3 laserWidthOffset2 = new Vector3(0, 0, laserWidth / 2);

            this.laserX = new VertexPositionColor[4];
            this.laserZ = new VertexPositionColor[4];

            // The order base+, base-, top+, top- makes each four-vertex array a two-triangle
            // strip.
            laserX[0] = new VertexPositionColor(basePosition + laserWidthOffset1, Color.White);
            laserX[1] = new VertexPositionColor(basePosition - laserWidthOffset1, Color.White);
            laserX[2] = new VertexPositionColor(topPosition + laserWidthOffset1, Color.White);
            laserX[3] = new VertexPositionColor(topPosition - laserWidthOffset1, Color.White);

            laserZ[0] = new VertexPositionColor(basePosition + laserWidthOffset2, Color.White);
            laserZ[1] = new VertexPositionColor(basePosition - laserWidthOffset2, Color.White);
            laserZ[2] = new VertexPositionColor(topPosition + laserWidthOffset2, Color.White);
            laserZ[3] = new VertexPositionColor(topPosition - laserWidthOffset2, Color.White);
        }

        protected override List<int> TanksHit()
        {
            List<int> tanksHit = new List<int>();
            // Cleared first so that an update with no contact leaves Zero and stops the hit sound.
            laserHitPosition = Vector3.Zero;
            foreach (Tank tank in TankList.Tanks)
            {
                if (tank.HitPoints > 0)
                {
                    // Only the tip is tested: it hits when its distance to the tank, less
                    // TankModelScale, is at most laserWidth (0.5). Dead tanks are skipped.
                    if (Vector3.Distance(topPosition, tank.PositionNegZ) - Configuration.TankModelScale <= laserWidth)
                    {
                        // Set even for tanks already hit, so the hit sound keeps repeating while
                        // the tip stays in contact.
                        laserHitPosition = topPosition;
                        // A tank is returned only on its first contact, so it is damaged once per
                        // beam.
                        if (!tanksHitAllTime.Contains(tank.Id))
                        {
                            tanksHit.Add(tank.Id);
                            tanksHitAllTime.Add(tank.Id);
                        }
                    }
                }
            }
            return tanksHit;
        }

        #endregion

        #region " Draw "

        protected override void SetShaderParameters()
        {
            // The vertices are already in world space, so the world matrix is identity.
            Matrix worldMatrix = Matrix.Identity;
            this.ExplosionEffect.Parameters["world"].SetValue(worldMatrix);
            this.ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            this.ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            this.ExplosionEffect.Parameters["animOffset"].SetValue(AnimOffset);
            this.ExplosionEffect.Parameters["muzzlePosition"].SetValue(Position);
        }

        protected override void DrawExplosion()
        {
            SetShaderParameters();

            // Culling is turned off so both faces of each flat quad are drawn from any viewing
            // angle. It is set back to CullCounterClockwise afterwards for later draws.
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            ExplosionEffect.CurrentTechnique.Passes[0].Apply();
            // Length - 2 gives 2 triangles for a four-vertex strip.
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, laserX, 0, laserX.Length - 2);
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, laserZ, 0, laserZ.Length - 2);

            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        #endregion
    }
}
