/*
 * Models one player's tank: its aim, hit points, money and score, and a state machine that carries
 * it through falling, sliding, driving, dying and winning. Update advances the current state each
 * frame from elapsed game time. Draw renders the gun, hull, parachute, destination preview and
 * death or win animation from the same fields, and Fire turns the aim into shots. Damage from
 * shots and falls is worked out only on the host, which applies it locally and broadcasts a
 * DamageDone message, while other peers return zero. Tank Z is the world and terrain Z negated, so
 * every terrain lookup, shield placement and world matrix flips Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Actors.DeathAnimations;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.Hud;
using Scorched.Network;
using Scorched.Shots.Common;
using Scorched.World;
using ScorchedNetworkMessages;

namespace Scorched.Actors
{
    public class Tank
    {
        /// <summary>
        /// Shared by all tanks and scaled from the model size; a TankModelScale of 2 gives a height
        /// of 3.4.
        /// </summary>
        public static float Height = Configuration.TankModelScale * 1.7f;

        #region States enum
        /// <summary>
        /// Update has a per-frame branch for Falling, Sliding, Moving, Dying and Winning; Normal
        /// and Won only run the shared timers, and Dead returns early from both Update and Draw.
        /// </summary>
        public enum States
        {
            Normal, // no translation

            Falling, // moving down Y axis

            Sliding, // sliding down inclines

            Moving, // moving to a new position on the ground

            Dying, // dying

            Dead, // _(x.x)_

            Winning, // Woop woop

            Won, // High-fiving!
        }
        #endregion

        /// <summary>
        /// Also serves as the shooter id in shots and damage messages, and fall awards index
        /// TankList.Tanks by such an id.
        /// </summary>
        public int Id = 0;
        public string Name;
        public int Score = 0;
        public int Money = 0;
        /// <summary>
        /// Set by AwardScore to the bonus it has just added to Money, which lies between 3000 and
        /// 7000.
        /// </summary>
        public int EndOfRoundAwardedMoney;
        public bool IsMyTurn;
        /// <summary>
        /// Id of the tank whose action started the current fall, or -1 when none; that tank gets
        /// the fall-damage reward, and the value is reset to -1 once sliding stops.
        /// </summary>
        public int FallingCausedBy = -1;
        /// <summary>
        /// Height where the fall began, or the landing height after a parachute descent; fall
        /// damage uses this minus the height where sliding stops.
        /// </summary>
        public float FallStartY;
        public bool Parachuting;
        /// <summary>
        /// Both factors multiply the model scale in Draw; 1 keeps the normal shape, and Setup
        /// resets them to 1.
        /// </summary>
        public float StretchFactorXz = 1;
        public float StretchFactorY = 1;
        /// <summary>
        /// While set, Draw also renders a translucent copy of the tank at Destination.
        /// </summary>
        public bool IsSelectingDestination = false;
        /// <summary>
        /// Restarted on each hit in TakeDamage and counted down in Update.
        /// </summary>
        public TimeSpan HighlightDamageTime = TimeSpan.Zero;
        public Random Random;

        private Vector3 color;
        private Color textColor;

        private Vector3 position;
        private float rotate; //Rotation along Y axis, degrees
        private float power; //Power of the shot, 0-100
        private float angle; //Angle of the shot, 0-90
        /// <summary>
        /// Unit vector along the barrel, rebuilt by CalculateDirectionVector whenever Rotate or
        /// Angle changes; Fire scales it into the shot velocity.
        /// </summary>
        private Vector3 directionVector;
        private Model modelTank; //Model loaded from disk
        private Model modelGun; //Model loaded from disk
        private Model modelParachute; //Model loaded from disk
        private int hitPoints;
        /// <summary>
        /// Target of the Moving state; it is only written through the Destination setter, which
        /// snaps its Y onto the terrain.
        /// </summary>
        private Vector3 destination;
        private Inventory inventory;
        /// <summary>
        /// Cooldown before the next shot in simultaneous turns; CanFire allows firing once it is
        /// zero or below, and Fire, dying and winning set it back to TurnTime.
        /// </summary>
        private TimeSpan timeToFire;
        /// <summary>
        /// Time since the last Fire: zeroed there, grown in Update, and read by Draw for the gun
        /// recoil.
        /// </summary>
        private TimeSpan timeSinceFire;
        private States state;
        /// <summary>
        /// Shared by Dying and Winning: the State setter picks one of six death animations, Win
        /// picks Winner, and Update moves on to Dead or Won when it reports done.
        /// </summary>
        private DeathAnimation deathAnimation;

        /// <summary>
        /// Loads the three models, resets the tank at the origin through Setup, then creates the
        /// inventory. Setup runs before the inventory exists, which is why the Position setter
        /// checks Inventory for null.
        /// </summary>
        public Tank()
        {
            modelTank = Scorched.ContentManager.Load<Model>(@"Models\tank");
            modelGun = Scorched.ContentManager.Load<Model>(@"Models\gun");
            modelParachute = Scorched.ContentManager.Load<Model>(@"Models\parachute");

            Setup(Vector3.Zero);

            inventory = new Inventory(this);
            // Created after Setup, which works because Setup only sets the Normal state and that
            // state never reads Random.
            Random = new Random();
            System.Threading.Thread.Sleep(12);
        }

        /// <summary>
        /// Rejection sampling: integer X and Z are drawn from 0..499 until the point lies within
        /// 220 units of the centre (250, 250) and at least SpawnProximity from every tank in
        /// TankList, measured in XZ. For example, (400, 250) is 150 from the centre and is kept if
        /// no tank is near, while (480, 480) is about 325 away and is redrawn. The returned Y is
        /// TankHeightAboveGround above the terrain.
        /// </summary>
        public Vector3 GetSpawnPosition()
        {
            Random r = new Random();
            bool safeSpawn;
            int x;
            int z;
            while (true)
            {
                // Generate new random positions on terrain
                safeSpawn = true;
                x = r.Next(0, 500);
                z = r.Next(0, 500);

                // Postions must be in the map's circle
                float z2 = x - 250;
                float x2 = z - 250;
                if (Math.Sqrt(z2 * z2 + x2 * x2) > 220)
                    continue;

                // Check that new position isn't too close to any other tanks
                foreach (var t in TankList.Tanks)
                {
                    float nx = Math.Abs(x - t.Position.X);
                    float nz = Math.Abs(z - t.Position.Z);
                    if (Math.Sqrt(nx*nx + nz*nz) < Configuration.SpawnProximity)
                    {
                        safeSpawn = false;
                        break;
                    }
                }

                // Exit when a safe spawn is found
                if (safeSpawn)
                    break;
            }

            // Terrain is sampled as GetHeight(-Z, X) throughout this class, because tank Z is the
            // world Z negated.
            var height = Terrain.GetHeight(-1 * z, x) + Configuration.TankHeightAboveGround;
            Vector3 pos = new Vector3(x, height, z);
            return pos;
        }

        /// <summary>
        /// Assigning through this property also moves an active shield to the matching world point.
        /// Update writes the position field directly, so it repeats that shield sync after each
        /// move.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            
            set
            {
                position = value;

                if (Inventory != null && Inventory.ActiveShield != null)
                    Inventory.ActiveShield.Position = new Vector3(position.X, position.Y, -1*position.Z);
            }
        }

        /// <summary>
        /// The same point in world and terrain axes, used here to place the moving sound.
        /// </summary>
        public Vector3 PositionNegZ
        {
            get { return new Vector3(position.X, position.Y, -1*position.Z); }
        }

        /// <summary>
        /// Any X and Z are accepted. Y is replaced by the terrain height at that spot plus 3, the
        /// same height the Moving state keeps the tank at.
        /// </summary>
        public Vector3 Destination
        {
            get { return destination; }
            set
            {
                destination = value;
                destination.Y = Terrain.GetHeight(-1*destination.Z, destination.X) + 3;
            }
        }

        /// <summary>
        /// Wraps by a single turn: -30 becomes 330, 370 becomes 10, and 360 itself is kept. Each
        /// assignment rebuilds the direction vector.
        /// </summary>
        public float Rotate
        {
            get { return rotate; }
            set
            {
                if (value < 0)
                    rotate = 360 + value;
                else if (value > 360)
                    rotate = value - 360;
                else
                    rotate = value;

                CalculateDirectionVector();
            }
        }

        /// <summary>
        /// Values outside 0..90 are dropped without error, leaving both the angle and the direction
        /// vector unchanged.
        /// </summary>
        public float Angle
        {
            get { return angle; }
            set
            {
                if (value >= 0 && value <= 90)
                {
                    angle = value;
                    CalculateDirectionVector();
                }
            }
        }

        /// <summary>
        /// Only values from 1 to MaxPower are stored and others are ignored; Setup bypasses this
        /// check by writing the field directly.
        /// </summary>
        public float Power
        {
            get { return power; }
            set
            {
                if (value >= 1 && value <= Configuration.MaxPower)
                    power = value;
            }
        }

        public Vector3 DirectionVector
        {
            get { return directionVector; }
        }

        public int HitPoints
        {
            get { return hitPoints; }
            set { hitPoints = value; }
        }

        /// <summary>
        /// Channels are treated as 0..1 values. When they sum to under 1.5, the text colour is
        /// lifted by an equal amount: (0.2, 0.2, 0.2) sums to 0.6, giving (0.5 - 0.5 * 0.6 / 255) /
        /// 3 ≈ 0.166, so the text is about (0.37, 0.37, 0.37). Otherwise the text colour is the
        /// same colour in bytes, so (0.8, 0.6, 0.4) becomes (204, 153, 102).
        /// </summary>
        public Vector3 Color
        {
            get { return color; }
            set
            {
                color = value;

                // Add light to tank if it's too dark
                float compareColor = color.X + color.Y + color.Z;
                if (compareColor < 1.5f)
                {
                    float textAdjustBy = (((1.0f / 2.0f) - ((1.0f / 2.0f) * compareColor / 255.0f)) / 3.0f);
                    textColor = new Color(color.X + textAdjustBy, color.Y + textAdjustBy, color.Z + textAdjustBy);
                }
                else
                {
                    textColor = new Color((byte)(255.0f * value.X), (byte)(255.0f * value.Y), (byte)(255.0f * value.Z));    
                }
            }
        }

        public Color TextColor
        {
            get { return textColor; }
        }

        /// <summary>
        /// Side effects run before the new value is stored, so every check compares against the
        /// previous state. Entering Moving plays a sound, the first entry into Dying awards score
        /// and picks a death animation, and entering Dead zeroes hit points. Assigning Dying again
        /// while already Dying or Dead does nothing extra.
        /// </summary>
        public States State
        {
            get { return state; }
            set
            {
                // Moving sound
                if (state != States.Moving && value == States.Moving)
                    AudioPlayer.PlaySound(Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\tank-start-moving"), PositionNegZ);

                // Death animations
                else if (value == States.Dying && state != States.Dead && state != States.Dying)
                {
                    // Runs while this tank still holds its old state, so only the other tanks
                    // already dead or dying are counted.
                    AwardScore();
                    timeToFire = Configuration.TurnTime;
                    // Next(0, 6) returns 0 to 5, one value per case, so an animation is always
                    // chosen.
                    switch (Random.Next(0, 6))
                    {
                        case 0:
                            deathAnimation = new Wtf(this);
                            break;
                        case 1:
                            deathAnimation = new Skybeam(this);
                            break;
                        case 2:
                            deathAnimation = new Stretch(this);
                            break;
                        case 3:
                            deathAnimation = new Surrender(this);
                            break;
                        case 4:
                            deathAnimation = new Wings(this);
                            break;
                        case 5:
                            deathAnimation = new Smoke(this);
                            break;
                    }
                }

                else if (value == States.Dead)
                {
                    // Reset time to fire so the death animation can be seen for the full duration
                    timeToFire = Configuration.TurnTime;
                    hitPoints = 0;
                }

                state = value;
            }
        }

        public Inventory Inventory
        {
            get { return inventory; }
        }

        public TimeSpan TimeToFire
        {
            get { return timeToFire; }
            set
            {
                timeToFire = value;
            }
        }

        /// <summary>
        /// The checks run in order: a paused game, not being in game, and a state other than Normal
        /// all block firing. In simultaneous turns only the cooldown then matters; otherwise it
        /// must be this tank's turn with no shot still in flight.
        /// </summary>
        public bool CanFire
        {
            get
            {
                // Controls whether the tank can fire
                // Server checks when FireRequest is received
                if (Scorched.GameInfo.IsPaused)
                    return false;

                if (Scorched.GameInfo.CurrentState != Scorched.IngameState)
                    return false;

                if (State != States.Normal)
                    return false;

                if (Scorched.GameInfo.SimultaneousTurns)
                {
                    if (timeToFire <= TimeSpan.Zero)
                        return true;
                }
                else
                {
                    if (IsMyTurn && ShotHandler.Shots.Count == 0)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Resets the tank for a new placement. Angle and Rotate go through their properties so the
        /// direction vector is rebuilt, and setting State to Normal triggers no setter side
        /// effects. Destination is set to the same point, with its Y re-snapped to the terrain.
        /// </summary>
        public void Setup(Vector3 position)
        {
            State = States.Normal;
            hitPoints = 50;
            timeToFire = TimeSpan.Zero;
            power = 30.0f;
            Angle = 50.0f;
            Rotate = 180.0f;
            StretchFactorXz = 1;
            StretchFactorY = 1;
            Position = position;
            Destination = position;
        }

        /// <summary>
        /// Advances the current state by the frame's elapsed time, then runs the highlight, shield,
        /// cooldown and recoil timers. A Dead tank returns at once, so its timers and shield stop
        /// updating.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (State == States.Dead)
                return;

            // The tank drops at ParachutingSpeed or FallSpeed per second until its base meets the
            // terrain. It then hands over to Sliding, which settles it and applies fall damage.
            if (State == States.Falling)
            {
                // Parachute slows the rate of descent
                if (Parachuting)
                    position.Y -=
                        (float)(Configuration.ParachutingSpeed * gameTime.ElapsedGameTime.TotalSeconds);
                else
                    position.Y -= 
                        (float) (Configuration.FallSpeed * gameTime.ElapsedGameTime.TotalSeconds);

                float height = Terrain.GetHeight(-1 * Position.Z, Position.X);

                // Tank collides with the ground
                if (position.Y - Configuration.TankHeightAboveGround <= height)
                {
                    position.Y = height + Configuration.TankHeightAboveGround;
                    // Landing under a parachute restarts the fall at ground level, so only the
                    // height lost while sliding afterwards counts toward fall damage.
                    if (Parachuting)
                    {
                        Parachuting = false;
                        FallStartY = position.Y;
                    }

                    State = States.Sliding;
                }

                if (Inventory.ActiveShield != null)
                    Inventory.ActiveShield.Position = new Vector3(position.X, position.Y, position.Z*-1);

            }
            else if (State == States.Sliding)
            {
                // The slope is the angle between the terrain normal and straight up, in radians:
                // flat ground gives 0 and a 45 degree hill about 0.785, compared with
                // SlideSlopeThreshold.
                Vector3 normal = Terrain.GetNormal(-1 * Position.Z, Position.X);

                // Calculate current slope of ground underneath tank
                float slope = (float)Math.Acos(Vector3.Dot(normal, Vector3.Up));

                // If slope is too steep keep sliding with speed relative to the slope: position.XZ += normal * SlideSpeed
                if (slope > Configuration.SlideSlopeThreshold)
                {
                    // Lets not consider height while normalizing
                    normal.Y = 0;
                    // With Y removed, the normal's horizontal part points downhill, and
                    // normalising it makes the tank slide at SlideSpeed whatever the steepness.
                    normal.Normalize();

                    position.X += (float)(normal.X * Configuration.SlideSpeed * gameTime.ElapsedGameTime.TotalSeconds);
                    // The normal is in world axes, whose Z is the tank's Z negated.
                    position.Z -= (float)(normal.Z * Configuration.SlideSpeed * gameTime.ElapsedGameTime.TotalSeconds);

                    // Give some tolerance on height
                    position.Y = Terrain.GetHeight(-1 * Position.Z, Position.X) + Configuration.TankHeightAboveGround;
                }

                // Otherwise stop
                else
                {
                    // Take falldamage
                    float damage = TakeFallDamage(FallStartY - position.Y);
                    damage = (float)Math.Floor(damage + 0.5); // Round
                    
                    // Award
                    if (damage > 0) 
                    {
                        TankList.Tanks[FallingCausedBy].Money += (int)damage;
                        if (FallingCausedBy == Scorched.Player.Tank.Id)
                            Hud.Hud.AddCashAwardText(string.Format("${0} Cash Awarded to {1}", (int)damage, TankList.Tanks[FallingCausedBy].Name));
                    }

                    // TakeFallDamage has already set Normal, or Dying if the fall was lethal; this
                    // keeps Dying.
                    if (State != States.Dying)
                        State = States.Normal;

                    FallingCausedBy = -1;
                }

                if (Inventory.ActiveShield != null)
                    Inventory.ActiveShield.Position = new Vector3(position.X, position.Y, position.Z * -1);
            }
            else if (State == States.Moving)
            {
                // Steps toward the destination in XZ at MoveSpeed units per second, keeping Y at
                // terrain height plus 3. When this frame's step reaches or passes the remaining
                // distance (measured in 3D), the tank snaps onto the target and goes Normal. For
                // example, 0.5 units left with a 0.8 step snaps.
                var dir = destination - Position;
                dir.Y = 0;
                // A destination at the current XZ position leaves a zero vector, which is not
                // normalized; the tank then snaps onto the destination below.
                if (dir != Vector3.Zero) dir.Normalize();

                dir *= Configuration.MoveSpeed * (float) gameTime.ElapsedGameTime.TotalSeconds;
                if (dir.Length() >= (Position - destination).Length())
                {
                    State = States.Normal;
                    position.X = destination.X;
                    position.Z = destination.Z;
                    position.Y = Terrain.GetHeight(-1*Position.Z, Position.X) + 3;
                }
                else
                {
                    position.X += dir.X;
                    position.Z += dir.Z;
                    position.Y = Terrain.GetHeight(-1 * Position.Z, Position.X) + 3;
                }

                if (Inventory.ActiveShield != null)
                    Inventory.ActiveShield.Position = new Vector3(position.X, position.Y, position.Z * -1);
            }
            else if (State == States.Dying || State == States.Winning)
            {
                // The animation reports when it has finished; Dying then becomes Dead and Winning
                // becomes Won through the State setter.
                bool done = deathAnimation.Update(gameTime);

                if (done)
                {
                    if (State == States.Dying)
                        State = States.Dead;
                    else if (State == States.Winning)
                        State = States.Won;
                }
            }


            // Counts down only while positive; the last frame can leave it slightly below zero,
            // which still reads as expired.
            if (HighlightDamageTime.Ticks > 0)
                HighlightDamageTime = HighlightDamageTime.Subtract(gameTime.ElapsedGameTime);

            if (inventory.ActiveShield != null)
                inventory.ActiveShield.Update(gameTime);

            // Simultaneous turns time since last fire
            if (Scorched.GameInfo.SimultaneousTurns && state != States.Dying && state != States.Dead)
                timeToFire = timeToFire.Subtract(gameTime.ElapsedGameTime);

            if (state != States.Dying && state != States.Dead)
                timeSinceFire = timeSinceFire.Add(gameTime.ElapsedGameTime);
        }

        /// <summary>
        /// Builds lighting from Weather and the sun position, then draws the gun, hull, parachute,
        /// destination preview, animation and shield in that order. Each world matrix applies left
        /// to right in XNA's row-vector convention: local offsets, then yaw and pitch, then scale,
        /// then translation to world axes with Z negated. fadeLightness scales most of the
        /// lighting.
        /// </summary>
        public void Draw(float fadeLightness)
        {
            if (State == States.Dead)
                return;

            if (Camera.CrossSectionMode)
            {
                // In cross-section view the two tanks in the section are drawn without depth
                // testing, so nothing in front of them hides them.
                if (CrossSection.RightTank == this || CrossSection.LeftTank == this)
                {
                    Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                }
            }

            // Points from the sun toward the tank, which is the travel direction that
            // DirectionalLight0 expects.
            Vector3 lightDir = Vector3.Normalize(new Vector3(position.X, position.Y, position.Z) - Weather.SunPosition);

            // Make the tank appear darker when it is night time.
            Vector3 ambientLight = color * Weather.Lightness * fadeLightness;

            // The ambient light is the tank colour scaled by daylight, plus 30% of the sun colour.
            ambientLight += Weather.SunLightColor * 0.3f * fadeLightness; 

            // Same color as the sun.
            var diffuseColor = new Vector3(Weather.SunLightColor.X, Weather.SunLightColor.Y, Weather.SunLightColor.Z);

            // Diffuse and specular light on the hull come from the normalised sum of the tank and
            // sun colours, dropped to zero at night.
            var specColor = Vector3.Normalize(color + diffuseColor) * fadeLightness;

            if (Weather.TimeOfDay == Weather.TimesOfDay.Night)
                specColor = Vector3.Zero;
            
            // When shooting make the gun go backwards for some time.
            float gunDistanceFromTank = 0.0f;
            // The recoil falls linearly from RecoilLength just after firing to zero at RecoilTime,
            // so halfway through RecoilTime it is half of RecoilLength. The clamp below keeps it
            // from going negative.
            if (timeSinceFire.Ticks < Configuration.RecoilTime.Ticks)
                gunDistanceFromTank = Configuration.RecoilLength - (Configuration.RecoilLength * timeSinceFire.Ticks / Configuration.RecoilTime.Ticks);
            if (gunDistanceFromTank < 0)
                gunDistanceFromTank = 0;

            // Draw gun unless dying(-ish)
            if (state != Tank.States.Dying && state != Tank.States.Winning)
            {
                foreach (var mesh in modelGun.Meshes)
                {
                    foreach (BasicEffect be in mesh.Effects)
                    {
                        be.LightingEnabled = true;
                        be.AmbientLightColor = new Vector3(1f, 1f, 1f) * Weather.Lightness * fadeLightness;
                        be.DirectionalLight0.DiffuseColor = new Vector3(1f, 1f, 1f) * Weather.Lightness * fadeLightness;
                        be.DirectionalLight0.SpecularColor = new Vector3(1f, 1f, 1f) * Weather.Lightness * fadeLightness;
                        be.DirectionalLight0.Direction = lightDir;
                        be.DirectionalLight0.Enabled = true;
                        be.Alpha = 1f;

                        // The gun is drawn at a tenth of TankModelScale (scale / 20, doubled) and
                        // stretched with the tank.
                        float gunLength = Configuration.TankModelScale/20;
                        be.World = Matrix.CreateTranslation(0, 0, gunDistanceFromTank)*
                                   Matrix.CreateTranslation(0.4f, 17, 5)*
                                   Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(angle),
                                                                 0)*
                                   Matrix.CreateScale(gunLength*2*StretchFactorXz, gunLength*2*StretchFactorY, gunLength*2*StretchFactorXz)*
                                   Matrix.CreateTranslation(position.X, position.Y, -1*position.Z);

                        be.Projection = Camera.ProjectionMatrix;
                        be.View = Camera.ViewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // Draw tank
            foreach (var mesh in modelTank.Meshes)
            {
                foreach (BasicEffect be in mesh.Effects)
                {
                    be.LightingEnabled = true;

                    be.AmbientLightColor = ambientLight;

                    be.DirectionalLight0.DiffuseColor = specColor;
                    be.DirectionalLight0.SpecularColor = specColor;

                    be.DirectionalLight0.Direction = lightDir;

                    be.DirectionalLight0.Enabled = true;

                    be.Alpha = 1;

                    be.World = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(-90.0f), 0)*
                               Matrix.CreateScale(Configuration.TankModelScale * StretchFactorXz, Configuration.TankModelScale * StretchFactorY, Configuration.TankModelScale * StretchFactorXz)*
                               Matrix.CreateTranslation(position.X, position.Y, -1*position.Z);

                    be.Projection = Camera.ProjectionMatrix;
                    be.View = Camera.ViewMatrix;
                }
                mesh.Draw();
            }

            // Parachute?
            if (Parachuting)
            {
                // Culling is turned off so both faces of the parachute render; counter-clockwise
                // culling is restored afterwards.
                Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                foreach (var mesh in modelParachute.Meshes)
                {
                    foreach (BasicEffect be in mesh.Effects)
                    {
                        be.LightingEnabled = true;
                        be.AmbientLightColor = new Vector3(1f, 1f, 1f) * Weather.Lightness;
                        be.DirectionalLight0.DiffuseColor = diffuseColor;
                        be.DirectionalLight0.Direction = lightDir;
                        be.DirectionalLight0.Enabled = true;
                        be.Alpha = 1f;
                        // The parachute is drawn 6 units above the tank at twice the hull scale.
                        be.World = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(-90.0f), 0)*
                               Matrix.CreateScale(Configuration.TankModelScale * 2 * StretchFactorXz, Configuration.TankModelScale * 2 * StretchFactorY, Configuration.TankModelScale * 2 * StretchFactorXz)*
                               Matrix.CreateTranslation(position.X, position.Y + 6, -1 * position.Z);

                        be.Projection = Camera.ProjectionMatrix;
                        be.View = Camera.ViewMatrix;
                    }
                    mesh.Draw();
                }
                Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            }

            // Draw a target outline with transparent tank?
            if (IsSelectingDestination)
            {
                // The preview reuses the gun and hull transforms but places them at the
                // destination with alpha 0.65.
                foreach (var mesh in modelGun.Meshes)
                {
                    foreach (BasicEffect be in mesh.Effects)
                    {
                        be.LightingEnabled = true;
                        be.AmbientLightColor = new Vector3(1f, 1f, 1f) * Weather.Lightness;
                        be.DirectionalLight0.DiffuseColor = specColor;
                        be.DirectionalLight0.SpecularColor = specColor;
                        be.DirectionalLight0.Direction = lightDir;
                        be.DirectionalLight0.Enabled = true;
                        be.Alpha = 0.65f;

                        float gunLength = Configuration.TankModelScale/20;
                        be.World = Matrix.CreateTranslation(0, 0, gunDistanceFromTank)*
                                   Matrix.CreateTranslation(0.4f, 17, 5)*
                                   Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(angle),
                                                                 0)*
                                   Matrix.CreateScale(gunLength*2*StretchFactorXz, gunLength*2*StretchFactorY, gunLength*2*StretchFactorXz)*
                                   Matrix.CreateTranslation(destination.X, destination.Y, -1*destination.Z);

                        be.Projection = Camera.ProjectionMatrix;
                        be.View = Camera.ViewMatrix;
                    }
                    mesh.Draw();
                }

                foreach (var mesh in modelTank.Meshes)
                {
                    foreach (BasicEffect be in mesh.Effects)
                    {
                        be.LightingEnabled = true;
                        be.AmbientLightColor = ambientLight;
                        be.DirectionalLight0.DiffuseColor = specColor;
                        be.DirectionalLight0.SpecularColor = specColor;
                        be.DirectionalLight0.Direction = lightDir;
                        be.DirectionalLight0.Enabled = true;
                        be.Alpha = 0.65f;

                        be.World = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(-90.0f), 0)*
                                   Matrix.CreateScale(Configuration.TankModelScale * StretchFactorXz, Configuration.TankModelScale * StretchFactorY, Configuration.TankModelScale * StretchFactorXz)*
                                   Matrix.CreateTranslation(destination.X, destination.Y, -1*destination.Z);

                        be.Projection = Camera.ProjectionMatrix;
                        be.View = Camera.ViewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // Dying?
            if (state == States.Dying || state == States.Winning)
            {
                // The same field holds either a death animation or Winner, so this one call serves
                // both states.
                deathAnimation.Draw();
            }
            
            if (Inventory.ActiveShield != null)
                Inventory.ActiveShield.Draw(fadeLightness);

            // Restores the default depth state after cross-section mode, on every tank drawn,
            // including tanks that did not change it.
            Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Starts the recoil, creates the selected shot at the muzzle and removes it from the
        /// inventory. Speed scales linearly with power: half of MaxPower gives half of MaxShotSpeed
        /// along the barrel. In simultaneous turns, every shot except Tracer restarts the cooldown.
        /// Returns the list that Shot.CreateShot builds.
        /// </summary>
        public List<Shot> Fire()
        {
            timeSinceFire = TimeSpan.Zero;
            Vector3 position = GetMuzzlePosition();
            Vector3 velocity = directionVector * Configuration.MaxShotSpeed * (power / Configuration.MaxPower);
            
            var shot = Shot.CreateShot(Id, inventory.SelectedShot, position, velocity);
            inventory.RemoveShot(inventory.SelectedShot);

            if (inventory.SelectedShot.ToString() != "Tracer" && Scorched.GameInfo.SimultaneousTurns)
                timeToFire = Configuration.TurnTime;
            
            return shot;
        }

        /// <summary>
        /// Ignored while already Falling, Dying or Dead, so a second cause during a fall does not
        /// take the credit or move the start height. Otherwise it records who caused the fall and
        /// where it began, then opens a parachute if one is owned.
        /// </summary>
        public void StartFalling(int causedBy)
        {
            if (State == States.Falling || State == States.Dying || State == States.Dead)
                return;

            State = States.Falling;
            FallingCausedBy = causedBy;
            FallStartY = position.Y;

            // A parachute is used automatically when one is owned, and it is used up even for a
            // short drop. Parachutes bought in the shop are kept with the shots.
            if (Inventory.Parachutes > 0)
            {
                Inventory.Parachutes--;
                Parachuting = true;
            }
            else if (Inventory.GetItemCount("Parachute") > 0)
            {
                // The selection is saved and restored around RemoveShot, so using a parachute
                // leaves the player's chosen weapon selected.
                string selectedShot = Inventory.SelectedShot;
                Inventory.RemoveShot("Parachute");
                Inventory.SelectedShot = selectedShot;
                Parachuting = true;
            }
        }

        /// <summary>
        /// A Sunburst hit recolours the tank on every peer. Everything else runs only on the host,
        /// which applies the damage, returns the reward and broadcasts a DamageDone message
        /// carrying the damage before shields. Other peers return 0.
        /// </summary>
        public float TakeDamage(Shot shot)
        {
            if (shot.ToString() == "Sunburst")
            {
                color = Shots.Sunburst.ScorchedTankColor;
            }

            if (Scorched.GameInfo.IsHost)
            {
                // Measured from the tank in world axes to the shot, less TankModelScale, so a
                // blast inside the model counts as distance 0.
                float distance = Vector3.Distance(new Vector3(position.X, position.Y, -1 * position.Z), shot.Position) - Configuration.TankModelScale;
                if (distance < 0)
                    distance = 0;

                // Calculate damage
                float damage;
                if (shot.AlwaysDoMaxDamage)
                    damage = shot.Damage;
                else
                {
                    // Damage falls off linearly with distance and is then raised by half, e.g.
                    // Damage 40, radius 20, distance 5 gives 40 * 15 / 20 * 1.5 = 45. DoDamage
                    // sets the radius to the maximum that TanksHit measures against.
                    damage = shot.Damage*(shot.ExplosionRadius - distance)/shot.ExplosionRadius;
                    damage *= 1.5f;
                }

                // Get reward and apply damage
                bool affectOnlyShield = (shot.ToString() == "Shield Disarm Hit");
                // A Shield Disarm Hit drains only the shield; any damage beyond the shield is
                // discarded.
                float reward = TakeDamage(damage, affectOnlyShield);

                // No awards given for hitting yourself, or shield-disarmig yourself when you are not shielded.
                if (shot.Shooter == Id || (shot.ToString() == "Shield Disarm Hit" && inventory.ActiveShield == null))
                    reward = 0;

                // Pre-server processing message - send to all
                var dd = new DamageDone { DoneTo = (short) Id, DoneBy = (short) shot.Shooter, Damage = damage, AffectOnlyShield = affectOnlyShield, Reward = reward };
                NetworkHandler.SendMessage(dd);

                return reward;
            }
            return 0;
        }

        /// <summary>
        /// Sets Normal before any damage, which ends the slide and lets TakeDamage move a tank that
        /// has no hit points left into Dying. On the host, damage is the fall height times
        /// FallDamagePerY, so a 20 unit drop at 2 per unit deals 40. Peers return 0.
        /// </summary>
        public float TakeFallDamage(float fallDistance)
        {
            State = States.Normal;

            if (Scorched.GameInfo.IsHost)
            {
                float damage = fallDistance*Configuration.FallDamagePerY;
                float reward = TakeDamage(damage, false);

                // No reward for causing the fall yourself
                if (FallingCausedBy == Id) 
                    reward = 0;

                // Pre-server processing - send to all.
                var dd = new DamageDone { DoneTo = (short)Id, DoneBy = (short)FallingCausedBy, Damage = damage, AffectOnlyShield = false, Reward = reward };
                NetworkHandler.SendMessage(dd);

                return reward;
            }
            return 0;
        }

        /// <summary>
        /// Applies damage on whichever peer calls it and returns the cash reward: 10 per point of
        /// incoming damage, plus 5000 for a kill. A shield first scales the damage by its absorb
        /// factor and soaks up to its own hit points, and the rest reaches the tank. For example,
        /// 30 damage at factor 0.5 gives 15; a shield with 10 hit points takes 10, the tank takes
        /// 5, and the reward is still 300.
        /// </summary>
        public float TakeDamage(float damage, bool affectOnlyShield)
        {
            // Dead tanks can't take damage
            if (hitPoints <= 0)
            {
                // A tank already at zero hit points earns nothing. If it is still Normal, as when
                // a tank killed in mid-fall lands, it moves into Dying here.
                if (State == States.Normal)
                    State = States.Dying;    
                return 0;
            }

            HighlightDamageTime = Configuration.HighlightDamageTime;
            
            #region Cash Award calculations

            // Reward cash depending on damage done, but only when tank is alive.
            float cashAward = 0;
            // The reward uses the damage before the shield and before rounding.
            if (state != States.Dead && state != States.Dying)
                cashAward = 10 * damage;
            
            #endregion

            int shieldDamageTaken, hitPointDamageTaken;

            if (inventory.ActiveShield != null)
            {
                // Shield reduces the original damage...
                damage *= inventory.ActiveShield.GetAbsorbFactor();

                // Rounded half up, so 14.5 becomes 15.
                damage = (float)Math.Floor(damage + 0.5);

                if ((int)damage <= inventory.ActiveShield.HitPoints)
                {
                    // ...and if the force of the shot is smaller than the health of the shield, all of it's damage will be taken by the shield.
                    shieldDamageTaken = (int)damage;
                    hitPointDamageTaken = 0;
                }
                else
                {
                    // ...on the other hand if the shot is too powerfull, it will destroy the shield and the remains of the shot will hit the tank.
                    shieldDamageTaken = inventory.ActiveShield.HitPoints;
                    hitPointDamageTaken = (int)damage - shieldDamageTaken;
                }
            }
            else
            {
                damage = (float)Math.Floor(damage + 0.5);
                shieldDamageTaken = 0;
                hitPointDamageTaken = (int)damage;
            }

            if (affectOnlyShield)
                hitPointDamageTaken = 0;
            
            // Shield absorbs its share of the damage.
            if (shieldDamageTaken > 0)
                inventory.RemoveShield(inventory.ActiveShield.ToString(), shieldDamageTaken);

            hitPoints -= hitPointDamageTaken;
            if (hitPoints <= 0)
            {
                hitPoints = 0;

                // A tank killed in mid-fall keeps falling without a parachute. On the host it
                // moves to Dying later, when the landing's fall damage finds zero hit points.
                if (State == States.Falling)
                    Parachuting = false;
                else
                    State = States.Dying;

                // Kill bonus added on top of the per-point reward.
                cashAward += 5000;
            }

            return cashAward;
        }

        /// <summary>
        /// Awards score and the round bonus, then writes the state field directly, skipping the
        /// setter's death logic. It also starts the Winner animation, which Update turns into Won.
        /// </summary>
        public void Win()
        {
            AwardScore();
            state = States.Winning;
            deathAnimation = new Winner(this);
            timeToFire = Configuration.TurnTime;
        }

        /// <summary>
        /// Score grows by the number of tanks currently dead or dying. The bonus is 7000 minus 1000
        /// for each tank still alive, with a floor of 3000: with 5 tanks and 3 dead it is 7000 -
        /// 2000 = 5000, and with 6 tanks and none dead it is 1000, raised to 3000.
        /// </summary>
        private void AwardScore()
        {
            // Create score
            int tanksDead = TankList.Tanks.Where(x => x.State == States.Dead || x.State == States.Dying).Count();
            Score += tanksDead;

            // Create cash award
            int potentialMoney = 7000 - (TankList.Tanks.Count() - tanksDead)*1000;
            if (potentialMoney < 3000)
                potentialMoney = 3000;
            EndOfRoundAwardedMoney = potentialMoney;
            Money += potentialMoney;
        }

        /// <summary>
        /// Builds the unit barrel direction from yaw (rotate) and elevation (angle). The horizontal
        /// part is (-cos rotate, -sin rotate) scaled by cos angle, written as sin(90 - angle), and
        /// Y is sin angle. The vector is assembled as (z, y, x), so the -sin term lands on X. With
        /// Setup's rotate 180 and angle 50 it comes to about (0, 0.766, 0.643), already unit
        /// length.
        /// </summary>
        private void CalculateDirectionVector()
        {
            //This is for the X-axis, controls the tank's rotation
            float x = -1 * (float)Math.Cos(MathHelper.ToRadians(rotate));

            // X of the tube's "shoot vector"
            float gunX = (float)Math.Sin(MathHelper.ToRadians(angle));

            //This is for the Z-axis
            float z = -1 * (float)Math.Sin(MathHelper.ToRadians(rotate));

            // Z of the tube's "shoot vector"
            float gunZ = (float)Math.Sin(MathHelper.ToRadians(90.0f - angle));

            x *= gunZ;
            z *= gunZ;

            float y = gunX;

            directionVector = new Vector3(z, y, x);
            directionVector.Normalize();
        }

        /// <summary>
        /// Moves the point (1, 1, 1) through an offset to the barrel tip, the gun's yaw and pitch,
        /// the gun scale and the tank's world position. The offset puts that point at (0, 3.5, -18)
        /// in gun space before rotation, so the result is the tip in world axes, without the recoil
        /// that Draw adds.
        /// </summary>
        public Vector3 GetMuzzlePosition()
        {
            // Position at the end of the gun barrel.
            float gunLength = Configuration.TankModelScale / 20;
            Matrix world = Matrix.CreateTranslation(-1, 2.5f, -19) *
                        Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotate), MathHelper.ToRadians(angle), 0) *
                        Matrix.CreateScale(gunLength * 2) *
                        Matrix.CreateTranslation(position.X, position.Y, -1 * position.Z);

            var result = Vector3.Transform(Vector3.One, world);
            return result;
        }
    }
}
