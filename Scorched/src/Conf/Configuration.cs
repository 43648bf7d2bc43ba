using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Scorched.Conf
{
    // Class to encapsulate all globally defined values

    // Rules of thumb regarding syntax:
    // I need this value inside my methods only -> local variable
    // I need this value on a broader scope but inside the current class/(file) only -> private field
    // I need this value in a broader scope -> namespace field
    // I need this value in an entire assembly -> internal field
    // I must access this value EXTERNALLY -> public field
    //
    // Packed inside a singleton-esque monostate or whatever is less hurtful.
    public static class Configuration
    {
        // Loads the user configuration from config.txt next to the executable
        public static void Load()
        {
            // Every failure is swallowed: a missing file, a bad number or a short colour line.
            // Values read before the error are kept, and the rest keep their defaults.
            try
            {
                string configPath = Path.Combine(AppContext.BaseDirectory, "config.txt");
                using (FileStream fileStream = new FileStream(configPath, FileMode.Open))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // Empty parts are dropped, so a line needs exactly one key and one
                        // non-empty value. A value that itself contains '=' splits into more than
                        // two parts, and the line is skipped.
                        string[] pair = line.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (pair.Length != 2)
                            continue;

                        string key = pair[0];
                        string value = pair[1];
                        // Keys must match case exactly. Unknown keys are ignored, and a repeated
                        // key keeps its last value.
                        switch (key)
                        {
                            case "ScreenWidth":
                                ScreenWidth = int.Parse(value);
                                break;
                            case "ScreenHeight":
                                ScreenHeight = int.Parse(value);
                                break;
                            case "Fullscreen":
                                Fullscreen = bool.Parse(value);
                                break;
                            case "ShowFps":
                                ShowFps = bool.Parse(value);
                                break;
                            case "MusicOn":
                                MusicOn = bool.Parse(value);
                                break;
                            case "PreferedName":
                                PreferedName = value;
                                break;
                            case "PreferedColor":
                                // Expects three space-separated bytes from 0 to 255. Alpha is
                                // never read or written.
                                string[] components = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                PreferedColor.R = byte.Parse(components[0]);
                                PreferedColor.G = byte.Parse(components[1]);
                                PreferedColor.B = byte.Parse(components[2]);
                                break;
                            case "SimultaneousTurns":
                                SimultaneousTurns = bool.Parse(value);
                                break;
                            case "AiAmountStupid":
                                AiAmountStupid = float.Parse(value);
                                break;
                            case "AiAmountDefensive":
                                AiAmountDefensive = float.Parse(value);
                                break;
                            case "StartingMoney":
                                StartingMoney = int.Parse(value);
                                break;
                            case "TotalRounds":
                                TotalRounds = int.Parse(value);
                                break;
                            case "ShowHelpAtStartup":
                                ShowHelpAtStartup = bool.Parse(value);
                                break;
                            case "ServerAddress":
                                ServerAddress = value;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Saves the user configuration to config.txt next to the executable
        public static void Save()
        {
            string configPath = Path.Combine(AppContext.BaseDirectory, "config.txt");
            // FileMode.Create truncates any existing file. Unlike Load, an exception here is not
            // caught, and the streams are only closed if every write succeeds.
            FileStream fileStream = new FileStream(configPath, FileMode.Create);
            StreamWriter writer = new StreamWriter(fileStream);
            writer.WriteLine("ScreenWidth=" + ScreenWidth);
            writer.WriteLine("ScreenHeight=" + ScreenHeight);
            // Booleans are written as True or False, which bool.Parse reads back. Floats use the
            // current culture, so a comma decimal separator still parses on the same machine.
            writer.WriteLine("Fullscreen=" + Fullscreen);
            writer.WriteLine("ShowFps=" + ShowFps);
            writer.WriteLine("MusicOn=" + MusicOn);
            // A name containing '=' is written as is, but Load then skips that line.
            writer.WriteLine("PreferedName=" + PreferedName);
            writer.WriteLine("PreferedColor=" + string.Format("{0} {1} {2}", PreferedColor.R, PreferedColor.G, PreferedColor.B));
            writer.WriteLine("SimultaneousTurns=" + SimultaneousTurns);
            writer.WriteLine("AiAmountStupid=" + AiAmountStupid);
            writer.WriteLine("AiAmountDefensive=" + AiAmountDefensive);
            writer.WriteLine("StartingMoney=" + StartingMoney);
            writer.WriteLine("TotalRounds=" + TotalRounds);
            writer.WriteLine("ShowHelpAtStartup=" + ShowHelpAtStartup);
            writer.WriteLine("ServerAddress=" + ServerAddress);
            writer.Close();
            fileStream.Close();
        }

        public static int ClientVersion = 1; // Copied in ScorchedServer.Configuration

        // Graphics

        public static TimeSpan TraceLifeTime = new TimeSpan(0, 0, 0, 0, 300);
        public static float TracerWidth = 0.5f; // Adjust the width of the tracer trail, set to 0 to use default
        public static Color TracerColor = new Color(1.0f, 1.0f, 1.0f, 1.0f); // Adjust the color (with alpha) of the tracer trail above ground
        public static Color TracerUndergroundColor = new Color(0.5f, 0.5f, 0.5f, 1.0f); // Adjust the color (with alpha) of the tracer trail under ground

        public static TimeSpan RecoilTime = new TimeSpan(0, 0, 0, 0, 700); //Adjust the duration of the tank recoil animation
        public static float RecoilLength = 5.9f; // Adjust the recoil length of the tanks

        public static int DynamicLights = 16; // Adjust the maximum number of dynamic lights on the scene (explosions, nightvision weapons)

        public static float DirtFallSpeedPerSec = 20.0f; // Adjust the upper limit of disappearing speed for dirt

        public static float TankModelScale = 3f;
        public static float MineModelScale = 2f;
        public static float TracerModelScale = 3f;
        public static float ShieldModelScale = 7.5f;

        public static float TankHeightAboveGround = 3.0f;
        public static float MineHeightAboveGround = TankHeightAboveGround - 0.5f;

        public static TimeSpan ShieldActivateAnimationTime = TimeSpan.FromMilliseconds(300); //Adjust the duration of the shield activation animation
        public static TimeSpan ScreenFadeTime = TimeSpan.FromMilliseconds(1500);
        public static TimeSpan HudFadeTime = TimeSpan.FromMilliseconds(500);

        public static Vector3 CameraDefaultRelativePosition = new Vector3(0f, 100f, 100f); // Adjust the default placement of the focatable fixed camera relative tank

        // Audio
        public static float AudioMaxDistance = 600f;
        public static TimeSpan CrossfadeMusicTime = TimeSpan.FromMilliseconds(1500);


        // Physics

        public static int WorldSize = 1000; // SAME on CLIENT & SERVER. Adjust the size of the world (both axes). Should be at least  850

        // Physics / Constant speeds in units per second
        public static float FallSpeed = 30f;
        public static float ParachutingSpeed = 10f;
        public static float SlideSpeed = 10f;
        public static float SlideSlopeThreshold = MathHelper.PiOver4; //The maximum terrain slope angle that tanks will slide down, in radians

        /// <summary>
        /// Damage per unit of fall height: falling 85 units costs 80.
        /// </summary>
        public static float FallDamagePerY = 80f / 85f; //Fall damage from falling

        public static float MoveSpeed = 15f;
        public static float RollerSpeed = 0.23f;
        /// <summary>
        /// 46 * 20 = 920.
        /// </summary>
        public static float RollerRotationSpeed = 46f * 20f; // RollerSpeed * 2 * PI * (possible rotations per second)
        /// <summary>
        /// 920 / 23 is 40 per touch with terrain.
        /// </summary>
        public static float RollerTolerance = RollerRotationSpeed / 23f; // Max movement per touch with terrain. In this case this gives no more than 23 collision detection events per second while rolling

        public static float MaxPower = 99f;
        public static TimeSpan ShotUpdateInterval = new TimeSpan(0, 0, 0, 0, 100); // Time between two calculated 'shot' positions
        public static float MaxShotSpeed = 6.2f;
        public static float GravityPerSec = 2.5f;

        public static float ShotUndergroundSpeedFactor = 0.125f; // speed multiplier for shots below ground

        // Physics / Fatalities & Proximity
        public static double SpawnProximity = 50f; //Minimum distance between spawn points

        // Mouse
        public static float SelectDestinationSensitivity = 0.4f;


        // PERISHABLE CONFIGURATION ENTRY, DO NOT MODIFY THIS!!!
        // And if you do, do not trust it, because it is constantly overwritten when the User Configuration is Saved() / Loaded(); 
        public static bool Fullscreen = false; // need to stay modifiable this way for the Video Mode selection from GameOptions menu


        // User Configuration Entry, does not affect Multiplayer
        // Window
        public static int ScreenWidth = 1024;
        public static int ScreenHeight = 768;
        public static bool ShowFps = false;


        // Simultaneous play / Turn mechanics
        public static bool SimultaneousTurns = true; // See here http://wiki.scorched3d.co.uk/Turn_Simultaneous ; false = TURN_STYLE_SEQUENTIAL
        /// <summary>
        /// Tuning values from here down are not written by Save. Only the keys listed in Load and
        /// Save persist.
        /// </summary>
        public static TimeSpan TurnTime = new TimeSpan(0, 0, 10);
        public static TimeSpan AutofireTime = new TimeSpan(0, 0, 20);
        public static TimeSpan AiMemoryTime = new TimeSpan(0, 0, 60);

        // A PlayerBot's AmountStupid: a [0...1] multiplier describing the bot's merit (thinking skills).
        public static float AiAmountStupid = 0.5f;

        public static float AiAmountDefensive = 0.5f;

        // PlayerBot base money
        public static int AiBaseMoneyDefensive = 10000;
        public static int AiBaseMoneyOffensive = 25000;
        /// <summary>
        /// The lower and upper bounds of the starting money range.
        /// </summary>
        public static Tuple<float, float> StartingMoneyInterval = new Tuple<float, float>(10000, 50000);

        // Proposal/current state, see Scorched.Gui.GameOptionsView
        public static int StartingMoney = 20000; // This value applies to humans but not directly to bots

        public static int TotalRounds = 3; // BEWARE! This will take effect when you click on Back button in the Results screen!


        // How many rounds do we play before the game shows results and finishes (exits to lobby) - total for everyone.


        // Debug
        public static int FindGamePort = 25000; //Incoming UDP port for the client for finding / pinging servers
        public static string ServerAddress = "lobby.example"; // The address that the client uses to look for public games
        public static TimeSpan LookingForGameTimeout = new TimeSpan(0, 0, 5);



        /* BETA TERRAFORM */

        // See http://wiki.scorched3d.co.uk/Terrain
        // See http://wiki.scorched3d.co.uk/Terrain_-_Boopdidoop and http://wiki.scorched3d.co.uk/Terrain_-_Extended for an executable scenario overview

        // The maximum number of random hills to add to the stage.
        public static int TerraformerPreferedNumberOfHills = 25;

        public static int TerraformerPreferedMaxHeight = 75; // The maximum height a hill can go to
        public static int TerraformerPreferedMinHeight = 40; // The minimum height a hill can be

        public static int TerraformerPreferedMaxRadius = 150; // The maximum radius for a hill
        public static int TerraformerPreferedMinRadius = 50; // The minimum radius for a hill

        // http://wiki.scorched3d.co.uk/Terrain_-_Boopdidoop and http://wiki.scorched3d.co.uk/Terrain_-_Extended have n.b. differing definitions for Steepness 
        public static double TerraformerPreferedMaxSteepness = 2;
        public static double TerraformerPreferedMinSteepness = 1;

        // http://wiki.scorched3d.co.uk/Terrain_-_Boopdidoop and http://wiki.scorched3d.co.uk/Terrain_-_Extended have n.b. differing defintions for Pointyness 
        public static double TerraformerPreferedMaxPointyness = 0.001;
        public static double TerraformerPreferedMinPointyness = 0.001;




        // GUI override / Colors
        // Radar
        public static Color RadarLineColor = Color.White;
        public static Color RadarTraceColor = Color.White;

        // Inventories (Battle HUD elements)
        public static Color InventoryColor = Color.Silver;
        public static Color InventoryColorHover = new Color(230, 230, 230);
        public static Color InventoryColorSelected = Color.Yellow;
        public static Color InventoryColorSelectedHover = new Color(255, 255, 50);
        public static Color SystemTransmissionColor = Color.Silver;
        public static Color ShopItemColor = new Color(169, 152, 0);
        public static Color ShopItemColorHover = new Color(119, 123, 0);
        public static Color ShopItemColorSelected = new Color(119, 123, 0);
        public static Color ShopItemColorSelectedHover = new Color(109, 113, 0);


        // Player Profile
        public static string PreferedName = "Guy Incognito";
        public static Color PreferedColor = Color.Red;

        // Gameplay
        public static bool ShowHelpAtStartup = true; // click to disable permanently

        // Controls
        public static TimeSpan DelayInitialKeyboardRepeat = new TimeSpan(0, 0, 0, 0, 400); //Delay before starting repeat keyboard actions (such as move a focused cursor, rotate/add/sub power of the tank, etc)
        public static TimeSpan DelayKeyboardRepeat = new TimeSpan(0, 0, 0, 0, 30); //Time between repeat keyboard actions (such as move a focused cursor, rotate/add/sub power of the tank, etc)

        // Sound
        public static bool MusicOn = true;
        public static TimeSpan LobbyAutostart = TimeSpan.FromSeconds(60);
        public static TimeSpan ShopAutostart = TimeSpan.FromSeconds(30);

        // Animation duration constants
        public static TimeSpan FireButtonAnimTime = new TimeSpan(0, 0, 0, 0, 120); // Time of the fire button bumper animation when pressing LMB
        public static TimeSpan TextFlashingPipeAnimTime = new TimeSpan(0, 0, 0, 0, 500); // CarretTextField: flushing time of the '|' signifying current cursot position (view style: MS Paint Text entry box)
        public static TimeSpan SelectedItemFlashingAnimTime = new TimeSpan(0, 0, 0, 0, 800); // Duration of the highlighted background glow on the name, styles and team under Team Selection
        public static TimeSpan LobbyHostInfoFlashingAnimTime = new TimeSpan(0, 0, 0, 0, 1500); // Duration of the flash on new players join/leave/chatlog entries
        public static TimeSpan NameScrollAnimTime = new TimeSpan(0, 0, 0, 0, 10000); // Time to scroll the name of the current tank.
        public static TimeSpan AimVisibleTime = new TimeSpan(0, 0, 0, 0, 2000); // Time it takes for the white-stipled aim line to appear on the ground. The selected angle then stays the clearly visible reddish color.

        // Cash awards ("Killed 30hp $1337 = $1337" / 300ms between each row of info appearing)
        public static TimeSpan CashAwardTextLifeTime = new TimeSpan(0, 0, 0, 0, 2800);
        public static int CashAwardPixelsBetweenRows = 24;

        // Time for tank to highlight with red color
        public static TimeSpan HighlightDamageTime = new TimeSpan(0, 0, 0, 0, 600);

        // Sets the tickness of the aim line, as a portion of tank modell scaling constant (1.0f — the entire width of a tank)
        public static float AimThickness = 0.5f;

        // Value that adjusts keyboard power array value
        public static float PowerStep = 1;
        // Value that adjusts keyboard angle array value
        public static float AngleStep = 1;

        // Value that adjusts keyboard rotate value. Change with CAREFUL!
        public static float RotateStep = 1.0f;
        // Value that adjusts keyboard rotateside when numbers diffrent from 360. F.e 359.0(Angle)+20(AngleStep)= 379 // 360.0f // UPDATED!!! 758.0f + 2x Angle Step // UPDATED!!! 800.0f + 1x Angle step (if angleStep is >1 406)
        public static int AdjustRotate360Width = 800;

        // How long we display an (otherwise pixel-perfect, scaled) white/grey line for the in-game text cvommands help. Diplay range scrolls the block of text up every second.
        public static TimeSpan ShowInfoTextTotalTime = new TimeSpan(0, 0, 0, 0, 3000);

        public static string ShowYourTurnText = "Your Turn";

        // Color and amount of time "your Turn" text is displayed (it flickers constantly until you actually take action)
        public static TimeSpan CurrentTankFlashCycleTotal = new TimeSpan(0, 0, 0, 0, 1000);

        /// The color that the on-screen messages are drawn with.
        public static Color OnScreenMessageColor = Color.White;

        // help textFade in of all black help panel
        public static TimeSpan HelpFadeInTime = new TimeSpan(0, 0, 0, 0, 250); // Time
        public static float SpreadAtFadeIn = 0.35f; // How blurred the hexagons on the terrain are at the beginning of fade
        public static int AccelerateFadeInThreshold = 10; // How many steps it is until the hexagons are clear

        // Global fade in for thc start of a turn
        public static TimeSpan FadeInTime = new TimeSpan(0, 0, 0, 0, 800);

        // Multiple destroyer
        public static float MultipleSpreadFactor = 0.6f;

        // Weapon inflation factors
        public static float SpreadCost = 1.0f;
        public static float RaiseCost = 1.8f;

        // See:
        // http://wiki.scorched3d.co.uk/Terrain_-_Boopdidoop 
        // http://wiki.scorched3d.co.uk/Terraforms
        // http://wiki.scorched3d.co.uk/Terrain

        // This interval refers to the maximum radius for a hill (TerraformerMinWidthInterval)
        public static Tuple<float, float> TerraformerMaxWidthInterval = new Tuple<float, float>(50, 300);
        // This interval refers to the minimum radius for a hill (TerraformerMinWidthInterval)
        public static Tuple<float, float> TerraformerMinWidthInterval = new Tuple<float, float>(25, 150);
        // The maximum number of random hills to add to the stage (TerraformerNoOfHillsInterval)
        public static Tuple<float, float> TerraformerNoOfHillsInterval = new Tuple<float, float>(5, 40);

        // This interval refers to the hill steepness when you are already close to the apex (TerraformerMaxSteepnessInterval)
        public static Tuple<float, float> TerraformerMinSteepnessInterval = new Tuple<float, float>(1, 2.5f);
        // This interval refers to the hill steepness when you are close to the bottom edge (TerraformerMinSteepnessInterval)
        public static Tuple<float, float> TerraformerMaxSteepnessInterval = new Tuple<float, float>(1, 4);

        // This interval refers to the hill pointyness when you are already close to center  (TerraformerMinPointynessInterval)
        public static Tuple<float, float> TerraformerMinPointynessInterval = new Tuple<float, float>(0.0000001f, 0.0001f);
        // This interval refers to the hill pointyness when you are approaching the edge (TerraformerMaxPointynessInterval)
        public static Tuple<float, float> TerraformerMaxPointynessInterval = new Tuple<float, float>(0.0001f, 0.001f);

    }
}
