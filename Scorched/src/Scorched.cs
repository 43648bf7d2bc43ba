/*
 * Runs the game as an XNA Game: it loads configuration and builds every world system and game
 * state once. Each frame it reads input, pumps the network and lets the current state update and
 * draw. Services are published as static fields so the rest of the game can reach the graphics
 * manager, content, input snapshots, player, game info and state objects. A state's Update returns
 * null to stay, a Quit to exit, or the next state to switch to.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.GameStates;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.World;
using Lidgren.Network;
using Scorched.Network;

namespace Scorched
{
	public class Scorched : Microsoft.Xna.Framework.Game
	{
		public static GraphicsDeviceManager GraphicsManager;
		public static ContentManager ContentManager;
		public static SpriteBatch SpriteBatch;
		GraphicsDeviceManager graphics;

		SpriteFont spriteFont;
		public static KeyboardState KeyboardState;
		public static KeyboardState LastKeyboardState;
		public static MouseState MouseState;
		public static MouseState LastMouseState;
		public static Player Player = null;
		public static GameInfo GameInfo;
		public static Intro IntroState;
		public static MainMenuState MainMenuState;
		public static Lobby LobbyState;
		public static StartRound StartRoundState;
		public static Shop ShopState;
		public static IngameState IngameState;
		public static EndOfRound EndOfRoundState;
		
		/// <summary>
		/// The graphics and content managers are published statically here, so they exist before
		/// Initialize and LoadContent run.
		/// </summary>
		public Scorched ()
		{
			graphics = new GraphicsDeviceManager (this);
			Content.RootDirectory = "Content";
			GraphicsManager = graphics;
			ContentManager = Content;
		}

		protected override void Initialize ()
		{
			// Configuration is loaded first because the FPS counter, screen size and fullscreen
			// flag below all read it.
			Configuration.Load();
			
			if(Configuration.ShowFps)
			{
				Components.Add(new FrameRateCounter(this, Content));
			}
			// Seeding the last-frame input means the first Update compares against a real
			// snapshot.
			LastKeyboardState = Keyboard.GetState ();
			LastMouseState = Mouse.GetState ();
			IsMouseVisible = true;
			
			graphics.PreferredBackBufferWidth = Configuration.ScreenWidth;
			graphics.PreferredBackBufferHeight = Configuration.ScreenHeight;
			graphics.IsFullScreen = Configuration.Fullscreen;
			
			graphics.ApplyChanges ();
			
			base.Initialize ();
		}

		protected override void LoadContent ()
		{
			/// Set up SpriteBatch and SpriteFont
			//=============================
			SpriteBatch = new SpriteBatch (GraphicsDevice);
			spriteFont = Content.Load<SpriteFont> ("Fonts\\Arial14");
			/// Setup camera
			//=============================
			Camera.Setup (graphics, Configuration.WorldSize);
			
			
			/// Setup shadow mapping
			//=============================
			ShadowMap.Setup ();

			// Setup skydome;
			//=============================
			SkyDome.Setup(Configuration.WorldSize, Weather.TimesOfDay.Dawn);
			// The model is assigned after Setup; SkyDome.Draw needs it.
			SkyDome.Model = Content.Load<Model>("Models\\skydome");

			//Setup floor
			//=============================
			Floor.Setup (GraphicsDevice, Content, Configuration.WorldSize);
			
			/// Setup terrain
			//=============================
			Terrain.Setup (GraphicsDevice, Content, Configuration.WorldSize);
			
			// Setup cross section
			//=============================
			CrossSection.Setup (GraphicsDevice, Content, Configuration.WorldSize);
			
			
			AudioPlayer.Setup ();
			
			
			/// Setup tanks
			//=============================
			TankList.Setup ();
			
			Player = new Player ();
			
			//Setup hud
			//=============================
			Hud.Hud.Setup ();
			Hud.Hud.Player = Player;
			
			GameInfo = new GameInfo ();
			IntroState = new Intro ();				
			MainMenuState = new MainMenuState ();
			LobbyState = new Lobby ();
			StartRoundState = new StartRound ();
			ShopState = new Shop ();
			IngameState = new IngameState ();
			EndOfRoundState = new EndOfRound ();
			GameInfo.CurrentState = IntroState;
		}
		protected override void UnloadContent ()
		{
			// On exit, peers are notified while still connected, the current state unloads, the
			// terraformer thread is aborted and configuration is saved.
			if (NetworkHandler.IsConnected) {
				NetworkHandler.SendPlayerDisconnected (-1);
			}
			
			GameInfo.CurrentState.UnloadContent ();
			
			Terraformer.AbortThread ();
			
			Configuration.Save ();
		}

		protected override void Update (GameTime gameTime)
		{
			KeyboardState = Keyboard.GetState ();
			MouseState = Mouse.GetState ();
			
			// Network messages are handled before the state updates, so this frame's state logic
			// sees them.
			NetworkHandler.Update ();
			
			GameState result = GameInfo.CurrentState.Update (gameTime, IsActive);

			if (result != null) { 
				if (result is Quit) {
					Exit ();
				} else {
					GameInfo.CurrentState = result;
				}
			}

			// Previous-frame input is stored after the state update, so states can detect presses
			// by comparing the current and last snapshots.
			LastKeyboardState = KeyboardState;
			LastMouseState = MouseState;

			base.Update (gameTime);
		}

		protected override void Draw (GameTime gameTime)
		{
			// Clear and device states are set every frame so each state's Draw starts from the
			// same depth, culling and blend settings.
			GraphicsDevice.Clear (ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
			GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			GraphicsDevice.BlendState = BlendState.NonPremultiplied;
			GameInfo.CurrentState.Draw (gameTime);

			base.Draw (gameTime);
		}
	}
}
