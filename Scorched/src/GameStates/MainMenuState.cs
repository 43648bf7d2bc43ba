/*
 * Drives the main-menu game state: Update runs audio and then hands input to the menu object,
 * whose return value is the next state, and Draw passes straight through. FindGame clears the
 * arrival flags for the data a joining client needs and opens a connection with a game request.
 * GotAllInfo reports when every flag is set and four tank records have been counted. Setup resets
 * the shared game info, tank list, AI list and camera and makes the lobby the default next state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.GameStates.Common;
using Scorched.MainMenu;
using Scorched.Network;
using ScorchedNetworkMessages;
using Scorched.Actors;

namespace Scorched.GameStates
{
    public class MainMenuState : GameState
    {
        MainMenu.MainMenu mainMenu;

        public bool GotGameInfo;
        public bool GotTerrain;
        public bool GotShotHandler;
        public bool GotInventory;
        /// <summary>
        /// A count of tank records received, not a flag. GotAllInfo needs it to equal exactly 4.
        /// </summary>
        public int GotTankInfo;

        public bool GotAllInfo
        {
            get { return GotGameInfo && GotTerrain && GotShotHandler && GotInventory && GotTankInfo == 4; }
        }

        public bool IsLookingForGame;
        #region GameState Properties

        /// <summary>
        /// Stored on the menu object, because the menu's Update returns this state when it is time
        /// to leave.
        /// </summary>
        public GameState NextGameState 
        {
            get { return mainMenu.NextGameState; }
            set { mainMenu.NextGameState = value; }
        }
        
        #endregion

        #region Construction/Setup

        public MainMenuState()
            : base()
        {
            // The menu must exist before Setup, which writes NextGameState through it.
            mainMenu = new MainMenu.MainMenu();
            Setup();
        }

        #endregion

        #region Update/Draw 
        
        /// <summary>
        /// Looks for a game
        /// </summary>
        public void FindGame()
        {
            // Clears everything a previous attempt received, so GotAllInfo only becomes true for
            // data from this connection.
            GotGameInfo = false;
            GotTerrain = false;
            GotShotHandler = false;
            GotInventory = false;
            GotTankInfo = 0;

            // Saves the settings first, so the name, color and server used in the request are
            // kept.
            Configuration.Save();

            RequestGame requestGameMessage = new RequestGame();
            requestGameMessage.ClientVersion = Configuration.ClientVersion;
            requestGameMessage.Name = Configuration.PreferedName;
            requestGameMessage.Color = Configuration.PreferedColor.ToVector3();

            // Opens the connection to the configured server and port and sends the request with
            // it.
            NetworkHandler.Connect(Configuration.ServerAddress, Configuration.FindGamePort, requestGameMessage);
        }

        /// <summary>
        /// Updates the menus depending on certain situations
        /// </summary>
        public override GameState Update(GameTime gameTime, bool isWindowFocused)
        {
            // Updates audio
            AudioPlayer.Update(gameTime);

            // Updates the main menu
            return mainMenu.Update(gameTime, Scorched.KeyboardState, Scorched.LastKeyboardState, 
                                    Scorched.MouseState, Scorched.LastMouseState);
        }

        /// <summary>
        /// Draws the main menu
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            mainMenu.Draw();
        }

        #endregion

        /// <summary>
        /// Setups the main menu
        /// </summary>
        public override void Setup()
        {
            // Set on every Setup, so the menu always leaves for the lobby unless it changes this
            // later.
            NextGameState = Scorched.LobbyState; // Sets next state to be lobby state

            mainMenu.Setup();

            Scorched.GameInfo = new GameInfo();
            TankList.Setup();
            Actors.Ai.AiList.Clear();
            
            // Gives the camera the configured world size for the next game.
            Camera.Setup(Scorched.GraphicsManager, Configuration.WorldSize);
        }

        public void IncorrectClientVersion()
        {
            mainMenu.SetServerStatus("Incorrect version! Please download the latest version at www.tankgame.example");
            // Ends the search, so the menu no longer treats a game search as running.
            IsLookingForGame = false;
        }

        public void GameFound()
        {
            // Only a client that is not hosting reports ready, addressing the host's slot.
            if (!Scorched.GameInfo.IsHost)
                NetworkHandler.SendPlayerReady(Scorched.GameInfo.HostSlot);

            mainMenu.GameFound();
        }
    }
}
