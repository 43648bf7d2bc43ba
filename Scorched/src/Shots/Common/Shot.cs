/*
 * Defines the abstract base for every projectile: its flight, its explosion and its effect on
 * terrain, tanks and mines, plus factories that build shots by display name or from a serialized
 * string. A shot is in one of two states; Update advances it in fixed time slices, UpdateFlying
 * tests bounds, tank contact and terrain contact, and Impact switches it to Exploding. Once the
 * growth phase has passed, UpdateExploding runs AffectTerrain, SetFalling and DoDamage a single
 * time, then reports the shot finished when the total explosion time has passed. Serialized state
 * is a list of Name:Value entries separated by semicolons, written by SerializeBaseProperties and
 * read back by the string constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Actors;
using Scorched.World;

namespace Scorched.Shots.Common
{
    /// <summary>
    /// A generic shot object
    /// </summary>
    public abstract class Shot
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected Shot(int shooter, Vector3 position, Vector3 speed)
        {
            // A fresh trail, an unlit vertex-coloured BasicEffect for drawing it, and the shared
            // explosion assets are set up the same way for every shot. The string constructor
            // repeats these steps.
            this.Trace = new Trace(Conf.Configuration.TraceLifeTime);
            traceEffect = new BasicEffect(Scorched.GraphicsManager.GraphicsDevice);
            traceEffect.World = Matrix.Identity;
            traceEffect.TextureEnabled = false;
            traceEffect.VertexColorEnabled = true;
            traceEffect.LightingEnabled = false;

            // All shot types start with the same explosion model, shader and sound; subclasses can
            // replace these fields after the base constructor runs.
            ExplosionModel = Scorched.ContentManager.Load<Model>("Models\\explosion-hipoly");
            ExplosionEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Explosions\common");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\common-shot");

            // AnimOffset grows by AnimSpeed on each exploding update and wraps past 1, so 0.05
            // gives one full animation cycle every 20 updates.
            AnimSpeed = 0.05f;
            ShouldPlayFireSound = true;
            AlwaysDoMaxDamage = false;

            // Each instance gets a new identifier. The serialized form never includes it, so a
            // shot rebuilt from a string gets a different Id.
            Id = Guid.NewGuid();

            Shooter = shooter;
            Position = position;
            Speed = speed;
        }

        /// <summary>
        /// Deserializing Constructor
        /// </summary>
        protected Shot(string serialized)
        {
            // The same setup as the other constructor, done before the serialized values are
            // applied so those values override the defaults.
            this.Trace = new Trace(Conf.Configuration.TraceLifeTime);
            traceEffect = new BasicEffect(Scorched.GraphicsManager.GraphicsDevice);
            traceEffect.World = Matrix.Identity;
            traceEffect.TextureEnabled = false;
            traceEffect.VertexColorEnabled = true;
            traceEffect.LightingEnabled = false;

            ExplosionModel = Scorched.ContentManager.Load<Model>("Models\\explosion-hipoly");
            ExplosionEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Explosions\common");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\common-shot");

            AnimSpeed = 0.05f;
            ShouldPlayFireSound = true;
            AlwaysDoMaxDamage = false;

            // The Id is not restored from the string; a new one is generated here as well.
            Id = Guid.NewGuid();

            // Entries are separated by ';'. Empty segments, such as the one after a trailing ';',
            // are dropped.
            string[] properties = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string property in properties)
            {
                // Each entry is split on ':' into a name and a value. An entry with no text after
                // the colon has no index 1, and the next line throws IndexOutOfRangeException.
                string propName = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propValue = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                // Names that match none of these branches are ignored, including "Name", which
                // only CreateShot(string) uses. The speed components are written to the field, not
                // through Speed, so the trail is not reset.
                if (propName == "Shooter")
                    Shooter = int.Parse(propValue);
                else if (propName == "State")
                {
                    // Any State value other than "Exploding" restores the shot as Flying.
                    if(propValue == "Exploding")
                        state = State.Exploding;
                    else
                        state = State.Flying;
                }
                else if (propName == "SpeedX")
                    speed.X = float.Parse(propValue);
                else if (propName == "SpeedY")
                    speed.Y = float.Parse(propValue);
                else if (propName == "SpeedZ")
                    speed.Z = float.Parse(propValue);
                else if (propName == "PositionX")
                    Position.X = float.Parse(propValue);
                else if (propName == "PositionY")
                    Position.Y = float.Parse(propValue);
                else if (propName == "PositionZ")
                    Position.Z = float.Parse(propValue);
                else if (propName == "Delay")
                    Delay = new TimeSpan(long.Parse(propValue));
                else if (propName == "RegisteredImpact")
                    RegisteredImpact = bool.Parse(propValue);
                else if (propName == "CurrentExplosionTime")
                    CurrentExplosionTime = new TimeSpan(long.Parse(propValue));
                else if (propName == "TerrainAffected")
                    TerrainAffected = bool.Parse(propValue);
                else if (propName == "ExplosionRadius")
                    ExplosionRadius = float.Parse(propValue);
            }
        }

        /// <summary>
        /// The name of the shot type
        /// </summary>
        public abstract override string ToString();

        /// <summary>
        /// Serializes the shot
        /// </summary>
        public abstract string Serialize();

        /// <summary>
        /// Serializing
        /// </summary>
        protected string SerializeBaseProperties()
        {
            // Writes the keys that the string constructor reads, plus "Name" from ToString(), so
            // CreateShot(string) can choose the matching subclass. Delay and CurrentExplosionTime
            // are stored as raw tick counts.
            StringBuilder sb = new StringBuilder();
            // A subclass's ToString() must match one of the names tested in CreateShot(string), or
            // the shot cannot be rebuilt.
            sb.Append(String.Format("{0}:{1};", "Name", this.ToString()));
            sb.Append(String.Format("{0}:{1};", "Shooter", Shooter));
            sb.Append(String.Format("{0}:{1};", "State", state));
            sb.Append(String.Format("{0}:{1};", "SpeedX", Speed.X));
            sb.Append(String.Format("{0}:{1};", "SpeedY", Speed.Y));
            sb.Append(String.Format("{0}:{1};", "SpeedZ", Speed.Z));
            sb.Append(String.Format("{0}:{1};", "PositionX", Position.X));
            sb.Append(String.Format("{0}:{1};", "PositionY", Position.Y));
            sb.Append(String.Format("{0}:{1};", "PositionZ", Position.Z));
            sb.Append(String.Format("{0}:{1};", "Delay", Delay.Ticks));

            sb.Append(String.Format("{0}:{1};", "RegisteredImpact", RegisteredImpact));
            sb.Append(String.Format("{0}:{1};", "CurrentExplosionTime", CurrentExplosionTime.Ticks));
            sb.Append(String.Format("{0}:{1};", "TerrainAffected", TerrainAffected));
            sb.Append(String.Format("{0}:{1};", "ExplosionRadius", ExplosionRadius));

            return sb.ToString();
        }

        /// <summary>
        /// Returns a new instance of a named shot type
        /// </summary>
        public static List<Shot> CreateShot(int shooter, string shotName, Vector3 position, Vector3 speed)
        {

            // Returns a list because one firing can produce several projectiles. When the Grab Bag
            // draws a dud, the list comes back empty.
            List<Shot> shots = new List<Shot>();
            if (shotName == "Single Shot")
            {
                shots.Add(new SingleShot(shooter, position, speed));
            }
            else if (shotName == "Big Shot")
            {
                shots.Add(new BigShot(shooter, position, speed));
            }
            else if (shotName == "Trishot")
            {
                // Trishot yields three shots whose velocities come from Trishot.CalculateSpread
                // with indices 1, 2 and 3. Only the first plays the firing sound, so it is heard
                // once.
                for (int i = 1; i <= 3; i++)
                {
                    Trishot t = new Trishot(shooter, position, Trishot.CalculateSpread(speed, i));
                    t.ShouldPlayFireSound = (i == 1);
                    shots.Add(t);
                }
            }
            else if (shotName == "5 Shot")
            {
                // Same pattern as Trishot, with five shots spread by Fiveshot.CalculateSpread and
                // only index 1 playing the firing sound.
                for (int i = 1; i <= 5; i++)
                {
                    Fiveshot f = new Fiveshot(shooter, position, Fiveshot.CalculateSpread(speed, i));
                    f.ShouldPlayFireSound = (i == 1);
                    shots.Add(f);
                }
            }
            else if (shotName == "Skipper")
            {
                shots.Add(new Skipper(shooter, position, speed));
            }
            else if (shotName == "Super Skipper")
            {
                shots.Add(new SuperSkipper(shooter, position, speed));
            }
            else if (shotName == "Dirtball")
            {
                shots.Add(new Dirtball(shooter, position, speed));
            }
            else if (shotName == "Big Dirtball")
            {
                shots.Add(new BigDirtball(shooter, position, speed));
            }
            else if (shotName == "Mountain Mover")
            {
                shots.Add(new MountainMover(shooter, position, speed));
            }
            else if (shotName == "Zapper")
            {
                shots.Add(new Zapper(shooter, position, speed));
            }
            else if (shotName == "Nuke")
            {
                shots.Add(new Nuke(shooter, position, speed));
            }
            else if (shotName == "Mega Nuke")
            {
                shots.Add(new MegaNuke(shooter, position, speed));
            }
            else if (shotName == "Sound Blast'er")
            {
                shots.Add(new SoundBlaster(shooter, position, speed));
            }
            else if (shotName == "Homing Missile")
            {
                shots.Add(new HomingMissile(shooter, position, speed));
            }
            else if (shotName == "Scatter Shot")
            {
                shots.Add(new ScatterShot(shooter, position, speed));
            }
            else if (shotName == "Lava")
            {
                shots.Add(new Lava(shooter, position, speed));
            }
            else if (shotName == "Liquid N")
            {
                shots.Add(new LiquidN(shooter, position, speed));
            }
            else if (shotName == "Firecracker")
            {
                shots.Add(new Firecracker(shooter, position, speed));
            }
            else if (shotName == "Super Zapper")
            {
                shots.Add(new SuperZapper(shooter, position, speed));
            }
            else if (shotName == "Roller")
            {
                shots.Add(new Roller(shooter, position, speed));
            }
            else if (shotName == "Chain Reaction")
            {
                shots.Add(new ChainReaction(shooter, position, speed));
            }
            else if (shotName == "Large Roller")
            {
                shots.Add(new LargeRoller(shooter, position, speed));
            }
            else if (shotName == "Dirt Mover")
            {
                shots.Add(new DirtMover(shooter, position, speed));
            }
            else if (shotName == "Cruiser")
            {
                shots.Add(new Cruiser(shooter, position, speed));
            }
            else if (shotName == "Mega Cruiser")
            {
                shots.Add(new MegaCruiser(shooter, position, speed));
            }
            else if (shotName == "Timewarp")
            {
                shots.Add(new Timewarp(shooter, position, speed, 3));
            }
            else if (shotName == "Dirtslinger")
            {
                shots.Add(new DirtSlinger(shooter, position, speed));
            }
            else if (shotName == "Crimson Flood")
            {
                shots.Add(new CrimsonFlood(shooter, position, speed, 5));
            }
            else if (shotName == "Grab Bag")
            {
                // The bag draws a name for this shooter and calls this method again with it. None
                // of the names RandomizeGrabBag returns is "Grab Bag", so the recursion is one
                // level deep.
                string shot = RandomizeGrabBag(shooter);
                // For a real weapon, the list from the recursive call is returned as is.
                if (shot != "Dud")
                    return CreateShot(shooter, shot, position, speed);
                else
                {
                    // A dud creates no projectile. It plays the firing sound, and in turn-based
                    // play it hands the turn on at once, since no shot will finish and end the
                    // turn.
                    SoundEffect e = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\fire");
                    global::Scorched.Audio.AudioPlayer.PlaySound(e, position);
                    if (!(Scorched.GameInfo.SimultaneousTurns))
                        ShotHandler.NextShooter(shooter);
                }
            }
            else if (shotName == "Laser")
            {
                shots.Add(new Laser(shooter, position, speed));
            }
            else if (shotName == "Big Laser")
            {
                shots.Add(new BigLaser(shooter, position, speed));
            }
            else if (shotName == "Pile Driver")
            {
                shots.Add(new PileDriver(shooter, position, speed));
            }
            else if (shotName == "Morph Wall")
            {
                shots.Add(new MorphWall(shooter, position, speed));
            }
            else if (shotName == "Teleport")
            {
                shots.Add(new Teleport(shooter, position, speed));
            }
            else if (shotName == "GroundHog")
            {
                shots.Add(new GroundHog(shooter, position, speed));
            }
            else if (shotName == "Weasel")
            {
                shots.Add(new Weasel(shooter, position, speed));
            }
            else if (shotName == "Move Tank")
            {
                shots.Add(new MoveTank(shooter, position, speed));
            }
            else if (shotName == "Laser Beam")
            {
                shots.Add(new LaserBeam(shooter, position, speed));
            }
            else if (shotName == "Homing Weasel")
            {
                shots.Add(new HomingWeasel(shooter, position, speed));
            }
            else if (shotName == "Cruiser Mine")
            {
                shots.Add(new CruiserMine(shooter, position, speed));
            }
            else if (shotName == "Slingshot")
            {
                shots.Add(new Slingshot(shooter, position, speed));
            }
            else if (shotName == "Field Medic")
            {
                shots.Add(new FieldMedic(shooter, position, speed));
            }
            else if (shotName == "Tank Displacer")
            {
                shots.Add(new TankDisplacer(shooter, position, speed));
            }
            else if (shotName == "Cruball")
            {
                shots.Add(new Cruball(shooter, position, speed));
            }
            else if (shotName == "Molten Plastic")
            {
                shots.Add(new MoltenPlastic(shooter, position, speed));
            }
            else if (shotName == "Elevator")
            {
                shots.Add(new Elevator(shooter, position, speed));
            }
            else if (shotName == "PlasConverter")
            {
                shots.Add(new PlasConverter(shooter, position, speed));
            }
            else if (shotName == "Self-Destruct")
            {
                shots.Add(new SelfDestruct(shooter, position, speed));
            }
            else if (shotName == "Sunburst")
            {
                shots.Add(new Sunburst(shooter, position, speed));
            }
            else if (shotName == "Defense Wall")
            {
                shots.Add(new DefenseWall(shooter, position, speed));
            }
            else if (shotName == "Crazy 8´s") // notice the different accent
            {
                shots.Add(new Crazy8s(shooter, position, speed));
            }
            else if (shotName == "Smart Bomb")
            {
                shots.Add(new SmartBomb(shooter, position, speed));
            }
            else if (shotName == "Minigun")
            {
                // The Minigun fires Minigun.Shots identical shots whose Delay values step by
                // MinigunDelay: 0, d, 2d and so on. This staggers them in flight while they share
                // one start position and speed.
                TimeSpan shotdelay = System.TimeSpan.Zero;
                for (int i = 0; i < Minigun.Shots; i++)
                {
                    Minigun m = new Minigun(shooter, position, speed);
                    m.Delay = shotdelay;
                    shots.Add(m);
                    // The delay is raised after the shot is added, so the first bullet has no
                    // delay.
                    shotdelay += Minigun.MinigunDelay;

                }
            }
            else if (shotName == "Crater Maker")
            {
                shots.Add(new CraterMaker(shooter, position, speed));
            }
            else if (shotName == "Tommygun")
            {
                // The Tommygun staggers shots like the Minigun. In addition, each shot's speed is
                // offset on every axis by a value drawn uniformly from [-MaxDeviation/2,
                // MaxDeviation/2) using the shooting tank's own Random.
                TimeSpan shotdelay = System.TimeSpan.Zero;
                for (int i = 0; i < Tommygun.Shots; i++)
                {
                    // add some random deviation to the speed of each shot
                    Vector3 d = new Vector3(
                        Tommygun.MaxDeviation * (float)TankList.Tanks[shooter].Random.NextDouble() - Tommygun.MaxDeviation / 2f,
                        Tommygun.MaxDeviation * (float)TankList.Tanks[shooter].Random.NextDouble() - Tommygun.MaxDeviation / 2f,
                        Tommygun.MaxDeviation * (float)TankList.Tanks[shooter].Random.NextDouble() - Tommygun.MaxDeviation / 2f);
                    // The Speed setter runs with the deviated vector. Because the new shot's speed
                    // is still zero at that point, its trail is recreated.
                    Tommygun t = new Tommygun(shooter, position, speed + d);
                    t.Delay = shotdelay;
                    shots.Add(t);
                    shotdelay += Tommygun.TommygunDelay;
                }
            }
            else if (shotName == "Flash Blast")
            {
                shots.Add(new FlashBlast(shooter, position, speed));
            }
            else if (shotName == "Shield Disarm")
            {
                shots.Add(new ShieldDisarm(shooter, position, speed));
            }
            else if (shotName == "Shield Disarm Hit")
            {
                shots.Add(new ShieldDisarmHit(shooter, position, speed));
            }
            else if (shotName == "Big Blast")
            {
                shots.Add(new BigBlast(shooter, position, speed));
            }
            else if (shotName == "Mega Blast")
            {
                shots.Add(new MegaBlast(shooter, position, speed));
            }
            else if (shotName == "Mega Move Tank")
            {
                shots.Add(new MegaMoveTank(shooter, position, speed));
            }
            else if (shotName == "Cascade")
            {
                shots.Add(new Cascade(shooter, position, speed));
            }
            else if (shotName == "Tracer")
            {
                shots.Add(new Tracer(shooter, position, speed));
            }
            else if (shotName == "Pineapple")
            {
                shots.Add(new Pineapple(shooter, position, speed));
            }
            else if (shotName == "Mark 4")
            {
                shots.Add(new Mark4(shooter, position, speed));
            }
            else if (shotName == "Mark 8")
            {
                shots.Add(new Mark8(shooter, position, speed));
            }
            else if (shotName == "Death Wtf")
            {
                shots.Add(new DeathWtf(shooter, position, speed));
            }
            else if (shotName == "Death Explosion")
            {
                shots.Add(new DeathExplosion(shooter, position, speed));
            }
            else
            {
                // Any name without a branch, including "Displacer Effect Shot", which only the
                // serialized factory handles, cannot be fired this way and throws.
                throw new Exception(string.Format("Cannot create shot {0}", shotName));
            }
            // Single-shot weapons return a one-element list.
            return shots;
        }

        #region Serialization

        /// <summary>
        /// Returns a new instance of a named shot type
        /// </summary>
        public static Shot CreateShot(string serialized)
        {
            // Without a "Name" entry the default stays "Unknown", which matches no branch and
            // throws below.
            string shotName = "Unknown";

            // Parsing follows the same rules as the Shot(string) constructor: ';' separates
            // entries and each entry must hold a ':' and a value, or the indexing throws.
            string[] properties = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string property in properties)
            {
                string propName = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propValue = property.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];
                // Only the first "Name" entry counts. SerializeBaseProperties writes it first, so
                // the scan usually stops on the first entry.
                if (propName == "Name")
                {
                    shotName = propValue;
                    break;
                }
            }

            Shot shot;

            if (shotName == "Single Shot")
            {
                shot = new SingleShot(serialized);
            }
            else if (shotName == "Big Shot")
            {
                shot = new BigShot(serialized);
            }
            else if (shotName == "Trishot")
            {
                shot = new Trishot(serialized);
            }
            else if (shotName == "5 Shot")
            {
                shot = new Fiveshot(serialized);
            }
            else if (shotName == "Skipper")
            {
                shot = new Skipper(serialized);
            }
            else if (shotName == "Super Skipper")
            {
                shot = new SuperSkipper(serialized);
            }
            else if (shotName == "Dirtball")
            {
                shot = new Dirtball(serialized);
            }
            else if (shotName == "Big Dirtball")
            {
                shot = new BigDirtball(serialized);
            }
            else if (shotName == "Mountain Mover")
            {
                shot = new MountainMover(serialized);
            }
            else if (shotName == "Zapper")
            {
                shot = new Zapper(serialized);
            }
            else if (shotName == "Nuke")
            {
                shot = new Nuke(serialized);
            }
            else if (shotName == "Mega Nuke")
            {
                shot = new MegaNuke(serialized);
            }
            else if (shotName == "Sound Blast'er")
            {
                shot = new SoundBlaster(serialized);
            }
            else if (shotName == "Homing Missile")
            {
                shot = new HomingMissile(serialized);
            }
            else if (shotName == "Scatter Shot")
            {
                shot = new ScatterShot(serialized);
            }
            else if (shotName == "Lava")
            {
                shot = new Lava(serialized);
            }
            else if (shotName == "Liquid N")
            {
                shot = new LiquidN(serialized);
            }
            else if (shotName == "Firecracker")
            {
                shot = new Firecracker(serialized);
            }
            else if (shotName == "Super Zapper")
            {
                shot = new SuperZapper(serialized);
            }
            else if (shotName == "Roller")
            {
                shot = new Roller(serialized);
            }
            else if (shotName == "Chain Reaction")
            {
                shot = new ChainReaction(serialized);
            }
            else if (shotName == "Large Roller")
            {
                shot = new LargeRoller(serialized);
            }
            else if (shotName == "Dirt Mover")
            {
                shot = new DirtMover(serialized);
            }
            else if (shotName == "Cruiser")
            {
                shot = new Cruiser(serialized);
            }
            else if (shotName == "Mega Cruiser")
            {
                shot = new MegaCruiser(serialized);
            }
            else if (shotName == "Timewarp")
            {
                shot = new Timewarp(serialized);
            }
            else if (shotName == "Dirtslinger")
            {
                shot = new DirtSlinger(serialized);
            }
            else if (shotName == "Crimson Flood")
            {
                shot = new CrimsonFlood(serialized);
            }
            else if (shotName == "Laser")
            {
                shot = new Laser(serialized);
            }
            else if (shotName == "Big Laser")
            {
                shot = new BigLaser(serialized);
            }
            else if (shotName == "Pile Driver")
            {
                shot = new PileDriver(serialized);
            }
            else if (shotName == "Morph Wall")
            {
                shot = new MorphWall(serialized);
            }
            else if (shotName == "Teleport")
            {
                shot = new Teleport(serialized);
            }
            else if (shotName == "GroundHog")
            {
                shot = new GroundHog(serialized);
            }
            else if (shotName == "Weasel")
            {
                shot = new Weasel(serialized);
            }
            else if (shotName == "Move Tank")
            {
                shot = new MoveTank(serialized);
            }
            else if (shotName == "Laser Beam")
            {
                shot = new LaserBeam(serialized);
            }
            else if (shotName == "Homing Weasel")
            {
                shot = new HomingWeasel(serialized);
            }
            else if (shotName == "Cruiser Mine")
            {
                shot = new CruiserMine(serialized);
            }
            else if (shotName == "Slingshot")
            {
                shot = new Slingshot(serialized);
            }
            else if (shotName == "Field Medic")
            {
                shot = new FieldMedic(serialized);
            }
            else if (shotName == "Tank Displacer")
            {
                shot = new TankDisplacer(serialized);
            }
            else if (shotName == "Cruball")
            {
                shot = new Cruball(serialized);
            }
            else if (shotName == "Molten Plastic")
            {
                shot = new MoltenPlastic(serialized);
            }
            else if (shotName == "Elevator")
            {
                shot = new Elevator(serialized);
            }
            else if (shotName == "PlasConverter")
            {
                shot = new PlasConverter(serialized);
            }
            else if (shotName == "Self-Destruct")
            {
                shot = new SelfDestruct(serialized);
            }
            else if (shotName == "Sunburst")
            {
                shot = new Sunburst(serialized);
            }
            else if (shotName == "Defense Wall")
            {
                shot = new DefenseWall(serialized);
            }
            else if (shotName == "Crazy 8´s") // notice the different accent
            {
                shot = new Crazy8s(serialized);
            }
            else if (shotName == "Smart Bomb")
            {
                shot = new SmartBomb(serialized);
            }
            else if (shotName == "Minigun")
            {
                shot = new Minigun(serialized);
            }
            else if (shotName == "Crater Maker")
            {
                shot = new CraterMaker(serialized);
            }
            else if (shotName == "Tommygun")
            {
                shot = new Tommygun(serialized);
            }
            else if (shotName == "Flash Blast")
            {
                shot = new FlashBlast(serialized);
            }
            else if (shotName == "Shield Disarm")
            {
                shot = new ShieldDisarm(serialized);
            }
            else if (shotName == "Shield Disarm Hit")
            {
                shot = new ShieldDisarmHit(serialized);
            }
            else if (shotName == "Big Blast")
            {
                shot = new BigBlast(serialized);
            }
            else if (shotName == "Mega Blast")
            {
                shot = new MegaBlast(serialized);
            }
            else if (shotName == "Mega Move Tank")
            {
                shot = new MegaMoveTank(serialized);
            }
            else if (shotName == "Cascade")
            {
                shot = new Cascade(serialized);
            }
            else if (shotName == "Tracer")
            {
                shot = new Tracer(serialized);
            }
            else if (shotName == "Pineapple")
            {
                shot = new Pineapple(serialized);
            }
            else if (shotName == "Mark 4")
            {
                shot = new Mark4(serialized);
            }
            else if (shotName == "Mark 8")
            {
                shot = new Mark8(serialized);
            }
            else if (shotName == "Death Wtf")
            {
                shot = new DeathWtf(serialized);
            }
            else if (shotName == "Death Explosion")
            {
                shot = new DeathExplosion(serialized);
            }
            else if (shotName == "Displacer Effect Shot")
            {
                // This type can be rebuilt from a string but has no branch in the launch factory,
                // and "Grab Bag" has none here, so the two name lists differ.
                shot = new DisplacerEffectShot(serialized);
            }
            else
            {
                // The exception names the unrecognised shot, or "Unknown" when the string had no
                // Name entry.
                throw new Exception(string.Format("Cannot create shot {0}", shotName));
            }
            return shot;
        }
        #endregion

        /// <summary>
        /// Randomize grabbag shot
        /// </summary>
        public static string RandomizeGrabBag(int shooter)
        {
            string shotName;
            double w;
            int n;

            {
                // Draws from the shooting tank's own Random, so the result follows that tank's
                // random sequence.
                w = TankList.Tanks[shooter].Random.NextDouble();
                // 40% of draws are duds. For example, w = 0.39 gives "Dud" and w = 0.40 goes on to
                // pick a weapon.
                if (w < 0.40)
                {
                    shotName = "Dud";
                }
                else
                {
                    // Next(0, 9) returns 0 to 8, giving nine outcomes that are equally likely,
                    // each about 6.7% of all draws (0.6 / 9).
                    n = TankList.Tanks[shooter].Random.Next(0, 9);
                    switch (n)
                    {
                        case 0:
                            shotName = "Smart Bomb"; break;
                        case 1:
                            shotName = "Big Laser"; break;
                        case 2:
                            shotName = "Laser"; break;
                        case 3:
                            shotName = "Crimson Flood"; break;
                        case 4:
                            shotName = "Teleport"; break;
                        case 5:
                            shotName = "Mega Nuke"; break;
                        case 6:
                            shotName = "Mega Cruiser"; break;
                        case 7:
                            shotName = "Timewarp"; break;
                        // Only 8 reaches the default branch, so "Nuke" is as likely as each named
                        // case.
                        default:
                            shotName = "Nuke"; break;
                    }
                }
            }
            return shotName;
        }

        /// <summary>
        /// Flying covers the whole trajectory. Exploding covers the growth, climax and shrink
        /// phases until UpdateExploding reports the shot finished.
        /// </summary>
        public enum State { Flying, Exploding } ;

        /// <summary>
        /// The backing field for Speed. Code that must not trigger the setter's trail reset writes
        /// this field directly, as the deserializer and PredictImpactPosition do.
        /// </summary>
        protected Vector3 speed = Vector3.Zero;
        /// <summary>
        /// The delay in flight before the shot is rendered as moving
        /// </summary>
        private TimeSpan delay = TimeSpan.Zero;
        /// <summary>
        /// Time spent exploding so far. UpdateExploding adds to it, and it drives the explosion
        /// radius, alpha and light fade. It is serialized, so a restored shot resumes
        /// mid-explosion.
        /// </summary>
        protected TimeSpan CurrentExplosionTime = TimeSpan.Zero;
        /// <summary>
        /// The total time for an explosion 
        /// </summary>
        public TimeSpan ExplodeTotalTime
        {
            get
            {
                // Growth plus climax plus shrink. For example, 0.5 s + 1 s + 0.5 s gives 2 s,
                // after which UpdateExploding returns true.
                return ExplodeGrowthTime.Add(ExplodeClimaxTime.Add(ExplodeShrinkTime));
            }
        }

        /// <summary>
        /// Starts as Flying. Impact and the CurrentState setter change it, and the string
        /// constructor may restore it as Exploding.
        /// </summary>
        private State state = State.Flying;
        /// <summary>
        /// Makes sure AI players are told of this shot's impact only once. RegisterImpact and
        /// RegisterPredictedImpact both set it, so whichever runs first is the only notification.
        /// </summary>
        protected bool RegisteredImpact = false;

        /// <summary>
        /// Each subclass supplies its phase timings and radii. SetShaderParameters interpolates the
        /// drawn radius between the initial and maximum values, while damage, terrain changes and
        /// falling all use the maximum radius.
        /// </summary>
        protected abstract TimeSpan ExplodeGrowthTime { get; }
        protected abstract TimeSpan ExplodeClimaxTime { get; }

        protected abstract TimeSpan ExplodeShrinkTime { get; }
        protected abstract float ExplosionInitialRadius { get; }
        protected abstract float ExplosionMaximumRadius { get; }

        /// <summary>
        /// The shot's game Id. Used for synchronisation over the network
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The ID of the shooter
        /// </summary>
        public int Shooter = 0;
        /// <summary>
        /// If the shot's impact should make the terrain shift, start to fall
        /// </summary>
        protected bool TerrainAffected = false;
        /// <summary>
        /// Radius of effect
        /// </summary>
        public float ExplosionRadius = 0f;

        /// <summary>
        /// Animation phase passed to the explosion shader, kept between 0 and 1 by UpdateExploding.
        /// </summary>
        protected float AnimOffset = 0f;
        protected Model ExplosionModel;
        protected Effect ExplosionEffect;
        protected SoundEffect ExplosionSoundEffect;
        /// <summary>
        /// Amount added to AnimOffset on each exploding update; the constructors set it to 0.05.
        /// </summary>
        protected float AnimSpeed;
            
        /// <summary>
        /// The change in position per update
        /// </summary>
        public Vector3 Speed
        {
            get
            {
                return speed;
            }
            set
            {
                // A trail is recreated only when the old speed is zero, so giving a resting shot a
                // velocity starts a clean trail. Changing the velocity of a moving shot, as a
                // bounce does, keeps the existing trail.
                if (speed == Vector3.Zero)
                    Trace = new Trace(Conf.Configuration.TraceLifeTime);
                speed = value;
            }
        }
        protected abstract Color ExplosionColor1 { get; }
        protected abstract Color ExplosionColor2 { get; }
        /// <summary>
        /// The explosion particle or light color
        /// </summary>
        public abstract Color ExplosionLightColor { get; }
        /// <summary>
        /// The intensity of explosion particle or light 
        /// </summary>
        public abstract int ExplosionLightIntensity { get; }

        /// <summary>
        /// How fast dirt added or removed from terrain
        /// </summary>
        public abstract float DirtRemovalFactor { get; }

        /// <summary>
        /// The current state of the shot
        /// </summary>
        public State CurrentState
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
            }
        }

        /// <summary>
        /// The delay in flight before the shot is rendered as moving
        /// </summary>
        public TimeSpan Delay
        {
            get
            {
                return delay;
            }
            set
            {
                delay = value;
            }
        }

        /// <summary>
        /// The position where the shot is
        /// </summary>
        public Vector3 Position = Vector3.Zero;

        /// <summary>
        /// When is the shot going to play the sound of fire
        /// </summary>
        public bool ShouldPlayFireSound;
        /// <summary>
        /// If the shot always deals its maximum damage
        /// </summary>
        public bool AlwaysDoMaxDamage;

        /// <summary>
        /// The damage dealt
        /// </summary>
        public abstract int Damage { get; }

        /// <summary>
        /// The shot's trail
        /// </summary>
        public Trace Trace;

        protected virtual void CalculateNextPos(TimeSpan elapsedTime)
        {
            // Gravity scales with the elapsed time, but position moves by the full speed vector on
            // every call. Speed is therefore a per-update displacement, and the number of calls,
            // not just the elapsed time, sets how far the shot goes.
            float force = ((float)elapsedTime.TotalSeconds) * Conf.Configuration.GravityPerSec;
            speed.Y -= force;
            // Speed is updated before position, so each step's drop already includes this step's
            // gravity.
            Position += speed;
        }

        /// <summary>
        /// Update the shot position, state and check for impacts.
        /// Returns true when this shot should be discarded
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            // Splits the frame into whole ShotUpdateInterval slices plus a remainder. For example,
            // with a 10 ms interval and a 35 ms frame, there are three 10 ms updates and then one
            // of 5 ms.
            bool result;

            // Simulate larger time bites for predictable simulations that do not
            // depend on framerates. Accuracy is important so
            // we can accurately predict impacts.
            // Do not interpolate positions because that would make
            // displacements commutative and therefore gravity
            // compounded for each subdivision
            int bites = (int)(gameTime.ElapsedGameTime.Ticks / Conf.Configuration
                .ShotUpdateInterval.Ticks);
            // Stops as soon as any slice reports the shot finished, so no later slices run on a
            // discarded shot.
            for (int i = 0; i < bites; i++)
            {
                result = Update(Conf.Configuration.ShotUpdateInterval);
                if (result)
                    return true;
            }

            // The remainder is always below one interval and can be zero. The final Update still
            // runs then and moves the shot one more full speed step.
            TimeSpan rest = new TimeSpan(gameTime.ElapsedGameTime.Ticks - Conf
                .Configuration.ShotUpdateInterval.Ticks * bites);
            result = Update(rest);
            return result;
        }

        /// <summary>
        /// Updates the shot position, state and checks for impacts.
        /// Returns true when this shot should be discarded
        /// </summary>
        protected virtual bool Update(TimeSpan timeElapsed)
        {
            // Exactly one state handler runs per slice. A state change made inside a handler takes
            // effect on the next slice.
            bool result = false;
            if (state == State.Flying)
                result = UpdateFlying(timeElapsed);
            else if (state == State.Exploding)
                result = UpdateExploding(timeElapsed);

            // The trail ages in every state, so it fades while the explosion plays.
            if (Trace != null)
                Trace.Update(timeElapsed);
            return result;
        }

        /// <summary>
        /// Returns the position where this shot is predicted to impact terrain
        /// </summary>
        public Vector3 PredictImpactPosition()
        {
            // Simulates forward on the live fields and restores them afterwards. The saved copies
            // must be taken before the loop changes them.
            Vector3 first = Speed;
            Vector3 original = Position;
            bool done = false;
            while (!done)
            {
                // Steps in fixed 33 ms slices until the shot leaves the bounds or goes below the
                // terrain. Tank hits and plastic bounces are not simulated, so the result is the
                // terrain or out-of-bounds point of a plain ballistic path.
                CalculateNextPos(TimeSpan.FromMilliseconds(33));
                if (OutOfBounds())
                    done = true;
                else if (IsUnderGround())
                {
                    // Snaps the predicted point onto the terrain surface, as a real ground impact
                    // does.
                    Position.Y = Terrain.GetHeight(Position.Z, Position.X);
                    done = true;
                }
            }
            Vector3 impactPos = Position;
            // Restores position, and then speed through the field rather than the property, so the
            // prediction leaves the shot and its trail untouched. An override of CalculateNextPos
            // that changes other state would not be undone here.
            Position = original;
            speed = first;
            return impactPos;
        }

        /// <summary>
        /// Checks in priority order: leaving the bounds discards the shot, touching a tank explodes
        /// it, going below ground explodes it or bounces it off plastic, and otherwise a trail
        /// point is added. In every case except out of bounds, the shot then takes one movement
        /// step.
        /// </summary>
        protected virtual bool UpdateFlying(TimeSpan timeElapsed)
        {
            // An out-of-bounds shot never explodes. It only notifies the AIs, then returns true so
            // the caller drops it.
            if (OutOfBounds())
            {
                RegisterImpact();
                return true;
            }
            else if (IsDirectHit())
            {
                // A tank hit detonates on the terrain surface under the shot, since Impact() snaps
                // Y to the ground.
                Impact();
                RegisterImpact();
            }
            else if (IsUnderGround())
            {
                // AIs are notified at the first terrain contact, even when the shot then bounces
                // off plastic. The flag stops them being told again at the final explosion.
                RegisterImpact();
                // Moves the shot up onto the surface before the colour test and any explosion, so
                // both use the surface point.
                Position.Y = Terrain.GetHeight(Position.Z, Position.X);
                // Terrain.GetHeight returning -1 ends the shot with no explosion.
                if (Position.Y == -1)
                {
                    return true;
                }
                // Colour is sampled at the snapped surface point. Only the plastic colour bounces;
                // every other colour detonates.
                Color dirtColor = Terrain.GetColor(this.Position.X, this.Position.Z);
                if (dirtColor == Terrain.ColorPlastic)
                {
                    // Only a descending shot is reflected. A shot already moving upward on plastic
                    // keeps its speed and simply continues.
                    if (Speed.Y < 0)
                    {
                        SoundEffect e = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\bounce");
                        // Inverting only the vertical component keeps the horizontal motion.
                        // Because the speed is not zero, the trail is kept.
                        Speed = new Vector3(Speed.X, -1 * Speed.Y, Speed.Z);
                        global::Scorched.Audio.AudioPlayer.PlaySound(e, Position);
                    }
                }
                else
                {
                    // Reached only off plastic, after the position has already been snapped to the
                    // surface.
                    Impact();
                }
            }
            else
            {
                // Trail points are added only in open air, never on a contact frame.
                AddTracePoint();
            }
            // Runs even after Impact in this same call, so an exploding shot is moved one more
            // step here.
            CalculateNextPos(timeElapsed);

            return false;
        }

        protected virtual bool UpdateExploding(TimeSpan timeElapsed)
        {
            // Explosion time advances with the given slice, so longer frames move through the
            // phases faster.
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
            // Wraps the shader phase so it cycles between 0 and 1.
            AnimOffset += AnimSpeed;
            if (AnimOffset > 1.0f)
                AnimOffset -= 1.0f;
            // Terrain, falling and damage happen once, at the first update past the growth phase
            // when the blast is at full size. The flag is serialized, so a restored shot does not
            // apply them again.
            if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
            {
                TerrainAffected = true;
                AffectTerrain();
                SetFalling();
                DoDamage();
            }
            // Finishes strictly after the total time. An update landing exactly on
            // ExplodeTotalTime keeps the shot one more slice.
            if (CurrentExplosionTime > ExplodeTotalTime)
            {
                return true;
            }
            return false;
        }

        protected virtual void DoDamage()
        {
            // Running total of damage dealt by this blast across all tanks hit, including the
            // shooter's own tank if it is in range.
            float amount = 0;

            // Mines inside the blast are removed before tanks are damaged.
            MinesHit();

            // Damage is dealt at the end of the growth, when the blast has its full radius; the
            // radius is otherwise only set while the shot is drawn.
            ExplosionRadius = ExplosionMaximumRadius;
            // Tanks are collected before any damage is applied, so a tank that dies during this
            // loop was still counted as hit.
            List<int> tanksHit = TanksHit();

            foreach (int i in tanksHit)
            {
                // TakeDamage's return value counts as dealt damage and becomes the cash reward.
                amount += TankList.Tanks[i].TakeDamage(this);
            }

            // no decimal stuff, it will cause ties and screw
            // up the scoring or bickering
            amount = (float)Math.Floor(amount + 0.5);

            // Rounds half up. For example, 12.5 becomes 13 and 12.49 becomes 12. A total that
            // rounds to zero pays nothing.
            if (amount > 0)
            {
                TankList.Tanks[Shooter].Money += (int)amount;
                // Money goes to whoever fired, but the on-screen award text appears only when that
                // is the local player's tank.
                if (Shooter == Scorched.Player.Tank.Id)
                    Hud.Hud.AddCashAwardText(String.Format("${0} Cash Awarded to {1}", (int)amount, TankList.Tanks[Shooter].Name));
            }
        }

        protected virtual List<int> TanksHit()
        {
            // A tank is hit when its surface, found as centre distance minus TankModelScale, lies
            // within the full blast radius. For example, with radius 10 and scale 2, a tank 12
            // units away is hit and one 12.1 away is not. Tanks with no hit points, or that are
            // dead or dying, are skipped.
            List<int> tanksHit = new List<int>();
            foreach (Tank tank in TankList.Tanks)
            {
                // Uses PositionNegZ, the tank position in the shot's Z convention, which
                // SetFalling builds by hand from Position.
                if (tank.HitPoints > 0 && tank.State != Tank.States.Dead && tank.State != Tank.States.Dying
                    && Vector3.Distance(Position, tank.PositionNegZ) - Conf.Configuration.TankModelScale <= ExplosionMaximumRadius)
                {
                    tanksHit.Add(tank.Id);
                }
            }
            return tanksHit;
        }

        /// <summary>
        /// Removes every mine whose edge, found as centre distance minus MineModelScale, lies
        /// within the blast radius. Mines are removed, not triggered.
        /// </summary>
        protected void MinesHit()
        {
            // Hits are gathered first and removed in a second loop, because removing from
            // TankList.Mines while enumerating it would make the foreach throw.
            List<Mine> hits = new List<Mine>();
            foreach (Mine mine in TankList.Mines)
            {
                if (Vector3.Distance(Position, mine.Position) - Conf.Configuration.MineModelScale <= ExplosionMaximumRadius)
                {
                    hits.Add(mine);
                }
            }
            foreach (Mine mine in hits)
            {
                TankList.Mines.Remove(mine);
            }
        }

        /// <summary>
        /// Adds a trail point in the tracer colour with the configured lifetime, so the trail fades
        /// behind the shot.
        /// </summary>
        protected void AddTracePoint()
        {
             Trace.AddPoint(new TracePoint(Position, Conf.Configuration.TracerColor, Conf.Configuration.TraceLifeTime));
         }

        protected void AddUndergroundTracePoint()
        {
             // Underground points live for an hour, so in practice they stay for the rest of the
             // shot's life.
             Trace.AddPoint(new TracePoint(Position, Conf.Configuration.TracerUndergroundColor, TimeSpan.FromHours(1)));
         }

        public virtual void Draw()
        {
            // The trail is drawn in both states, and the explosion mesh only while exploding.
            DrawTrace();
            if (state == State.Exploding)
                DrawExplosion();
        }

        /// <summary>
        /// Created in each constructor; only DrawTrace uses it.
        /// </summary>
        private BasicEffect traceEffect;
        public void DrawTrace()
        {
            Color tracerColor = Conf.Configuration.TracerColor;

            // The trail is drawn as two ribbons, one vertical and one horizontal, so it stays
            // visible from any viewing angle.
            VertexPositionColor[] lineVertical = Trace.GetVerticalLine();
            VertexPositionColor[] lineHorizontal = Trace.GetHorizontalLine();

            // A triangle strip needs at least three vertices. Shorter trails are skipped, and the
            // test uses only the vertical array's length.
            if (lineVertical.Length < 3)
                return;

            traceEffect.View = Cam.Camera.ViewMatrix;
            traceEffect.Projection = Cam.Camera.ProjectionMatrix;

            // Culling is turned off so both faces of the flat ribbons show, then set back to
            // CullCounterClockwise below so later draws are culled normally.
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            traceEffect.CurrentTechnique.Passes[0].Apply();

            // A strip of n vertices holds n - 2 triangles.
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, lineHorizontal, 0, lineHorizontal.Length - 2);
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, lineVertical, 0, lineVertical.Length - 2);
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

        }

        protected virtual void SetShaderParameters()
        {

            float alpha;
            // Picks the radius and transparency for the current phase. For example, with initial
            // radius 1, maximum 9 and 1 s of growth, 0.25 s into the explosion gives 1 + 8 × 0.25
            // = 3.
            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                // growing phase
                long nanosecondsElapsed = CurrentExplosionTime.Ticks;
                // Despite the variable name, the values are TimeSpan ticks (100 ns units). Only
                // their ratio matters.
                float growthFactor = (float)nanosecondsElapsed / (float)(ExplodeGrowthTime.Ticks);
                ExplosionRadius = ExplosionInitialRadius + (ExplosionMaximumRadius - ExplosionInitialRadius) * growthFactor;
                alpha = 1.0f;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                // at max
                ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1.0f;
            }
            else
            {
                // shrinking phase
                long extraTicks = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float shrinkFactor = (float)extraTicks / (float)(ExplodeShrinkTime.Ticks);
                // The radius shrinks linearly from the maximum back toward the initial radius
                // across the shrink phase.
                ExplosionRadius = ExplosionMaximumRadius - (ExplosionMaximumRadius - ExplosionInitialRadius) * shrinkFactor;
                // Alpha falls from 1 to 0 with the same factor, so the mesh fades as it shrinks.
                alpha = 1.0f - shrinkFactor;
            }


            // With XNA's row-vector order, the mesh is first pitched a quarter turn, then scaled
            // uniformly by the current radius, then moved to the shot position.
            Matrix world = Matrix.CreateFromYawPitchRoll(0, (float)Math.PI / 2, 0) * Matrix.CreateScale(ExplosionRadius) * Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            ExplosionEffect.Parameters["world"].SetValue(world);
            ExplosionEffect.Parameters["view"].SetValue(Cam.Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Cam.Camera.ProjectionMatrix);
            ExplosionEffect.Parameters["color1"].SetValue(ExplosionColor1.ToVector4());
            ExplosionEffect.Parameters["color2"].SetValue(ExplosionColor2.ToVector4());
            ExplosionEffect.Parameters["alpha"].SetValue(alpha);
            ExplosionEffect.Parameters["animOffset"].SetValue(AnimOffset);

        }

        protected virtual void DrawExplosion()
        {
            SetShaderParameters();

            // The first pass of the current technique is applied once, before the meshes are
            // drawn.
            ExplosionEffect.CurrentTechnique.Passes[0].Apply();
            foreach (ModelMesh mesh in ExplosionModel.Meshes)
            {

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Every mesh part is given the explosion effect before each draw, so whatever
                    // effect the parts carried, and any other user of this model, is overridden.
                    part.Effect = ExplosionEffect;
                }
                mesh.Draw();
            }

        }

        /// <summary>
        /// Carves or builds up a spherical region of the height map around the shot, smooths the
        /// ring just outside it, then refreshes normals, shadows and the cross-section. Terrain
        /// grid rows are -Position.Z and columns are Position.X.
        /// </summary>
        protected virtual void AffectTerrain()
        {
            // The square around the blast has a two-cell margin on each side, so the smoothing
            // pass reaches just outside the radius. For a blast of radius 5 at X = 100, columns 93
            // to 107 are covered.
            Rectangle bounds = new Rectangle(
                (int)(Position.X - ExplosionMaximumRadius) - 2,
                (int)(-1 * Position.Z - ExplosionMaximumRadius) - 2,
                (int)(ExplosionMaximumRadius * 2) + 4,
                (int)(ExplosionMaximumRadius * 2) + 4);
            // Both loops are inclusive, so Width + 1 by Height + 1 cells are visited.
            for (int y = 0; y <= bounds.Height; y++)
            {
                for (int x = 0; x <= bounds.Width; x++)
                {
                    // Distances are measured in grid units, with the row coordinate compared to
                    // the negated shot Z.
                    float d1 = Math.Abs(bounds.Top + y - -1 * Position.Z);
                    float d2 = Math.Abs(bounds.Left + x - Position.X);

                    float distance = (float)Math.Sqrt(d1 * d1 + d2 * d2);
                    if (distance <= ExplosionMaximumRadius)
                    {
                        // rest is half the height of the sphere's column over this cell. For
                        // example, with radius 5 and a horizontal distance of 3, rest is 4, so the
                        // sphere spans Y - 4 to Y + 4 here.
                        float rest = (float)Math.Sqrt(ExplosionMaximumRadius * ExplosionMaximumRadius - d2 * d2 - d1 * d1);
                        float sphereMin = Position.Y - rest;
                        float sphereMax = Position.Y + rest;
                        // The sphere's bottom is kept at 0.01 so no column is lowered to zero.
                        if (sphereMin < 0.01f)
                            sphereMin = 0.01f; // avoid the hole in the ground
                        // GetHeight takes (z, x), so the row is negated back into Z, matching the
                        // GetHeight(Position.Z, Position.X) calls elsewhere.
                        float heightAtPos = Terrain.GetHeight(-1 * (bounds.Y + y), bounds.X + x);

                        bool changeColor = false;
                        float addHeight = 0;
                        // A positive factor removes dirt and any other factor adds it, since
                        // addHeight is subtracted from the height. A factor of exactly 0 goes to
                        // the adding branch with zero change and only recolours the exposed cells
                        // to dirt.
                        if (DirtRemovalFactor > 0)
                        {
                            // Only columns where the sphere reaches down to or below the surface
                            // are changed. A sphere floating wholly above the ground removes
                            // nothing.
                            if (sphereMin <= heightAtPos)
                            {
                                if (sphereMax > heightAtPos)
                                {
                                    addHeight = (heightAtPos - sphereMin) * DirtRemovalFactor;
                                    changeColor = true;
                                }
                                else
                                {
                                    // When the sphere is wholly buried, its full thickness is
                                    // removed and the surface sinks without being recoloured. For
                                    // example, with thickness 6 and factor 1, the surface drops by
                                    // 6.
                                    addHeight = (sphereMax - sphereMin) * DirtRemovalFactor;
                                }
                            }
                            else
                            {
                                // do nothing
                            }
                        }
                        else
                        {
                            // With a negative factor, addHeight is negative and the column rises.
                            // For example, with a sphere spanning 4 to 6 over ground at 2 and
                            // factor -1, addHeight is -2 and the new height is 4.
                            if (sphereMin > heightAtPos)
                            {
                                addHeight = (sphereMax - sphereMin) * DirtRemovalFactor;
                                changeColor = true;
                            }
                            else if (sphereMax > heightAtPos)
                            {
                                // When the sphere straddles the surface, only the part above
                                // ground is added. For example, ground at 5, sphere top at 8 and
                                // factor -1 give a new height of 8.
                                addHeight = (sphereMax - heightAtPos) * DirtRemovalFactor;
                                changeColor = true;
                            }
                            else
                            {
                                // do nothing
                            }
                        }

                        // Surfaces cut open or built up are painted in dirt colour; buried
                        // removals keep their existing colour.
                        if (changeColor)
                        {
                            Terrain.UpdateDirtVertx(bounds.Y + y, bounds.X + x, heightAtPos - addHeight, Terrain.ColorDirt);
                        }
                        else
                        {
                            Terrain.UpdateDirtVertx(bounds.Y + y, bounds.X + x, heightAtPos - addHeight);
                        }

                    }
                }
            }

            // Smooth the edges of the radius
            for (int y = 0; y <= bounds.Height; y++)
            {
                // The second pass checks cells on or outside the radius within the same square,
                // after the carving is done, so it sees the new crater walls.
                for (int x = 0; x <= bounds.Width; x++)
                {
                    float d1 = Math.Abs(bounds.Top + y - -1 * Position.Z);
                    float d2 = Math.Abs(bounds.Left + x - Position.X);
                    float distance = (float)Math.Sqrt(d1 * d1 + d2 * d2);
                    // Cells on the boundary or outside the radius are considered, never cells
                    // inside the crater.
                    if (distance >= ExplosionMaximumRadius)
                    {
                        float heightAtPos = Terrain.GetHeight(-1 * (bounds.Y + y), bounds.X + x);
                        float heightAt_r_1_c_1 = Terrain.GetHeight(-1 * (bounds.Y + y - 1), bounds.X + x - 1);
                        float heightAt_r_1_c = Terrain.GetHeight(-1 * (bounds.Y + y - 1), bounds.X + x);
                        float heightAt_r_1_c1 = Terrain.GetHeight(-1 * (bounds.Y + y - 1), bounds.X + x + 1);
                        float heightAt_r_c_1 = Terrain.GetHeight(-1 * (bounds.Y + y), bounds.X + x - 1);
                        float heightAt_r_c1 = Terrain.GetHeight(-1 * (bounds.Y + y), bounds.X + x + 1);
                        float heightAt_r1_c_1 = Terrain.GetHeight(-1 * (bounds.Y + y + 1), bounds.X + x - 1);
                        float heightAt_r1_c = Terrain.GetHeight(-1 * (bounds.Y + y + 1), bounds.X + x);
                        float heightAt_r1_c1 = Terrain.GetHeight(-1 * (bounds.Y + y + 1), bounds.X + x + 1);

                        // Mean of the eight surrounding heights. Border cells of the square read
                        // neighbours just outside it.
                        float averageNeighbors = (heightAt_r_1_c_1 + heightAt_r_1_c + heightAt_r_1_c1 + heightAt_r_c_1 + heightAt_r_c1 + heightAt_r1_c_1 + heightAt_r1_c + heightAt_r1_c1) / 8;
                        // Only cells standing more than 0.1 above their neighbours' mean are
                        // lowered to it, so the pass only cuts ridges and never fills pits.
                        if (heightAtPos - averageNeighbors > 0.1)
                        {
                            Terrain.UpdateDirtVertx(bounds.Y + y, bounds.X + x, averageNeighbors);
                        }
                    }
                }
            }

            // Normals, the shadow map and the cross-section view are refreshed after both passes,
            // so they reflect the final heights.
            Terrain.UpdateNormals(bounds.Top, bounds.Bottom, bounds.Left, bounds.Right);
            World.ShadowMap.UpdateShadowMap();
            World.CrossSection.UpdateCrossSection(Position, ExplosionMaximumRadius);
        }

        protected void SetFalling()
        {
            // Only tanks that are Normal or Sliding can start to fall. Horizontal distance is
            // measured with the tank's Z negated into the shot's convention.
            foreach (Tank tank in TankList.Tanks)
            {
                if (tank.State == Tank.States.Normal || tank.State == Tank.States.Sliding)
                {
                    // Distance is measured in the XZ plane only, so the tank's height does not
                    // matter for this range check.
                    float xzDistance = Vector2.Distance(new Vector2(Position.X, Position.Z), new Vector2(tank.Position.X, -1 * tank.Position.Z));
                    if (xzDistance <= ExplosionMaximumRadius)
                    {
                        // The terrain height is sampled at the blast centre, not under the tank. A
                        // tank in range falls when that height is below the tank's Y minus
                        // TankHeightAboveGround. SetFalling runs after AffectTerrain, so this is
                        // the carved height.
                        float Y = Terrain.GetHeight(Position.Z, Position.X);
                        if (Y < tank.Position.Y - Conf.Configuration.TankHeightAboveGround)
                            tank.StartFalling(Shooter);
                    }
                }
            }
            // Mines use the same test with their Z not negated and the tank's ground clearance as
            // the threshold. Mines already falling are skipped.
            foreach (Mine mine in TankList.Mines)
            {
                if (!mine.IsFalling)
                {
                    // Mine positions are compared without negating Z, unlike tank positions above.
                    float xzDistance = Vector2.Distance(new Vector2(Position.X, Position.Z), new Vector2(mine.Position.X, mine.Position.Z));
                    if (xzDistance <= ExplosionMaximumRadius)
                    {
                        float Y = Terrain.GetHeight(Position.Z, Position.X);
                        if (Y < mine.Position.Y - Conf.Configuration.TankHeightAboveGround)
                            mine.IsFalling = true;
                    }
                }
            }
        }

        /// <summary>
        /// The allowed box is X from -50 to 550 and Z from -550 to 50, with the edges inside it.
        /// </summary>
        protected bool OutOfBounds()
        {
            // Outside of the terrain
            if (Position.X > 550f ||
                Position.X < -50f ||
                Position.Z > 50f ||
                Position.Z < -550f)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Every tank in TankList.Tanks is tested regardless of state or owner. A hit means the
        /// shot's centre is within TankModelScale of the tank's centre.
        /// </summary>
        protected bool IsDirectHit()
        {
            foreach (Tank tank in TankList.Tanks)
            {
                if(Vector3.Distance(tank.PositionNegZ, Position) < Conf.Configuration.TankModelScale)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the shot is strictly below the terrain height at its XZ position.
        /// </summary>
        protected bool IsUnderGround()
        {
            // Underground
            if (Position.Y < Terrain.GetHeight(Position.Z, Position.X))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Tests only for a negative Y, whatever the terrain height there.
        /// </summary>
        protected bool HitBottom()
        {
            if (Position.Y < 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Impacts, exploding this shot
        /// </summary>
        public virtual void Impact()
        {
            Impact(true);
        }

        /// <summary>
        /// Impacts, exploding this shot
        /// </summary>
        /// <param name="detonateOnSurface">If the impact should be placed on the surface or remain mid-air. Useful for mirv shots</param>
        public virtual void Impact(bool detonateOnSurface = true)
        {
            // A mid-air detonation keeps its current height, while the default drops the blast
            // onto the terrain surface below.
            if (detonateOnSurface)
                Position.Y = Terrain.GetHeight(Position.Z, Position.X);
            // The next update slice starts the explosion phases. This method does not reset
            // CurrentExplosionTime.
            state = State.Exploding;
            global::Scorched.Audio.AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        protected void RegisterImpact()
        {
            // The shared flag makes repeat calls do nothing, so terrain contact, a bounce and a
            // later detonation notify each AI only once.
            if (RegisteredImpact)
                return;
            RegisteredImpact = true;
            // Null slots in the AI list are skipped. The AIs receive the shot itself, at its
            // current position.
            foreach (Actors.Ai.Ai ai in Actors.Ai.AiList.Ais)
            {
                if (ai != null)
                    ai.RegisterImpact(this);
            }
        }

        /// <summary>
        /// Notifies the AIs at launch with the predicted landing point instead of waiting for the
        /// real impact. It sets the same flag, so the actual impact later notifies no one.
        /// </summary>
        public void RegisterPredictedImpact()
        {
            if (RegisteredImpact)
                return;
            RegisteredImpact = true;
            // PredictImpactPosition restores the shot's position and speed, so this call does not
            // change the flight.
            Vector3 impactPos = this.PredictImpactPosition();
            foreach (Actors.Ai.Ai ai in Actors.Ai.AiList.Ais)
            {
                if (ai != null)
                    ai.RegisterImpact(this, impactPos);
            }
        }

        /// <summary>
        /// Scales explosion light intensity: full strength during growth and climax, then fading
        /// linearly through the shrink phase, but never below 0.5. For example, with a 2 s shrink,
        /// 0.4 s in gives 0.8, and 1 s or more gives 0.5.
        /// </summary>
        protected float ExplosionLightFadeFactor
        {
            get
            {
                // growing phase
                if (CurrentExplosionTime < ExplodeGrowthTime)
                {
                    return 1.0f;
                }
                // at max
                else if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
                {
                    return 1.0f;
                }
                // fading phase
                else
                {
                    long extraTicks = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                    float f = 1.0f - ((float)extraTicks / (float)(ExplodeShrinkTime.Ticks));
                    // With a zero-length shrink phase the ratio can be 0/0, giving NaN, which is
                    // mapped to 0 and then raised to 0.5 by the next test.
                    if (float.NaN.CompareTo(f) == 0)
                        f = 0f;
                    // The lower bound keeps a dim light until the shot is discarded, and it also
                    // catches the negative values produced after the shrink phase ends.
                    if (f < 0.5f)
                        f = 0.5f;
                    return f;
                }
            }
        }
    }
}
