/*
 * Implements a shot that becomes a vertical beam where it lands, then fires follow-up beams around
 * that spot. Impact records ImpactPosition, switches to Exploding and builds the beam geometry.
 * Each update then raises the beam top, plays the explosion sound once, and applies terrain change
 * and damage once. When the explosion ends with ShotsLeft above 0, a new Laser is added already
 * exploding, at a random terrain point near the first ImpactPosition, with ShotsLeft one lower.
 * Starting from 5, one fired laser therefore produces 6 beams. Serialize and the string
 * constructor carry ShotsLeft, HavePlayedExplosion and the three ImpactPosition coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;
using Scorched.Conf;
using Scorched.Audio;
using Scorched.Actors;
using Scorched.Cam;
using Scorched.World;

namespace Scorched.Shots
{
    public class Laser : Shot
    {
        /// <summary>
        /// laserX and laserZ are two vertical quads of 4 vertices each, one spread along X and one
        /// along Z. Crossing them gives the beam visible width from any horizontal viewing
        /// direction.
        /// </summary>
        private VertexPositionColor[] laserX;
        private VertexPositionColor[] laserZ;
        private BasicEffect laserEffect;
        protected SoundEffect LaserSoundEffect;

        private float maxSpread = 5.5f;
        private Color laserColor = new Color(240, 80, 0);
        private int laserHeight = 200;
        private float laserWidth = 0.6f;
        /// <summary>
        /// The beam's top rises from the ground to full height over the first 170 ms of the
        /// explosion.
        /// </summary>
        private TimeSpan laserMaxAtTime = new TimeSpan(0, 0, 0, 0, 170);

        /// <summary>
        /// The number of follow-up beams still to spawn. Each child receives this value minus 1.
        /// </summary>
        public int ShotsLeft;
        /// <summary>
        /// The first beam's impact point. It is copied to every child so that all random offsets
        /// stay centred on the original hit rather than drifting.
        /// </summary>
        public Vector3 ImpactPosition;
        /// <summary>
        /// Limits the explosion sound to one play per beam. Some children start with it set to
        /// true, which skips their sound entirely.
        /// </summary>
        public bool HavePlayedExplosion;

        public Laser(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ShotsLeft = 5;
            HavePlayedExplosion = false;
            AlwaysDoMaxDamage = true;
            // create laser effect
            laserEffect = new BasicEffect(Scorched.GraphicsManager.GraphicsDevice);
            laserEffect.World = Matrix.Identity;
            laserEffect.TextureEnabled = false;
            laserEffect.VertexColorEnabled = true;
            laserEffect.LightingEnabled = false;
            LaserSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\Laser");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laser-explosion");
        }

        /// <summary>
        /// Fields missing from the string keep their defaults: ShotsLeft 0 and HavePlayedExplosion
        /// false. The vertex arrays are not built here; UpdateLaser and DrawLaser create them on
        /// first use.
        /// </summary>
        public Laser(string serialized)
            : base(serialized)
        {
            AlwaysDoMaxDamage = true;
            // create laser effect
            laserEffect = new BasicEffect(Scorched.GraphicsManager.GraphicsDevice);
            laserEffect.World = Matrix.Identity;
            laserEffect.TextureEnabled = false;
            laserEffect.VertexColorEnabled = true;
            laserEffect.LightingEnabled = false;
            LaserSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\Laser");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\laser-explosion");

            string[] properties = serialized.Split(new string[] { ";" },
                                                   StringSplitOptions.RemoveEmptyEntries);
            string key;
            string value;

            foreach (string property in properties)
            {
                key = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                value = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (key == "ShotsLeft")
                    ShotsLeft = int.Parse(value);
                else if (key == "HavePlayedExplosion")
                    HavePlayedExplosion = bool.Parse(value);
                else if (key == "ImpactPositionX")
                    ImpactPosition.X = float.Parse(value);
                else if (key == "ImpactPositionY")
                    ImpactPosition.Y = float.Parse(value);
                else if (key == "ImpactPositionZ")
                    ImpactPosition.Z = float.Parse(value);

            }
        }

        /// <summary>
        /// Each entry has the form "key:value;". Booleans are written as True or False, which
        /// bool.Parse in the string constructor accepts.
        /// </summary>
        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format("{0}:{1};", "ShotsLeft", ShotsLeft));
            sb.Append(string.Format("{0}:{1};", "HavePlayedExplosion", HavePlayedExplosion));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionX", ImpactPosition.X));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionY", ImpactPosition.Y));
            sb.Append(string.Format("{0}:{1};", "ImpactPositionZ", ImpactPosition.Z));

            return sb.ToString();
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 180); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 50); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 50); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 1.8f; }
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
            get { return (int)(2 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        public override string ToString()
        {
            return "Laser";
        }

        public override int Damage
        {
            get { return 14; }
        }

        /// <summary>
        /// ImpactPosition must be stored here because it is the centre used for every later beam's
        /// random position. CreateLaser builds the geometry from the current Position.
        /// </summary>
        public override void Impact()
        {
            // save impact position
            ImpactPosition = Position;
            // change state / appearance
            CurrentState = Shot.State.Exploding;
            // create lasers
            CreateLaser();

            AudioPlayer.PlaySound(LaserSoundEffect, Position);
        }

        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            // The order in each update is: advance the time, reshape the beam, play the sound if
            // due, apply terrain change and damage if due, then spawn a child if the explosion is
            // over.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            UpdateLaser();
            //create laser explosion sound 
            if (!HavePlayedExplosion)
            {
                // Half of the 180 ms growth time, so the explosion sound plays on the first update
                // after 90 ms.
                if (CurrentExplosionTime.Ticks > ExplodeGrowthTime.Ticks / 2)
                {
                    HavePlayedExplosion = true;
                    AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
                }
            }
            
            // Terrain change, falling and damage happen once, on the first update after 180 ms,
            // and TerrainAffected blocks any repeat.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;
                AffectTerrain();
                SetFalling();
                DoDamage();
            }

            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                if (ShotsLeft > 0)
                {
                    // Position must be replaced before CreateLaser runs, because the vertices are
                    // built from Position. The child is put straight into Exploding, so Impact is
                    // never called for it. For that reason its beam sound is played here.
                    Laser shot = new Laser(Shooter, Position, Speed);
                    shot.ImpactPosition = ImpactPosition;
                    shot.Position = RandomizePosition();
                    shot.ShotsLeft = this.ShotsLeft - 1;
                    shot.ShouldPlayFireSound = false;
                    shot.CurrentState = Shot.State.Exploding;
                    shot.CreateLaser();
                    // Children whose ShotsLeft is odd skip the explosion sound. In a chain of 4,
                    // 3, 2, 1, 0, the children with 3 and 1 are silent. The first beam and the
                    // children with 4, 2 and 0 play it.
                    if (shot.ShotsLeft % 2 != 0)
                    {
                        shot.HavePlayedExplosion = true;
                    }
                    ShotHandler.AddShot(shot);
                    AudioPlayer.PlaySound(LaserSoundEffect, shot.Position);                    
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A tank is hit if it is alive, its Y is above this shot's Y minus 1.8, and a 2D distance
        /// built from the X and Z coordinates, minus TankModelScale, is at most 1.8. There is no
        /// upper height limit.
        /// </summary>
        protected override List<int> TanksHit()
        {
            List<int> ret = new List<int>();
            foreach (Tank t in TankList.Tanks)
            {
                if (t.HitPoints > 0 && Position.Y - ExplosionMaximumRadius < t.Position.Y
                    && Vector2.Distance(new Vector2(this.Position.X, -1 * this.Position.Z),
                    new Vector2(t.Position.X, t.Position.Z)) - Configuration.TankModelScale <= ExplosionMaximumRadius)
                    ret.Add(t.Id);
            }
            return ret;
        }

        public override void Draw()
        {
            DrawTrace();
            if (CurrentState == Shot.State.Exploding) // laser looks shitty in falling state with our lame effect
            {
                DrawLaser();
                DrawExplosion();
            }
        }

        protected Vector3 RandomizePosition()
        {
            // random x and z values between -2.75 and +2.75.
            float offsetX = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - maxSpread / 2f;
            float offsetZ = (float)TankList.Tanks[Shooter].Random.NextDouble() * maxSpread - maxSpread / 2f;
            float newX = ImpactPosition.X + offsetX;
            float newZ = ImpactPosition.Z + offsetZ;
            float newY = Terrain.GetHeight(newZ, newX);
            Vector3 ret = new Vector3(newX, newY, newZ);
            return ret;
        }

        /// <summary>
        /// The quads run from Position up to laserHeight (200) above it, each extending 0.3 to
        /// either side. Vertices are ordered bottom+, bottom−, top+, top−, which a triangle strip
        /// draws as two triangles. Calling this again rebuilds both quads at the current Position.
        /// </summary>
        protected void CreateLaser()
        {
            Vector3 offsetX = new Vector3(laserWidth / 2f, 0f, 0f);
            Vector3 offsetZ = new Vector3(0f, 0f, laserWidth / 2f);
            Vector3 topPosition = new Vector3(Position.X,
                                              Position.Y + laserHeight,
                                              Position.Z);

            laserX = new VertexPositionColor[4];
            laserZ = new VertexPositionColor[4];

            laserX[0] = new VertexPositionColor(Position + offsetX, laserColor);
            laserX[1] = new VertexPositionColor(Position - offsetX, laserColor);
            laserX[2] = new VertexPositionColor(topPosition + offsetX, laserColor);
            laserX[3] = new VertexPositionColor(topPosition - offsetX, laserColor);

            laserZ[0] = new VertexPositionColor(Position + offsetZ, laserColor);
            laserZ[1] = new VertexPositionColor(Position - offsetZ, laserColor);
            laserZ[2] = new VertexPositionColor(topPosition + offsetZ, laserColor);
            laserZ[3] = new VertexPositionColor(topPosition - offsetZ, laserColor);
        }

        /// <summary>
        /// Only the top vertices, 2 and 3 of each quad, change. At 85 ms of the 170 ms rise, the
        /// top sits at Position.Y + 100; from 170 ms on it stays at Position.Y + 200.
        /// </summary>
        protected void UpdateLaser()
        {
            // A laser rebuilt from text, or set off in the air by a Detonator shield, has no
            // vertices yet.
            if (laserX == null || laserZ == null)
                CreateLaser();
            float newHeight = Position.Y + laserHeight;
            if (CurrentExplosionTime < laserMaxAtTime)
                newHeight = Position.Y + laserHeight * (float)((float)CurrentExplosionTime.Ticks / (float)laserMaxAtTime.Ticks);

            laserX[2].Position.Y = newHeight;
            laserX[3].Position.Y = newHeight;
            laserZ[2].Position.Y = newHeight;
            laserZ[3].Position.Y = newHeight;
        }

        /// <summary>
        /// Culling is turned off so both faces of each quad are drawn. Afterwards it is set to
        /// CullCounterClockwise, not to whatever state was in place before. Length − 2 gives 2
        /// triangles per strip.
        /// </summary>
        protected void DrawLaser()
        {
            if (laserX == null || laserZ == null)
                CreateLaser();

            laserEffect.View = Camera.ViewMatrix;
            laserEffect.Projection = Camera.ProjectionMatrix;
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            laserEffect.CurrentTechnique.Passes[0].Apply();
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, laserX, 0, laserX.Length - 2);
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, laserZ, 0, laserZ.Length - 2);
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
