/*
 * Runs the pre-game lobby screen. It loads the HUD art and lays it out around the screen size,
 * draws a slowly orbiting planet behind the HUD, and renders a small terrain preview into its own
 * render target. The host changes game and terrain settings with sliders, arrow buttons and a
 * checkbox, and each player can chat. Each Update advances several timers: fade-in, radar flicker,
 * host-label pulse, autostart countdown and caret blink. It then reads chat keys and routes the
 * mouse through HandleButtons. Knob X positions are the shared state: the Set…Sliders methods turn
 * settings into pixels, and the Update…/Click methods turn pixels back into settings, rebuild
 * terrain and broadcast the change.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ScorchedNetworkMessages;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.Network;
using Scorched.Planet;
using Scorched.Utils;
using Scorched.World;

using System.Text;
#endregion

namespace Scorched.GameStates
{
    using static global::Scorched.Scorched;
	#region Class implementation

	/// <summary>
	/// Lobby game state. Update returns null to stay in the lobby, or the GameState to switch to
	/// when the game starts or the player quits.
	/// </summary>
	public class Lobby : GameState
	{

		#region Variables and Properties

		#region Constants

		/// <summary>
		/// The radar sprite is dimmed for offlineBlinkTime (50 ms). Between dims it waits a random
		/// gap drawn between these two bounds, which are converted to ticks for random.Next.
		/// </summary>
		TimeSpan offlineBlinkIntervalMax = TimeSpan.FromMilliseconds(1000);
		TimeSpan offlineBlinkIntervalMin = TimeSpan.FromMilliseconds(500);
		TimeSpan offlineBlinkTime = TimeSpan.FromMilliseconds(50);
		/// <summary>
		/// The same on/off scheme as the blink, but it distorts the radar rectangle for 50 ms, with
		/// gaps of 1–2 s.
		/// </summary>
		TimeSpan offlineStretchIntervalMax = TimeSpan.FromMilliseconds(2000);
		TimeSpan offlineStretchIntervalMin = TimeSpan.FromMilliseconds(1000);
		TimeSpan offlineStretchTime = TimeSpan.FromMilliseconds(50);
		/// <summary>
		/// One full camera orbit takes 120 s, so the yaw advances 3 degrees per second of game
		/// time.
		/// </summary>
		TimeSpan cameraRevolutionTime = TimeSpan.FromSeconds(120);
		/// <summary>
		/// Pitch and distance stay fixed; Update passes them with the current yaw to
		/// Camera.SetYawPitchRollDistance every frame.
		/// </summary>
		float cameraPitch = 40;
		int cameraDistance = 600;

		#endregion

		#region Fields

		// Buttons
		private enum Buttons
		{
			/// <summary>
			/// None means nothing is pressed. Outside marks a press that began over empty space.
			/// While it is set, no control can become pressed, because every branch requires None,
			/// until the button is released and the state returns to None.
			/// </summary>
			None,
			Outside,
			Start,
			Quit,
			Help,
			ChatInput,
			MusicSwitch,
			SliderAiAggressivness,
			SliderAiIq,
			SliderStartingMoney,
			SliderRounds,
			SliderWidth,
			SliderSteepness,
			SliderPointyness,
			SliderNoOfHills,
			SliderHeight,
			SimultaneousTurns,
			TimeOfDayLeft,
			TimeOfDayRight,
			TerrainTypeLeft,
			TerrainTypeRight,
			ShowHelpAtStartup,
			HelpDone
		}
		/// <summary>
		/// Static, so every Lobby instance shares them. currentButtonDown is set on a mouse-down
		/// over a control and reset to None on any frame where the button is up. currentButtonHover
		/// names the control under the idle pointer.
		/// </summary>
		private static Buttons currentButtonDown = Buttons.None;
		private static Buttons currentButtonHover = Buttons.None;

		// Fonts
		SpriteFont spriteFont;
		SpriteFont spriteFontSmall;
		/// <summary>
		/// Runs from 0 up past 1 and is wrapped back into 0..1. DrawHudTexts turns it into a
		/// brightness factor that falls from 1 to 0.5 at the midpoint and back to 1.
		/// </summary>
		float hostInfoColorFlashProgress;

		// Images
		Texture2D 
		backgroundBottom,
		backgroundMiddle,
		backgroundRight,
		backgroundLeft,
		backgroundTop,
		radarOffline,
		buttonQuitHover,
		buttonQuitPressed,
		buttonStart,
		buttonStartHover,
		buttonStartPressed,
		slider,
		sliderHover,
		sliderPressed,
		buttonLeftHover,
		buttonLeftPressed,
		buttonRightHover,
		buttonRightPressed,
		buttonHelpHover,
		buttonHelpPressed,
		helpBackground,
		buttonHelpDone,
		buttonHelpDoneHover,
		buttonHelpDonePressed,
		checkboxChecked,
		checkboxHover,
		showHelpAtStartup,
		chatInputHover,
		textFlashingPipe,
		musicMuted;

		// Rectangles
		Rectangle
		rectBackgroundBottom,
		rectBackgroundMiddle,
		rectBackgroundRight,
		rectBackgroundLeft,
		rectBackgroundTop,
		rectRadarOffline,
		rectButtonStart,
		rectButtonQuit,
		rectChatLog,
		rectChatInput,
		rectMusicSwitch,
		rectPreview,
		rectTimeOfDayLeft,
		rectTimeOfDayRight,
		rectTerrainTypeLeft,
		rectTerrainTypeRight,
		rectSimultaneousTurns,
		rectSimultaneousTurnsChecked,
		rectSliderWidth,
		rectSliderSteepness,
		rectSliderStartingMoney,
		rectSliderRounds,
		rectSliderPointyness,
		rectSliderNoOfHills,
		rectSliderHeight,
		rectSliderAiIq,
		rectSliderAiAggressivness,
		rectButtonHelp,
		rectHelpBackground,
		rectButtonHelpDone,
		rectShowHelpAtStartup,
		rectShowHelpAtStartupCheckbox;
		/// <summary>
		/// Nine name rows, indexed by a tank's position in TankList.Tanks, each 14 px below the
		/// previous one.
		/// </summary>
		Rectangle[] rectScoreName;

		// Vectors
		Vector2
		vectNoOfRoundsText,
		vectStartingMoneyText,
		vectTimeOfDayText,
		vectTerrainTypeText;

		// Time
		TimeSpan offlineBlinkTimeLeft = TimeSpan.Zero;
		/// <summary>
		/// Both flicker timers start at zero. The first Update with elapsed time pushes them below
		/// zero, which toggles the effect on for its short duration and starts the random cycle.
		/// </summary>
		TimeSpan offlineStretchTimeLeft = TimeSpan.Zero;
		/// <summary>
		/// Counts down from Configuration.FadeInTime after Setup. Draw turns the remaining fraction
		/// into the lightness that dims the whole screen.
		/// </summary>
		TimeSpan timeLeftFadingIn;

		// Sounds
		SoundEffect clickSoundEffect;

		// State
		bool isStretching;
		bool isBlinking;
		TimeSpan textFlashingPipeAnimCurrentDelay;
		bool textFlashingPipeIsShowing;
		/// <summary>
		/// True while the chat input has focus. Only then does HandleTyping read keys into the
		/// static builders currentTransmission (the full text) and currentVisibleTransmission (the
		/// tail that fits the box).
		/// </summary>
		bool isTyping;
		public bool IsShowingHelp;
		/// <summary>
		/// Restarted at HelpFadeInTime both when the dialog opens and when it closes. DrawHelp
		/// combines it with IsShowingHelp to choose the fade direction.
		/// </summary>
		TimeSpan helpFadeTimeLeft;
		/// <summary>
		/// Gate for starting the game. Setup and terrain slider edits clear it, and Draw sets it
		/// once the terraformer reports that a shadow-map update is due, so neither Start nor the
		/// autostart can fire before that.
		/// </summary>
		bool okToStart;
		/// <summary>
		/// Set once by StartCountdown. From then on Update decrements countdownLeft every frame.
		/// </summary>
		bool countdownStarted;
		TimeSpan countdownLeft = Conf.Configuration.LobbyAutostart;

		// Chat
		static StringBuilder
		currentTransmission = new StringBuilder(),
		currentVisibleTransmission = new StringBuilder();

		/// <summary>
		/// Chat log lines already wrapped to the log width by AddTransmission, so each item is
		/// exactly one drawn row.
		/// </summary>
		List<TransmissionItem> transmissions = new List<TransmissionItem>();

		// Terraformer
		int selectedTerrainType;
		/// <summary>
		/// These names must match the case labels in TerrainTypeChanged. selectedTerrainType
		/// indexes this array and wraps at both ends in the arrow clicks.
		/// </summary>
		string[] terrainTypes = new string[] {
			"Random",
			"Flatlands",
			"Gorge",
			"Cliff",
			"Mesa",
			"Valley",
			"Summit",
			"Buttes" };
		/// <summary>
		/// When true, the terrain label shows "Custom" and TerrainTypeChanged applies no preset,
		/// leaving the knobs where they were dragged.
		/// </summary>
		bool customTerrainType;

		// Background
		Planet.Planet planet;
		/// <summary>
		/// Sized from rectPreview, so LoadRectangles must run before this target is created.
		/// </summary>
		RenderTarget2D renderTargetPreview;
		/// <summary>
		/// Degrees, kept in 0..360 by Update.
		/// </summary>
		float cameraYaw;

		// Misc
		Random random = new Random();
		/// <summary>
		/// One drawn chat-log row with its colour.
		/// </summary>
		class TransmissionItem
		{
			public string Text { get; set; }
			public Color Color { get; set; }
		}

		#endregion

		#endregion

		#region Constructor

		/// <summary>
		/// Creates the planet and loads content right away. LoadContent also places the camera, so
		/// the state can draw before Setup has run.
		/// </summary>
		public Lobby()
		{
			planet = new Planet.Planet();
			LoadContent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Order matters here. Textures must be loaded before LoadRectangles, because the
		/// rectangles take their sizes from texture widths and heights. rectPreview must exist
		/// before the render target is created from its size.
		/// </summary>
		public void LoadContent()
		{
			// Load textures
			spriteFont = ContentManager.Load<SpriteFont>(@"Fonts\Arial14");
			spriteFontSmall = ContentManager.Load<SpriteFont>(@"Fonts\Arial10");
			backgroundBottom = ContentManager.Load<Texture2D>(@"Sprites\Lobby\background_bottom");
			backgroundMiddle = ContentManager.Load<Texture2D>(@"Sprites\Lobby\background_middle");
			backgroundLeft = ContentManager.Load<Texture2D>(@"Sprites\Lobby\background_left");
			backgroundRight = ContentManager.Load<Texture2D>(@"Sprites\Lobby\background_right");
			backgroundTop = ContentManager.Load<Texture2D>(@"Sprites\Lobby\background_top");
			slider = ContentManager.Load<Texture2D>(@"Sprites\Lobby\slider");
			sliderHover = ContentManager.Load<Texture2D>(@"Sprites\Lobby\slider_hover");
			sliderPressed = ContentManager.Load<Texture2D>(@"Sprites\Lobby\slider_pressed");
			checkboxHover = ContentManager.Load<Texture2D>(@"Sprites\Lobby\checkbox_hover");
			checkboxChecked = ContentManager.Load<Texture2D>(@"Sprites\Lobby\checkbox_checked");
			buttonLeftHover = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_arrow_left_hover");
			buttonLeftPressed = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_arrow_left_pressed");
			buttonRightHover = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_arrow_right_hover");
			buttonRightPressed = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_arrow_right_pressed");
			buttonStart = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_start");
			buttonStartHover = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_start_hover");
			buttonStartPressed = ContentManager.Load<Texture2D>(@"Sprites\Lobby\button_start_pressed");
			buttonHelpHover = ContentManager.Load<Texture2D>(@"Sprites\Hud\button_help_hover");
			buttonHelpPressed = ContentManager.Load<Texture2D>(@"Sprites\Hud\button_help_pressed");
			helpBackground = ContentManager.Load<Texture2D>(@"Sprites\Help\help_background");
			buttonHelpDone = ContentManager.Load<Texture2D>(@"Sprites\Help\button_done");
			buttonHelpDoneHover = ContentManager.Load<Texture2D>(@"Sprites\Help\button_done_hover");
			buttonHelpDonePressed = ContentManager.Load<Texture2D>(@"Sprites\Help\button_done_pressed");
			checkboxChecked = ContentManager.Load<Texture2D>(@"Sprites\Help\checkbox_checked");
			checkboxHover = ContentManager.Load<Texture2D>(@"Sprites\Help\checkbox_hover");
			showHelpAtStartup = ContentManager.Load<Texture2D>(@"Sprites\Help\show_at_startup");
			textFlashingPipe = ContentManager.Load<Texture2D>(@"Sprites\Hud\text_flashing_pipe");
			radarOffline = ContentManager.Load<Texture2D>(@"Sprites\Lobby\radar_offline");
			buttonQuitHover = ContentManager.Load<Texture2D>(@"Sprites\Hud\button_quit_hover");
			buttonQuitPressed = ContentManager.Load<Texture2D>(@"Sprites\Hud\button_quit_pressed");
			chatInputHover = ContentManager.Load<Texture2D>(@"Sprites\Hud\chat_input_hover");
			musicMuted = ContentManager.Load<Texture2D>(@"Sprites\Hud\mute_switch");
			clickSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\click");

			// Calculate their rectangles
			LoadRectangles();

			// Create rendertarget
			renderTargetPreview = new RenderTarget2D(
				GraphicsManager.GraphicsDevice,
				rectPreview.Width,
				rectPreview.Height,
				false,
				GraphicsManager.GraphicsDevice.PresentationParameters.BackBufferFormat,
				DepthFormat.Depth24);

			// Setup camera
			SetupCamera();
		}

		/// <summary>
		/// Computes every screen rectangle and text anchor. The five panels are placed from the
		/// screen size, and each control sits at a fixed pixel offset inside its panel, so controls
		/// move with their panel.
		/// </summary>
		private void LoadRectangles()
		{
			// Splits the width left after three panels into four equal gaps. For example, on a
			// 1280-wide screen with 256-wide panels: w10 = (1280 - 768) / 4 = 128, x1 = 128, x2 =
			// 128 + 256 + 128 = 512, and x3 = 512 + 256 + 128 = 896.
			int w10 = (Configuration.ScreenWidth - backgroundLeft.Width * 3) / 4;
			int x1 = w10;
			int x2 = x1 + backgroundLeft.Width + w10;
			int x3 = x2 + backgroundMiddle.Width + w10;

			// The top panel starts a twelfth of the way down and the three side-by-side panels
			// start at height / 3.5. On a 720-high screen that is y1 = 60 and y2 = (int)205.7 =
			// 205.
			int h20 = Configuration.ScreenHeight / 12;
			int y1 = h20;
			int y2 = (int)(Configuration.ScreenHeight / 3.5f);

			rectBackgroundTop = new Rectangle(x2, y1, backgroundTop.Width, backgroundTop.Height);
			rectBackgroundLeft = new Rectangle(x1, y2, backgroundLeft.Width, backgroundLeft.Height);
			rectBackgroundMiddle = new Rectangle(x2, y2, backgroundMiddle.Width, backgroundMiddle.Height);
			rectBackgroundRight = new Rectangle(x3, y2, backgroundRight.Width, backgroundRight.Height);
			// The bottom bar is centred horizontally and sits flush with the bottom edge of the
			// screen.
			rectBackgroundBottom = new Rectangle(
				(Configuration.ScreenWidth - backgroundBottom.Width) / 2,
				Configuration.ScreenHeight - backgroundBottom.Height,
				backgroundBottom.Width,
				backgroundBottom.Height);

			// Offsets from the bar's top-left corner. DrawRadar reshapes a copy of this rectangle
			// and never this field.
			rectRadarOffline = new Rectangle(
				rectBackgroundBottom.X + 32,
				rectBackgroundBottom.Y + 63,
				radarOffline.Width,
				radarOffline.Height);

			// Centred horizontally, 20 px below the middle panel.
			rectButtonStart = new Rectangle(
				(Configuration.ScreenWidth - buttonStartHover.Width) / 2,
				rectBackgroundMiddle.Y + rectBackgroundMiddle.Height + 20,
				buttonStartHover.Width,
				buttonStartHover.Height);
			// The remaining bottom-bar controls use fixed offsets from the bar's corner; the help,
			// chat and music rectangles use fixed sizes instead of texture sizes.
			rectButtonQuit = new Rectangle(
				rectBackgroundBottom.X +
				855,
				rectBackgroundBottom.Y + 167,
				buttonQuitHover.Width,
				buttonQuitHover.Height);
			rectButtonHelp = new Rectangle(
				rectBackgroundBottom.X + 424,
				rectBackgroundBottom.Y + 6,
				49,
				20);
			rectChatLog = new Rectangle(
				rectBackgroundBottom.X + 666,
				rectBackgroundBottom.Y + 18,
				245,
				120);
			rectChatInput = new Rectangle(
				rectBackgroundBottom.X + 666,
				rectBackgroundBottom.Y + 147,
				245,
				15);
			rectMusicSwitch = new Rectangle(
				rectBackgroundBottom.X + 14,
				rectBackgroundBottom.Y + 135,
				21,
				21);
			// Nine rows, 14 px apart, starting 34 px below the top of the bar.
			rectScoreName = new Rectangle[9];
			rectScoreName[0] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 29 + 5,
				140,
				20);
			rectScoreName[1] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 43 + 5,
				140,
				20);
			rectScoreName[2] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 57 + 5,
				140,
				20);
			rectScoreName[3] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 71 + 5,
				140,
				20);
			rectScoreName[4] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 85 + 5,
				140,
				20);
			rectScoreName[5] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 99 + 5,
				140,
				20);
			rectScoreName[6] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 113 + 5,
				140,
				20);
			rectScoreName[7] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 127 + 5,
				140,
				20);
			rectScoreName[8] = new Rectangle(
				rectBackgroundBottom.X + 440,
				rectBackgroundBottom.Y + 141 + 5,
				140,
				20);

			// Width is 246 px and height follows the screen's aspect ratio, so the preview is not
			// stretched. For example, 1280x720 gives 246 * 0.5625 = 138.375, truncated to 138.
			rectPreview = new Rectangle(
				rectBackgroundMiddle.X + 5,
				rectBackgroundMiddle.Y + 34,
				246,
				(int)(246 * ((float)Configuration.ScreenHeight / (float)Configuration.ScreenWidth)));
			// Hit area and hover image for the simultaneous-turns checkbox.
			rectSimultaneousTurns = new Rectangle(
				rectBackgroundLeft.X + 170,
				rectBackgroundLeft.Y + 46,
				checkboxHover.Width,
				checkboxHover.Height);
			// The check mark is inset 2 px into the box.
			rectSimultaneousTurnsChecked = new Rectangle(
				rectSimultaneousTurns.X + 2,
				rectSimultaneousTurns.Y + 2,
				checkboxChecked.Width,
				checkboxChecked.Height);
			// Left-panel knobs start at +119. SetGameInfoSliders later moves their X to +120 plus
			// the value offset, so only their Y and size come from here.
			rectSliderRounds = new Rectangle(
				rectBackgroundLeft.X + 119,
				rectBackgroundLeft.Y + 94,
				slider.Width,
				slider.Height);
			// The arrow pairs sit at +119 and +228. Their label is centred on +179 between them.
			rectTimeOfDayLeft = new Rectangle(
				rectBackgroundLeft.X + 119,
				rectBackgroundLeft.Y + 130,
				buttonLeftHover.Width,
				buttonLeftHover.Height);
			rectTimeOfDayRight = new Rectangle(
				rectBackgroundLeft.X + 228,
				rectBackgroundLeft.Y + 130,
				buttonRightHover.Width,
				buttonRightHover.Height);
			rectSliderStartingMoney = new Rectangle(
				rectBackgroundLeft.X + 119,
				rectBackgroundLeft.Y + 178,
				slider.Width,
				slider.Height);
			rectSliderAiIq = new Rectangle(
				rectBackgroundLeft.X + 119,
				rectBackgroundLeft.Y + 220,
				slider.Width,
				slider.Height);
			rectSliderAiAggressivness = new Rectangle(
				rectBackgroundLeft.X + 119,
				rectBackgroundLeft.Y + 262,
				slider.Width,
				slider.Height);

			rectTerrainTypeLeft = new Rectangle(
				rectBackgroundRight.X + 119,
				rectBackgroundRight.Y + 44,
				buttonLeftHover.Width,
				buttonLeftHover.Height);
			rectTerrainTypeRight = new Rectangle(
				rectBackgroundRight.X + 228,
				rectBackgroundRight.Y + 44,
				buttonRightHover.Width,
				buttonRightHover.Height);
			// Right-panel knobs start at +118; SetTerraformerSettingSliders and the presets later
			// move their X.
			rectSliderNoOfHills = new Rectangle(
				rectBackgroundRight.X + 118,
				rectBackgroundRight.Y + 92, slider.Width,
				slider.Height);
			rectSliderHeight = new Rectangle(
				rectBackgroundRight.X + 118,
				rectBackgroundRight.Y + 134,
				slider.Width,
				slider.Height);
			rectSliderWidth = new Rectangle(
				rectBackgroundRight.X + 118,
				rectBackgroundRight.Y + 176,
				slider.Width,
				slider.Height);
			rectSliderPointyness = new Rectangle(
				rectBackgroundRight.X + 118,
				rectBackgroundRight.Y + 218,
				slider.Width,
				slider.Height);
			rectSliderSteepness = new Rectangle(
				rectBackgroundRight.X + 118,
				rectBackgroundRight.Y + 260,
				slider.Width,
				slider.Height);

			// The help dialog is centred on screen. The done button sits 8 px in from its
			// bottom-right corner.
			rectHelpBackground = new Rectangle(
				(Configuration.ScreenWidth - helpBackground.Width) / 2,
				(Configuration.ScreenHeight - helpBackground.Height) / 2,
				helpBackground.Width,
				helpBackground.Height);
			rectButtonHelpDone = new Rectangle(
				rectHelpBackground.X + rectHelpBackground.Width - buttonHelpDone.Width - 8,
				rectHelpBackground.Y + rectHelpBackground.Height - buttonHelpDone.Height - 8,
				buttonHelpDone.Width,
				buttonHelpDone.Height);
			// Placed 8 px to the left of the done button, on the same row.
			rectShowHelpAtStartup = new Rectangle(
				rectButtonHelpDone.X - showHelpAtStartup.Width - 8,
				rectButtonHelpDone.Y,
				showHelpAtStartup.Width,
				showHelpAtStartup.Height);
			// Only the first 20x20 px of the label image counts as the checkbox.
			rectShowHelpAtStartupCheckbox = new Rectangle(
				rectShowHelpAtStartup.X,
				rectShowHelpAtStartup.Y,
				20,
				20);

			// Text anchors for the rounds and money values, drawn beneath their sliders.
			vectNoOfRoundsText = new Vector2(rectBackgroundLeft.X + 16, rectBackgroundLeft.Y + 108);
			vectStartingMoneyText = new Vector2(rectBackgroundLeft.X + 16, rectBackgroundLeft.Y + 192);
			// Centred on x + 179 by subtracting half the measured width. It is recomputed whenever
			// the time of day changes, because the name's width changes.
			vectTimeOfDayText = new Vector2(
				rectBackgroundLeft.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TimeOfDay.ToString()).X / 2),
				rectBackgroundLeft.Y + 132);
			vectTerrainTypeText = new Vector2(
				rectBackgroundRight.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TerraformerSettings.TerrainTypeName).X / 2),
				rectBackgroundRight.Y + 46);
		}

		/// <summary>
		/// Prepares the lobby world. It sets up the planet, sky and weather from GameInfo, restarts
		/// the fade-in, moves the knobs to match the current settings, rebuilds the terrain, and
		/// clears okToStart so Start waits for Draw to see the new terrain's shadow-map flag.
		/// </summary>
		public override void Setup()
		{
			// Setup planet and random world
			planet.Setup();
			// Sky first, because the weather is set up from SkyDome.TimeOfDay.
			SkyDome.Setup(Configuration.WorldSize, GameInfo.TimeOfDay);
			Weather.Setup(SkyDome.TimeOfDay);

			// Setup fade in
			timeLeftFadingIn = Configuration.FadeInTime;

			// Update vectors
			vectTimeOfDayText = new Vector2(
				rectBackgroundLeft.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TimeOfDay.ToString()).X / 2),
				rectBackgroundLeft.Y + 132);

			// Update sliders
			SetGameInfoSliders(GameInfo);
			// Also re-centres the terrain-type label.
			SetTerraformerSettingSliders(GameInfo.TerraformerSettings);

			// Create terrain
			Terraformer.Terraform();

			// Cleared after Terraform so the game cannot start until Draw observes the shadow-map
			// update flag.
			okToStart = false;
		}

		public override void UnloadContent()
		{
		}

		/// <summary>
		/// Applies received game settings. The knobs follow the gameInfo argument, while the label,
		/// weather, sky and shadow map are refreshed from the shared GameInfo.TimeOfDay.
		/// </summary>
		public void LoadGameInfo(GameInfo gameInfo)
		{
			SetGameInfoSliders(gameInfo);

			vectTimeOfDayText = new Vector2(
				rectBackgroundLeft.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TimeOfDay.ToString()).X / 2),
				rectBackgroundLeft.Y + 132);
			Weather.Setup(GameInfo.TimeOfDay);
			SkyDome.TimeOfDay = GameInfo.TimeOfDay;
			ShadowMap.UpdateShadowMap();
		}

		/// <summary>
		/// Applies received terrain settings: moves the terrain knobs and label, rebuilds the
		/// terrain and refreshes the shadow map at once.
		/// </summary>
		public void LoadTerraformerSettings(TerraformerSettings terraformerSettings)
		{
			SetTerraformerSettingSliders(terraformerSettings);
			Terraformer.Terraform();
			ShadowMap.UpdateShadowMap();
		}

		/// <summary>
		/// Converts game settings into knob X positions: panel X + 120 + an offset of 0..106 px
		/// from GetSliderXPos. The AI knobs show 1 - amount, so the right end means amount 0. For
		/// example, TotalRounds 3 in (1, 5) gives an offset of 106 * 2 / 4 = 53.
		/// </summary>
		private void SetGameInfoSliders(GameInfo gameInfo)
		{
			// Set sliders
			rectSliderAiAggressivness.X = rectBackgroundLeft.X + 120 +
				(int)GetSliderXPos(
				new Tuple<float, float>(0, 1),
				1 - gameInfo.AiAmountDefensive);
			// The IQ knob shows 1 - AiAmountStupid; SliderAiIqClick applies the same inversion
			// when reading it back.
			rectSliderAiIq.X = rectBackgroundLeft.X + 120 +
				(int)GetSliderXPos(
				new Tuple<float, float>(0, 1),
				1 - gameInfo.AiAmountStupid);
			// Rounds map linearly over 1..5. UpdateRounds turns the position back into a count
			// using five equal bands.
			rectSliderRounds.X = rectBackgroundLeft.X + 120 +
				(int)GetSliderXPos(
				new Tuple<float, float>(1, 5),
				gameInfo.TotalRounds);
			// Money maps linearly over 10000..50000, so 30000 lands at offset 53.
			rectSliderStartingMoney.X = rectBackgroundLeft.X + 120 +
				(int)GetSliderXPos(
				new Tuple<float, float>(10000, 50000),
				gameInfo.StartingMoney);
			// The (int) cast truncates the fractional pixel. For values strictly between the ends
			// the knob moves one pixel right; 10000 and 50000 map exactly to 0 and 106 and stay
			// there. For example, 20000 gives 26.5 px, which is truncated to 26 and then shown at
			// 27.
			if (gameInfo.StartingMoney != 10000 && gameInfo.StartingMoney != 50000)
				rectSliderStartingMoney.X += 1;
		}

		/// <summary>
		/// Inverse of UpdateTerraformerSettings. It places each terrain knob from the stored
		/// settings, using the same intervals and the same width-dependent scaling that produced
		/// them.
		/// </summary>
		private void SetTerraformerSettingSliders(TerraformerSettings terraformerSettings)
		{
			vectTerrainTypeText = new Vector2(
				rectBackgroundRight.X + 179 - (int)(spriteFontSmall.MeasureString(terraformerSettings.TerrainTypeName).X / 2),
				rectBackgroundRight.Y + 46);
			// Width is placed from MaxRadius alone; MinRadius is derived from the same knob and is
			// not read here.
			rectSliderWidth.X = rectBackgroundRight.X + 120 + (int)(GetSliderXPos(
				Conf.Configuration.TerraformerMaxWidthInterval,
				terraformerSettings.MaxRadius));
			// The height range depends on the radius (10 to MaxRadius / 1.5), matching
			// heightIntervalMax in UpdateTerraformerSettings. The width knob must therefore be
			// placed first.
			Tuple<float, float> interval = new Tuple<float, float>(10, terraformerSettings.MaxRadius / 1.5f);
			rectSliderHeight.X = rectBackgroundRight.X + 120 +
				(int)GetSliderXPos(interval, terraformerSettings.MaxHeight);
			// Reads the width fraction back from the knob just placed. Hills are stored after
			// width scaling and have to be unscaled before positioning.
			float pos = (rectSliderWidth.X - (rectBackgroundRight.X + 120)) / 106f;
			// Undoes NumberOfHills = hills * (1 - 3/4 * width). At full width the factor is 0.25,
			// so 10 stored hills correspond to 40 on the slider scale.
			float noOfHills = (float)terraformerSettings.NumberOfHills / (1 - ((pos * 3) / 4));
			float p = ((float)noOfHills - (float)Configuration.TerraformerNoOfHillsInterval.Item1) /
				((float)Configuration.TerraformerNoOfHillsInterval.Item2 - (float)Configuration.TerraformerNoOfHillsInterval.Item1);
			// Places the hills knob at fraction p of the 106 px track, plus 2 px.
			rectSliderNoOfHills.X = (int)(rectBackgroundRight.X + 120 + 2 + p * 106);
			rectSliderPointyness.X = rectBackgroundRight.X + 120 +
				(int)GetSliderXPos(
				Conf.Configuration.TerraformerMaxPointynessInterval,
				(float)terraformerSettings.MaxPointyness);
			rectSliderSteepness.X = rectBackgroundRight.X + 120 +
				(int)GetSliderXPos(
				Conf.Configuration.TerraformerMaxSteepnessInterval,
				(float)terraformerSettings.MaxSteepness);
		}

		/// <summary>
		/// One lobby frame. It advances the timers and animations, runs the autostart countdown,
		/// may start the game, then processes chat keys and mouse input. It returns the next state
		/// or null.
		/// </summary>
		public override GameState Update(GameTime gameTime, bool isWindowFocused)
		{
			AudioPlayer.Update(gameTime);

			// The fade-in counter may go slightly negative; Draw only uses it while it is above
			// zero.
			if (timeLeftFadingIn > TimeSpan.Zero)
			{
				// Fade in
				timeLeftFadingIn = timeLeftFadingIn.Subtract(gameTime.ElapsedGameTime);
			}

			// Update camera
			cameraYaw += 360 * (float)gameTime.ElapsedGameTime.Ticks / (float)cameraRevolutionTime.Ticks;
			// Wraps the yaw so it stays below 360. For a 16.67 ms frame the step is 360 * 0.01667
			// / 120 = 0.05 degrees.
			if (cameraYaw >= 360)
			{
				cameraYaw -= 360;
			}
			// The yaw is negated, so the camera circles in the opposite direction to the
			// increasing angle.
			Cam.Camera.SetYawPitchRollDistance(
				-1 * cameraYaw,
				cameraPitch,
				0,
				cameraDistance);

			// Update host color
			hostInfoColorFlashProgress += (float)gameTime.ElapsedGameTime.Ticks / (float)Configuration.LobbyHostInfoFlashingAnimTime.Ticks;
			// Wraps only after the value exceeds 1, keeping the leftover fraction so the pulse
			// stays smooth.
			if (hostInfoColorFlashProgress > 1)
				hostInfoColorFlashProgress %= 1;

			// Update hud
			if (offlineBlinkTimeLeft >= TimeSpan.Zero)
			{
				// When the timer drops below zero, the blink toggles. Turning on holds it for 50
				// ms; turning off waits a random 500–1000 ms. These values in ticks fit in an int,
				// which random.Next requires.
				offlineBlinkTimeLeft = offlineBlinkTimeLeft.Subtract(gameTime.ElapsedGameTime);
				if (offlineBlinkTimeLeft < TimeSpan.Zero)
				{
					isBlinking = !isBlinking;
					if (isBlinking)
						offlineBlinkTimeLeft = offlineBlinkTime;
					else
						offlineBlinkTimeLeft = TimeSpan.FromTicks(
							random.Next(
							(int)offlineBlinkIntervalMin.Ticks,
							(int)offlineBlinkIntervalMax.Ticks));
				}
			}
			// Same cycle for the stretch effect, with random gaps of 1–2 s between 50 ms
			// stretches.
			if (offlineStretchTimeLeft >= TimeSpan.Zero)
			{
				offlineStretchTimeLeft = offlineStretchTimeLeft.Subtract(gameTime.ElapsedGameTime);
				if (offlineStretchTimeLeft < TimeSpan.Zero)
				{
					isStretching = !isStretching;
					if (isStretching)
						offlineStretchTimeLeft = offlineStretchTime;
					else
						offlineStretchTimeLeft = TimeSpan.FromTicks(
							random.Next(
							(int)offlineStretchIntervalMin.Ticks,
							(int)offlineStretchIntervalMax.Ticks));
				}
			}

			// Autostart countdown
			bool goStart = false;
			// Each warning fires once, on the frame where the countdown crosses its threshold
			// between the previous and current value. Because this is an else-if chain, at most
			// one message or the start flag comes per frame. With LobbyAutostart at 30 s the
			// messages read 30, 20, 10, 3, 2 and 1 s.
			if (countdownStarted)
			{
				// The value before this frame's subtraction is kept so each threshold crossing can
				// be detected exactly once.
				TimeSpan countdownLeftBefore = countdownLeft;
				countdownLeft = countdownLeft.Subtract(gameTime.ElapsedGameTime);
				string countdownMessage = "";

				if (countdownLeftBefore >= Configuration.LobbyAutostart && countdownLeft < Configuration.LobbyAutostart)
				{
					// TotalSeconds formats as a number, for example "Autostarts in 30s...".
					countdownMessage = String.Format("Autostarts in {0}s...", Configuration.LobbyAutostart.TotalSeconds);
				}
				else if (countdownLeftBefore >= TimeSpan.FromSeconds(20) && countdownLeft < TimeSpan.FromSeconds(20))
				{
					countdownMessage = "Autostarts in 20s...";
				}
				else if (countdownLeftBefore >= TimeSpan.FromSeconds(10) && countdownLeft < TimeSpan.FromSeconds(10))
				{
					countdownMessage = "Autostarts in 10s...";
				}
				else if (countdownLeftBefore >= TimeSpan.FromSeconds(3) && countdownLeft < TimeSpan.FromSeconds(3))
				{
					countdownMessage = "Autostarts in 3s...";
				}
				else if (countdownLeftBefore >= TimeSpan.FromSeconds(2) && countdownLeft < TimeSpan.FromSeconds(2))
				{
					countdownMessage = "Autostarts in 2s...";
				}
				else if (countdownLeftBefore >= TimeSpan.FromSeconds(1) && countdownLeft < TimeSpan.FromSeconds(1))
				{
					countdownMessage = "Autostarts in 1s...";
				}
				else if (countdownLeft <= TimeSpan.Zero)
				{
					goStart = true;
				}

				// A warning goes into the local log and is also sent to the other players as a
				// system message from this player's slot.
				if (countdownMessage != "")
				{
					// Add countdown warning to transmission list
					AddTransmission(countdownMessage, Configuration.SystemTransmissionColor);

					// Send to other players
					ChatMessage chatMessage = new ChatMessage
					{
						Text = countdownMessage,
						From = GameInfo.MySlot,
						IsSystemMessage = true
					};
					NetworkHandler.SendMessage(chatMessage);
				}
			}

			// Go to game
			if (goStart && okToStart)
			{
				// When the countdown is at or below zero but okToStart is still false, the last
				// branch keeps setting goStart every frame, so the game starts on the first frame
				// after Draw allows it.
				StartGame();
				return Scorched.StartRoundState;
			}

			// Update flashing pipe
			textFlashingPipeAnimCurrentDelay -= gameTime.ElapsedGameTime;
			// The caret toggles visibility every TextFlashingPipeAnimTime; HandleTyping also
			// decrements this delay while typing.
			if (textFlashingPipeAnimCurrentDelay < TimeSpan.Zero)
			{
				textFlashingPipeAnimCurrentDelay = Configuration.TextFlashingPipeAnimTime;
				textFlashingPipeIsShowing = !textFlashingPipeIsShowing;
			}

			// Update planet
			float rotateAmount = .001f;
			// A fixed 0.001 per Update call, not scaled by elapsed time.
			planet.Rotate(Vector3.Up, rotateAmount);
			planet.Update(gameTime);

			// The help fade counts down to zero and is clamped there, so DrawHelp's "> Zero" test
			// ends exactly when the fade finishes.
			if (helpFadeTimeLeft > TimeSpan.Zero)
			{
				helpFadeTimeLeft = helpFadeTimeLeft.Subtract(gameTime.ElapsedGameTime);
				if (helpFadeTimeLeft < TimeSpan.Zero)
					helpFadeTimeLeft = TimeSpan.Zero;
			}

			// Get mouse position
			Point mouseOn = new Point(MouseState.X, MouseState.Y);
			// The mouse position and button state are read once per frame and passed on, so every
			// control sees the same input this frame.
			bool leftButtonDown = MouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;

			// Keys are processed before the mouse, so a keystroke in the same frame as a click
			// outside still lands in the chat before focus is dropped.
			HandleTyping(gameTime);

			return HandleButtons(mouseOn, leftButtonDown, gameTime);
		}

		/// <summary>
		/// Applies at most one key per frame from Typewriter. Typewriter returns null for no key, 8
		/// for backspace, '\n' to send and '\0' to cancel; any other character is appended.
		/// </summary>
		private void HandleTyping(GameTime gameTime)
		{
			if (isTyping)
			{
				char? result = Typewriter.Update();

				if (result != null)
				{
					// Backspace rebuilds the visible text from the full text. It then drops
					// characters from the front until the width, times 0.7, fits the input box
					// minus 8 px, so the end of the text stays visible.
					if (result == 8)
					{
						if (currentTransmission.Length > 0)
						{
							currentTransmission.Remove(currentTransmission.Length - 1, 1);
							currentVisibleTransmission = new StringBuilder();
							currentVisibleTransmission.Append(currentTransmission);
							while (spriteFont.MeasureString(currentVisibleTransmission).X * 0.7 > rectChatInput.Width - 8)
								currentVisibleTransmission.Remove(0, 1);
						}
					}
					else if (result == '\n')
					{
						// Send transmission
						if (currentTransmission.ToString().Trim() != "")
						{
							// Messages are prefixed with the sender's tank name, for example
							// "Tank1: hello".
							string message = string.Format("{0}: {1}",
								Player.Tank.Name,
								currentTransmission.ToString());
							// The message goes into both the in-game HUD log and this lobby log,
							// so it remains visible after the game starts.
							Hud.Hud.AddTransmission(message, Player.Tank.TextColor);
							AddTransmission(message, Player.Tank.TextColor);

							// Send message
							ChatMessage chatMessage = new ChatMessage
							{
								Text = message,
								From = GameInfo.MySlot,
								IsSystemMessage = false
							};
							// Whitespace-only input is not sent, but the input is still cleared
							// below.
							NetworkHandler.SendMessage(chatMessage);
						}

						// Clear transmission
						currentTransmission.Remove(0, currentTransmission.Length);
						// Both builders are cleared in place after Enter, whether or not a message
						// was sent; chat focus stays on.
						currentVisibleTransmission.Remove(0, currentVisibleTransmission.Length);
					}
					else if (result == '\0')
					{
						// Cancel empties the input and drops focus.
						currentTransmission.Remove(0, currentTransmission.Length);
						currentVisibleTransmission.Remove(0, currentVisibleTransmission.Length);
						isTyping = false;
					}
					else
					{
						// Each new character goes to both builders. Only the visible one is
						// trimmed from the front, so the full text is kept for sending.
						currentTransmission.Append((char)result);
						currentVisibleTransmission.Append((char)result);
						while (spriteFont.MeasureString(currentVisibleTransmission).X * 0.7 > rectChatInput.Width - 8)
							currentVisibleTransmission.Remove(0, 1);
					}
				}

				// While typing, the caret delay is decremented here as well as in Update.
				textFlashingPipeAnimCurrentDelay -= gameTime.ElapsedGameTime;
				if (textFlashingPipeAnimCurrentDelay < TimeSpan.Zero)
				{
					textFlashingPipeAnimCurrentDelay = Configuration.TextFlashingPipeAnimTime;
					textFlashingPipeIsShowing = !textFlashingPipeIsShowing;
				}
			}
		}

		/// <summary>
		/// Linear interpolation: Item1 plus the fraction of the span. For example, (10, 40) at 0.5
		/// gives 25. Fractions outside 0..1 extrapolate past the ends.
		/// </summary>
		private double GetValueFromInterval(Tuple<float, float> interval, float intervalValue)
		{
			return interval.Item1 + ((interval.Item2 - interval.Item1) * intervalValue);
		}

		/// <summary>
		/// Inverse of GetValueFromInterval, scaled to the 106 px track. For example, (1, 5) with
		/// value 3 gives 53. Equal ends divide a float by zero, which yields infinity or NaN rather
		/// than an exception.
		/// </summary>
		private float GetSliderXPos(Tuple<float, float> interval, float currentValue)
		{
			return 106 * (currentValue - interval.Item1) / (interval.Item2 - interval.Item1);
		}

		/// <summary>
		/// Safe to call repeatedly: only the first call starts the countdown and sets its length;
		/// later calls do not restart it.
		/// </summary>
		public void StartCountdown()
		{
			if (!countdownStarted)
			{
				countdownStarted = true;
				countdownLeft = Conf.Configuration.LobbyAutostart;
			}
		}

		/// <summary>
		/// Hit-tests the controls in a fixed order and the first rectangle containing the mouse
		/// wins. The help dialog's two controls come first, and only while help is shown or fading.
		/// Each control follows one pattern: a press with nothing active marks it, releasing while
		/// marked runs its click, otherwise it shows hover.
		/// </summary>
		private GameState HandleButtons(Point mouseOn, bool leftButtonDown, GameTime gameTime)
		{
			// Check hover first
			if ((helpFadeTimeLeft > TimeSpan.Zero || IsShowingHelp) && rectShowHelpAtStartupCheckbox.Contains(mouseOn))
			{
				// Help dialog show checkbox
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.ShowHelpAtStartup;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.ShowHelpAtStartup)
				{
					// The release handler for the checkbox toggles the setting and also drops chat
					// focus.
					ShowHelpAtStartupClick();
					isTyping = false;
					// Cleared here as well as at the end, so the click cannot be handled twice.
					currentButtonDown = Buttons.None;
				}
				else
				{
					// Hover is set whenever the pointer is over the checkbox and neither press nor
					// release applies, including while the button is held down.
					currentButtonHover = Buttons.ShowHelpAtStartup;
				}
			}
			else if ((helpFadeTimeLeft > TimeSpan.Zero || IsShowingHelp) && rectButtonHelpDone.Contains(mouseOn))
			{
				// Help dialog done button
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.HelpDone;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.HelpDone)
				{
					// Closing the dialog starts the fade-out.
					HelpDoneClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.HelpDone;
				}

			}
			else if (rectButtonStart.Contains(mouseOn) && GameInfo.IsHost)
			{
				// Start button
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.Start;

				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Start)
				{
					// Start
					if (okToStart)
					{
						// Only the host can reach the start button; for other players this area
						// falls through to later branches. If okToStart is still false, the
						// release does nothing and the trailing else clears the press.
						AudioPlayer.PlaySound(clickSoundEffect);
						currentButtonDown = Buttons.None;
						StartGame();
						// The lobby hands control to the start-round state, which StartGame has
						// already set up.
						return Scorched.StartRoundState;
					}

				}
				else
				{
					currentButtonHover = Buttons.Start;
				}
			}
			else if (rectButtonQuit.Contains(mouseOn))
			{
				// Quit button
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.Quit;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Quit)
				{
					// Quit
					return new Quit();
				}
				else
				{
					// Releasing over Quit returns a new Quit state at once, without resetting the
					// press.
					currentButtonHover = Buttons.Quit;
				}
			}
			else if (rectButtonHelp.Contains(mouseOn))
			{
				// Help button
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.Help;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Help)
				{
					// Help!
					HelpClick();
					// Opening or closing help drops chat focus.
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.Help;
				}
			}
			else if (rectChatInput.Contains(mouseOn))
			{
				// Chat input field
				Mouse.SetCursor(MouseCursor.IBeam);
				// The I-beam cursor is set every frame the pointer is over the chat box.
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.ChatInput;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.ChatInput)
				{
					// Chat
					ChatInputClick();
					// The click gives the chat box focus and restarts the caret.
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.ChatInput;
				}
			}
			else if (rectMusicSwitch.Contains(mouseOn))
			{
				// Music switch
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.MusicSwitch;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.MusicSwitch)
				{
					// Music switch
					MusicSwitchClick();
				}
			}
			else if (rectSimultaneousTurns.Contains(mouseOn))
			{
				// Simultaneous turns
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SimultaneousTurns;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SimultaneousTurns)
				{
					// Simultaneous turns
					SimultaneousTurnsClick();
				}
				else
				{
					// The simultaneous-turns toggle only changes anything for the host;
					// SimultaneousTurnsClick checks that itself.
					currentButtonHover = Buttons.SimultaneousTurns;
				}
			}
			else if (rectTimeOfDayLeft.Contains(mouseOn))
			{
				// Time of day left
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.TimeOfDayLeft;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.TimeOfDayLeft)
				{
					// Time of day left
					TimeOfDayLeftClick();
				}
				else
				{
					// The arrow buttons cycle through their values, and their click methods act
					// only for the host.
					currentButtonHover = Buttons.TimeOfDayLeft;
				}
			}
			else if (rectTimeOfDayRight.Contains(mouseOn))
			{
				// Time of day right
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.TimeOfDayRight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.TimeOfDayRight)
				{
					// Time of day right
					TimeOfDayRightClick();
				}
				else
				{
					currentButtonHover = Buttons.TimeOfDayRight;
				}
			}
			else if (rectTerrainTypeLeft.Contains(mouseOn))
			{
				// Terrain type left
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.TerrainTypeLeft;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.TerrainTypeLeft)
				{
					// Terrain type left
					TerrainTypeLeftClick();
				}
				else
				{
					currentButtonHover = Buttons.TerrainTypeLeft;
				}
			}
			else if (rectTerrainTypeRight.Contains(mouseOn))
			{
				// Terrain type right
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.TerrainTypeRight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.TerrainTypeRight)
				{
					// Terrain type right
					TerrainTypeRightClick();
				}
				else
				{
					currentButtonHover = Buttons.TerrainTypeRight;
				}
			}
			else if (rectSliderHeight.Contains(mouseOn))
			{
				// Slider height
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderHeight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderHeight)
				{
					// Slider height
					SliderHeightClick();
				}
				else if (!leftButtonDown)
				{
					// Slider hover shows only while the button is up, so dragging one knob across
					// another does not highlight the other. The slider's real update happens in
					// the release switch below.
					currentButtonHover = Buttons.SliderHeight;
				}
			}
			else if (rectSliderNoOfHills.Contains(mouseOn))
			{
				// Slider No of hills
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderNoOfHills;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderNoOfHills)
				{
					// Slider No of hills
					SliderNoOfHillsClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderNoOfHills;
				}
			}
			else if (rectSliderPointyness.Contains(mouseOn))
			{
				// Shider pointyness
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderPointyness;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderPointyness)
				{
					// Shider pointyness
					SliderPointynessClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderPointyness;
				}
			}
			else if (rectSliderRounds.Contains(mouseOn))
			{
				// Slider rounds
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderRounds;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderRounds)
				{
					// Slider rounds
					SliderRoundsClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderRounds;
				}
			}
			else if (rectSliderWidth.Contains(mouseOn))
			{
				// Slider width
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderWidth;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderWidth)
				{
					// Slider width
					SliderWidthClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderWidth;
				}
			}
			else if (rectSliderStartingMoney.Contains(mouseOn))
			{
				// Slider starting money
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderStartingMoney;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderStartingMoney)
				{
					// Slider starting money
					SliderStartingMoneyClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderStartingMoney;
				}
			}
			else if (rectSliderAiIq.Contains(mouseOn))
			{
				// Slider Ai IQ
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderAiIq;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderAiIq)
				{
					// Slider Ai IQ
					SliderAiIqClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderAiIq;
				}
			}
			else if (rectSliderAiAggressivness.Contains(mouseOn))
			{
				// Slider Ai aggressivness
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderAiAggressivness;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderAiAggressivness)
				{
					// Slider Ai aggressivness
					SliderAiAggressivnessClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderAiAggressivness;
				}
			}
			else if (rectSliderSteepness.Contains(mouseOn))
			{
				// Slider steepness
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.SliderSteepness;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.SliderSteepness)
				{
					// Slider steepness
					SliderSteepnessClick();
				}
				else if (!leftButtonDown)
				{
					currentButtonHover = Buttons.SliderSteepness;
				}
			}
			else
			{
				// Empty space: clear hover. A press starting here becomes Outside and drops chat
				// focus.
				currentButtonHover = Buttons.None;
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// Set this button as active
					currentButtonDown = Buttons.Outside;
					isTyping = false;
				}
			}

			// Check for mouse dragging
			if (leftButtonDown)
			{
				// While the button is held, hover highlights are cleared and the pressed slider,
				// if any, follows the mouse.
				currentButtonHover = Buttons.None;
				HandleSliders();
			}
			else
			{
				// On release, the slider that was being dragged commits its knob position.
				// Game-info sliders use their own click methods; every terrain slider goes through
				// SliderTerraformerSettingClick, which reads all five terrain knobs at once.
				switch (currentButtonDown)
				{
					case Buttons.SliderRounds:
						SliderRoundsClick();
						break;
					case Buttons.SliderStartingMoney:
						SliderStartingMoneyClick();
						break;
					case Buttons.SliderAiAggressivness:
						SliderAiAggressivnessClick();
						break;
					case Buttons.SliderAiIq:
						SliderAiIqClick();
						break;
					case Buttons.SliderHeight:
						SliderTerraformerSettingClick();
						break;
					case Buttons.SliderNoOfHills:
						SliderTerraformerSettingClick();
						break;
					case Buttons.SliderPointyness:
						SliderTerraformerSettingClick();
						break;
					case Buttons.SliderSteepness:
						SliderTerraformerSettingClick();
						break;
					case Buttons.SliderWidth:
						SliderTerraformerSettingClick();
						break;
				}
				// Set no button as active
				currentButtonDown = Buttons.None;
			}
			// Null keeps the lobby as the current state.
			return null;
		}

		/// <summary>
		/// Drags the pressed knob, on the host only. The knob's X follows the mouse 6 px to the
		/// left and is clamped to the panel's track, +120..+226, an offset of 0..106. For example,
		/// with the right panel at X 896, a mouse at 1000 gives 994, which is offset 98.
		/// </summary>
		private void HandleSliders()
		{
			if (!GameInfo.IsHost)
			{
				return;
			}

			int startRange, endRange;
			// The four game sliders live on the left panel and the terrain sliders on the right,
			// so the clamp range depends on which one is pressed.
			if (currentButtonDown == Buttons.SliderRounds
				|| currentButtonDown == Buttons.SliderStartingMoney
				|| currentButtonDown == Buttons.SliderAiAggressivness
				|| currentButtonDown == Buttons.SliderAiIq)
			{
				startRange = rectBackgroundLeft.X + 120;
				endRange = rectBackgroundLeft.X + 226;
			}
			else
			{
				startRange = rectBackgroundRight.X + 120;
				endRange = rectBackgroundRight.X + 226;
			}
			int mouseOnX = (int)MathHelper.Clamp(
				(float)(MouseState.X - 6),
				(float)startRange,
				(float)endRange);
			switch (currentButtonDown)
			{
				case Buttons.SliderRounds:
					rectSliderRounds.X = mouseOnX;
					// Rounds and money update GameInfo live while dragging, so their text follows
					// the knob. The other sliders move only the knob until release.
					UpdateRounds();
					break;
				case Buttons.SliderStartingMoney:
					rectSliderStartingMoney.X = mouseOnX;
					UpdateStartingMoney();
					break;
				case Buttons.SliderAiAggressivness:
					rectSliderAiAggressivness.X = mouseOnX;
					break;
				case Buttons.SliderAiIq:
					rectSliderAiIq.X = mouseOnX;
					break;
				case Buttons.SliderNoOfHills:
					rectSliderNoOfHills.X = mouseOnX;
					break;
				case Buttons.SliderHeight:
					rectSliderHeight.X = mouseOnX;
					break;
				case Buttons.SliderWidth:
					rectSliderWidth.X = mouseOnX;
					break;
				case Buttons.SliderPointyness:
					rectSliderPointyness.X = mouseOnX;
					break;
				case Buttons.SliderSteepness:
					rectSliderSteepness.X = mouseOnX;
					break;
			}
		}

		/// <summary>
		/// Draws one frame. The shadow-map refresh happens here, and okToStart is set here too. The
		/// terrain preview is rendered to its own target before the back buffer is cleared, then
		/// the planet and all HUD sprites are drawn, with help last so it covers the HUD.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Update the shadowmap if needed
			if (Terraformer.ShouldUpdateShadowMap)
			{
				// This is the only place okToStart becomes true: after a terraform has flagged
				// that the shadow map needs updating.
				ShadowMap.UpdateShadowMap();
				okToStart = true;
			}

			// Update the preview
			CreatePreviewImage();

			// Calculate lightness
			float lightness = 1.0f;
			if (timeLeftFadingIn > TimeSpan.Zero)
			{
				// Fraction of the fade already done. For example, a 1 s fade with 0.25 s left
				// gives lightness 0.75.
				lightness = 1.0f - ((float)timeLeftFadingIn.Ticks / (float)Configuration.FadeInTime.Ticks);
			}

			// Clear the screen
			GraphicsManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

			// Draw the planet
			planet.Lightness = lightness;
			// The planet is dimmed with the same lightness as the HUD.
			planet.Draw();

			// Draw sprites
			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

			// Draw hud
			DrawHudBackground(lightness);
			// Draw order sets stacking: background, radar, buttons, texts, chat and preview, each
			// tinted with the fade lightness.
			DrawRadar(lightness);
			DrawButtons(lightness);
			DrawHudTexts(lightness);
			DrawTransmissions(lightness);
			DrawPreview(lightness);

			// Draw help
			DrawHelp();

			// End drawing sprites
			SpriteBatch.End();
		}

		/// <summary>
		/// Draws the five panel images, tinted by the fade lightness.
		/// </summary>
		private void DrawHudBackground(float lightness)
		{
			SpriteBatch.Draw(
				backgroundTop,
				rectBackgroundTop,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				backgroundLeft,
				rectBackgroundLeft,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				backgroundMiddle,
				rectBackgroundMiddle,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				backgroundRight,
				rectBackgroundRight,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				backgroundBottom,
				rectBackgroundBottom,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch
				.Draw(
				backgroundBottom,
				rectBackgroundBottom,
				ColorUtil.Tint(Color.White, lightness));
		}

		/// <summary>
		/// Draws the radar image. Blinking halves its brightness. Stretching widens it by 8 px and
		/// shortens it by 6 px while keeping its centre, since X moves 4 left and Y moves 3 down.
		/// </summary>
		private void DrawRadar(float lightness)
		{
			float radarLightness = lightness;
			if (isBlinking)
				radarLightness /= 2f;
			Rectangle vectors = rectRadarOffline;
			if (isStretching)
			{
				vectors.X -= 4;
				vectors.Y += 3;
				vectors.Width += 8;
				vectors.Height -= 6;
			}
			SpriteBatch.Draw(
				radarOffline,
				vectors,
				ColorUtil.Tint(Color.White, radarLightness));
		}

		/// <summary>
		/// The start button always draws exactly one of three images (pressed, then hover, then
		/// idle). The other controls draw a pressed or hover image only while that state applies,
		/// and nothing otherwise.
		/// </summary>
		private void DrawButtons(float lightness)
		{
			if (currentButtonDown == Buttons.Start)
			{
				SpriteBatch.Draw(
					buttonStartPressed,
					rectButtonStart,
					ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.Start)
			{
				SpriteBatch.Draw(
					buttonStartHover,
					rectButtonStart,
					ColorUtil.Tint(Color.White, lightness));
			}
			else
			{
				SpriteBatch.Draw(
					buttonStart,
					rectButtonStart,
					ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.Quit)
			{
				SpriteBatch.Draw(
					buttonQuitPressed,
					rectButtonQuit,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.Quit)
			{
				SpriteBatch.Draw(
					buttonQuitHover,
					rectButtonQuit,
					ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.Help)
			{
				SpriteBatch.Draw(
					buttonHelpPressed,
					rectButtonHelp,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.Help)
			{
				SpriteBatch.Draw(buttonHelpHover, rectButtonHelp, ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonHover == Buttons.SimultaneousTurns)
			{
				SpriteBatch.Draw(
					checkboxHover,
					rectSimultaneousTurns,
					ColorUtil.Tint(Color.White, lightness));
			}
			// The check mark is drawn from the setting itself, independent of hover.
			if (GameInfo.SimultaneousTurns)
			{
				SpriteBatch.Draw(
					checkboxChecked,
					rectSimultaneousTurnsChecked,
					ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.TerrainTypeLeft)
			{
				SpriteBatch.Draw(
					buttonLeftPressed,
					rectTerrainTypeLeft,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.TerrainTypeLeft)
			{
				SpriteBatch.Draw(
					buttonLeftHover,
					rectTerrainTypeLeft,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.TerrainTypeRight)
			{
				SpriteBatch.Draw(
					buttonRightPressed,
					rectTerrainTypeRight,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.TerrainTypeRight)
			{
				SpriteBatch.Draw(
					buttonRightHover,
					rectTerrainTypeRight,
					ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.TimeOfDayLeft)
			{
				SpriteBatch.Draw(
					buttonLeftPressed,
					rectTimeOfDayLeft,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.TimeOfDayLeft)
			{
				SpriteBatch.Draw(
					buttonLeftHover,
					rectTimeOfDayLeft,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.TimeOfDayRight)
			{
				SpriteBatch.Draw(
					buttonRightPressed,
					rectTimeOfDayRight,
					ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonHover == Buttons.TimeOfDayRight)
			{
				SpriteBatch.Draw(
					buttonRightHover,
					rectTimeOfDayRight,
					ColorUtil.Tint(Color.White, lightness));
			}

			// The muted icon appears only while music is off.
			if (!Configuration.MusicOn)
			{
				SpriteBatch.Draw(
					musicMuted,
					rectMusicSwitch,
					ColorUtil.Tint(Color.White, lightness));
			}

			// Sliders
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderAiAggressivness ? sliderPressed
				: currentButtonHover == Buttons.SliderAiAggressivness ? sliderHover : slider,
				rectSliderAiAggressivness,
				ColorUtil.Tint(Color.White, lightness));
			// Each knob uses its pressed image first, then hover, then the idle image.
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderAiIq ? sliderPressed
				: currentButtonHover == Buttons.SliderAiIq ? sliderHover : slider,
				rectSliderAiIq,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderAiAggressivness ? sliderPressed
				: currentButtonHover == Buttons.SliderAiAggressivness ? sliderHover : slider,
				rectSliderAiAggressivness,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderHeight ? sliderPressed
				: currentButtonHover == Buttons.SliderHeight ? sliderHover : slider,
				rectSliderHeight,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderNoOfHills ? sliderPressed
				: currentButtonHover == Buttons.SliderNoOfHills ? sliderHover : slider,
				rectSliderNoOfHills,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderPointyness ? sliderPressed
				: currentButtonHover == Buttons.SliderPointyness ? sliderHover : slider,
				rectSliderPointyness,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderRounds ? sliderPressed
				: currentButtonHover == Buttons.SliderRounds ? sliderHover : slider,
				rectSliderRounds,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderStartingMoney ? sliderPressed
				: currentButtonHover == Buttons.SliderStartingMoney ? sliderHover : slider,
				rectSliderStartingMoney,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderSteepness ? sliderPressed
				: currentButtonHover == Buttons.SliderSteepness ? sliderHover : slider,
				rectSliderSteepness,
				ColorUtil.Tint(Color.White, lightness));
			SpriteBatch.Draw(
				currentButtonDown == Buttons.SliderWidth ? sliderPressed
				: currentButtonHover == Buttons.SliderWidth ? sliderHover : slider,
				rectSliderWidth,
				ColorUtil.Tint(Color.White, lightness));
		}

		/// <summary>
		/// Draws the setting values, player names and host label. Shadowed texts are drawn twice:
		/// once in black 1 px down and right, then again in white on top.
		/// </summary>
		private void DrawHudTexts(float lightness)
		{
			// Draw game info
			SpriteBatch.DrawString(
				spriteFontSmall,
				String.Format("{0}", GameInfo.TotalRounds),
				vectNoOfRoundsText + new Vector2(1, 1),
				ColorUtil.Tint(Color.Black, lightness));
			SpriteBatch.DrawString(
				spriteFontSmall,
				String.Format("{0}", GameInfo.TotalRounds),
				vectNoOfRoundsText,
				ColorUtil.Tint(Color.White, lightness));

			SpriteBatch.DrawString(
				spriteFontSmall,
				String.Format("$ {0}", GameInfo.StartingMoney),
				vectStartingMoneyText + new Vector2(1, 1),
				ColorUtil.Tint(Color.Black, lightness));
			SpriteBatch.DrawString(
				spriteFontSmall,
				String.Format("$ {0}", GameInfo.StartingMoney),
				vectStartingMoneyText,
				ColorUtil.Tint(Color.White, lightness));

			// These anchors are recomputed whenever the text changes, so the label stays centred
			// between its arrows.
			SpriteBatch.DrawString(
				spriteFontSmall,
				String.Format("{0}", GameInfo.TimeOfDay),
				vectTimeOfDayText,
				ColorUtil.Tint(Color.White, lightness));

			SpriteBatch.DrawString(
				spriteFontSmall,
				GameInfo.TerraformerSettings.TerrainTypeName,
				vectTerrainTypeText,
				ColorUtil.Tint(Color.White, lightness));

			// Player names
			for (int i = 0; i < TankList.Tanks.Count; i++)
			{
				// Names are drawn at 0.75 scale in each tank's own text colour, one per row.
				SpriteBatch.DrawString(
					spriteFont,
					TankList.Tanks[i].Name,
					new Vector2(
						rectScoreName[i].X,
						rectScoreName[i].Y),
					TankList.Tanks[i].TextColor,
					0,
					new Vector2(1, 1),
					0.75f,
					SpriteEffects.None,
					1);
			}

			Color hostColor = ColorUtil.Tint(Color.White, lightness);
			SpriteFont hostFont = spriteFontSmall;
			if (GameInfo.IsHost)
			{
				// The host sees a larger pulsing label. The factor is 1 at progress 0 and 1, and
				// 0.5 at 0.5. For example, progress 0.25 gives 0.75, so a full white channel
				// becomes (byte)191.25 = 191.
				float toneFactor = hostInfoColorFlashProgress <= 0.5f ?
					1 - hostInfoColorFlashProgress : hostInfoColorFlashProgress;
				float r = hostColor.R * toneFactor;
				float g = hostColor.G * toneFactor;
				float b = hostColor.B * toneFactor;
				hostColor = new Color((byte)r, (byte)g, (byte)b);
				hostFont = spriteFont;
			}
			// Offline mode takes priority, then the host's own label. Otherwise the tank infos are
			// searched for the host's name; if none is flagged, the label stays empty.
			string hostInfo = "";
			if (GameInfo.IsOfflineMode)
				hostInfo = "OFFLINE MODE";
			else if (GameInfo.IsHost)
				hostInfo = "* YOU ARE THE HOST *";
			else
			{
				for(int i = 0; i < GameInfo.TankInfos.Length; i++)
				{
					if (GameInfo.TankInfos[i] != null && GameInfo.TankInfos[i].IsHost)
					{
						hostInfo = string.Format("{0} is the host", GameInfo.TankInfos[i].Name);
						break;
					}
				}
			}
			// Centred on the top panel, 50 px below its top.
			Vector2 vectHostInfo = new Vector2(
				rectBackgroundTop.Center.X - (int)(hostFont.MeasureString(hostInfo).X / 2),
				rectBackgroundTop.Y + 50);
			SpriteBatch.DrawString(
				hostFont,
				hostInfo,
				vectHostInfo + new Vector2(1, 1),
				Color.Black);
			SpriteBatch.DrawString(
				hostFont,
				hostInfo,
				vectHostInfo,
				hostColor);
		}

		/// <summary>
		/// Draws the help dialog while it is open or still fading out. The alpha ramps up while
		/// opening and down while closing, using the time left on the fade.
		/// </summary>
		private void DrawHelp()
		{
			if (helpFadeTimeLeft > TimeSpan.Zero || IsShowingHelp)
			{
				float alpha = 1.0f;
				if (helpFadeTimeLeft > TimeSpan.Zero)
				{
					if (IsShowingHelp)
					{
						// Opening: for example, a 0.5 s fade with 0.125 s left gives alpha 1 -
						// 0.25 = 0.75.
						alpha = 1f - (float)(helpFadeTimeLeft.TotalSeconds / Configuration.HelpFadeInTime.TotalSeconds);
					}
					else
					{
						// Closing: the alpha falls with the time left, so the dialog vanishes as
						// the counter reaches zero.
						alpha = (float)(helpFadeTimeLeft.TotalSeconds / Configuration.HelpFadeInTime.TotalSeconds);
					}
				}
				Color color = new Color(new Vector4(1, 1, 1, alpha));

				// Draw help dialog
				SpriteBatch.Draw(helpBackground, rectHelpBackground, color);
				SpriteBatch.Draw(showHelpAtStartup, rectShowHelpAtStartup, color);
				if (currentButtonDown == Buttons.HelpDone)
				{
					SpriteBatch.Draw(buttonHelpDonePressed, rectButtonHelpDone, color);
				}
				else if (currentButtonHover == Buttons.HelpDone)
				{
					SpriteBatch.Draw(buttonHelpDoneHover, rectButtonHelpDone, color);
				}
				else
				{
					SpriteBatch.Draw(buttonHelpDone, rectButtonHelpDone, color);
				}
				if (currentButtonHover == Buttons.ShowHelpAtStartup)
				{
					SpriteBatch.Draw(checkboxHover, rectShowHelpAtStartupCheckbox, color);
				}
				// The check mark follows the configuration value.
				if (Configuration.ShowHelpAtStartup)
				{
					SpriteBatch.Draw(checkboxChecked, rectShowHelpAtStartupCheckbox, color);
				}
			}
		}

		/// <summary>
		/// Places the camera at the starting yaw before the first Update.
		/// </summary>
		private void SetupCamera()
		{
			Cam.Camera.SetYawPitchRollDistance(cameraYaw, cameraPitch, 0, cameraDistance);
		}

		/// <summary>
		/// Renders floor, sky and terrain from the current camera into the preview target, with
		/// depth testing on. It then switches back to the back buffer, which is why Draw calls this
		/// before clearing and drawing to the screen.
		/// </summary>
		private void CreatePreviewImage()
		{
			// Set rendertarget
			GraphicsManager.GraphicsDevice.SetRenderTarget(renderTargetPreview);

			GraphicsManager.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = true };

			// Draw floor, sky and terrain with the new transformation
			Floor.Draw(1);
			SkyDome.Draw();
			Terrain.Draw(1);

			// Reset rendertarget
			GraphicsManager.GraphicsDevice.SetRenderTarget(null);
		}

		/// <summary>
		/// Word-wraps a message into chat-log rows. A word is added to the current row while the
		/// row's width times 0.7 stays under the log width minus 12 px; otherwise the row is
		/// flushed and the word starts a new one. The remainder is always added at the end, so an
		/// empty message adds one empty row.
		/// </summary>
		public void AddTransmission(string transmission, Color color)
		{
			// Split transmission into words
			string[] words = transmission.Split(new[] { " " }, StringSplitOptions.None);

			// Create lines
			StringBuilder line = new StringBuilder();
			foreach (string word in words)
			{
				// Splitting on single spaces keeps empty words for repeated spaces, so those
				// spaces survive in the rows.
				string lineWithWord = line.Length > 0 ? line + " " + word : word;

				// Check length on one line
				if (spriteFont.MeasureString(lineWithWord).X * 0.7 < rectChatLog.Width - 12)
				{
					// Add word
					line.Append(line.Length > 0 ? " " + word : word);
				}
				else
				{
					// An empty row is not flushed, so a single long word at the start does not
					// produce a blank row.
					if (line.Length > 0)
					{
						// New line
						transmissions.Add(new TransmissionItem
						{
							Text = line.ToString(),
							Color = color
						});
						line.Remove(0, line.Length);
					}

					// Append word
					line.Append(word);

					// A word wider than a row is cut into pieces character by character. Each
					// piece grows until it reaches the width limit; then it becomes a row and the
					// rest continues.
					while (spriteFont.MeasureString(line).X * 0.7 > rectChatLog.Width - 12)
					{
						StringBuilder shortLine = new StringBuilder();
						while (line.Length > 0 && spriteFont.MeasureString(shortLine).X * 0.7 < (rectChatLog.Width - 12))
						{
							// Move characters to the short line
							shortLine.Append(line[0]);
							line.Remove(0, 1);
						}
						// Cut line
						transmissions.Add(new TransmissionItem
						{
							Text = shortLine.ToString(),
							Color = color
						});
					}
				}
			}

			// Cut line
			transmissions.Add(new TransmissionItem
			{
				Text = line.ToString(),
				Color = color
			});
		}

		/// <summary>
		/// Draws the chat log newest-first from the bottom up, 14 px per row, until the top is
		/// reached or the rows run out. With a 120 px log the rows sit at y 106, 92 and so on down
		/// to 8, which is eight rows.
		/// </summary>
		private void DrawTransmissions(float lightness)
		{
			// Draw transmissions
			if (transmissions.Count > 0)
			{
				int lineSpace = 14;
				int start = transmissions.Count - 1;
				int yPos = rectChatLog.Height - lineSpace;

				// Write lines from bottom to top
				while (yPos > 0 && start >= 0)
				{
					SpriteBatch.DrawString(
						spriteFont,
						transmissions[start].Text,
						new Vector2(
							rectChatLog.X + 4,
							rectChatLog.Y + yPos),
						ColorUtil.Tint(transmissions[start].Color, lightness),
						0,
						new Vector2(1, 1),
						0.75f,
						SpriteEffects.None,
						1);

					start--;
					yPos -= lineSpace;
				}
			}

			// Draw current input
			if (currentTransmission.Length > 0)
			{
				// The input box shows only the visible tail, at the same 0.75 scale as the log.
				SpriteBatch.DrawString(
					spriteFont,
					currentVisibleTransmission,
					new Vector2(
						rectChatInput.X + 4,
						rectChatInput.Y),
					ColorUtil.Tint(Color.White, lightness),
					0,
					new Vector2(0, 0),
					0.75f,
					SpriteEffects.None,
					1);
			}

			// Draw flashing
			if (isTyping && textFlashingPipeIsShowing)
			{
				// The caret sits just after the visible text, using the same 0.7 width factor as
				// the trimming, plus 3 px.
				Vector2 vectPipe = new Vector2(rectChatInput.X +
					spriteFont.MeasureString(currentVisibleTransmission).X * 0.7f + 3,
					rectChatInput.Y);
				SpriteBatch.Draw(
					textFlashingPipe,
					vectPipe,
					ColorUtil.Tint(Color.White, lightness));
			}
		}

		/// <summary>
		/// The render target is drawn as a texture into the preview frame, dimmed with the rest of
		/// the HUD.
		/// </summary>
		private void DrawPreview(float lightness)
		{
			SpriteBatch.Draw((Texture2D)renderTargetPreview, rectPreview, ColorUtil.Tint(Color.White, lightness));
		}

		/// <summary>
		/// Moves from lobby to play. Every player sets its own tank money and HUD inventory, then
		/// sets up the start-round state and makes it current. The host also saves the settings,
		/// spawns each tank and broadcasts its position, broadcasts the game info with the
		/// StartRound state, and rebuilds the AI list.
		/// </summary>
		public void StartGame()
		{
			// Setup your tank
			Player.Tank.Money = GameInfo.StartingMoney;
			Hud.Hud.CalculateVisibleInventory();

			// Setup state
			StartRoundState.Setup();

			// Set game state
			GameInfo.CurrentState = StartRoundState;

			// Setup spawnpoints
			if (GameInfo.IsHost)
			{
				// Save terraformer setting and gameinfo to config file
				GameInfo.SaveToConfigurationFile();

				// Setup tanks
				foreach (Tank tank in TankList.Tanks)
				{
					// Each tank is set up at its own spawn position; the resulting position is
					// what gets broadcast.
					Vector3 tankSpawnPosition = tank.GetSpawnPosition();
					tank.Setup(tankSpawnPosition);

					// Send update to others
					TankPositionChanged tankPositionChangedMessage = new TankPositionChanged
					{
						TankId = (short)tank.Id,
						X = tank.Position.X,
						Y = tank.Position.Y,
						Z = tank.Position.Z
					};
					NetworkHandler.SendMessage(tankPositionChangedMessage);
				}

				// Send game setup
				GameInfoChanged gameInfoChanged = new GameInfoChanged
				{
					AiAmountDefensive = GameInfo.AiAmountDefensive,
					AiAmountStupid = GameInfo.AiAmountStupid,
					CurrentGameState = GameInfoChanged.GameStates.StartRound,
					CurrentRound = (short)GameInfo.CurrentRound,
					SimultaneousTurns = GameInfo.SimultaneousTurns,
					StartingMoney = GameInfo.StartingMoney,
					TimeOfDay = (short)GameInfo.TimeOfDay,
					TotalRounds = (short)GameInfo.TotalRounds
				};
				// Sent after the tank positions, carrying the current round and the StartRound
				// state.
				NetworkHandler.SendMessage(gameInfoChanged);
				
				// Create AIs
				Actors.Ai.AiList.Clear();
				// AiList is cleared first, so only slots flagged as AI get a new AI. Slot i is
				// paired with TankList.Tanks[i].
				for (int i = 0; i < GameInfo.TankInfos.Length; i++)
				{
					if (GameInfo.TankInfos[i] != null && GameInfo.TankInfos[i].IsAi)
					{
						Actors.Ai.AiList.SpawnAi(
							i,
							TankList.Tanks[i],
							GameInfo.AiAmountStupid,
							GameInfo.AiAmountDefensive);
					}
				}
			}
		}
		#endregion

		#region Buttons
		/// <summary>
		/// Gives the chat box focus and shows the caret at once, with a fresh blink delay.
		/// </summary>
		private void ChatInputClick()
		{
			isTyping = true;
			textFlashingPipeAnimCurrentDelay = Configuration.TextFlashingPipeAnimTime;
			textFlashingPipeIsShowing = true;
		}

		/// <summary>
		/// Toggles the music setting, then starts or stops the music to match.
		/// </summary>
		private void MusicSwitchClick()
		{
			Configuration.MusicOn = !Configuration.MusicOn;
			AudioPlayer.PlaySound(clickSoundEffect);
			if (Configuration.MusicOn)
			{
				AudioPlayer.StartMusic();
			}
			else
			{
				AudioPlayer.StopMusic(false);
			}
			AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Host only: flips simultaneous turns and broadcasts the game info with the Lobby state.
		/// </summary>
		private void SimultaneousTurnsClick()
		{
			if (GameInfo.IsHost)
			{
				GameInfo.SimultaneousTurns = !GameInfo.SimultaneousTurns;
				AudioPlayer.PlaySound(clickSoundEffect);
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		/// <summary>
		/// Host only: steps the time of day back, wrapping from Dawn to Night. It then re-centres
		/// the label, refreshes weather, sky and shadow map, and broadcasts.
		/// </summary>
		private void TimeOfDayLeftClick()
		{
			if (GameInfo.IsHost)
			{
				GameInfo.TimeOfDay--;
				if (GameInfo.TimeOfDay < Weather.TimesOfDay.Dawn)
					GameInfo.TimeOfDay = Weather.TimesOfDay.Night;
				vectTimeOfDayText = new Vector2(
					rectBackgroundLeft.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TimeOfDay.ToString()).X / 2),
					rectBackgroundLeft.Y + 132);
				Weather.Setup(GameInfo.TimeOfDay);
				SkyDome.TimeOfDay = GameInfo.TimeOfDay;
				AudioPlayer.PlaySound(clickSoundEffect);
				ShadowMap.UpdateShadowMap();
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		/// <summary>
		/// Host only: steps forward, wrapping from Night to Dawn, with the same refreshes as the
		/// left arrow.
		/// </summary>
		private void TimeOfDayRightClick()
		{
			if (GameInfo.IsHost)
			{
				GameInfo.TimeOfDay++;
				if (GameInfo.TimeOfDay > Weather.TimesOfDay.Night)
					GameInfo.TimeOfDay = Weather.TimesOfDay.Dawn;
				vectTimeOfDayText = new Vector2(
					rectBackgroundLeft.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TimeOfDay.ToString()).X / 2),
					rectBackgroundLeft.Y + 132);
				Weather.Setup(GameInfo.TimeOfDay);
				SkyDome.TimeOfDay = GameInfo.TimeOfDay;
				AudioPlayer.PlaySound(clickSoundEffect);
				ShadowMap.UpdateShadowMap();
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		/// <summary>
		/// Host only: steps to the previous preset, wrapping from 0 to the last, and leaves custom
		/// mode. TerrainTypeChanged moves the knobs and rebuilds the terrain, then the settings are
		/// broadcast.
		/// </summary>
		private void TerrainTypeLeftClick()
		{
			if (GameInfo.IsHost)
			{
				selectedTerrainType--;
				customTerrainType = false;
				if (selectedTerrainType < 0)
					selectedTerrainType = terrainTypes.Length - 1;
				TerrainTypeChanged();
				AudioPlayer.PlaySound(clickSoundEffect);
				if (GameInfo.IsHost)
				{
					NetworkHandler.SendTerraformerSettingsChanged();
				}
			}
		}

		/// <summary>
		/// Host only: steps to the next preset, wrapping from the last to 0, with the same
		/// follow-up as the left arrow.
		/// </summary>
		private void TerrainTypeRightClick()
		{
			if (GameInfo.IsHost)
			{
				selectedTerrainType++;
				customTerrainType = false;
				if (selectedTerrainType > terrainTypes.Length - 1)
					selectedTerrainType = 0;
				TerrainTypeChanged();
				AudioPlayer.PlaySound(clickSoundEffect);
				if (GameInfo.IsHost)
				{
					NetworkHandler.SendTerraformerSettingsChanged();
				}
			}
		}

		private void SliderHeightClick()
		{
		}

		private void SliderNoOfHillsClick()
		{
		}

		private void SliderPointynessClick()
		{
		}

		private void SliderWidthClick()
		{
		}

		private void SliderSteepnessClick()
		{
		}

		/// <summary>
		/// Converts the knob to a round count, then snaps the knob to that count's exact position.
		/// For example, a knob at offset 40 (fraction 0.377) falls in band 1, which gives 2 rounds,
		/// and the knob snaps to 26.
		/// </summary>
		private void SliderRoundsClick()
		{
			if (GameInfo.IsHost)
			{
				UpdateRounds();
				SetGameInfoSliders(GameInfo);
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		/// <summary>
		/// Money is read from the knob position without snapping the knob.
		/// </summary>
		private void SliderStartingMoneyClick()
		{
			if (GameInfo.IsHost)
			{
				UpdateStartingMoney();
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		private void SliderAiIqClick()
		{
			if (GameInfo.IsHost)
			{
				// Fraction of the 106 px track. The stored amount is its inverse, so the right end
				// gives AiAmountStupid 0. 1l is a long literal, and long minus float yields a
				// float.
				float percentageValue = (rectSliderAiIq.X - (rectBackgroundLeft.X + 120)) / 106f;
				GameInfo.AiAmountStupid = 1l - percentageValue;
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		private void SliderAiAggressivnessClick()
		{
			if (GameInfo.IsHost)
			{
				// Same inversion for the aggressiveness knob into AiAmountDefensive.
				float percentageValue = (rectSliderAiAggressivness.X - (rectBackgroundLeft.X + 120)) / 106f;
				GameInfo.AiAmountDefensive = 1l - percentageValue;
				NetworkHandler.SendGameInfo(GameInfoChanged.GameStates.Lobby, -1);
			}
		}

		/// <summary>
		/// Host only: reads all terrain knobs into settings, rebuilds the terrain, and switches to
		/// custom mode. It clears okToStart until Draw sees the new shadow-map flag, then
		/// broadcasts. Custom matches no preset case in TerrainTypeChanged, so the knobs stay where
		/// dragged.
		/// </summary>
		private void SliderTerraformerSettingClick()
		{
			if (GameInfo.IsHost)
			{
				UpdateTerraformerSettings();

				// Update map
				Terraformer.Terraform();

				customTerrainType = true;
				okToStart = false;
				TerrainTypeChanged();
				NetworkHandler.SendTerraformerSettingsChanged();
			}
		}

		/// <summary>
		/// Toggles the dialog and restarts the fade in either direction; the click sound plays only
		/// when opening.
		/// </summary>
		private void HelpClick()
		{
			if (!IsShowingHelp)
			{
				IsShowingHelp = true;
				helpFadeTimeLeft = Configuration.HelpFadeInTime;
				AudioPlayer.PlaySound(clickSoundEffect);
			}
			else
			{
				IsShowingHelp = false;
				helpFadeTimeLeft = Configuration.HelpFadeInTime;
			}
		}

		/// <summary>
		/// The change applies to the configuration immediately.
		/// </summary>
		private void ShowHelpAtStartupClick()
		{
			Configuration.ShowHelpAtStartup = !Configuration.ShowHelpAtStartup;
			AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Starts the fade-out, whose alpha DrawHelp derives from helpFadeTimeLeft.
		/// </summary>
		private void HelpDoneClick()
		{
			IsShowingHelp = false;
			helpFadeTimeLeft = Configuration.HelpFadeInTime;
			AudioPlayer.PlaySound(clickSoundEffect);
		}

		private bool QuitClick()
		{
			return true;
		}

		/// <summary>
		/// Splits the track into five equal bands: fraction 0–0.2 gives 1 round, up to 0.8 and
		/// above gives 5. The loop stops at band 4, so any fraction at or past 0.8, including 1,
		/// gives 5.
		/// </summary>
		private void UpdateRounds()
		{
			float percentageValue = (rectSliderRounds.X - (rectBackgroundLeft.X + 120)) / 106f;
			float round = 0;
			for (; round < 4; round++)
			{
				if (percentageValue >= round / 5f && percentageValue < (round + 1) / 5f)
					break;
			}
			GameInfo.TotalRounds = (int)round + 1;
		}

		/// <summary>
		/// Linear over 10000..50000 and truncated. Offset 53 gives 30000 and offset 106 gives
		/// 50000.
		/// </summary>
		private void UpdateStartingMoney()
		{
			float percentageValue = (rectSliderStartingMoney.X - (rectBackgroundLeft.X + 120)) / 106f;
			GameInfo.StartingMoney = (int)(10000 + 40000 * percentageValue);
		}

		/// <summary>
		/// Turns all five terrain knob positions into terraformer settings. Width drives both
		/// radii, the height ranges scale with those radii, and the hill count is reduced as width
		/// grows. The random seed is redrawn, so every call produces a new layout even with
		/// unchanged knobs.
		/// </summary>
		private void UpdateTerraformerSettings()
		{
			// Update settings
			float percentageValueWidth = (rectSliderWidth.X - (rectBackgroundRight.X + 120)) / 106f;
			float percentageValueHeight = (rectSliderHeight.X - (rectBackgroundRight.X + 120)) / 106f;
			float percentageValueNoOfHills = (rectSliderNoOfHills.X - (rectBackgroundRight.X + 120)) / 106f;
			float percentageValuePointyness = (rectSliderPointyness.X - (rectBackgroundRight.X + 120)) / 106f;
			float percentageValueSteepness = (rectSliderSteepness.X - (rectBackgroundRight.X + 120)) / 106f;

			// One knob fraction sets both the maximum and the minimum radius, each from its own
			// interval.
			GameInfo.TerraformerSettings.MaxRadius = (int)GetValueFromInterval(Conf.Configuration.TerraformerMaxWidthInterval, percentageValueWidth);
			GameInfo.TerraformerSettings.MinRadius = (int)GetValueFromInterval(Conf.Configuration.TerraformerMinWidthInterval, percentageValueWidth);
			// The height ranges depend on the radii just set, so a wider terrain allows taller
			// hills. The two lines must stay after the radius lines.
			Tuple<float, float> heightIntervalMax = new Tuple<float, float>(
				10,
				GameInfo.TerraformerSettings.MaxRadius / 1.5f);
			Tuple<float, float> heightIntervalMin = new Tuple<float, float>(
				5,
				GameInfo.TerraformerSettings.MinRadius / 1.5f);
			GameInfo.TerraformerSettings.MaxHeight = (int)GetValueFromInterval(heightIntervalMax, percentageValueHeight);
			GameInfo.TerraformerSettings.MinHeight = (int)GetValueFromInterval(heightIntervalMin, percentageValueHeight);
			int noOfHills = (int)GetValueFromInterval(Conf.Configuration.TerraformerNoOfHillsInterval, percentageValueNoOfHills);
			// Fewer hills on wide terrain. For example, 40 hills at width fraction 1 become 40 *
			// 0.25 = 10; at width 0 they stay 40.
			GameInfo.TerraformerSettings.NumberOfHills = (int)((noOfHills) * (1 - ((percentageValueWidth * 3) / 4)));
			GameInfo.TerraformerSettings.MaxPointyness = GetValueFromInterval(Conf.Configuration.TerraformerMaxPointynessInterval, percentageValuePointyness);
			GameInfo.TerraformerSettings.MinPointyness = GetValueFromInterval(Conf.Configuration.TerraformerMinPointynessInterval, percentageValuePointyness);
			GameInfo.TerraformerSettings.MaxSteepness = GetValueFromInterval(Conf.Configuration.TerraformerMaxSteepnessInterval, percentageValueSteepness);
			GameInfo.TerraformerSettings.MinSteepness = GetValueFromInterval(Conf.Configuration.TerraformerMinSteepnessInterval, percentageValueSteepness);
			// Reseeds from the settings' own generator, so the new seed depends on how many times
			// it has been drawn before.
			GameInfo.TerraformerSettings.SeedRandom(GameInfo.TerraformerSettings.Random.Next());
		}

		/// <summary>
		/// Sets the terrain label (a preset name, or "Custom"), re-centres it and moves the five
		/// knobs to that preset. "Random" draws each knob from the terrain generator. The knobs are
		/// then read back into settings and the terrain rebuilt, so the preset and the settings
		/// always match.
		/// </summary>
		private void TerrainTypeChanged()
		{
			GameInfo.TerraformerSettings.TerrainTypeName = customTerrainType ? "Custom" : terrainTypes[selectedTerrainType];
			vectTerrainTypeText = new Vector2(
				rectBackgroundRight.X + 179 - (int)(spriteFontSmall.MeasureString(GameInfo.TerraformerSettings.TerrainTypeName).X / 2),
				rectBackgroundRight.Y + 46);

			switch (GameInfo.TerraformerSettings.TerrainTypeName)
			{
				case "Random":
					// Each random knob lands somewhere from 0 up to 106 px along its track.
					rectSliderNoOfHills.X = (int)(rectBackgroundRight.X + 120 + 106 * GameInfo.TerraformerSettings.Random.NextDouble());
					rectSliderWidth.X = (int)(rectBackgroundRight.X + 120 + 106 * GameInfo.TerraformerSettings.Random.NextDouble());
					rectSliderHeight.X = (int)(rectBackgroundRight.X + 120 + 106 * GameInfo.TerraformerSettings.Random.NextDouble());
					rectSliderPointyness.X = (int)(rectBackgroundRight.X + 120 + 106 * GameInfo.TerraformerSettings.Random.NextDouble());
					rectSliderSteepness.X = (int)(rectBackgroundRight.X + 120 + 106 * GameInfo.TerraformerSettings.Random.NextDouble());
					break;
				// Each preset sets fixed offsets between 0 and 106 on the five tracks. Flatlands,
				// for example, puts hills at the left end and width at the right end.
				case "Flatlands":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 00;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 106;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 26;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 106;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 00;
					break;
				case "Gorge":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 84;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 106;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 106;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 84;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 106;
					break;
				case "Cliff":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 79;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 53;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 106;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 106;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 34;
					break;
				case "Mesa":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 00;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 106;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 63;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 00;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 21;
					break;
				case "Valley":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 31;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 53;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 106;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 106;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 21;
					break;
				case "Summit":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 00;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 106;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 106;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 106;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 106;
					break;
				case "Buttes":
					rectSliderNoOfHills.X = rectBackgroundRight.X + 120 + 63;
					rectSliderWidth.X = rectBackgroundRight.X + 120 + 21;
					rectSliderHeight.X = rectBackgroundRight.X + 120 + 63;
					rectSliderPointyness.X = rectBackgroundRight.X + 120 + 00;
					rectSliderSteepness.X = rectBackgroundRight.X + 120 + 53;
					break;
			}
			// Custom matches no case above, so its knobs keep their dragged positions before the
			// settings are recomputed.
			UpdateTerraformerSettings();

			// Update map
			Terraformer.Terraform();
		}
		#endregion
	}
	#endregion
}
