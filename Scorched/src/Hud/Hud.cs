/*
 * A static heads-up display draws and drives the control panel along the bottom of the screen:
 * power, angle and rotate controls, the inventory list, the per-tank score rows with aim buttons,
 * the chat log and input, floating cash-award and info texts, and a help overlay. Setup must run
 * first, because the layout rectangles are computed from loaded texture sizes. Update is called
 * each frame. It advances timers and, only while the window is focused, handles mouse buttons,
 * slider drags and typing. It returns true once the Quit button is released over itself. Draw
 * paints everything inside one SpriteBatch Begin/End pair. Player must be set, and
 * CalculateVisibleInventory must have filled the visible rows, before HandleButtons or
 * DrawInventory read them.
 */
using System;
using System.Collections.Generic;
using Scorched.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Scorched.Cam;
using Scorched.Shots;
using Scorched.Shots.Common;
using Scorched.Shields.Common;
using Scorched.Utils;
using Scorched.Conf;
using Scorched.Network;
using ScorchedNetworkMessages;
using Microsoft.Xna.Framework.Media;
using Scorched.Audio;
using Scorched.World;
using System.Text;

namespace Scorched.Hud
{
	/// <summary>
	/// All state is static, so there is exactly one HUD, shared by every caller.
	/// </summary>
	public static class Hud
	{
		/// <summary>
		/// spriteFont is drawn at 0.7–0.75 scale for names, chat and inventory; the small font is
		/// for bar values, the big one for cash awards and the huge one for the centred info text.
		/// </summary>
		private static SpriteFont spriteFont;
		private static SpriteFont spriteFontSmall;
		private static SpriteFont spriteFontBig;
		private static SpriteFont spriteFontHuge;

		/// <summary>
		/// Built in LoadContent from rectBackground; Draw renders it after SpriteBatch.End, and
		/// only in the in-game state.
		/// </summary>
		private static Radar radar;
		/// <summary>
		/// Set before Update or Draw runs; Update, DrawName and DrawButtons dereference Player.Tank
		/// without a null check.
		/// </summary>
		public static Player Player;

		#region Buttons
		/// <summary>
		/// Inventory0–6 and Aim0–8 must stay contiguous and in order, because DrawButtons finds the
		/// aim button for tank i as Aim0 + i. Outside marks a press that began over no control.
		/// </summary>
		enum Buttons
		{
			None,
			Outside,
			Quit,
			Fire,
			WeaponsUp,
			WeaponsDown,
			AngleLeft,
			AngleRight,
			Angle,
			PowerLeft,
			PowerRight,
			PowerBar,
			RotateLeft,
			RotateRight,
			Rotate,
			Help,
			ChatInput,
			MusicSwitch,
			Inventory0,
			Inventory1,
			Inventory2,
			Inventory3,
			Inventory4,
			Inventory5,
			Inventory6,
			Aim0,
			Aim1,
			Aim2,
			Aim3,
			Aim4,
			Aim5,
			Aim6,
			Aim7,
			Aim8,
			ShowHelpAtStartup,
			HelpDone
		}
		/// <summary>
		/// A control's action fires only when the button is released while this still names that
		/// control; it is set on press only when it is None, and it is reset at the end of
		/// HandleButtons on any release.
		/// </summary>
		private static Buttons currentButtonDown = Buttons.None;
		private static Buttons currentButtonHover = Buttons.None;
		#endregion

		/// <summary>
		/// True while the chat input has keyboard focus; most button releases, and any press
		/// outside every control, set it back to false.
		/// </summary>
		private static bool isTyping;
		/// <summary>
		/// Drag modes for the three sliders; HandleSliders tests them in the order power, angle,
		/// rotate, and all three are cleared whenever the left button is up.
		/// </summary>
		private static bool isAdjustingPower;
		private static bool isAdjustingAngle;
		private static bool isAdjustingRotate;

		/// <summary>
		/// Tank rotation captured when a rotate drag starts; HandleSliders adds the mouse offset to
		/// this, not to the live value.
		/// </summary>
		private static float rotateBase;

		/// <summary>
		/// The full chat text being typed, which is what gets sent.
		/// </summary>
		private static StringBuilder currentTransmission = new StringBuilder();
		/// <summary>
		/// The tail of currentTransmission that fits the input box. Characters are dropped from its
		/// front, never from the full text.
		/// </summary>
		private static StringBuilder currentVisibleTransmission = new StringBuilder();
		/// <summary>
		/// Wrapped chat lines, oldest first; DrawTransmissions walks it from the end so the newest
		/// line sits at the bottom.
		/// </summary>
		private static List<TransmissionItem> transmissions = new List<TransmissionItem>();

		/// <summary>
		/// Queued floating award texts; only a leading run of them ages and moves at once (see
		/// UpdateCashAwardTexts).
		/// </summary>
		private static List<CashAwardTextItem> cashAwardTexts = new List<CashAwardTextItem>();

		/// <summary>
		/// Counts down to zero; DrawInfoText shows infoText while it is positive.
		/// </summary>
		private static TimeSpan showInfoTextTimeLeft = TimeSpan.Zero;

		#region Textures
		// General
		private static Texture2D background;
		/// <summary>
		/// Arrow buttons only have hover and pressed art; in the idle state nothing is drawn and
		/// the background art shows through.
		/// </summary>
		private static Texture2D buttonArrowDownHover;
		private static Texture2D buttonArrowDownPressed;
		private static Texture2D buttonArrowLeftHover;
		private static Texture2D buttonArrowLeftPressed;
		private static Texture2D buttonArrowRightHover;
		private static Texture2D buttonArrowRightPressed;
		private static Texture2D buttonArrowUpHover;
		private static Texture2D buttonArrowUpPressed;
		private static Texture2D buttonFireHover;
		private static Texture2D buttonFirePressed;
		/// <summary>
		/// Drawn over the fire button while the tank cannot fire; its rectangle is resized in
		/// Update to show the turn countdown.
		/// </summary>
		private static Texture2D buttonFireDisabled;
		private static Texture2D buttonUseDisabled;
		private static Texture2D buttonQuitHover;
		private static Texture2D buttonQuitPressed;
		private static Texture2D buttonHelpHover;
		private static Texture2D buttonHelpPressed;
		private static Texture2D buttonAim;
		private static Texture2D buttonAimHover;
		private static Texture2D buttonAimPressed;
		/// <summary>
		/// Frame index shared by fireText and useText, so both arrays must have the same length
		/// (three here).
		/// </summary>
		private static int fireAnimIndex;
		private static Texture2D[] fireText;
		private static Texture2D[] useText;
		/// <summary>
		/// Stretched horizontally to rectPowerBar's width, which tracks the current power.
		/// </summary>
		private static Texture2D powerBar;
		private static Texture2D chatInputHover; 
		/// <summary>
		/// The blinking caret drawn after the visible chat text.
		/// </summary>
		private static Texture2D textFlashingPipe;
		private static Texture2D musicMuted;
		/// <summary>
		/// Tinted with the player's text colour behind the scrolling name.
		/// </summary>
		private static Texture2D nameBackground;


		// Help
		private static Texture2D helpBackground;
		private static Texture2D buttonHelpDone;
		private static Texture2D buttonHelpDoneHover;
		private static Texture2D buttonHelpDonePressed;
		private static Texture2D checkboxChecked;
		private static Texture2D checkboxHover;
		private static Texture2D showHelpAtStartup;
		#endregion

		#region Rectangles
		// General
		private static Rectangle rectBackground;
		private static Rectangle rectButtonArrowDown;
		private static Rectangle rectButtonAngleArrowLeft;
		private static Rectangle rectButtonAngleArrowRight;
		private static Rectangle rectButtonPowerArrowLeft;
		private static Rectangle rectButtonPowerArrowRight;
		private static Rectangle rectButtonRotateArrowLeft;
		private static Rectangle rectButtonRotateArrowRight;
		private static Rectangle rectButtonArrowUp;
		private static Rectangle rectButtonFire;
		private static Rectangle rectButtonFireText;
		/// <summary>
		/// Height and Y are rewritten every frame in Update while the tank cannot fire.
		/// </summary>
		private static Rectangle rectButtonFireDisabled;
		private static Rectangle rectButtonQuit;
		private static Rectangle rectButtonHelp;
		private static Rectangle rectScanner;
		private static Rectangle rectPlayerName;
		private static Rectangle rectWeapons;
		/// <summary>
		/// rectPowerBar is the filled part, sized to the current power; rectPower is the bar's full
		/// extent and also the slider's hit area.
		/// </summary>
		private static Rectangle rectPowerBar;
		private static Rectangle rectPower;
		private static Rectangle rectAngle;
		private static Rectangle rectRotate;
		private static Rectangle rectAllPlayers;
		private static Rectangle rectChatLog;
		private static Rectangle rectChatInput;
		private static Rectangle rectMusicSwitch;
		private static Rectangle rectRadar;
		/// <summary>
		/// Absolute screen coordinates, not offset from the background like the panel rectangles.
		/// </summary>
		private static Rectangle rectCashAwarded;

		// Help
		private static Rectangle rectHelpBackground;
		private static Rectangle rectButtonHelpDone;
		private static Rectangle rectShowHelpAtStartup;
		private static Rectangle rectShowHelpAtStartupCheckbox;
		#endregion

		#region Vectors
		// General
		private static Vector2 vectInfoText;
		/// <summary>
		/// Region over which the scroll wheel browses the inventory.
		/// </summary>
		public static Rectangle rectAllInventory;
		/// <summary>
		/// Seven inventory rows and nine score slots; the score arrays are indexed by a tank's
		/// position in TankList.
		/// </summary>
		private static Rectangle[] rectInventory;
		private static Rectangle[] rectScoreName;
		private static Rectangle[] rectScoreShield;
		private static Rectangle[] rectScoreHitPoints;
		private static Rectangle[] rectButtonAim;
		private static Vector2 vectPower;
		private static Vector2 vectAngle;
		private static Vector2 vectRotate;
		#endregion

		/// <summary>
		/// Names shown in the inventory rows, at most seven; the page-switch label, when present,
		/// is the first entry. Rebuilt by CalculateVisibleInventory.
		/// </summary>
		private static List<string> visibleInventory;
		/// <summary>
		/// Counts parallel to visibleInventory, as strings; the page-switch row has an empty
		/// string.
		/// </summary>
		private static List<string> visibleInventoryNumbers;

		#region Animation
		/// <summary>
		/// Time left before the fire/use label advances to its next frame.
		/// </summary>
		private static TimeSpan fireAnimCurrentDelay;
		private static TimeSpan textFlashingPipeAnimCurrentDelay;
		private static bool textFlashingPipeIsShowing;
		/// <summary>
		/// Positive while the aim line should stay visible after an adjustment; Update counts it
		/// down.
		/// </summary>
		private static TimeSpan showAimUntil;
		/// <summary>
		/// Counts down and restarts; DrawScore uses its fraction to blink the current player's name
		/// in turn-based games.
		/// </summary>
		private static TimeSpan currentTankFlashCycleLeft = Configuration.CurrentTankFlashCycleTotal;
		/// <summary>
		/// Both progress values run from 0 up to 1 and wrap; one drives the selected-row pulse, the
		/// other the name scroll.
		/// </summary>
		private static float inventorySelectedFlashProgress;
		private static float nameScrollProgress;
		#endregion

		/// <summary>
		/// Pixels by which the player's name overflows its box; 0 means the name does not move.
		/// </summary>
		private static int maxNameScroll;

		private static string infoText;

		#region Help
		public static bool IsShowingHelp;
		/// <summary>
		/// Time left in the help overlay's fade, in either direction; IsShowingHelp decides whether
		/// it fades in or out.
		/// </summary>
		private static TimeSpan helpFadeTimeLeft;
		private static SoundEffect clickSoundEffect;
		#endregion

		/// <summary>
		/// The power bar's starting width is the bar scaled by 30 out of MaxPower; for example,
		/// with a 200-pixel bar and a MaxPower of 1000, it starts 6 pixels wide.
		/// </summary>
		public static void Setup()
		{
			LoadContent();
			fireAnimCurrentDelay = Configuration.FireButtonAnimTime;
			rectPowerBar = new Rectangle(rectBackground.X + 323, rectBackground.Y + 69, (int)(powerBar.Width * (30f / Configuration.MaxPower)), powerBar.Height);
		}

		/// <summary>
		/// LoadRectangles needs the texture sizes, and Radar needs rectBackground, so the loads
		/// must stay in this order.
		/// </summary>
		private static void LoadContent()
		{
			// Fonts
			spriteFont = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial14");
			spriteFontSmall = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial10");
			spriteFontBig = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial16");
			spriteFontHuge = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial28");

			// Textures
			// General
			textFlashingPipe = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\text_flashing_pipe");
			background = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\background");
			buttonArrowDownHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_down_hover");
			buttonArrowDownPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_down_pressed");
			buttonArrowLeftHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_left_hover");
			buttonArrowLeftPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_left_pressed");
			buttonArrowRightHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_right_hover");
			buttonArrowRightPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_right_pressed");
			buttonArrowUpHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_up_hover");
			buttonArrowUpPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_arrow_up_pressed");
			buttonFireHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_fire_hover");
			buttonFirePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_fire_pressed");
			buttonFireDisabled = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_fire_disabled");
			buttonUseDisabled = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_use_disabled");
			buttonQuitHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_quit_hover");
			buttonQuitPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_quit_pressed");
			buttonHelpHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_help_hover");
			buttonHelpPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_help_pressed");
			buttonAim = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_aim");
			buttonAimHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_aim_hover");
			buttonAimPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\button_aim_pressed");
			// Three animation frames each for the "fire" and "use" labels, cycled by
			// fireAnimIndex.
			fireText = new Texture2D[3];
			fireText[0] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\fire_0");
			fireText[1] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\fire_1");
			fireText[2] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\fire_2");
			useText = new Texture2D[3];
			useText[0] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\use_0");
			useText[1] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\use_1");
			useText[2] = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\use_2");
			powerBar = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\power_bar");
			chatInputHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\chat_input_hover");
			musicMuted = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\mute_switch");
			nameBackground = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Hud\name_background");

			// Help
			helpBackground = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\help_background");
			buttonHelpDone = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\button_done");
			buttonHelpDoneHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\button_done_hover");
			buttonHelpDonePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\button_done_pressed");
			checkboxChecked = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\checkbox_checked");
			checkboxHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\checkbox_hover");
			showHelpAtStartup = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Help\show_at_startup");

			clickSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\click");

			LoadRectangles();

			radar = new Radar(rectBackground);
		}

		/// <summary>
		/// Centres the background horizontally and sits it on the screen's bottom edge. For
		/// example, on a 1280-pixel-wide screen with a 1024-pixel background, X is (1280-1024)/2 =
		/// 128.
		/// </summary>
		private static void LoadRectangles()
		{
			rectBackground = new Rectangle((Configuration.ScreenWidth - background.Width) / 2, Configuration.ScreenHeight - background.Height, background.Width, background.Height);

			rectButtonArrowDown = new Rectangle(rectBackground.X + 272, rectBackground.Y + 140, buttonArrowDownHover.Width, buttonArrowDownHover.Height);
			rectButtonAngleArrowLeft = new Rectangle(rectBackground.X + 340, rectBackground.Y + 35, buttonArrowLeftHover.Width, buttonArrowLeftHover.Height);
			rectButtonAngleArrowRight = new Rectangle(rectBackground.X + 391, rectBackground.Y + 35, buttonArrowRightHover.Width, buttonArrowRightHover.Height);
			rectButtonPowerArrowLeft = new Rectangle(rectBackground.X + 353, rectBackground.Y + 85, buttonArrowLeftHover.Width, buttonArrowLeftHover.Height);
			rectButtonPowerArrowRight = new Rectangle(rectBackground.X + 391, rectBackground.Y + 85, buttonArrowRightHover.Width, buttonArrowRightHover.Height);
			rectButtonRotateArrowLeft = new Rectangle(rectBackground.X + 340, rectBackground.Y + 137, buttonArrowLeftHover.Width, buttonArrowLeftHover.Height);
			rectButtonRotateArrowRight = new Rectangle(rectBackground.X + 391, rectBackground.Y + 137, buttonArrowRightHover.Width, buttonArrowRightHover.Height);
			rectButtonArrowUp = new Rectangle(rectBackground.X + 272, rectBackground.Y + 56, buttonArrowUpHover.Width, buttonArrowUpHover.Height);
			rectButtonFire = new Rectangle(rectBackground.X + 233, rectBackground.Y + 14, buttonFireHover.Width, buttonFireHover.Height);
			rectButtonFireDisabled = new Rectangle(rectBackground.X + 233, rectBackground.Y + 14, buttonFireDisabled.Width, buttonFireDisabled.Height);
			// The animated label is inset 4 pixels from the fire button's corner.
			rectButtonFireText = new Rectangle(rectButtonFire.X + 4, rectButtonFire.Y + 4, fireText[0].Width, fireText[0].Height);
			rectButtonQuit = new Rectangle(rectBackground.X + 855, rectBackground.Y + 167, buttonQuitHover.Width, buttonQuitHover.Height);
			// The help button's hit area has a fixed size instead of one taken from a texture,
			// since it has no idle texture.
			rectButtonHelp = new Rectangle(rectBackground.X + 424, rectBackground.Y + 6, 49, 20);

			rectPowerBar = new Rectangle(rectBackground.X + 323, rectBackground.Y + 69, (int)(powerBar.Width * (30f / Configuration.MaxPower)), powerBar.Height);
			rectPower = new Rectangle(rectBackground.X + 323, rectBackground.Y + 69, powerBar.Width, powerBar.Height);

			// Help
			rectHelpBackground = new Rectangle((Configuration.ScreenWidth - helpBackground.Width) / 2, (Configuration.ScreenHeight - helpBackground.Height) / 2, helpBackground.Width, helpBackground.Height);
			rectButtonHelpDone = new Rectangle(rectHelpBackground.X + rectHelpBackground.Width - buttonHelpDone.Width - 8, rectHelpBackground.Y + rectHelpBackground.Height - buttonHelpDone.Height - 8, buttonHelpDone.Width, buttonHelpDone.Height);
			rectShowHelpAtStartup = new Rectangle(rectButtonHelpDone.X - showHelpAtStartup.Width - 8, rectButtonHelpDone.Y, showHelpAtStartup.Width, showHelpAtStartup.Height);
			// The checkbox is a 20×20 area at the left edge of the startup label.
			rectShowHelpAtStartupCheckbox = new Rectangle(rectShowHelpAtStartup.X, rectShowHelpAtStartup.Y, 20, 20);

			vectPower = new Vector2(rectBackground.X + 365 + 5, rectBackground.Y + 88);

			rectRotate = new Rectangle(rectBackground.X + 353, rectBackground.Y + 140, 39, 16);
			vectRotate = new Vector2(rectRotate.X + 8, rectRotate.Y);

			rectAngle = new Rectangle(rectBackground.X + 352, rectBackground.Y + 38, 39, 16);
			vectAngle = new Vector2(rectAngle.X + 12, rectAngle.Y);

			rectScanner = new Rectangle(rectBackground.X + 14, rectBackground.Y + 23, 95, 95);

			rectPlayerName = new Rectangle(rectBackground.X + 126, rectBackground.Y + 18, 86, 15);

			rectWeapons = new Rectangle(rectBackground.X + 126, rectBackground.Y + 56, 146, 106);

			rectAllPlayers = new Rectangle(rectBackground.X + 426, rectBackground.Y + 26, 208, 136);

			rectChatLog = new Rectangle(rectBackground.X + 666, rectBackground.Y + 18, 245, 120);
			rectChatInput = new Rectangle(rectBackground.X + 666, rectBackground.Y + 147, 245, 15);

			rectMusicSwitch = new Rectangle(rectBackground.X + 14, rectBackground.Y + 135, 21, 21);

			rectRadar = new Rectangle(rectBackground.X + 9, rectBackground.Y + 19, 106, 106);

			rectCashAwarded = new Rectangle(350, 14, 570, 110);

			// Y is fixed at 30% of the screen height, for example 216 on a 720-pixel screen. X
			// starts out centred for ShowYourTurnText.
			vectInfoText = new Vector2((int)((Configuration.ScreenWidth - spriteFontHuge.MeasureString(Configuration.ShowYourTurnText).X) / 2), (int)(Configuration.ScreenHeight * 0.3f));

			rectAllInventory = new Rectangle(rectBackground.X + 126, rectBackground.Y + 56, 172, 106);
			// Rows step down by 14 pixels but are 20 pixels tall, so neighbouring rows overlap by
			// 6 pixels. HandleButtons tests the rows from top to bottom, so the upper row takes
			// the overlap.
			rectInventory = new Rectangle[7];
			rectInventory[0] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 60, 140, 20);
			rectInventory[1] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 74, 140, 20);
			rectInventory[2] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 88, 140, 20);
			rectInventory[3] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 102, 140, 20);
			rectInventory[4] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 116, 140, 20);
			rectInventory[5] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 130, 140, 20);
			rectInventory[6] = new Rectangle(rectBackground.X + 127, rectBackground.Y + 144, 140, 20);

			// Nine score slots, 14 pixels apart, so the layout covers at most nine tanks.
			rectScoreName = new Rectangle[9];
			rectScoreName[0] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 29 + 5, 140, 20);
			rectScoreName[1] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 43 + 5, 140, 20);
			rectScoreName[2] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 57 + 5, 140, 20);
			rectScoreName[3] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 71 + 5, 140, 20);
			rectScoreName[4] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 85 + 5, 140, 20);
			rectScoreName[5] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 99 + 5, 140, 20);
			rectScoreName[6] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 113 + 5, 140, 20);
			rectScoreName[7] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 127 + 5, 140, 20);
			rectScoreName[8] = new Rectangle(rectBackground.X + 440, rectBackground.Y + 141 + 5, 140, 20);

			rectScoreShield = new Rectangle[9];
			rectScoreShield[0] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 29 + 5, 32, 20);
			rectScoreShield[1] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 43 + 5, 32, 20);
			rectScoreShield[2] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 57 + 5, 32, 20);
			rectScoreShield[3] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 71 + 5, 32, 20);
			rectScoreShield[4] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 85 + 5, 32, 20);
			rectScoreShield[5] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 99 + 5, 32, 20);
			rectScoreShield[6] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 113 + 5, 32, 20);
			rectScoreShield[7] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 127 + 5, 32, 20);
			rectScoreShield[8] = new Rectangle(rectBackground.X + 590, rectBackground.Y + 141 + 5, 32, 20);

			rectScoreHitPoints = new Rectangle[9];
			rectScoreHitPoints[0] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 29 + 5, 32, 20);
			rectScoreHitPoints[1] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 43 + 5, 32, 20);
			rectScoreHitPoints[2] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 57 + 5, 32, 20);
			rectScoreHitPoints[3] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 71 + 5, 32, 20);
			rectScoreHitPoints[4] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 85 + 5, 32, 20);
			rectScoreHitPoints[5] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 99 + 5, 32, 20);
			rectScoreHitPoints[6] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 113 + 5, 32, 20);
			rectScoreHitPoints[7] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 127 + 5, 32, 20);
			rectScoreHitPoints[8] = new Rectangle(rectBackground.X + 624, rectBackground.Y + 141 + 5, 32, 20);

			// The 11×11 aim button sits just left of each tank's name.
			rectButtonAim = new Rectangle[9];
			rectButtonAim[0] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 29 + 6, 11, 11);
			rectButtonAim[1] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 43 + 6, 11, 11);
			rectButtonAim[2] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 57 + 6, 11, 11);
			rectButtonAim[3] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 71 + 6, 11, 11);
			rectButtonAim[4] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 85 + 6, 11, 11);
			rectButtonAim[5] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 99 + 6, 11, 11);
			rectButtonAim[6] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 113 + 6, 11, 11);
			rectButtonAim[7] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 127 + 6, 11, 11);
			rectButtonAim[8] = new Rectangle(rectBackground.X + 428, rectBackground.Y + 141 + 6, 11, 11);
		}

		/// <summary>
		/// Work runs in this order: timers and aim visibility, input (only when focused), text
		/// timers, the fire button state, pulse progress, typing, and the help fade.
		/// </summary>
		public static bool Update(GameTime gameTime, bool isWindowFocused)
		{
			if (showAimUntil > TimeSpan.Zero)
			{
				// May go below zero; every check is "greater than zero", so a negative value
				// counts as expired.
				showAimUntil = showAimUntil.Subtract(gameTime.ElapsedGameTime);
			}

			// Only turn-based games blink the current tank's name, so the cycle only runs then.
			if (!Scorched.GameInfo.SimultaneousTurns)
			{
				currentTankFlashCycleLeft = currentTankFlashCycleLeft.Subtract(gameTime.ElapsedGameTime);

				if (currentTankFlashCycleLeft < TimeSpan.Zero)
				{
					currentTankFlashCycleLeft = Configuration.CurrentTankFlashCycleTotal;
				}
			}

			// The aim line is shown only for a living tank whose direction isn't straight up, and
			// only while the timed aim display is still running or a rotate drag is in progress.
			if (Player.Tank.State != Tank.States.Dead && Player.Tank.State != Tank.States.Dying && Scorched.Player.Tank.DirectionVector != Vector3.Up && (showAimUntil > TimeSpan.Zero || isAdjustingRotate))
			{
				Terrain.AimVisible = true;
			}
			else
			{
				Terrain.AimVisible = false;
			}

			bool allOverNow = false;

			// The mouse is ignored while the window is not focused, so clicks meant for other
			// windows cause no action here.
			if (isWindowFocused)
			{
				allOverNow = HandleButtons(gameTime, Scorched.MouseState, Scorched.LastMouseState);
				HandleSliders();
			}

			UpdateCashAwardTexts(gameTime);
			UpdateYourTurnText(gameTime);

			// The fire label only animates while firing is possible. Each time the delay runs out,
			// the frame index advances and wraps back to 0.
			if (Player.Tank.CanFire)
			{
				fireAnimCurrentDelay = fireAnimCurrentDelay.Subtract(gameTime.ElapsedGameTime);

				if (fireAnimCurrentDelay < TimeSpan.Zero)
				{
					fireAnimCurrentDelay = Configuration.FireButtonAnimTime;
					fireAnimIndex++;
					if (fireAnimIndex >= fireText.Length)
					{
						fireAnimIndex = 0;
					}
				}
			}
			else
			{
				// In simultaneous turns, heightFix shrinks the disabled cover as TimeToFire runs
				// down. For example, with a 40-pixel button and half the turn left, it is 20-40 =
				// -20, so the cover is 20 pixels tall and moved 20 pixels down, keeping its bottom
				// edge in place. Otherwise the cover spans the whole button.
				int heightFix = Scorched.GameInfo.SimultaneousTurns && Scorched.GameInfo.CurrentState == Scorched.IngameState
									? (int)(rectButtonFire.Height * ((float)Player.Tank.TimeToFire.Ticks / (float)Configuration.TurnTime.Ticks)) - rectButtonFire.Height
									: 0;
				rectButtonFireDisabled.Height = rectButtonFire.Height + heightFix;
				rectButtonFireDisabled.Y = rectButtonFire.Y - heightFix;
			}

			// Adds the elapsed fraction of the animation period; the modulo keeps the remainder,
			// so 0.98 plus 0.05 becomes 0.03 and not 0.
			inventorySelectedFlashProgress += (float)gameTime.ElapsedGameTime.Ticks / (float)Configuration.SelectedItemFlashingAnimTime.Ticks;

			if (inventorySelectedFlashProgress > 1)
			{
				inventorySelectedFlashProgress %= 1;
			}

			nameScrollProgress += (float)gameTime.ElapsedGameTime.Ticks / (float)Configuration.NameScrollAnimTime.Ticks;

			if (nameScrollProgress > 1)
			{
				nameScrollProgress %= 1;
			}

			if (isWindowFocused)
			{
				HandleTyping(gameTime);
			}

			if (helpFadeTimeLeft > TimeSpan.Zero)
			{
				helpFadeTimeLeft = helpFadeTimeLeft.Subtract(gameTime.ElapsedGameTime);

				// Clamped to exactly zero because DrawHelp stops drawing only when this equals
				// zero and help is hidden.
				if (helpFadeTimeLeft < TimeSpan.Zero)
				{
					helpFadeTimeLeft = TimeSpan.Zero;
				}
			}

			return allOverNow;
		}

		/// <summary>
		/// Typewriter.Update gives null when no key arrived this frame. Character 8 is backspace,
		/// '\n' sends, '\0' cancels, and anything else is appended.
		/// </summary>
		private static void HandleTyping(GameTime gameTime)
		{
			if (isTyping)
			{
				char? newChar = Utils.Typewriter.Update();
				if (newChar != null)
				{
					if (newChar.Value == 8) // Backspace
					{
						if (currentTransmission.Length > 0)
						{
							currentTransmission.Remove(currentTransmission.Length - 1, 1);
							// The visible tail is rebuilt from the full text and trimmed again, so
							// characters hidden off the left edge come back as the text gets
							// shorter.
							currentVisibleTransmission = new StringBuilder();
							currentVisibleTransmission.Append(currentTransmission);

							// Widths are measured at 0.7 of the font size against the box width
							// minus 8 pixels.
							while (spriteFont.MeasureString(currentVisibleTransmission).X * 0.7 > rectChatInput.Width - 8)
							{
								currentVisibleTransmission.Remove(0, 1);
							}
						}
					}
					else if (newChar.Value == '\n') // Return
					{
						// Only non-blank text is sent. It is prefixed with the configured name,
						// added to both the HUD and lobby chat logs, and sent to the network with
						// this client's slot.
						if (currentTransmission.ToString().Trim() != "")
						{
							string text = string.Format("{0}: {1}", Configuration.PreferedName, currentTransmission.ToString());
							AddTransmission(text, Scorched.Player.Tank.TextColor);
							Scorched.LobbyState.AddTransmission(text, Scorched.Player.Tank.TextColor);

							ScorchedNetworkMessages.ChatMessage msg = new ScorchedNetworkMessages.ChatMessage
							{
								Text = text,
								From = Scorched.GameInfo.MySlot,
								IsSystemMessage = false
							};
							NetworkHandler.SendMessage(msg);
						}
						// Both buffers are cleared even when nothing was sent. Typing stays on, so
						// a blank Enter just empties the box.
						currentTransmission.Remove(0, currentTransmission.Length);
						currentVisibleTransmission.Remove(0, currentVisibleTransmission.Length);
					}
					else if (newChar.Value == '\0') // Escape
					{
						// Escape throws the text away and also gives up keyboard focus.
						currentTransmission.Remove(0, currentTransmission.Length);
						currentVisibleTransmission.Remove(0, currentVisibleTransmission.Length);
						isTyping = false;
					}
					else
					{
						// The full text keeps every character; only the visible copy is trimmed
						// from the front to fit the box.
						currentTransmission.Append(newChar.Value);
						currentVisibleTransmission.Append(newChar.Value);
						while (spriteFont.MeasureString(currentVisibleTransmission).X * 0.7 > rectChatInput.Width - 8)
						{
							currentVisibleTransmission.Remove(0, 1);
						}
					}
				}

				// The caret toggles every TextFlashingPipeAnimTime, and only while typing.
				textFlashingPipeAnimCurrentDelay = textFlashingPipeAnimCurrentDelay - gameTime.ElapsedGameTime;
				if (textFlashingPipeAnimCurrentDelay < TimeSpan.Zero)
				{
					textFlashingPipeAnimCurrentDelay = Configuration.TextFlashingPipeAnimTime;
					textFlashingPipeIsShowing = !textFlashingPipeIsShowing;
				}
			}
		}

		/// <summary>
		/// Word-wraps a message into chat rows no wider than the log minus 12 pixels, measured at
		/// 0.7 scale. Words are greedily appended to the current line. A word that doesn't fit
		/// flushes the line first. A word too wide on its own is chopped into rows character by
		/// character, and its remainder starts the next line. The last line is always added, so an
		/// empty message still adds one empty row.
		/// </summary>
		public static void AddTransmission(string transmission, Color color)
		{
			// Splitting on single spaces keeps empty entries, so runs of spaces produce empty
			// words.
			var splits = transmission.Split(new[] { " " }, StringSplitOptions.None);
			StringBuilder line = new StringBuilder();

			foreach (var word in splits)
			{
				// The candidate line is measured before appending so a word is only added when the
				// whole result fits.
				string mockSentence = line.Length > 0 ? line + " " + word : word;

				if (spriteFont.MeasureString(mockSentence).X * 0.7 < (rectChatLog.Width - 12))
				{
					line.Append(line.Length > 0 ? " " + word : word);
				}
				else
				{
					if (line.Length > 0)
					{
						transmissions.Add(new TransmissionItem
						{
							Text = line.ToString(),
							Color = color
						});
						line.Remove(0, line.Length);
					}

					line.Append(word);

					while (spriteFont.MeasureString(line).X * 0.7 > (rectChatLog.Width - 12))
					{
						StringBuilder temp = new StringBuilder();
						// The width is checked before each character is added, and the loop also
						// stops when the line runs out of characters.
						while (line.Length > 0 && spriteFont.MeasureString(temp).X * 0.7 < (rectChatLog.Width - 12))
						{
							temp.Append(line[0]);
							line.Remove(0, 1);
						}

						transmissions.Add(new TransmissionItem
						{
							Text = temp.ToString(),
							Color = color
						});
					}
				}
			}

			transmissions.Add(new TransmissionItem
			{
				Text = line.ToString(),
				Color = color
			});
		}

		/// <summary>
		/// New texts start at full lifetime; they stay hidden until every earlier text has moved
		/// far enough up (see UpdateCashAwardTexts).
		/// </summary>
		public static void AddCashAwardText(string text)
		{
			cashAwardTexts.Add(new CashAwardTextItem
			{
				Text = text,
				TimeToLive = Configuration.CashAwardTextLifeTime
			});
		}

		/// <summary>
		/// The cast applies to the width difference before the integer halving, so X lands on a
		/// whole pixel.
		/// </summary>
		public static void ShowInfoText(string text, TimeSpan timeLeft)
		{
			infoText = text;
			vectInfoText.X = (int)(Configuration.ScreenWidth - spriteFontHuge.MeasureString(text).X) / 2;
			showInfoTextTimeLeft = timeLeft;
		}

		/// <summary>
		/// Texts age in list order, but the loop stops at the first one that has risen fewer than
		/// CashAwardPixelsBetweenRows pixels, so later texts don't age and stay hidden. For
		/// example, with a 110-pixel area, a spacing of 30 and 80% of its life left, a text has
		/// risen 110-88 = 22 pixels, so the next text waits. Expired texts are collected and
		/// removed after the loop, because the list can't change while it is being enumerated.
		/// </summary>
		private static void UpdateCashAwardTexts(GameTime gameTime)
		{
			List<CashAwardTextItem> removes = new List<CashAwardTextItem>();
			foreach (CashAwardTextItem item in cashAwardTexts)
			{
				// CashAwardTextItem is a class, so this assignment changes the item held in the
				// list.
				item.TimeToLive = item.TimeToLive.Subtract(gameTime.ElapsedGameTime);
				if (item.TimeToLive.Ticks <= 0)
				{
					removes.Add(item);
					continue;
				}

				if (rectCashAwarded.Height - (rectCashAwarded.Height * ((float)item.TimeToLive.Ticks / (float)Configuration.CashAwardTextLifeTime.Ticks)) < Configuration.CashAwardPixelsBetweenRows)
				{
					break;
				}
			}

			foreach (CashAwardTextItem item in removes)
			{
				cashAwardTexts.Remove(item);
			}
		}

		/// <summary>
		/// Counts the info text timer down to exactly zero and stops there.
		/// </summary>
		private static void UpdateYourTurnText(GameTime gameTime)
		{
			if (showInfoTextTimeLeft > TimeSpan.Zero)
			{
				showInfoTextTimeLeft = showInfoTextTimeLeft.Subtract(gameTime.ElapsedGameTime);
				if (showInfoTextTimeLeft < TimeSpan.Zero)
				{
					showInfoTextTimeLeft = TimeSpan.Zero;
				}
			}
		}

		/// <summary>
		/// Maps the mouse's X position onto the dragged control and clamps it at both ends.
		/// </summary>
		private static void HandleSliders()
		{
			if (isAdjustingPower)
			{
				// Left of the bar gives power 1 and an empty bar; right of it gives MaxPower and a
				// full bar.
				if (Scorched.MouseState.X < rectPower.X)
				{
					Player.Tank.Power = 1;
					rectPowerBar.Width = 0;
				}
				else if (Scorched.MouseState.X > rectPower.X + rectPower.Width)
				{
					Player.Tank.Power = (int)Configuration.MaxPower;
					rectPowerBar.Width = rectPower.Width;
				}
				else
				{
					// Proportional to the offset: with a 200-pixel bar and a MaxPower of 1000, 50
					// pixels in gives power 250 and a 50-pixel fill.
					Player.Tank.Power = (int)((Configuration.MaxPower * (Scorched.MouseState.X - rectPower.X)) / rectPower.Width);
					rectPowerBar.Width = Scorched.MouseState.X - rectPower.X;
				}
			}
			else if (isAdjustingAngle)
			{
				if (Scorched.MouseState.X < rectAngle.X)
				{
					Player.Tank.Angle = 0;
				}
				else if (Scorched.MouseState.X > rectAngle.X + rectAngle.Width)
				{
					Player.Tank.Angle = 90;
				}
				else
				{
					// 0–90 degrees across the 39-pixel control; 13 pixels in gives 90*13/39 = 30.
					Player.Tank.Angle = (int)((90 * (Scorched.MouseState.X - rectAngle.X)) / rectAngle.Width);
				}
			}
			else if (isAdjustingRotate)
			{

				// Each AdjustRotate360Width pixels of drag maps to one full turn added to
				// rotateBase, and the offset wraps with the modulo. For example, with a width of
				// 200, 50 pixels right adds 359*50/200 = 89, while 50 pixels left adds 360-89 =
				// 271.
				if (Scorched.MouseState.X < rectRotate.X)
				{
					int tempWidth = (rectRotate.X - Scorched.MouseState.X) % Configuration.AdjustRotate360Width;
					Player.Tank.Rotate = rotateBase + 360 - (int)((359 * tempWidth) / Configuration.AdjustRotate360Width);
				}
				else
				{
					int tempWidth = (Scorched.MouseState.X - rectRotate.X) % Configuration.AdjustRotate360Width;
					Player.Tank.Rotate = rotateBase + (int)((359 * tempWidth) / Configuration.AdjustRotate360Width);
				}

				// The aim line follows the drag immediately instead of waiting for release.
				UpdateAim();
			}
		}

		/// <summary>
		/// One if/else chain decides which control is under the mouse, so the order sets priority.
		/// Help controls come first (while help is shown or fading), then the arrows, Fire (only
		/// when firing is possible), Quit, chat, sliders, music, radar, populated inventory rows,
		/// Help, and aim buttons for existing tanks. A press records the control, and releasing
		/// over the same control runs its action. Otherwise the control is marked as hovered.
		/// </summary>
		private static bool HandleButtons(GameTime gameTime, MouseState mouseState, MouseState lastMouseState)
		{
			bool allOverNow = false;
			Point mouseOn = new Point(mouseState.X, mouseState.Y);
			bool leftButtonDown = mouseState.LeftButton == ButtonState.Pressed;

			if ((helpFadeTimeLeft > TimeSpan.Zero || IsShowingHelp) && rectShowHelpAtStartupCheckbox.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.ShowHelpAtStartup;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.ShowHelpAtStartup)
				{
					ShowHelpAtStartupClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.ShowHelpAtStartup;
				}
			}
			else if ((helpFadeTimeLeft > TimeSpan.Zero || IsShowingHelp) && rectButtonHelpDone.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.HelpDone;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.HelpDone)
				{
					HelpDoneClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.HelpDone;
				}
			}
			else if (rectButtonArrowUp.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.WeaponsUp;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.WeaponsUp)
				{
					InventoryUpClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.WeaponsUp;
				}
			}
			else if (rectButtonArrowDown.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.WeaponsDown;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.WeaponsDown)
				{
					InventoryDownClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.WeaponsDown;
				}
			}
			else if (rectButtonPowerArrowLeft.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.PowerLeft;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.PowerLeft)
				{
					PowerLeftClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.PowerLeft;
				}
			}
			else if (rectButtonPowerArrowRight.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.PowerRight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.PowerRight)
				{
					PowerRightClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.PowerRight;
				}
			}
			else if (rectButtonAngleArrowLeft.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.AngleLeft;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.AngleLeft)
				{
					AngleLeftClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.AngleLeft;
				}
			}
			else if (rectButtonAngleArrowRight.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.AngleRight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.AngleRight)
				{
					AngleRightClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.AngleRight;
				}
			}
			else if (rectButtonRotateArrowLeft.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.RotateLeft;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.RotateLeft)
				{
					RotateLeftClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.RotateLeft;
				}
			}
			else if (rectButtonRotateArrowRight.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.RotateRight;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.RotateRight)
				{
					RotateRightClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.RotateRight;
				}
			}
			else if (Player.Tank.CanFire && rectButtonFire.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Fire;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Fire)
				{
					FireClick(gameTime);
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.Fire;
				}
			}
			else if (rectButtonQuit.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Quit;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Quit)
				{
					allOverNow = QuitClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.Quit;
				}
			}
			else if (rectChatInput.Contains(mouseOn))
			{
				// The I-beam cursor is set every frame the mouse is over the chat input.
				Mouse.SetCursor(MouseCursor.IBeam);
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.ChatInput;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.ChatInput)
				{
					ChatInputClick();
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.ChatInput;
				}
			}
			else if (rectPower.Contains(mouseOn))
			{
				// The sliders act on press, not release, so a drag begins the moment the bar is
				// clicked.
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.PowerBar;
					PowerBarClick();
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.PowerBar)
				{

				}
			}
			else if (rectAngle.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Angle;
					AngleClick();
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Angle)
				{
				}
			}
			else if (rectRotate.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Rotate;
					RotateClick();
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Rotate)
				{
				}
			}
			else if (rectMusicSwitch.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.MusicSwitch;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.MusicSwitch)
				{
					MusicSwitchClick();
				}
			}
			else if (rectRadar.Contains(mouseOn))
			{
				// Moves the camera on every frame the button is held over the radar, including
				// drags that began outside any control.
				if (leftButtonDown && (currentButtonDown == Buttons.None || currentButtonDown == Buttons.Outside))
				{
					RadarClick(mouseOn);
				}
			}
			else if (visibleInventory.Count > 0 && rectInventory[0].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory0;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory0)
				{
					InventoryClick(0);
				}
				else
				{
					currentButtonHover = Buttons.Inventory0;
				}
			}
			else if (visibleInventory.Count > 1 && rectInventory[1].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory1;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory1)
				{
					InventoryClick(1);
				}
				else
				{
					currentButtonHover = Buttons.Inventory1;
				}
			}
			else if (visibleInventory.Count > 2 && rectInventory[2].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory2;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory2)
				{
					InventoryClick(2);
				}
				else
				{
					currentButtonHover = Buttons.Inventory2;
				}
			}
			else if (visibleInventory.Count > 3 && rectInventory[3].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory3;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory3)
				{
					InventoryClick(3);
				}
				else
				{
					currentButtonHover = Buttons.Inventory3;
				}
			}
			else if (visibleInventory.Count > 4 && rectInventory[4].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory4;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory4)
				{
					InventoryClick(4);
				}
				else
				{
					currentButtonHover = Buttons.Inventory4;
				}
			}
			else if (visibleInventory.Count > 5 && rectInventory[5].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory5;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory5)
				{
					InventoryClick(5);
				}
				else
				{
					currentButtonHover = Buttons.Inventory5;
				}
			}
			else if (visibleInventory.Count > 6 && rectInventory[6].Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Inventory6;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Inventory6)
				{
					InventoryClick(6);
				}
				else
				{
					currentButtonHover = Buttons.Inventory6;
				}
			}
			else if (rectButtonHelp.Contains(mouseOn))
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Help;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Help)
				{
					HelpClick();
					isTyping = false;
					currentButtonDown = Buttons.None;
				}
				else
				{
					currentButtonHover = Buttons.Help;
				}
			}
			else if (rectButtonAim[0].Contains(mouseOn) && TankList.Tanks.Count >= 1)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim0;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim0)
				{
					AimClick(0);
				}
				else
				{
					currentButtonHover = Buttons.Aim0;
				}
			}
			else if (rectButtonAim[1].Contains(mouseOn) && TankList.Tanks.Count >= 2)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim1;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim1)
				{
					AimClick(1);
				}
				else
				{
					currentButtonHover = Buttons.Aim1;
				}
			}
			else if (rectButtonAim[2].Contains(mouseOn) && TankList.Tanks.Count >= 3)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim2;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim2)
				{
					AimClick(2);
				}
				else
				{
					currentButtonHover = Buttons.Aim2;
				}
			}
			else if (rectButtonAim[3].Contains(mouseOn) && TankList.Tanks.Count >= 4)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim3;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim3)
				{
					AimClick(3);
				}
				else
				{
					currentButtonHover = Buttons.Aim3;
				}
			}
			else if (rectButtonAim[4].Contains(mouseOn) && TankList.Tanks.Count >= 5)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim4;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim4)
				{
					AimClick(4);
				}
				else
				{
					currentButtonHover = Buttons.Aim4;
				}
			}
			else if (rectButtonAim[5].Contains(mouseOn) && TankList.Tanks.Count >= 6)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim5;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim5)
				{
					AimClick(5);
				}
				else
				{
					currentButtonHover = Buttons.Aim5;
				}
			}
			else if (rectButtonAim[6].Contains(mouseOn) && TankList.Tanks.Count >= 7)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim6;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim6)
				{
					AimClick(6);
				}
				else
				{
					currentButtonHover = Buttons.Aim6;
				}
			}
			else if (rectButtonAim[7].Contains(mouseOn) && TankList.Tanks.Count >= 8)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim7;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim7)
				{
					AimClick(7);
				}
				else
				{
					currentButtonHover = Buttons.Aim7;
				}
			}
			else if (rectButtonAim[8].Contains(mouseOn) && TankList.Tanks.Count >= 9)
			{
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					currentButtonDown = Buttons.Aim8;
				}
				else if (!leftButtonDown && currentButtonDown == Buttons.Aim8)
				{
					AimClick(8);
				}
				else
				{
					currentButtonHover = Buttons.Aim8;
				}
			}
			else
			{
				currentButtonHover = Buttons.None;
				if (leftButtonDown && currentButtonDown == Buttons.None)
				{
					// A press on empty space gives up typing and ends any slider drag, with a
					// click sound.
					currentButtonDown = Buttons.Outside;
					isTyping = false;

					if (isAdjustingPower || isAdjustingAngle || isAdjustingRotate)
					{
						Audio.AudioPlayer.PlaySound(clickSoundEffect);
						isAdjustingPower = false;
						isAdjustingAngle = false;
						isAdjustingRotate = false;
					}
				}
			}

			// The scroll wheel browses the inventory regardless of which control the chain
			// matched: a lower wheel value moves down, a higher one moves up.
			if (lastMouseState.ScrollWheelValue > mouseState.ScrollWheelValue && rectAllInventory.Contains(mouseOn))
			{
				InventoryDownClick();
			}
			else if (lastMouseState.ScrollWheelValue < mouseState.ScrollWheelValue && rectAllInventory.Contains(mouseOn))
			{
				InventoryUpClick();
			}

			// While the button is held, hover is cleared so only pressed art shows. On release,
			// the pending press and every drag end, so a drag lasts only while the button is held.
			if (leftButtonDown)
			{
				currentButtonHover = Buttons.None;
			}
			else
			{
				currentButtonDown = Buttons.None;
				isAdjustingAngle = false;
				isAdjustingPower = false;
				isAdjustingRotate = false;
			}

			return allOverNow;
		}

		/// <summary>
		/// Ends only the drags whose flag is passed as true. Callers pass false for their own
		/// control so it can toggle itself. Ending an angle drag also starts the timed aim display.
		/// </summary>
		private static void CancelAdjusting(bool cancelAngle, bool cancelPower, bool cancelRotate)
		{
			if (cancelAngle && isAdjustingAngle)
			{
				isAdjustingAngle = false;
				showAimUntil = Configuration.AimVisibleTime;
			}

			if (cancelPower && isAdjustingPower)
			{
				isAdjustingPower = false;
			}

			if (cancelRotate && isAdjustingRotate)
			{
				isAdjustingRotate = false;
			}
		}

		#region Clicks

		private static void ShowHelpAtStartupClick()
		{
			// Flips the persisted setting; DrawHelp shows its state through the checkbox texture.
			Configuration.ShowHelpAtStartup = !Configuration.ShowHelpAtStartup;
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Leaves helpFadeTimeLeft positive while IsShowingHelp is false, which DrawHelp treats as
		/// a fade-out.
		/// </summary>
		private static void HelpDoneClick()
		{
			IsShowingHelp = false;
			helpFadeTimeLeft = Configuration.HelpFadeInTime;
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Does nothing without a tank. After browsing, the visible rows are rebuilt, because
		/// visibleInventory is a snapshot.
		/// </summary>
		private static void InventoryDownClick()
		{
			if (Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, true);

			Player.Tank.Inventory.BrowseDown();
			CalculateVisibleInventory();
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		private static void InventoryUpClick()
		{
			if (Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, true);

			Player.Tank.Inventory.BrowseUp();
			CalculateVisibleInventory();
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Only acts in the in-game state. If a power drag is active, the click only ends it;
		/// otherwise power drops by PowerStep and the bar width follows it. With Power 500, a
		/// MaxPower of 1000 and a 200-pixel bar, the width becomes 100.
		/// </summary>
		private static void PowerLeftClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, false, true);

			if (isAdjustingPower)
			{
				isAdjustingPower = false;
			}
			else
			{
				Player.Tank.Power -= Configuration.PowerStep;

				rectPowerBar.Width = (int)(powerBar.Width * (Player.Tank.Power / Configuration.MaxPower));
			}

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Same as PowerLeftClick but steps power up.
		/// </summary>
		private static void PowerRightClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, false, true);

			if (isAdjustingPower)
			{
				isAdjustingPower = false;
			}
			else
			{
				Player.Tank.Power += Configuration.PowerStep;

				rectPowerBar.Width = (int)(powerBar.Width * (Player.Tank.Power / Configuration.MaxPower));
			}

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Toggles the power drag on press. The flags were cleared on the last frame the button was
		/// up, so this normally starts a drag, which HandleSliders then follows.
		/// </summary>
		private static void PowerBarClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, false, true);

			isAdjustingPower = !isAdjustingPower;
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Same shape as the power arrows: the first click ends an active angle drag, otherwise the
		/// angle changes by AngleStep.
		/// </summary>
		private static void AngleLeftClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(false, true, true);

			if (isAdjustingAngle)
			{
				isAdjustingAngle = false;
			}
			else
			{
				Player.Tank.Angle -= Configuration.AngleStep;
			}

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		private static void AngleRightClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(false, true, true);

			if (isAdjustingAngle)
			{
				isAdjustingAngle = false;
			}
			else
			{
				Player.Tank.Angle += Configuration.AngleStep;
			}

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Toggles the angle drag on press; HandleSliders maps the mouse X across rectAngle.
		/// </summary>
		private static void AngleClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(false, true, true);

			isAdjustingAngle = !isAdjustingAngle;
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Either ends a rotate drag or steps the rotation and repoints the aim line. In both cases
		/// the aim line stays visible for AimVisibleTime.
		/// </summary>
		private static void RotateLeftClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, false);

			if (isAdjustingRotate)
			{
				isAdjustingRotate = false;
			}
			else
			{
				Player.Tank.Rotate -= Configuration.RotateStep;
				UpdateAim();
			}

			showAimUntil = Configuration.AimVisibleTime;

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		private static void RotateRightClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, false);

			if (isAdjustingRotate)
			{
				isAdjustingRotate = false;
			}
			else
			{
				Player.Tank.Rotate += Configuration.RotateStep;
				UpdateAim();
			}

			showAimUntil = Configuration.AimVisibleTime;

			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Starting a drag records the current rotation as the base for HandleSliders' offsets;
		/// ending one keeps the aim line visible for AimVisibleTime.
		/// </summary>
		private static void RotateClick()
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, false);

			if (isAdjustingRotate)
			{
				isAdjustingRotate = false;
				showAimUntil = Configuration.AimVisibleTime;
			}
			else
			{
				isAdjustingRotate = true;
				rotateBase = Player.Tank.Rotate;
			}
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// Both opening and closing restart the fade timer; DrawHelp reads IsShowingHelp to know
		/// the direction. The click sound plays only on opening.
		/// </summary>
		private static void HelpClick()
		{
			if (!IsShowingHelp)
			{
				IsShowingHelp = true;
				helpFadeTimeLeft = Configuration.HelpFadeInTime;
				Audio.AudioPlayer.PlaySound(clickSoundEffect);
			}
			else
			{
				IsShowingHelp = false;
				helpFadeTimeLeft = Configuration.HelpFadeInTime;
			}
		}

		/// <summary>
		/// Only acts in the in-game state with a tank, and ends every drag first. On the shots page
		/// it sends ShotFired with the current rotate, angle, power and shot, then fires locally
		/// and queues the shots. On the shields page it creates the selected shield, sends
		/// ShieldActivated, then makes the shield active. The page-switch row activates nothing.
		/// </summary>
		private static void FireClick(GameTime gameTime)
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState || Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, true);

			if (Player.Tank.Inventory.ShotsPageShowing)
			{
				ShotFired msg = new ShotFired
				{
					From = (short)Player.Tank.Id,
					Rotate = Player.Tank.Rotate,
					Angle = Player.Tank.Angle,
					Power = Player.Tank.Power,
					Shot = Player.Tank.Inventory.SelectedShot
				};
				NetworkHandler.SendMessage(msg);

				List<Shot> shots = Player.Tank.Fire();
				if (!Scorched.GameInfo.SimultaneousTurns)
				{
					Scorched.Player.TimeTilAutofire = TimeSpan.FromHours(1); // Hide autofire time until we recieve a sync message.
				}
				ShotHandler.AddShots(shots);
				// Firing can change shot counts, so the visible rows are rebuilt.
				CalculateVisibleInventory();
			}
			else
			{
				if (Player.Tank.Inventory.SelectedShield != "<Show shields>")
				{
					// The selected shield's Value is passed into CreateShield together with its
					// name and the tank.
					Shield shield = Shield.CreateShield(Player.Tank.Inventory.SelectedShield, Player.Tank.Inventory.Shields[Player.Tank.Inventory.SelectedShieldIndex].Value, Player.Tank);

					ShieldActivated msg = new ShieldActivated
					{
						From = (short)Player.Tank.Id,
						Shield = shield.ToString(),
						HitPoints = (short)shield.HitPoints
					};
					NetworkHandler.SendMessage(msg);

					Player.Tank.Inventory.ActiveShield = shield;
				}
			}
		}

		/// <summary>
		/// The true result travels up through HandleButtons to Update's return value.
		/// </summary>
		private static bool QuitClick()
		{
			return true;
		}

		/// <summary>
		/// Flips the music setting and starts or stops the music to match.
		/// </summary>
		private static void MusicSwitchClick()
		{
			CancelAdjusting(true, true, true);
			Configuration.MusicOn = !Configuration.MusicOn;
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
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
		/// Converts a point on the radar into height-map coordinates with X mirrored, and points
		/// the camera there with Z negated. For example, with a HeightMapSize of 256 and a
		/// 106-pixel radar, 53 pixels across gives X = 256-128 = 128, and 26 pixels down gives Y =
		/// 256*26/106 = 62.
		/// </summary>
		private static void RadarClick(Point mouseOn)
		{
			if (Scorched.GameInfo.CurrentState != Scorched.IngameState)
			{
				return;
			}

			CancelAdjusting(true, true, true);

			int xPos = Terrain.HeightMapSize - ((Terrain.HeightMapSize * (mouseOn.X - rectRadar.X)) / rectRadar.Width);
			int yPos = (Terrain.HeightMapSize * (mouseOn.Y - rectRadar.Y)) / rectRadar.Height;

			Camera.LookAt = new Vector3(xPos, 0, -yPos);
		}

		/// <summary>
		/// Gives the chat box focus with the caret visible at once and a full blink delay before it
		/// first toggles.
		/// </summary>
		private static void ChatInputClick()
		{
			CancelAdjusting(true, true, true);
			isTyping = true;
			textFlashingPipeAnimCurrentDelay = Configuration.TextFlashingPipeAnimTime;
			textFlashingPipeIsShowing = true;
		}

		/// <summary>
		/// Passes the row's text to Select, including the page-switch label when that row is
		/// clicked, then rebuilds the rows around the new selection.
		/// </summary>
		private static void InventoryClick(int row)
		{
			if (Player.Tank == null)
			{
				return;
			}

			CancelAdjusting(true, true, true);

			Player.Tank.Inventory.Select(visibleInventory[row]);
			CalculateVisibleInventory();
			Audio.AudioPlayer.PlaySound(clickSoundEffect);
		}

		/// <summary>
		/// The click sound plays before the checks, so an ignored click still sounds. Clicks are
		/// ignored when this tank is dead or dying, or the target is this tank or dead. Rotation is
		/// atan2(dx, -dz) in degrees minus 180. A target straight along -Z gives -180, and one
		/// along +X gives -90.
		/// </summary>
		private static void AimClick(int row)
		{
			AudioPlayer.PlaySound(clickSoundEffect);
			
			if (Player.Tank.State == Tank.States.Dead || Player.Tank.State == Tank.States.Dying || TankList.Tanks[row] == Player.Tank || TankList.Tanks[row].State == Tank.States.Dead)
			{
				return;
			}

			Vector3 relativeDistance = TankList.Tanks[row].Position - Player.Tank.Position;

			Player.Tank.Rotate = (int)Math.Round((Math.Atan2(relativeDistance.X, -relativeDistance.Z) * 360 / MathHelper.TwoPi) - 180);

			UpdateAim();
			showAimUntil = Configuration.AimVisibleTime;

			// Switches the camera to a cross-section view between this tank and the target.
			Camera.EnterCrossSectionMode(Player.Tank, TankList.Tanks[row]);
		}

		#endregion

		/// <summary>
		/// Builds a horizontal unit vector from Rotate in degrees as (-sin, 0, -cos). Rotate 0
		/// gives (0,0,-1) and 90 gives (-1,0,0). The terrain aim is only updated for a living tank.
		/// Its anchor point is the tank position with Z negated, moved 10 units along the tank's
		/// DirectionVector.
		/// </summary>
		private static void UpdateAim()
		{
			float x = (float)-Math.Sin(MathHelper.ToRadians(Player.Tank.Rotate));
			float y = 0;
			float z = (float)-Math.Cos(MathHelper.ToRadians(Player.Tank.Rotate));

			Vector3 aim = new Vector3(x, y, z);
			aim.Normalize();

			if (Player.Tank.State != Tank.States.Dead && Player.Tank.State != Tank.States.Dying)
			{
				Terrain.AimDirectionVector = aim;
				Terrain.AimRandomPointOnLine = new Vector3(Player.Tank.Position.X, 0, -Player.Tank.Position.Z) + (Player.Tank.DirectionVector * 10);
			}
		}

		/// <summary>
		/// Immediate sort mode paints in call order, and NonPremultiplied blending honours the
		/// straight alpha set on the fading texts and help overlay. The name strip is painted
		/// before the panel, so the panel background lies over it. Help is painted last so it
		/// covers the panel. The radar draws after End, outside this batch.
		/// </summary>
		public static void Draw(float lightness)
		{
			Scorched.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

			DrawName(lightness);
			Scorched.SpriteBatch.Draw(background, rectBackground, ColorUtil.Tint(Color.White, lightness));
			DrawButtons(lightness);

			if (Scorched.GameInfo.CurrentState == Scorched.IngameState)
			{
				DrawBars(lightness);
			}

			if (Scorched.GameInfo.CurrentState == Scorched.IngameState || Scorched.GameInfo.CurrentState == Scorched.ShopState)
			{
				DrawInventory(lightness);
			}

			DrawScore(lightness);
			DrawTransmissions(lightness);

			DrawCashAwards(lightness);

			DrawInfoText(lightness);

			DrawHelp();

			Scorched.SpriteBatch.End();

			if (Scorched.GameInfo.CurrentState == Scorched.IngameState)
			{
				radar.Draw(lightness);
			}
		}

		/// <summary>
		/// Returns a copy of the panel's screen area.
		/// </summary>
		public static Rectangle GetHudArea()
		{
			return new Rectangle(rectBackground.X, rectBackground.Y, rectBackground.Width, rectBackground.Height);
		}

		private static void DrawName(float lightness)
		{
			Scorched.SpriteBatch.Draw(nameBackground, rectPlayerName, ColorUtil.Tint(Player.Tank.TextColor, lightness));

			// The offset swings between 0 and maxNameScroll along a sine: progress 0.25 gives
			// sin(π/2) = 1 and a full scroll, and 0.75 gives 0.
			int tempNameScroll = (int)(maxNameScroll * (((Math.Sin(nameScrollProgress * ((float)Math.PI * 2)))) / 2 + 0.5));

			Scorched.SpriteBatch.DrawString(spriteFont, Player.Tank.Name, new Vector2(rectPlayerName.X + 1 - tempNameScroll, rectPlayerName.Y), ColorUtil.Tint(Player.Tank.TextColor, lightness), 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
		}

		/// <summary>
		/// Pressed art takes precedence over hover art; an idle button draws nothing and the
		/// background shows.
		/// </summary>
		private static void DrawButtons(float lightness)
		{
			// Weapons
			if (currentButtonDown == Buttons.WeaponsDown)
			{
				Scorched.SpriteBatch.Draw(buttonArrowDownPressed, rectButtonArrowDown, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.WeaponsDown)
			{
				Scorched.SpriteBatch.Draw(buttonArrowDownHover, rectButtonArrowDown, ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.WeaponsUp)
			{
				Scorched.SpriteBatch.Draw(buttonArrowUpPressed, rectButtonArrowUp, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.WeaponsUp)
			{
				Scorched.SpriteBatch.Draw(buttonArrowUpHover, rectButtonArrowUp, ColorUtil.Tint(Color.White, lightness));
			}
			
			if (currentButtonDown == Buttons.PowerLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftPressed, rectButtonPowerArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.PowerLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftHover, rectButtonPowerArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.PowerRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightPressed, rectButtonPowerArrowRight, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.PowerRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightHover, rectButtonPowerArrowRight, ColorUtil.Tint(Color.White, lightness));
			}
			
			if (currentButtonDown == Buttons.AngleLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftPressed, rectButtonAngleArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.AngleLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftHover, rectButtonAngleArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.AngleRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightPressed, rectButtonAngleArrowRight, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.AngleRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightHover, rectButtonAngleArrowRight, ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.RotateLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftPressed, rectButtonRotateArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.RotateLeft)
			{
				Scorched.SpriteBatch.Draw(buttonArrowLeftHover, rectButtonRotateArrowLeft, ColorUtil.Tint(Color.White, lightness));
			}
			if (currentButtonDown == Buttons.RotateRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightPressed, rectButtonRotateArrowRight, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.RotateRight)
			{
				Scorched.SpriteBatch.Draw(buttonArrowRightHover, rectButtonRotateArrowRight, ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonHover == Buttons.ChatInput)
			{
				Scorched.SpriteBatch.Draw(chatInputHover, rectChatInput, ColorUtil.Tint(Color.White, lightness));
			}

			// Fire
			if (!Player.Tank.Inventory.ShotsPageShowing)
			{
				Scorched.SpriteBatch.Draw(buttonUseDisabled, rectButtonFire, ColorUtil.Tint(Color.White, lightness));
			}

			if (Player.Tank.CanFire)
			{
				if (currentButtonDown == Buttons.Fire)
				{
					Scorched.SpriteBatch.Draw(buttonFirePressed, rectButtonFire, ColorUtil.Tint(Color.White, lightness));
				}
				else if (currentButtonHover == Buttons.Fire)
				{
					Scorched.SpriteBatch.Draw(buttonFireHover, rectButtonFire, ColorUtil.Tint(Color.White, lightness));
				}
			}

			

			// The animated label shows the fire frames when a shot is selected (index above -1)
			// and the use frames otherwise.
			if (Player.Tank != null && Player.Tank.CanFire)
			{
				if (Player.Tank.Inventory.SelectedShotIndex > -1)
				{
					Scorched.SpriteBatch.Draw(fireText[fireAnimIndex], rectButtonFireText, ColorUtil.Tint(Color.White, lightness));
				}
				else
				{
					Scorched.SpriteBatch.Draw(useText[fireAnimIndex], rectButtonFireText, ColorUtil.Tint(Color.White, lightness));
				}
			}
			else
			{
				// When firing is blocked, "use disabled" is shown if a shield is selected, then
				// the countdown cover sized in Update.
				if (Player.Tank.Inventory.SelectedShotIndex <= -1 && Player.Tank.Inventory.SelectedShieldIndex > -1)
				{
					Scorched.SpriteBatch.Draw(buttonUseDisabled, rectButtonFire, ColorUtil.Tint(Color.White, lightness));
				}

				Scorched.SpriteBatch.Draw(buttonFireDisabled, rectButtonFireDisabled, ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.Quit)
			{
				Scorched.SpriteBatch.Draw(buttonQuitPressed, rectButtonQuit, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.Quit)
			{
				Scorched.SpriteBatch.Draw(buttonQuitHover, rectButtonQuit, ColorUtil.Tint(Color.White, lightness));
			}

			if (currentButtonDown == Buttons.Help)
			{
				Scorched.SpriteBatch.Draw(buttonHelpPressed, rectButtonHelp, ColorUtil.Tint(Color.White, lightness));
			}
			else if (currentButtonHover == Buttons.Help)
			{
				Scorched.SpriteBatch.Draw(buttonHelpHover, rectButtonHelp, ColorUtil.Tint(Color.White, lightness));
			}

			for (int i = 0; i < TankList.Tanks.Count; i++)
			{
				bool isHovered = false;
				bool isPressed = false;

				if ((int)currentButtonHover == ((int)Buttons.Aim0 + i))
				{
					isHovered = true;
				}

				if ((int)currentButtonDown == ((int)Buttons.Aim0 + i))
				{
					isPressed = true;
				}

				// Hover wins over pressed here. HandleButtons clears hover while the button is
				// held, so the pressed art still shows during a press.
				Scorched.SpriteBatch.Draw(isHovered ? buttonAimHover : isPressed ? buttonAimPressed : buttonAim, rectButtonAim[i], ColorUtil.Tint(Color.White, lightness));
			}

			if (!Configuration.MusicOn)
			{
				Scorched.SpriteBatch.Draw(musicMuted, rectMusicSwitch, ColorUtil.Tint(Color.White, lightness));
			}
		}

		private static void DrawBars(float lightness)
		{
			if (Player.Tank != null)
			{
				Scorched.SpriteBatch.Draw(powerBar, rectPowerBar, ColorUtil.Tint(Color.White, lightness));
				// The three values are truncated to whole numbers for display.
				Scorched.SpriteBatch.DrawString(spriteFontSmall, string.Format("{0}", (int)Player.Tank.Power), vectPower, ColorUtil.Tint(Color.White, lightness));
				Scorched.SpriteBatch.DrawString(spriteFontSmall, string.Format("{0}", (int)Player.Tank.Angle), vectAngle, ColorUtil.Tint(Color.White, lightness));
				Scorched.SpriteBatch.DrawString(spriteFontSmall, string.Format("{0}", (int)Player.Tank.Rotate), vectRotate, ColorUtil.Tint(Color.White, lightness));
			}
		}

		private static void DrawTransmissions(float lightness)
		{
			if (transmissions.Count > 0)
			{
				int rowHeight = 14;
				Vector2 pos;
				int i = transmissions.Count - 1;
				// Rows are 14 pixels tall, starting at the bottom with the newest line and
				// stopping before y reaches 0. With the 120-pixel log that is y = 106 down to 8,
				// eight rows.
				for (int y = rectChatLog.Height - rowHeight; y > 0 && i >= 0; i--, y -= rowHeight)
				{
					pos = new Vector2(rectChatLog.X + 4, rectChatLog.Y + y);
					Scorched.SpriteBatch.DrawString(spriteFont, transmissions[i].Text, pos, ColorUtil.Tint(transmissions[i].Color, lightness), 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
				}
			}

			if (currentTransmission.Length > 0)
			{
				Vector2 pos = new Vector2(rectChatInput.X + 4, rectChatInput.Y);
				Scorched.SpriteBatch.DrawString(spriteFont, currentVisibleTransmission, pos, ColorUtil.Tint(Color.White, lightness), 0, new Vector2(0, 0), 0.75f, SpriteEffects.None, 1);
			}

			if (isTyping && textFlashingPipeIsShowing)
			{
				// The caret sits 3 pixels after the visible text's width, measured at 0.7 scale.
				Vector2 pos = new Vector2(rectChatInput.X + (spriteFont.MeasureString(currentVisibleTransmission).X * 0.7f) + 3, rectChatInput.Y);
				Scorched.SpriteBatch.Draw(textFlashingPipe, pos, ColorUtil.Tint(Color.White, lightness));
			}
		}

		private static void DrawCashAwards(float lightness)
		{
			foreach (CashAwardTextItem item in cashAwardTexts)
			{
				// Drawing stops at the first text still at full lifetime, so the queued texts
				// behind it stay hidden until it starts ageing.
				if (item.TimeToLive == Configuration.CashAwardTextLifeTime)
				{
					return;
				}

				// tempFade falls from 1 to 0 over the lifetime. The text moves up from the bottom
				// of rectCashAwarded to its top, stays fully opaque for the first half, then fades
				// linearly: at 0.25 of its life left, alpha is 255*0.5 = 127.
				float tempFade = (float)item.TimeToLive.Ticks / (float)Configuration.CashAwardTextLifeTime.Ticks;
				float temp3 = tempFade > 0.5 ? 1 : tempFade * 2;

				int temp2;
				temp2 = rectCashAwarded.Y + (int)(rectCashAwarded.Height * tempFade);

				Color temp4 = ColorUtil.Tint(Configuration.OnScreenMessageColor, lightness);
				temp4.A = (byte)(255 * temp3);

				DrawText(item.Text, spriteFontBig, temp4, new Vector2(rectCashAwarded.X, temp2));
			}
		}

		private static void DrawInfoText(float lightness)
		{
			// Hidden while paused, but UpdateYourTurnText keeps counting down, so the text can
			// expire unseen.
			if (showInfoTextTimeLeft <= TimeSpan.Zero || Scorched.GameInfo.IsPaused)
			{
				return;
			}

			// The fade is measured against ShowInfoTextTotalTime, not the duration passed to
			// ShowInfoText. A longer duration gives a fraction above 1, which just keeps the text
			// opaque longer.
			float tempFade = (float)showInfoTextTimeLeft.Ticks / (float)Configuration.ShowInfoTextTotalTime.Ticks;
			float temp3 = tempFade > 0.5 ? 1 : tempFade * 2;

			Color temp4 = ColorUtil.Tint(Configuration.OnScreenMessageColor, lightness);
			temp4.A = (byte)(255 * temp3);

			DrawText(infoText, spriteFontHuge, temp4, vectInfoText);
		}

		private static void DrawHelp()
		{
			if (helpFadeTimeLeft == TimeSpan.Zero && !IsShowingHelp)
			{
				return;
			}

			// Opening fades from 0 up to 1 and closing from 1 down to 0. For example, with a
			// 0.5-second fade and 0.125 s left while opening, fade is 1 - 0.25 = 0.75.
			float fade = 1;
			if (helpFadeTimeLeft > TimeSpan.Zero)
			{
				if (IsShowingHelp)
				{
					fade = 1 - (float)(helpFadeTimeLeft.TotalSeconds / Configuration.HelpFadeInTime.TotalSeconds);
				}
				else
				{
					fade = (float)(helpFadeTimeLeft.TotalSeconds / Configuration.HelpFadeInTime.TotalSeconds);
				}
			}

			Color tempColor = new Color(1f, 1f, 1f, fade);
			Scorched.SpriteBatch.Draw(helpBackground, rectHelpBackground, tempColor);
			Scorched.SpriteBatch.Draw(showHelpAtStartup, rectShowHelpAtStartup, tempColor);
			if (currentButtonDown == Buttons.HelpDone)
			{
				Scorched.SpriteBatch.Draw(buttonHelpDonePressed, rectButtonHelpDone, tempColor);
			}
			else if (currentButtonHover == Buttons.HelpDone)
			{
				Scorched.SpriteBatch.Draw(buttonHelpDoneHover, rectButtonHelpDone, tempColor);
			}
			else
			{
				Scorched.SpriteBatch.Draw(buttonHelpDone, rectButtonHelpDone, tempColor);
			}
			// The hover highlight is drawn first and the check mark over it, so a checked box
			// stays visibly checked while hovered.
			if (currentButtonHover == Buttons.ShowHelpAtStartup)
			{
				Scorched.SpriteBatch.Draw(checkboxHover, rectShowHelpAtStartupCheckbox, tempColor);
			}
			if (Configuration.ShowHelpAtStartup)
			{
				Scorched.SpriteBatch.Draw(checkboxChecked, rectShowHelpAtStartupCheckbox, tempColor);
			}
		}

		/// <summary>
		/// Draws a shadow at +2 pixels tinted to 0.2, another at +1 pixel tinted to 0.6, then the
		/// text itself on top.
		/// </summary>
		private static void DrawText(string text, SpriteFont spriteFont, Color textColor, Vector2 pos)
		{
			Color a = textColor;
			Color b = ColorUtil.Tint(a, 0.6f);
			Color c = ColorUtil.Tint(a, 0.2f);

			Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 2, pos.Y + 2), c, 0, new Vector2(1, 1), 1, SpriteEffects.None, 1);
			Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 1, pos.Y + 1), b, 0, new Vector2(1, 1), 1, SpriteEffects.None, 1);
			Scorched.SpriteBatch.DrawString(spriteFont, text, pos, a, 0, new Vector2(1, 1), 1, SpriteEffects.None, 1);
		}

		/// <summary>
		/// The overflow is the name's width at 0.7 scale minus 84 pixels, clamped at 0 so short
		/// names stay still. For example, a name measuring 150 gives 105 - 84 = 21 pixels of
		/// scroll. DrawName uses the last value computed here.
		/// </summary>
		public static void CalculateMaxNameScroll()
		{
			maxNameScroll = (int)(spriteFont.MeasureString(Player.Tank.Name).X * 0.7f - 84);

			if (maxNameScroll < 0) { maxNameScroll = 0; }
		}

		/// <summary>
		/// Rebuilds the visible rows as a seven-row window centred on the selection, where index -1
		/// is the page-switch row. For example, selection 1 gives start -2, which becomes -1 with
		/// end 5, so the switch row plus shots 0–5 are shown. Selection 10 of 12 shots gives rows
		/// 7–11. The pulse is reset to 0.5, its dimmest point.
		/// </summary>
		public static void CalculateVisibleInventory()
		{
			inventorySelectedFlashProgress = 0.5f;

			visibleInventory = new List<string>();
			visibleInventoryNumbers = new List<string>();

			int visibleCount = 7;

			if (Player.Tank.Inventory.ShotsPageShowing)
			{
				int start = Player.Tank.Inventory.SelectedShotIndex - (visibleCount / 2);
				int end = Player.Tank.Inventory.SelectedShotIndex + (visibleCount / 2);

				if (start < -1)
				{
					start = -1;
					end = visibleCount - 2;
				}
				
				if (end >= Player.Tank.Inventory.Shots.Count)
				{
					end = Player.Tank.Inventory.Shots.Count - 1;
				}

				if (start == -1)
				{
					visibleInventory.Add("<Show shields>");
					visibleInventoryNumbers.Add("");
					start = 0;
				}

				for (int i = start; i <= end; i++)
				{
					// Entries named "Parachute" are skipped, and end is pushed one further each
					// time (up to the last shot) so the window still fills.
					if (Player.Tank.Inventory.Shots[i].Name != "Parachute")
					{
						visibleInventory.Add(Player.Tank.Inventory.Shots[i].Name);
						visibleInventoryNumbers.Add(Player.Tank.Inventory.Shots[i].Value.ToString());
					}
					else
					{
						end++;
						if (end >= Player.Tank.Inventory.Shots.Count)
						{
							end = Player.Tank.Inventory.Shots.Count - 1;
						}
					}
				}
			}
			else
			{
				int start = Player.Tank.Inventory.SelectedShieldIndex - (visibleCount / 2);
				int end = Player.Tank.Inventory.SelectedShieldIndex + (visibleCount / 2);

				if (start < -1)
				{
					start = -1;
					end = visibleCount - 2;
				}

				if (end >= Player.Tank.Inventory.Shields.Count)
				{
					end = Player.Tank.Inventory.Shields.Count - 1;
				}

				if (start == -1)
				{
					visibleInventory.Add("<Show weapons>");
					visibleInventoryNumbers.Add("");
					start = 0;
				}

				for (int i = start; i <= end; i++)
				{
					visibleInventory.Add(Player.Tank.Inventory.Shields[i].Name);
					visibleInventoryNumbers.Add(Player.Tank.Inventory.Shields[i].Value.ToString());
				}
			}
		}

		/// <summary>
		/// Selected rows pulse, hovered rows take a hover colour, and the active shield's row shows
		/// "+ON" in place of its count.
		/// </summary>
		private static void DrawInventory(float lightness)
		{
			if (Player.Tank == null)
			{
				return;
			}

			for (int i = 0; i < visibleInventory.Count; i++)
			{
				Color tempColor = ColorUtil.Tint(Configuration.InventoryColor, lightness);

				if ((visibleInventory[i] == Player.Tank.Inventory.SelectedShield) || (visibleInventory[i] == Player.Tank.Inventory.SelectedShot))
				{
					// Maps the pulse to a brightness factor: progress 0 to 0.5 goes from 1 down to
					// 0.5, then 0.5 to 1 goes back up to 1.
					float tempFade = inventorySelectedFlashProgress <= 0.5f ? 1 - inventorySelectedFlashProgress : inventorySelectedFlashProgress;

					Color tempColor2 = ColorUtil.Tint(Configuration.InventoryColorSelected, lightness);
					float r = tempColor2.R * tempFade;
					float g = tempColor2.G * tempFade;
					float b = tempColor2.B * tempFade;
					tempColor = new Color((byte)r, (byte)g, (byte)b);
				}

				if ((i == 0 && currentButtonHover == Buttons.Inventory0) || (i == 1 && currentButtonHover == Buttons.Inventory1) || (i == 2 && currentButtonHover == Buttons.Inventory2) || (i == 3 && currentButtonHover == Buttons.Inventory3) || (i == 4 && currentButtonHover == Buttons.Inventory4) || (i == 5 && currentButtonHover == Buttons.Inventory5) || (i == 6 && currentButtonHover == Buttons.Inventory6))
				{
					// A row that still has the plain inventory colour gets the plain hover colour;
					// a selected (pulsing) row gets the selected-hover colour.
					if (tempColor == Configuration.InventoryColor)
					{
						tempColor = ColorUtil.Tint(Configuration.InventoryColorHover, lightness);
					}
					else
					{
						tempColor = ColorUtil.Tint(Configuration.InventoryColorSelectedHover, lightness);
					}
				}

				Scorched.SpriteBatch.DrawString(spriteFont, visibleInventory[i], new Vector2(rectInventory[i].X, rectInventory[i].Y), tempColor, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
				if (Player.Tank.Inventory.ActiveShield != null && visibleInventory[i] == Player.Tank.Inventory.ActiveShield.ToString())
				{
					Scorched.SpriteBatch.DrawString(spriteFont, "+ON", new Vector2(rectInventory[i].X + 118, rectInventory[i].Y), tempColor, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
				}
				else
				{
					Scorched.SpriteBatch.DrawString(spriteFont, visibleInventoryNumbers[i], new Vector2(rectInventory[i].X + 130, rectInventory[i].Y), tempColor, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
				}
			}
		}

		private static void DrawScore(float lightness)
		{
			for (int i = 0; i < TankList.Tanks.Count; i++)
			{
				// Dead or dying tanks show the text "Disfunctional" in place of their name.
				string temp = TankList.Tanks[i].State != Tank.States.Dead && TankList.Tanks[i].State != Tank.States.Dying ? TankList.Tanks[i].Name : "Disfunctional";
				Color tempTextColor = ColorUtil.Tint(TankList.Tanks[i].TextColor, lightness);
				Color temp1Color = ColorUtil.Tint(TankList.Tanks[i].TextColor, lightness);
				if (TankList.Tanks[i].HighlightDamageTime.Ticks > 0)
				{
					int tempR = temp1Color.R;
					int tempG = temp1Color.G;
					int tempB = temp1Color.B;

					// The damage highlight adds the same brightening to each channel, in
					// proportion to the highlight time left: at half of HighlightDamageTime it
					// adds 127. Channels are clamped at 255, then scaled by lightness.
					tempR += (int)(255f * TankList.Tanks[i].HighlightDamageTime.Ticks / Configuration.HighlightDamageTime.Ticks);
					tempG += (int)(255f * TankList.Tanks[i].HighlightDamageTime.Ticks / Configuration.HighlightDamageTime.Ticks);
					tempB += (int)(255f * TankList.Tanks[i].HighlightDamageTime.Ticks / Configuration.HighlightDamageTime.Ticks);

					if (tempR > 255) { tempR = 255; }
					if (tempG > 255) { tempG = 255; }
					if (tempB > 255) { tempB = 255; }

					temp1Color.R = (byte)(tempR * lightness);
					temp1Color.G = (byte)(tempG * lightness);
					temp1Color.B = (byte)(tempB * lightness);
				}

				float scale = 0.7f;

				if (Scorched.GameInfo.CurrentState == Scorched.IngameState && !Scorched.GameInfo.SimultaneousTurns && TankList.Tanks[i].IsMyTurn)
				{
					// The cycle fraction p becomes |(p - 0.5)/0.5|, running 1 → 0 → 1. Adding 0.5
					// gives a tint factor that swings between 0.5 and 1.5.
					float tempTextFlashingProgress = (float)currentTankFlashCycleLeft.Ticks / (float)Configuration.CurrentTankFlashCycleTotal.Ticks;
					tempTextFlashingProgress = Math.Abs((tempTextFlashingProgress - 0.5f) / 0.5f); // Blink the other way
					tempTextColor = ColorUtil.Tint(tempTextColor, tempTextFlashingProgress + 0.5f);
				}

				Scorched.SpriteBatch.DrawString(spriteFont, temp, new Vector2(rectScoreName[i].X, rectScoreName[i].Y), tempTextColor, 0, new Vector2(1, 1), scale, SpriteEffects.None, 1);
				// Shield and hit points are shown only in the in-game state and only for living
				// tanks; the shield value appears only when a shield is active.
				if (Scorched.GameInfo.CurrentState == Scorched.IngameState && TankList.Tanks[i].State != Tank.States.Dead && TankList.Tanks[i].State != Tank.States.Dying)
				{
					if (TankList.Tanks[i].Inventory.ActiveShield != null)
					{
						Scorched.SpriteBatch.DrawString(spriteFont, TankList.Tanks[i].Inventory.ActiveShield.HitPoints.ToString(), new Vector2(rectScoreShield[i].X, rectScoreShield[i].Y), temp1Color, 0, new Vector2(1, 1), scale, SpriteEffects.None, 1);
					}

					Scorched.SpriteBatch.DrawString(spriteFont, TankList.Tanks[i].HitPoints.ToString(), new Vector2(rectScoreHitPoints[i].X, rectScoreHitPoints[i].Y), temp1Color, 0, new Vector2(1, 1), scale, SpriteEffects.None, 1);
				}
			}
		}

		/// <summary>
		/// One wrapped chat row and the colour it is drawn in.
		/// </summary>
		private class TransmissionItem
		{
			public string Text { get; set; }
			public Color Color { get; set; }
		}

		/// <summary>
		/// A class rather than a struct, so UpdateCashAwardTexts can lower TimeToLive in place
		/// while looping over the list.
		/// </summary>
		private class CashAwardTextItem
		{
			public string Text { get; set; }
			public TimeSpan TimeToLive { get; set; }
		}
	}
}
