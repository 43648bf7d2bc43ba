/*
 * Runs the main menu: a turning planet backdrop, a flame-shaded logo and a button panel that drops
 * in from above, a name field with a pop-out color picker, a sliding settings panel and a fading
 * info overlay. Update moves a pass state machine (falling in, main, falling out, fade out) and
 * three dialog animations, then HandleButtons turns mouse press-and-release pairs into actions and
 * may return the next game state. Layout lives in rectangles that LoadRectangles rebuilds from
 * offsetY and the configured screen size. Draw reads the same fields each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.GameStates.Common;
using Scorched.Planet;
using Scorched.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Scorched.MainMenu
{
    public class MainMenu
    {
        // Textures, Rectangles, Effects ------------------------
        #region Textures
        Texture2D logo;
        Rectangle rectLogo;

        Texture2D nameWithoutColorpicker;
        Rectangle rectNameWithoutColorpicker;

        Texture2D nameWithColorpicker;
        Rectangle rectNameWithColorpicker;
        Rectangle rectNameContent;

        Texture2D buttonNameHover;

        Texture2D colorpicker;
        Texture2D colorpickerMarker;
        Rectangle rectColorpicker;
        Rectangle rectSourceColorpicker;
        Rectangle rectColorpickerContent;
        Rectangle rectColorpickerMarker;

        Texture2D buttonQuit;
        Texture2D buttonQuitHover;
        Texture2D buttonQuitPressed;
        Rectangle rectQuit;

        Texture2D buttonOptions;
        Texture2D buttonOptionsHover;
        Texture2D buttonOptionsPressed;
        Rectangle rectOptions;

        Texture2D buttonFindGame;
        Texture2D buttonFindGameHover;
        Texture2D buttonFindGamePressed;
        Rectangle rectFindGame;

        Texture2D buttonInfo;
        Texture2D buttonInfoHover;
        Texture2D buttonInfoPressed;
        Rectangle rectInfoButton;

        Texture2D buttonColor;
        Texture2D buttonColorHover;
        Rectangle rectColor;
        Rectangle rectColorContent;

        Texture2D info;
        Rectangle rectInfo;

        Texture2D textFlashingPipe;

        Texture2D settingsBackground;
        Rectangle rectSettings;
        Rectangle rectServerStatus;

        Texture2D buttonDoneHover;
        Texture2D buttonDonePressed;
        Rectangle rectDone;

        Texture2D buttonLeftHover;
        Texture2D buttonLeftPressed;
        Rectangle rectLeft;

        Texture2D buttonRightHover;
        Texture2D buttonRightPressed;
        Rectangle rectRight;

        Rectangle rectResolution;

        Texture2D buttonFullscreenHover;
        Texture2D fullscreenYes;
        Rectangle rectFullscreen;
        #endregion

        private Effect logoEffect;

        /// <summary>
        /// Outside marks a press that began over no button, so dragging that press onto a button
        /// and releasing there does not fire it.
        /// </summary>
        enum Buttons { None, Outside, Name, Quit, Settings, Info, FindGame, ColorButton, Colorpicker, Left, Right, Fullscreen, Done };
        /// <summary>
        /// Opening and Closing are the animated states; most click handlers only act when a dialog
        /// is fully Closed or fully Open.
        /// </summary>
        enum DialogState { Closed, Opening, Open, Closing };
        /// <summary>
        /// Passes run in order: FallingIn until the panel lands, Main while the user interacts,
        /// then FallingOut, FadeOut and Exit once a game is found or offline mode starts.
        /// </summary>
        enum Passes { FallingIn, Main, FallingOut, FadeOut, Exit };

        /// <summary>
        /// Pixels of the color picker texture indexed as [x, y], filled once by TextureTo2DArray so
        /// a click can read a color without touching the GPU.
        /// </summary>
        Color[,] colorpickerColors;

        /// <summary>
        /// Each dialog animation has a main movement time followed by a rebound time in which it
        /// settles back by reboundY pixels; an opening picker runs 350 + 150 = 500 ms in all.
        /// </summary>
        TimeSpan colorpickerTotalAnimTime = TimeSpan.FromMilliseconds(350);
        TimeSpan colorpickerReboundAnimTime = TimeSpan.FromMilliseconds(150);
        TimeSpan settingsTotalAnimTime = TimeSpan.FromMilliseconds(450);
        TimeSpan settingsReboundAnimTime = TimeSpan.FromMilliseconds(150);
        TimeSpan infoTotalAnimTime = TimeSpan.FromMilliseconds(450);

        TimeSpan fadeOut = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Overshoot in pixels used by both the color picker and settings rebound.
        /// </summary>
        int reboundY = 15;

        /// <summary>
        /// Panel fall speeds in pixels per second while falling in and falling out.
        /// </summary>
        int fallSpeedStart = 180,
            fallSpeedEnd = 600;

        /// <summary>
        /// Screen Y at which the settings panel comes to rest; the settings buttons are laid out
        /// against this value, not the panel's moving Y.
        /// </summary>
        int settingsTargetY = 250;

        TimeSpan currentFadeOutTime = TimeSpan.Zero;

        string serverStatus = "";

        TimeSpan timeLeftFadingIn;

        bool isTyping;
        TimeSpan textFlashingPipeAnimCurrentDelay;
        bool textFlashingPipeIsShowing;
        SpriteFont spriteFontBig, spriteFontSmall;

        /// <summary>
        /// Vertical offset of the whole panel, starting negative so it sits above the screen; with
        /// a 1280 wide screen it starts at -(120 + (1280 - 630) / 2) = -445 and rises to 0.
        /// </summary>
        int offsetY = (-1 * (120 + ((Conf.Configuration.ScreenWidth - 630) / 2)));

        FlameHandler flameHandler;

        /// <summary>
        /// Resolutions that fit the current display, filled by LoadResolutions;
        /// selectedResolutionIndex points into this list.
        /// </summary>
        List<Vector2> resolutions;
        int selectedResolutionIndex;

        bool fullscreen;

        /// <summary>
        /// currentButtonDown remembers which button took the left-button press; an action fires
        /// only when the button is released over that same button.
        /// </summary>
        Buttons currentButtonDown = Buttons.None,
                currentButtonHover = Buttons.None;

        DialogState colorpickerState = DialogState.Closed,
                    settingsState = DialogState.Closed,
                    infoState = DialogState.Closed;

        Passes currentPass = Passes.FallingIn;

        bool colorpickerMarkerVisible;

        /// <summary>
        /// lookingForGameTimeoutLeft counts down while a server search runs; when it reaches zero
        /// the menu falls back to offline mode.
        /// </summary>
        TimeSpan colorpickerAnimFrame, settingsAnimFrame, infoAnimFrame, lookingForGameTimeoutLeft = TimeSpan.Zero;


        private Planet.Planet planet;

        private SoundEffect clickSoundEffect;
        /// <summary>
        /// Returned by EnterGame when this client is not the host; it must be set before the
        /// fade-out ends.
        /// </summary>
        public GameState NextGameState;
        public bool IsLookingForGame = false;

        /// <summary>
        /// LoadContent must come before Setup, since Setup calls LoadRectangles, which reads
        /// texture widths and heights.
        /// </summary>
        public MainMenu()
        {
            planet = new Planet.Planet();
            LoadContent();
            Setup();
        }

        /// <summary>
        /// Loads every menu texture, the logo shader, the fonts and the click sound, and derives
        /// state from them. ButtonDoneClick calls this again after a resolution change, because the
        /// shader's projection matrix and the resolution list depend on the display.
        /// </summary>
        public void LoadContent()
        {
            logo = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\logo");
            nameWithoutColorpicker = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\name_without_colorpicker");
            nameWithColorpicker = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\name_with_colorpicker");
            buttonNameHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_name_hover");
            colorpicker = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\colorpicker");
            colorpickerMarker = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\colorpicker_marker");
            buttonQuit = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_quit");
            buttonQuitHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_quit_hover");
            buttonQuitPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_quit_pressed");
            buttonOptions = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_options");
            buttonOptionsHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_options_hover");
            buttonOptionsPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_options_pressed");
            buttonFindGame = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_find_game");
            buttonFindGameHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_find_game_hover");
            buttonFindGamePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_find_game_pressed");
            buttonInfo = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_info");
            buttonInfoHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_info_hover");
            buttonInfoPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_info_pressed");
            buttonColor = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_color");
            buttonColorHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_color_hover");
            info = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\info");
            textFlashingPipe = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\text_flashing_pipe_big");
            settingsBackground = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\settings_background");
            buttonDoneHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_done_hover");
            buttonDonePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_done_pressed");
            buttonLeftHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_arrow_left_hover");
            buttonLeftPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_arrow_left_pressed");
            buttonRightHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_arrow_right_hover");
            buttonRightPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\button_arrow_right_pressed");
            buttonFullscreenHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\fullscreen_hover");
            fullscreenYes = Scorched.ContentManager.Load<Texture2D>(@"Sprites\MainMenu\fullscreen_yes");
            logoEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\MainMenu\logo");
            // The logo size is passed to the shader so it can map its texture coordinates to
            // pixels.
            logoEffect.Parameters["logoTexture"].SetValue(logo);
            logoEffect.Parameters["imgWidth"].SetValue(logo.Width);
            logoEffect.Parameters["imgHeight"].SetValue(logo.Height);
            // Orthographic projection from pixel coordinates (origin top-left, Y down) to clip
            // space, shifted by half a pixel, so the logo drawn through this effect lands on the
            // same pixels SpriteBatch would use; it is built from the current viewport and goes
            // stale after a resize.
            Matrix proj = Matrix.CreateOrthographicOffCenter(0, Scorched.GraphicsManager.GraphicsDevice.Viewport.Width, Scorched.GraphicsManager.GraphicsDevice.Viewport.Height, 0, 0, 1);
            Matrix half = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            logoEffect.Parameters["MatrixTransform"].SetValue(half * proj);
            spriteFontBig = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial16");
            spriteFontSmall = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial10");

            // The flame simulation is sized to the logo so its positions match the logo texture
            // the shader samples.
            flameHandler = new FlameHandler(logo.Width, logo.Height);

            // Also resets fullscreen and, if the configured size is in the list,
            // selectedResolutionIndex, so reloading content throws away any unsaved settings
            // choices.
            LoadResolutions();

            colorpickerColors = TextureTo2DArray(colorpicker);

            clickSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\click");
        }

        /// <summary>
        /// Rebuilds every layout rectangle from the screen size and offsetY. The buttons hang off
        /// one 630 by 398 block centred horizontally and placed 175 px below the logo, so moving
        /// offsetY moves the logo and all buttons together. With a 720 px high screen and offsetY
        /// 0, rectLogo.Y is (720 - 560) / 2 = 80 and the block starts at Y 255.
        /// </summary>
        private void LoadRectangles()
        {
            rectLogo = new Rectangle(((Conf.Configuration.ScreenWidth - logo.Width) / 2) + 30, ((Conf.Configuration.ScreenHeight - 560) / 2) + offsetY, logo.Width, logo.Height);
            Rectangle all = new Rectangle(((Conf.Configuration.ScreenWidth - 630) / 2), rectLogo.Y + 175, 630, 398);

            rectNameWithoutColorpicker = new Rectangle(all.X, all.Y + 64, nameWithoutColorpicker.Width, nameWithoutColorpicker.Height);
            rectNameWithColorpicker = new Rectangle(all.X, all.Y + 64, nameWithColorpicker.Width, nameWithColorpicker.Height);
            rectColor = new Rectangle(rectNameWithoutColorpicker.X + 225, rectNameWithoutColorpicker.Y + 7, 41, 30);
            rectColorContent = new Rectangle(rectColor.X + 4, rectColor.Y + 4, 33, 22);
            rectNameContent = new Rectangle(rectNameWithoutColorpicker.X + 8, rectNameWithoutColorpicker.Y + 7, buttonNameHover.Width, buttonNameHover.Height);
            // The picker starts as an 8 px strip under the name panel, drawn from the bottom 8
            // rows of its texture; Update grows both rectangles while it opens.
            rectColorpicker = new Rectangle(rectNameWithColorpicker.X, rectNameWithColorpicker.Y + rectNameWithColorpicker.Height, colorpicker.Width, 8);
            rectSourceColorpicker = new Rectangle(0, colorpicker.Height - 8, colorpicker.Width, 8);
            // Clickable picker area relative to the name panel; ColorpickerClick turns positions
            // inside it into texture coordinates.
            rectColorpickerContent = new Rectangle(rectNameWithoutColorpicker.X + 12, rectNameWithoutColorpicker.Y + 53, 250, 193);
            rectColorpickerMarker = new Rectangle(0, 0, 5, 5);

            rectQuit = new Rectangle(all.X + 303, all.Y, buttonQuit.Width, buttonQuit.Height);
            rectOptions = new Rectangle(all.X + 202, all.Y, buttonOptions.Width, buttonOptions.Height);
            rectFindGame = new Rectangle(all.X, all.Y, buttonFindGame.Width, buttonFindGame.Height);
            rectInfoButton = new Rectangle(all.X + 101, all.Y, buttonFindGame.Width, buttonFindGame.Height);

            rectInfo = new Rectangle((Conf.Configuration.ScreenWidth - info.Width) / 2, (Conf.Configuration.ScreenHeight - info.Height) / 2, info.Width, info.Height);

            // The settings panel starts at Y = ScreenHeight, just below the visible area, and
            // Update slides it up to settingsTargetY.
            rectSettings = new Rectangle((Conf.Configuration.ScreenWidth - settingsBackground.Width) / 2, Conf.Configuration.ScreenHeight, settingsBackground.Width, settingsBackground.Height);
            // The settings controls are placed against settingsTargetY, so they line up with the
            // panel only when it is fully open; HandleButtons only tests them in that state.
            rectLeft = new Rectangle(rectSettings.X + 131, settingsTargetY + 19, buttonLeftHover.Width, buttonLeftHover.Height);
            rectRight = new Rectangle(rectSettings.X + 223, settingsTargetY + 19, buttonRightHover.Width, buttonRightHover.Height);
            rectResolution = new Rectangle(rectSettings.X + 150, settingsTargetY + 24, 70, 10);
            rectFullscreen = new Rectangle(rectSettings.X + 130, settingsTargetY + 48, buttonFullscreenHover.Width, buttonFullscreenHover.Height);
            rectDone = new Rectangle(rectSettings.X + 481, settingsTargetY + 210, buttonDoneHover.Width, buttonDoneHover.Height);
        }

        /// <summary>
        /// Keeps only the fixed candidate sizes that fit inside the display mode. On a 1920x1080
        /// display 1600x1200 and 2560x1440 are dropped, leaving six entries, and a configured
        /// 1280x720 selects index 2.
        /// </summary>
        private void LoadResolutions()
        {
            resolutions = new List<Vector2>();

            List<Vector2> possibleResolutions = new List<Vector2>();
                possibleResolutions.Add(new Vector2(1024, 768));
            possibleResolutions.Add(new Vector2(1152, 864));
            possibleResolutions.Add(new Vector2(1280, 720));
            possibleResolutions.Add(new Vector2(1280, 960));
            possibleResolutions.Add(new Vector2(1600, 900));
            possibleResolutions.Add(new Vector2(1600, 1200));
            possibleResolutions.Add(new Vector2(1920, 1080));
            possibleResolutions.Add(new Vector2(2560, 1440));

            int screenWidth = Scorched.GraphicsManager.GraphicsDevice.DisplayMode.Width;
            int screenHeight = Scorched.GraphicsManager.GraphicsDevice.DisplayMode.Height;

            for (int i = 0; i < possibleResolutions.Count; i++)
            {
                if (possibleResolutions[i].X <= screenWidth && possibleResolutions[i].Y <= screenHeight)
                {
                    resolutions.Add(possibleResolutions[i]);

                    // If the configured size is not in the filtered list, selectedResolutionIndex
                    // keeps its previous value, which is 0 on the first load.
                    if (possibleResolutions[i].X == Conf.Configuration.ScreenWidth && possibleResolutions[i].Y == Conf.Configuration.ScreenHeight)
                        selectedResolutionIndex = resolutions.Count - 1;
                }
            }

            fullscreen = Conf.Configuration.Fullscreen;
        }

        /// <summary>
        /// Resets the menu to its starting point: fade-in timer, no search running, no buttons
        /// held, all dialogs closed, the panel back above the screen in the FallingIn pass and the
        /// layout rebuilt.
        /// </summary>
        public void Setup()
        {
            planet.Setup();
            serverStatus = "";
            timeLeftFadingIn = Conf.Configuration.FadeInTime;
            lookingForGameTimeoutLeft = TimeSpan.Zero;

            currentButtonDown = Buttons.None;
            currentButtonHover = Buttons.None;

            colorpickerState = DialogState.Closed;
            settingsState = DialogState.Closed;
            infoState = DialogState.Closed;

            currentPass = Passes.FallingIn;

            // Recomputed here because the screen width may have changed since the field
            // initializer ran.
            offsetY = (-1 * (120 + ((Conf.Configuration.ScreenWidth - 630) / 2)));
            colorpickerMarkerVisible = false;
            colorpickerAnimFrame = TimeSpan.Zero;
            settingsAnimFrame = TimeSpan.Zero;
            infoAnimFrame = TimeSpan.Zero;

            LoadRectangles();
        }

        /// <summary>
        /// GetData fills a row-major array, so pixel (x, y) sits at x + y * width. On a 250 px wide
        /// texture, pixel (3, 2) comes from index 3 + 2 * 250 = 503.
        /// </summary>
        private Color[,] TextureTo2DArray(Texture2D texture)
        {
            Color[] colors1D = new Color[texture.Width * texture.Height];
            texture.GetData(colors1D);

            Color[,] colors2D = new Color[texture.Width, texture.Height];
            for (int x = 0; x < texture.Width; x++)
                for (int y = 0; y < texture.Height; y++)
                    colors2D[x, y] = colors1D[x + y * texture.Width];

            return colors2D;
        }

        /// <summary>
        /// Right-aligns the status text 20 px from the right edge and 30 px above the bottom. On a
        /// 1280 wide screen, text measuring 200 px starts at X 1060.
        /// </summary>
        public void SetServerStatus(string text)
        {
            serverStatus = text;

            rectServerStatus.Y = Conf.Configuration.ScreenHeight - 30;
            rectServerStatus.X = Conf.Configuration.ScreenWidth - (int)spriteFontSmall.MeasureString(text).X - 20;
        }

        /// <summary>
        /// Called once per frame. It advances the fade-in, the planet, the pass state machine, the
        /// search timeout, the three dialog animations and name typing, then hands the mouse to
        /// HandleButtons. A non-null return is the state to switch to.
        /// </summary>
        public GameState Update(GameTime gameTime, KeyboardState keyboardState, KeyboardState lastKeyboardState, MouseState mouseState, MouseState lastMouseState)
        {
            AudioPlayer.Update(gameTime);

            if (timeLeftFadingIn > TimeSpan.Zero)
                timeLeftFadingIn = timeLeftFadingIn.Subtract(gameTime.ElapsedGameTime);

            planet.Rotate(Vector3.Up, 0.001f);

            planet.Update(gameTime);

            if (currentPass == Passes.FallingIn)
            {
                // The frame's movement is cast to int, so fractional pixels are lost each frame;
                // at 60 frames per second each frame adds about 3 px.
                offsetY += (int)(fallSpeedStart * gameTime.ElapsedGameTime.TotalSeconds);

                // Clamps to 0 so the panel stops exactly at its resting layout before the Main
                // pass begins.
                if (offsetY > 0)
                {
                    offsetY = 0;
                    currentPass = Passes.Main;
                }

                // Rectangles depend on offsetY, so they are rebuilt on every frame the panel
                // moves.
                LoadRectangles();
            }
            else if (currentPass == Passes.FallingOut)
            {
                offsetY += (int)(fallSpeedEnd * gameTime.ElapsedGameTime.TotalSeconds);
                // Once the panel has moved a full screen height down it is off screen and the
                // fade-out starts.
                if (offsetY > Conf.Configuration.ScreenHeight)
                    currentPass = Passes.FadeOut;

                LoadRectangles();
            }
            else if (currentPass == Passes.FadeOut)
            {
                currentFadeOutTime = currentFadeOutTime.Add(gameTime.ElapsedGameTime);

                // After the 1000 ms fade-out, EnterGame picks the next state and this method
                // returns it.
                if (currentFadeOutTime >= fadeOut)
                    return EnterGame();
            }
            else
            {
                // The timeout only runs while a search has been started and is still flagged as
                // running; GameFound clears both, which stops it.
                if (lookingForGameTimeoutLeft > TimeSpan.Zero && Scorched.MainMenuState.IsLookingForGame)
                {
                    lookingForGameTimeoutLeft -= gameTime.ElapsedGameTime;

                    if (lookingForGameTimeoutLeft <= TimeSpan.Zero)
                    {
                        SetServerStatus("Couldn't connect to server! Running offline mode...");
                        Scorched.MainMenuState.IsLookingForGame = false;

                        // Go offline mode
                        Scorched.GameInfo.IsOfflineMode = true;
                        Scorched.GameInfo.IsHost = true;
                        Scorched.GameInfo.MySlot = 0;
                        // Offline mode uses slot 0 and the first tank, and starts the same
                        // falling-out path a found game would.
                        Scorched.Player.Tank = Actors.TankList.Tanks[0];
                        currentPass = Passes.FallingOut;
                    }
                }
            }

            Point mouseOn = new Point(mouseState.X, mouseState.Y);
            bool leftButtonDown = mouseState.LeftButton == ButtonState.Pressed;

            flameHandler.Update(gameTime);

            // The picker timeline runs 0 to 500 ms: forward while opening, backward while closing,
            // so reversing mid-animation continues from the current height.
            if (colorpickerState == DialogState.Opening)
            {
                colorpickerAnimFrame = colorpickerAnimFrame.Add(gameTime.ElapsedGameTime);
                if (colorpickerAnimFrame >= colorpickerTotalAnimTime + colorpickerReboundAnimTime)
                {
                    // On completion the frame is clamped and the source switches to a fixed band
                    // of the texture; since the state is now Open, the block below no longer
                    // changes the height.
                    colorpickerAnimFrame = colorpickerTotalAnimTime + colorpickerReboundAnimTime;
                    rectSourceColorpicker.Y = 8;
                    rectSourceColorpicker.Height = colorpicker.Height - 8;
                    colorpickerState = DialogState.Open;
                }
            }
            else if (colorpickerState == DialogState.Closing)
            {
                colorpickerAnimFrame = colorpickerAnimFrame.Subtract(gameTime.ElapsedGameTime);
                if (colorpickerAnimFrame <= TimeSpan.Zero)
                {
                    colorpickerAnimFrame = TimeSpan.Zero;
                    colorpickerState = DialogState.Closed;
                }
            }

            if (colorpickerState == DialogState.Closing || colorpickerState == DialogState.Opening)
            {
                // First phase: the strip grows from 8 px to the full texture height. At 175 ms, n
                // = 0.5 and the height is 8 + (H - 8) * 0.5. The source Y is H minus that height,
                // so the texture is revealed from its bottom rows upward.
                if (colorpickerAnimFrame <= colorpickerTotalAnimTime)
                {
                    float n = (float)(colorpickerAnimFrame.TotalSeconds / colorpickerTotalAnimTime.TotalSeconds);
                    rectColorpicker.Height = (int)(8 + ((colorpicker.Height - 8) * n));
                    rectSourceColorpicker.Height = rectColorpicker.Height;
                    rectSourceColorpicker.Y = colorpicker.Height - rectColorpicker.Height;
                }
                else
                {
                    float n = (float)((colorpickerAnimFrame.TotalSeconds - colorpickerTotalAnimTime.TotalSeconds) / colorpickerReboundAnimTime.TotalSeconds);
                    rectColorpicker.Height = (int)(colorpicker.Height - reboundY * n);
                    rectSourceColorpicker.Height = rectColorpicker.Height;
                    rectSourceColorpicker.Y = colorpicker.Height - rectColorpicker.Height;
                }
            }

            // Same timeline scheme as the picker, over 450 + 150 ms, but moving the panel's Y
            // instead of its height.
            if (settingsState == DialogState.Opening)
            {
                settingsAnimFrame = settingsAnimFrame.Add(gameTime.ElapsedGameTime);
                if (settingsAnimFrame >= settingsTotalAnimTime + settingsReboundAnimTime)
                {
                    settingsAnimFrame = settingsTotalAnimTime + settingsReboundAnimTime;
                    rectSettings.Y = settingsTargetY;
                    settingsState = DialogState.Open;
                }
            }
            else if (settingsState == DialogState.Closing)
            {
                settingsAnimFrame = settingsAnimFrame.Subtract(gameTime.ElapsedGameTime);
                if (settingsAnimFrame <= TimeSpan.Zero)
                {
                    settingsAnimFrame = TimeSpan.Zero;
                    settingsState = DialogState.Closed;
                }
            }

            if (settingsState == DialogState.Closing || settingsState == DialogState.Opening)
            {
                if (settingsAnimFrame <= settingsTotalAnimTime)
                {
                    // The first phase slides from ScreenHeight to 15 px above the target. With a
                    // 720 px screen, n = 1 gives 720 - (720 - 250 + 15) = 235, and n = 0.5 gives
                    // 720 - 242 = 478 after the int cast.
                    float n = (float)(settingsAnimFrame.TotalSeconds / settingsTotalAnimTime.TotalSeconds);
                    rectSettings.Y = Conf.Configuration.ScreenHeight - (int)((Conf.Configuration.ScreenHeight - settingsTargetY + reboundY) * n);
                }
                else
                {
                    // The rebound lowers the panel those 15 px back, reaching exactly
                    // settingsTargetY (250) at n = 1.
                    float n = (float)((settingsAnimFrame.TotalSeconds - settingsTotalAnimTime.TotalSeconds) / settingsReboundAnimTime.TotalSeconds);
                    rectSettings.Y = Conf.Configuration.ScreenHeight - (int)(Conf.Configuration.ScreenHeight - settingsTargetY + reboundY - reboundY * n);
                }
            }

            // The info overlay only fades, so its frame counter feeds the alpha in DrawInfo and
            // there is no rebound phase.
            if (infoState == DialogState.Opening)
            {
                infoAnimFrame = infoAnimFrame.Add(gameTime.ElapsedGameTime);
                if (infoAnimFrame >= infoTotalAnimTime)
                {
                    infoState = DialogState.Open;
                }
            }
            else if (infoState == DialogState.Closing)
            {
                infoAnimFrame = infoAnimFrame.Subtract(gameTime.ElapsedGameTime);
                if (infoAnimFrame <= TimeSpan.Zero)
                {
                    infoAnimFrame = TimeSpan.Zero;
                    infoState = DialogState.Closed;
                }
            }

            // While typing, keys edit the configured name directly. Typing ends only on return or
            // on the key reported as 0.
            if (isTyping)
            {
                char? pressedKey = Utils.Typewriter.Update();

                if (pressedKey != null)
                {
                    if (pressedKey == (char)8 /*backspace*/)
                    {
                        if (Conf.Configuration.PreferedName.Length > 0)
                            Conf.Configuration.PreferedName = Conf.Configuration.PreferedName.Remove(Conf.Configuration.PreferedName.Length - 1, 1);
                    }
                    else if (pressedKey == '\n' /*return*/)
                        isTyping = false;
                    else if (pressedKey == 0 /*escape*/)
                        isTyping = false;
                    else
                    {
                        string n = Conf.Configuration.PreferedName + pressedKey;
                        // The 6 px matches the text's left inset in DrawName, so a character is
                        // accepted only if the whole name still fits inside the name box.
                        if (spriteFontBig.MeasureString(n).X + 6 < rectNameContent.Width)
                            Conf.Configuration.PreferedName = n;
                    }
                }

                // The caret blinks: each time the delay runs out it is reset and visibility flips.
                textFlashingPipeAnimCurrentDelay -= gameTime.ElapsedGameTime;
                if (textFlashingPipeAnimCurrentDelay < TimeSpan.Zero)
                {
                    textFlashingPipeAnimCurrentDelay = Conf.Configuration.TextFlashingPipeAnimTime;
                    textFlashingPipeIsShowing = !textFlashingPipeIsShowing;
                }
            }

            return HandleButtons(mouseOn, leftButtonDown, gameTime);
        }

        /// <summary>
        /// Every button follows the same press-and-release pattern. A press over a button claims
        /// currentButtonDown if nothing else holds it; a release over that same button runs its
        /// action; otherwise the button is just hovered. Main-panel buttons respond only while
        /// settings is Closed, settings controls only while it is Open, so nothing responds while
        /// the panel slides. Returns a state only when Quit is released.
        /// </summary>
        private GameState HandleButtons(Point mouseOn, bool leftButtonDown, GameTime gameTime)
        {
            // Any press closes an open info overlay. The same press still reaches the checks below
            // and can claim the button under it.
            if (infoState == DialogState.Open)
            {
                if (leftButtonDown)
                {
                    infoState = DialogState.Closing;
                }
            }

            if (settingsState == DialogState.Closed)
            {
                if (rectFindGame.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.FindGame;
                    else if (!leftButtonDown && currentButtonDown == Buttons.FindGame)
                    {
                        currentButtonDown = Buttons.None;

                        // Checked again because the release happens frames after the press, though
                        // this branch is only entered with settings Closed.
                        if (settingsState == DialogState.Closed)
                        {
                            AudioPlayer.PlaySound(clickSoundEffect);
                            FindGame();
                        }
                    }
                    else
                        currentButtonHover = Buttons.FindGame;
                }
                else if (rectOptions.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Settings;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Settings)
                    {
                        currentButtonDown = Buttons.None;
                        ToggleSettingsClick();
                    }
                    else
                        currentButtonHover = Buttons.Settings;
                }
                else if (rectInfoButton.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Info;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Info)
                    {
                        currentButtonDown = Buttons.None;
                        ShowInfoClick();
                    }
                    else
                        currentButtonHover = Buttons.Info;
                }
                else if (rectQuit.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Quit;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Quit)
                    {
                        currentButtonDown = Buttons.None;

                        if (settingsState == DialogState.Closed)
                            return new GameStates.Quit();
                    }
                    else
                        currentButtonHover = Buttons.Quit;
                }
                else if (rectNameContent.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Name;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Name)
                    {
                        currentButtonDown = Buttons.None;
                        NameClick();
                    }
                    else
                        currentButtonHover = Buttons.Name;
                }
                else if (rectColor.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.ColorButton;
                    else if (!leftButtonDown && currentButtonDown == Buttons.ColorButton)
                    {
                        currentButtonDown = Buttons.None;
                        ToggleColorClick();
                    }
                    else
                        currentButtonHover = Buttons.ColorButton;
                }
                else if (colorpickerState == DialogState.Open && rectColorpickerContent.Contains(mouseOn))
                {
                    if (leftButtonDown && (currentButtonDown == Buttons.None || currentButtonDown == Buttons.Colorpicker))
                    {
                        // Clicked and can click colorpicker

                        currentButtonDown = Buttons.Colorpicker;
                        int x = mouseOn.X - rectColorpickerContent.X,
                            y = mouseOn.Y - rectColorpickerContent.Y;

                        // x and y are already non-negative because the rectangle contains the
                        // point. The check bounds them to the content size before ColorpickerClick
                        // adds its texture offsets.
                        if (x <= rectColorpickerContent.Width && y <= rectColorpickerContent.Height)
                            ColorpickerClick(x, y);
                    }
                    else if (!leftButtonDown && currentButtonDown == Buttons.Colorpicker)
                        currentButtonDown = Buttons.None;
                    else
                        currentButtonHover = Buttons.Colorpicker;
                }
                else
                {
                    currentButtonHover = Buttons.None;
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Outside;
                }
            }
            else if (settingsState == DialogState.Open)
            {
                if (rectLeft.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Left;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Left)
                    {
                        currentButtonDown = Buttons.None;
                        ResolutionLeftClick();
                    }
                    else
                        currentButtonHover = Buttons.Left;
                }
                else if (rectRight.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Right;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Right)
                    {
                        currentButtonDown = Buttons.None;
                        ResolutionRightClick();
                    }
                    else
                        currentButtonHover = Buttons.Right;
                }
                else if (rectFullscreen.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Fullscreen;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Fullscreen)
                    {
                        currentButtonDown = Buttons.None;
                        ToggleFullscreenClick();
                    }
                    else
                        currentButtonHover = Buttons.Fullscreen;
                }
                else if (rectDone.Contains(mouseOn))
                {
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Done;
                    else if (!leftButtonDown && currentButtonDown == Buttons.Done)
                    {
                        currentButtonDown = Buttons.None;
                        ButtonDoneClick();
                    }
                    else
                        currentButtonHover = Buttons.Done;
                }
                else
                {
                    currentButtonHover = Buttons.None;
                    if (leftButtonDown && currentButtonDown == Buttons.None)
                        currentButtonDown = Buttons.Outside;
                }
            }

            // While held, hover is cleared so the draw methods show the pressed image instead.
            // Fullscreen keeps its hover because it has no pressed texture. On release the held
            // button is always let go, even when the release was off the button.
            if (leftButtonDown)
            {
                // Remove pressed overlay on buttons that need to be hovered to keep active
                if (currentButtonHover != Buttons.Fullscreen)
                    currentButtonHover = Buttons.None;
            }
            else
                currentButtonDown = Buttons.None;

            return null;
        }

        /// <summary>
        /// Only toggles in the Main pass and while info is closed. Mid-animation states are left
        /// unchanged, though the click sound still plays.
        /// </summary>
        private void ToggleSettingsClick()
        {
            if (currentPass != Passes.Main)
                return;

            if (infoState != DialogState.Closed)
                return;

            if (settingsState == DialogState.Closed)
                settingsState = DialogState.Opening;
            else if (settingsState == DialogState.Open)
                settingsState = DialogState.Closing;

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        private void ShowInfoClick()
        {
            if (settingsState != DialogState.Closed)
                return;

            // Opens only from Closed. Closing is done by any click in HandleButtons.
            if (infoState == DialogState.Closed)
                infoState = DialogState.Opening;

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// Starts name editing with the caret visible and a fresh blink delay.
        /// </summary>
        private void NameClick()
        {
            if (settingsState != DialogState.Closed)
                return;

            isTyping = true;
            textFlashingPipeAnimCurrentDelay = Conf.Configuration.TextFlashingPipeAnimTime;
            textFlashingPipeIsShowing = true;

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        private void ToggleColorClick()
        {
            if (settingsState != DialogState.Closed)
                return;

            // The marker is hidden on every toggle, since it marks a point inside the picker. An
            // Opening picker is sent to Closing and a Closing one back to Opening.
            colorpickerMarkerVisible = false;
            if (colorpickerState == DialogState.Closed || colorpickerState == DialogState.Closing)
                colorpickerState = DialogState.Opening;
            else
                colorpickerState = DialogState.Closing;

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// x and y are offsets inside rectColorpickerContent. The fixed offsets shift them into the
        /// picker texture's own pixel space. The marker is a 5 px square centred on the cursor,
        /// hence the -2.
        /// </summary>
        private void ColorpickerClick(int x, int y)
        {
            colorpickerMarkerVisible = true;
            rectColorpickerMarker.X = Scorched.MouseState.X - 2;
            rectColorpickerMarker.Y = Scorched.MouseState.Y - 2;

            Color pickedColor = colorpickerColors[x + 12, y + 25];
            Conf.Configuration.PreferedColor = pickedColor;
        }

        /// <summary>
        /// Steps back through the resolution list, wrapping from the first entry to the last.
        /// </summary>
        private void ResolutionLeftClick()
        {
            selectedResolutionIndex--;
            if (selectedResolutionIndex < 0)
                selectedResolutionIndex = resolutions.Count - 1;
            
            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// Steps forward, wrapping from the last entry to the first.
        /// </summary>
        private void ResolutionRightClick()
        {
            selectedResolutionIndex++;
            if (selectedResolutionIndex == resolutions.Count)
                selectedResolutionIndex = 0;
            
            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// Only flips the pending choice; nothing is applied until Done.
        /// </summary>
        private void ToggleFullscreenClick()
        {
            fullscreen = !fullscreen;

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// Always closes the panel. The display is changed only if the chosen size or fullscreen
        /// flag differs from the configuration.
        /// </summary>
        private void ButtonDoneClick()
        {
            settingsState = DialogState.Closing;

            if (Conf.Configuration.ScreenWidth != (int)resolutions[selectedResolutionIndex].X ||
                Conf.Configuration.ScreenHeight != (int)resolutions[selectedResolutionIndex].Y ||
                Conf.Configuration.Fullscreen != fullscreen)
            {
                Conf.Configuration.ScreenWidth = (int)resolutions[selectedResolutionIndex].X;
                Conf.Configuration.ScreenHeight = (int)resolutions[selectedResolutionIndex].Y;
                Conf.Configuration.Fullscreen = fullscreen;

                Scorched.GraphicsManager.PreferredBackBufferWidth = Conf.Configuration.ScreenWidth;
                Scorched.GraphicsManager.PreferredBackBufferHeight = Conf.Configuration.ScreenHeight;
                Scorched.GraphicsManager.IsFullScreen = Conf.Configuration.Fullscreen;
                // After the back buffer changes, content, layout, planet scale, HUD, camera and
                // all game states are rebuilt, since they were sized for the old screen.
                Scorched.GraphicsManager.ApplyChanges();
                
                // Reloading rebuilds the logo shader's projection for the new viewport and
                // refreshes the resolution list.
                LoadContent();
                LoadRectangles();
                planet.SetScale();
                Hud.Hud.Setup();
                Hud.Hud.Player = Scorched.Player;

                Scorched.IntroState = new GameStates.Intro();
                Scorched.LobbyState = new GameStates.Lobby();
                Scorched.StartRoundState = new GameStates.StartRound();
                Scorched.ShopState = new GameStates.Shop();
                Scorched.IngameState = new GameStates.IngameState();
                Scorched.EndOfRoundState = new GameStates.EndOfRound();

                Cam.Camera.Setup(Scorched.GraphicsManager, Conf.Configuration.WorldSize);
            }

            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// A second click while a search is running does nothing. Otherwise it shows the status,
        /// starts the timeout and asks MainMenuState to search.
        /// </summary>
        private void FindGame()
        {
            if (Scorched.MainMenuState.IsLookingForGame == true)
                return;

            SetServerStatus("Connecting to server...");
            lookingForGameTimeoutLeft = Conf.Configuration.LookingForGameTimeout;
            Scorched.MainMenuState.IsLookingForGame = true;
            Scorched.MainMenuState.FindGame();
        }

        /// <summary>
        /// Starts the falling-out sequence and stops the offline timeout, so Update will later
        /// reach EnterGame.
        /// </summary>
        public void GameFound()
        {
            SetServerStatus("Game found!");
            currentPass = Passes.FallingOut;
            lookingForGameTimeoutLeft = TimeSpan.Zero;
            Scorched.MainMenuState.IsLookingForGame = false;
        }

        /// <summary>
        /// Called when the fade-out completes. A joining client writes its own name and color into
        /// its slot and continues to NextGameState. A host copies the match settings from the
        /// configuration, fills slot 0 with the player and slots 1 to 3 with AI tanks, and goes to
        /// the lobby.
        /// </summary>
        private GameState EnterGame()
        {
            // Not host
            if (Scorched.GameInfo.IsHost == false)
            {
                Actors.Ai.AiList.Clear();
                Scorched.GameInfo.TankInfos[Scorched.GameInfo.MySlot].Name = Conf.Configuration.PreferedName;
                Scorched.GameInfo.TankInfos[Scorched.GameInfo.MySlot].Color = Conf.Configuration.PreferedColor;
                Scorched.GameInfo.TankInfos[Scorched.GameInfo.MySlot].IsAi = false;

                LoadRectangles();

                // NextGameState is set up before it is returned, except for the end-of-round
                // state.
                if (NextGameState != Scorched.EndOfRoundState)
                    NextGameState.Setup();

                return NextGameState;
            }

            Scorched.GameInfo.SimultaneousTurns = Conf.Configuration.SimultaneousTurns;
            Scorched.GameInfo.TotalRounds = Conf.Configuration.TotalRounds;
            Scorched.GameInfo.AiAmountDefensive = Conf.Configuration.AiAmountDefensive;
            Scorched.GameInfo.AiAmountStupid = Conf.Configuration.AiAmountStupid;
            Scorched.GameInfo.StartingMoney = Conf.Configuration.StartingMoney;

            Scorched.GameInfo.CurrentRound = 0;
            // Random.Next(0, 5) yields 0 to 4, each cast to a time of day.
            Scorched.GameInfo.TimeOfDay = (World.Weather.TimesOfDay)new Random().Next(0, 5);
            Scorched.GameInfo.TerraformerSettings = new World.TerraformerSettings();

            // Update own
            Scorched.GameInfo.TankInfos[0].Name = Conf.Configuration.PreferedName;
            Scorched.GameInfo.TankInfos[0].Color = Conf.Configuration.PreferedColor;
            Scorched.GameInfo.TankInfos[0].IsAi = false;

            // Active AI's
            Scorched.GameInfo.TankInfos[1].Name = "Bernard Montgomery (AI)";
            Scorched.GameInfo.TankInfos[1].Color = Color.Blue;
            Scorched.GameInfo.TankInfos[1].IsAi = true;
            Scorched.GameInfo.TankInfos[2].Name = "George Patton (AI)";
            Scorched.GameInfo.TankInfos[2].Color = Color.Yellow;
            Scorched.GameInfo.TankInfos[2].IsAi = true;
            Scorched.GameInfo.TankInfos[3].Name = "Georgij Zjukov (AI)";
            Scorched.GameInfo.TankInfos[3].Color = Color.Green;
            Scorched.GameInfo.TankInfos[3].IsAi = true;

            // Set every tank's properties
            for (int i = 0; i < Scorched.GameInfo.TankInfos.Length; i++)
            {
                Actors.TankList.Tanks[i].Name = Scorched.GameInfo.TankInfos[i].Name;
                Actors.TankList.Tanks[i].Color = Scorched.GameInfo.TankInfos[i].Color.ToVector3();
            }

            LoadRectangles();
            Scorched.LobbyState.Setup();
            return Scorched.LobbyState;
        }

        /// <summary>
        /// Pushes the current flame positions and heights into the logo shader; it must run after
        /// flameHandler.Update and before DrawLogo.
        /// </summary>
        private void SetupShaderParameters()
        {
            logoEffect.Parameters["frontFlamePos"].SetValue(flameHandler.FrontFlamePos);
            logoEffect.Parameters["frontFlameHeights"].SetValue(flameHandler.FrontFlameHeights);
            logoEffect.Parameters["backFlamePos"].SetValue(flameHandler.BackFlamePos);
            logoEffect.Parameters["backFlameHeights"].SetValue(flameHandler.BackFlameHeights);
        }

        /// <summary>
        /// Draws back to front: planet, buttons, name, logo, server status, then the settings panel
        /// and info overlay on top.
        /// </summary>
        public void Draw()
        {
            float lightness = 1;
            // The fade-in takes priority over the fade-out. With a 2 s fade-in and 0.5 s left,
            // lightness is 1 - 0.5 / 2 = 0.75. Likewise 250 ms into the 1000 ms fade-out gives
            // 0.75.
            if (timeLeftFadingIn > TimeSpan.Zero)
                lightness = 1 - ((float)timeLeftFadingIn.Ticks / (float)Conf.Configuration.FadeInTime.Ticks);
            else if (currentPass == Passes.FadeOut)
                lightness = 1 - ((float)currentFadeOutTime.Ticks / (float)fadeOut.Ticks);

            planet.Lightness = lightness;
            planet.Draw();

            SetupShaderParameters();
            DrawButtons();
            DrawName();
            DrawLogo();
            DrawServerStatus();

            if (settingsState != DialogState.Closed)
                DrawSettings();

            if (infoState != DialogState.Closed)
                DrawInfo();
        }

        private void DrawButtons()
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The picker panel background is used for the whole Opening, Open and Closing time.
            // The picker is drawn from the partial source band that Update computes.
            if (colorpickerState == DialogState.Closed)
                Scorched.SpriteBatch.Draw(nameWithoutColorpicker, rectNameWithoutColorpicker, Color.White);
            else
            {
                Scorched.SpriteBatch.Draw(nameWithColorpicker, rectNameWithColorpicker, Color.White);
                Scorched.SpriteBatch.Draw(colorpicker, rectColorpicker, rectSourceColorpicker, Color.White);
            }

            if (colorpickerMarkerVisible)
                Scorched.SpriteBatch.Draw(colorpickerMarker, rectColorpickerMarker, Color.White);

            // A pressed image wins over a hover image, which wins over the plain one.
            Scorched.SpriteBatch.Draw(
                currentButtonDown == Buttons.FindGame ? buttonFindGamePressed :
                currentButtonHover == Buttons.FindGame ? buttonFindGameHover :
                buttonFindGame, rectFindGame, Color.White);


            Scorched.SpriteBatch.Draw(
                currentButtonDown == Buttons.Info ? buttonInfoPressed :
                currentButtonHover == Buttons.Info ? buttonInfoHover :
                buttonInfo, rectInfoButton, Color.White);

            Scorched.SpriteBatch.Draw(
                currentButtonDown == Buttons.Settings ? buttonOptionsPressed :
                currentButtonHover == Buttons.Settings ? buttonOptionsHover :
                buttonOptions, rectOptions, Color.White);

            Scorched.SpriteBatch.Draw(
                currentButtonDown == Buttons.Quit ? buttonQuitPressed :
                currentButtonHover == Buttons.Quit ? buttonQuitHover :
                buttonQuit, rectQuit, Color.White);

            if (currentButtonHover == Buttons.Name)
                Scorched.SpriteBatch.Draw(buttonNameHover, rectNameContent, Color.White);

            // The swatch is tinted with the chosen color; converting through Vector3 drops its
            // alpha, so the tint is fully opaque.
            Scorched.SpriteBatch.Draw(buttonColor, rectColorContent, new Color(Conf.Configuration.PreferedColor.ToVector3()));
            if (currentButtonHover == Buttons.ColorButton)
                Scorched.SpriteBatch.Draw(buttonColorHover, rectColorContent, new Color(Conf.Configuration.PreferedColor.ToVector3()));


            Scorched.SpriteBatch.End();
        }

        private void DrawName()
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            if (Conf.Configuration.PreferedName.Length > 0)
                Scorched.SpriteBatch.DrawString(spriteFontBig, Conf.Configuration.PreferedName, new Vector2(rectNameContent.X + 6, rectNameContent.Y + 3), Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 1);

            if (isTyping && textFlashingPipeIsShowing)
            {
                // The caret sits just after the measured name, using the same 6 px inset as the
                // text.
                Vector2 pipePosition = new Vector2(rectNameContent.X + spriteFontBig.MeasureString(Conf.Configuration.PreferedName).X * 1f + 6, rectNameContent.Y + 6);
                Scorched.SpriteBatch.Draw(textFlashingPipe, pipePosition, Color.White);
            }

            Scorched.SpriteBatch.End();
        }

        private void DrawBars()
        {
        }

        private void DrawSettings()
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            Scorched.SpriteBatch.Draw(settingsBackground, rectSettings, Color.White);

            // Here hover wins over pressed. Since HandleButtons clears hover while the button is
            // held, the pressed image still shows then.
            if (currentButtonHover == Buttons.Left)
                Scorched.SpriteBatch.Draw(buttonLeftHover, rectLeft, Color.White);
            else if (currentButtonDown == Buttons.Left)
                Scorched.SpriteBatch.Draw(buttonLeftPressed, rectLeft, Color.White);

            if (currentButtonHover == Buttons.Right)
                Scorched.SpriteBatch.Draw(buttonRightHover, rectRight, Color.White);
            else if (currentButtonDown == Buttons.Right)
                Scorched.SpriteBatch.Draw(buttonRightPressed, rectRight, Color.White);

            if (currentButtonHover == Buttons.Fullscreen)
                Scorched.SpriteBatch.Draw(buttonFullscreenHover, rectFullscreen, Color.White);
            else if (currentButtonDown == Buttons.Fullscreen)
                Scorched.SpriteBatch.Draw(buttonFullscreenHover, rectFullscreen, Color.White);

            if (currentButtonHover == Buttons.Done)
                Scorched.SpriteBatch.Draw(buttonDoneHover, rectDone, Color.White);
            else if (currentButtonDown == Buttons.Done)
                Scorched.SpriteBatch.Draw(buttonDonePressed, rectDone, Color.White);

            // Rebuilt from the panel's current Y so the label slides with the panel. The text is
            // centred on 182 px into the panel: a 60 px wide label starts at rectSettings.X + 152.
            rectResolution = new Rectangle(rectSettings.X + 150, rectSettings.Y + 21, 70, 10);
            string resolutionText = ((int)resolutions[selectedResolutionIndex].X).ToString() + "x" + ((int)resolutions[selectedResolutionIndex].Y).ToString();
            int resolutionTextX = rectSettings.X + (int)(((float)182) - spriteFontSmall.MeasureString(resolutionText).X / 2f);

            Scorched.SpriteBatch.DrawString(spriteFontSmall, resolutionText, new Vector2(resolutionTextX, rectResolution.Y), new Color(160, 160, 160), 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 1);

            if (fullscreen)
            {
                // Placed 2 px inside the fullscreen box, following the panel's current position.
                Rectangle rectFullscreenContent = new Rectangle(rectSettings.X + 130 + 2, rectSettings.Y + 48 + 2, fullscreenYes.Width, fullscreenYes.Height);
                Scorched.SpriteBatch.Draw(fullscreenYes, rectFullscreenContent, Color.White);
            }

            Scorched.SpriteBatch.End();
        }

        private void DrawInfo()
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            Color c = Color.White;
            // Alpha grows with the frame: 225 of 450 ms gives 255 * 0.5, about 127.
            c.A = (byte)(255 * ((float)infoAnimFrame.Ticks / (float)infoTotalAnimTime.Ticks));
            Scorched.SpriteBatch.Draw(info, rectInfo, c);
            Scorched.SpriteBatch.End();
        }

        private void DrawLogo()
        {
            // The logo is drawn through the custom shader. Its pass is applied explicitly so the
            // flame parameters set this frame take effect.
            Scorched.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, logoEffect);
            logoEffect.Techniques[0].Passes[0].Apply();
            Scorched.SpriteBatch.Draw(logo, rectLogo, Color.White);
            Scorched.SpriteBatch.End();
        }

        private void DrawServerStatus()
        {
            // An empty status means nothing to show, so the batch is skipped.
            if (serverStatus == "")
                return;

            Scorched.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            Scorched.SpriteBatch.DrawString(spriteFontSmall, serverStatus, new Vector2(rectServerStatus.X, rectServerStatus.Y), new Color(160, 160, 160), 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 1);
            Scorched.SpriteBatch.End();
        }
    }
}
