/*
 * Runs the between-rounds shop screen. It draws a shader-lit background, the shop panel, the two
 * item lists and the HUD, and it turns mouse clicks on hit rectangles into buys, sells, navigation
 * and a Done signal. Each click that changes the page flag, a per-page index or selectedItem is
 * followed by CalculateVisibleItems, which rebuilds the window of rows that DrawItems paints into
 * rectItems. Update animates the background light and the lamp, runs the autostart countdown and
 * polls input. It marks the local slot ready and sends DoneShopping on Done. Once every tank is
 * ready or the countdown expires, it sets up and returns IngameState, and only the host broadcasts
 * GameInfoChanged first. Setup must be called at the start of each shop visit to reset readiness,
 * selection and the countdown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.Audio;
using Scorched.Conf;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.Network;
using Scorched.Utils;
using ScorchedNetworkMessages;

namespace Scorched.GameStates
{
    /// <summary>
    /// Update returns null to keep the shop active, a Quit state when the HUD confirms quitting, or
    /// the shared IngameState when the round should begin.
    /// </summary>
    public class Shop : GameState
    {
        /// <summary>
        /// The shader that paints the whole background. Its matrix and screen size are set once in
        /// LoadContent, and its light radius and intensity are set every frame in
        /// SetupShaderParameters.
        /// </summary>
        private Effect backgroundEffect;
        /// <summary>
        /// A screen-sized texture created with no pixel data set. It only gives the SpriteBatch a
        /// full-screen quad for backgroundEffect to shade.
        /// </summary>
        private Texture2D background;
        private Texture2D shopBackground;
        /// <summary>
        /// Each button has only a hover sprite and a pressed sprite. When a button is neither
        /// hovered nor pressed, nothing is drawn for it and the panel sprite underneath shows
        /// through.
        /// </summary>
        private Texture2D buttonBuyHover;
        private Texture2D buttonBuyPressed;
        private Texture2D buttonDoneHover;
        private Texture2D buttonDonePressed;
        private Texture2D buttonDownHover;
        private Texture2D buttonDownPressed;
        private Texture2D buttonEndHover;
        private Texture2D buttonEndPressed;
        private Texture2D buttonSellHover;
        private Texture2D buttonSellPressed;
        private Texture2D buttonTopHover;
        private Texture2D buttonTopPressed;
        private Texture2D buttonUpHover;
        private Texture2D buttonUpPressed;
        private Texture2D buttonInitialDefenceHover;
        private Texture2D buttonInitialDefencePressed;
        /// <summary>
        /// Drawn over the panel with lampColor, whose red channel Update animates, so the lamp
        /// pulses independently of the background light.
        /// </summary>
        private Texture2D powerLamp;

        /// <summary>
        /// All of these are screen-space rectangles built in LoadRectangles. They serve both as
        /// draw destinations and as mouse hit areas in HandleButtons.
        /// </summary>
        private Rectangle rectBackground;
        private Rectangle rectShopBackground;
        private Rectangle rectBuy;
        private Rectangle rectDone;
        private Rectangle rectDown;
        private Rectangle rectEnd;
        private Rectangle rectSell;
        private Rectangle rectTop;
        private Rectangle rectUp;
        private Rectangle rectInitialDefence;
        private Rectangle rectPowerLamp;
        /// <summary>
        /// Covers the whole list area. HandleButtons uses it only to decide whether a scroll-wheel
        /// movement should move the selection.
        /// </summary>
        private Rectangle rectAllItems;

        /// <summary>
        /// One rectangle per visible row, shopLines long. Index i is at once the draw position of
        /// visibleItems[i], the hit area for Buttons.Item{i} and the row number passed to
        /// ItemClick.
        /// </summary>
        private Rectangle[] rectItems;
        private Rectangle rectName;

        private SpriteFont spriteFont;

        /// <summary>
        /// The slice of ShotItems or ShieldItems currently on screen, holding at most shopLines
        /// entries. It is replaced, not edited, by every CalculateVisibleItems call.
        /// </summary>
        private List<KeyValuePair<string, int>> visibleItems;

        /// <summary>
        /// Indices into ShotItems and ShieldItems. Each page remembers its own index, so flipping
        /// pages through UpClick or ItemClick sets the target page's index explicitly. Index 0 is
        /// the page-switch row.
        /// </summary>
        private int selectedShotIndex;
        private int selectedShieldIndex;
        /// <summary>
        /// The key of the highlighted row, or an empty string after Setup. DrawItems highlights by
        /// comparing keys. BuyClick and SellClick use it as the inventory name, while the price
        /// they use comes from the per-page index.
        /// </summary>
        private string selectedItem;

        /// <summary>
        /// A fraction of one flash cycle kept in [0, 1]. DrawItems turns it into a brightness
        /// factor for the selected row.
        /// </summary>
        private float itemSelectedFlashProgress;

        /// <summary>
        /// The radius swings between half and six tenths of the screen height. For a 720-pixel-high
        /// screen that is 360 to 432 pixels.
        /// </summary>
        private float maxLightRadius = Configuration.ScreenHeight*0.6f;
        private float minLightRadius = Configuration.ScreenHeight*0.5f;
        private float maxLightIntensity = 0.7f;
        private float minLightIntensity = 0.4f;
        /// <summary>
        /// Recomputed each Update from the pulse position and pushed to the shader in Draw through
        /// SetupShaderParameters.
        /// </summary>
        private float lightRadius;
        private float lightIntensity;
        /// <summary>
        /// backgroundPulseCycleLeft is the time remaining in the current 7000 ms background cycle.
        /// Update divides it by the cycle length to get a position between 0 and 1.
        /// </summary>
        private TimeSpan backgroundPulseCycle = TimeSpan.FromMilliseconds(7000);
        private TimeSpan backgroundPulseCycleLeft = TimeSpan.Zero;

        /// <summary>
        /// Only the red channel of lampColor is animated, between these two bytes. Its green, blue
        /// and alpha stay at the values given here.
        /// </summary>
        private byte maxLampRed = 255;
        private byte minLampRed = 170;
        private Color lampColor = new Color(0, 0.1f, 0.1f, 1);
        private TimeSpan lampPulseCycle = TimeSpan.FromMilliseconds(2000);
        private TimeSpan lampPulseCycleLeft = TimeSpan.Zero;

        /// <summary>
        /// Set when the local player's Done is accepted in Update. HandleButtons then ignores Buy,
        /// Sell and the initial-defence picker, and BuyClick also returns early.
        /// </summary>
        private bool doneShopping;
        /// <summary>
        /// countdownStarted gates the countdown block in Update. countdownLeft is reloaded from
        /// ShopAutostart by both StartCountdown and Setup.
        /// </summary>
        private bool countdownStarted;
        private TimeSpan countdownLeft = Configuration.ShopAutostart;

        /// <summary>
        /// shopLines must agree with the eleven Item0..Item10 enum values and the eleven row
        /// branches in HandleButtons and DrawItems. rectItems is sized from it.
        /// </summary>
        private int shopLines = 11;
        /// <summary>
        /// Horizontal offsets of the price and owned-count columns, measured from the left edge of
        /// each row rectangle.
        /// </summary>
        private int columnPriceX = 130;
        private int columnOwnedX = 356;
        /// <summary>
        /// Chooses which list, index and switch row every click handler and CalculateVisibleItems
        /// work on.
        /// </summary>
        private bool shotsPageShowing = true;

        /// <summary>
        /// Passed as the tint factor to every draw call. It is never changed inside this class.
        /// </summary>
        private float lightness = 1;

        /// <summary>
        /// currentButtonDown persists across frames from press to release. currentButtonHover is
        /// cleared and recomputed on every HandleButtons call.
        /// </summary>
        private Buttons currentButtonDown = Buttons.None;
        private Buttons currentButtonHover = Buttons.None;

        /// <summary>
        /// Each pair is an item name and its price, with row 0 holding the page-switch entry.
        /// SetupItems rebuilds both lists, and GetPrice searches them.
        /// </summary>
        public List<KeyValuePair<string, int>> ShotItems;
        public List<KeyValuePair<string, int>> ShieldItems;

        #region Sounds
        private SoundEffect clickSoundEffect;
        #endregion

        #region Constructors
        /// <summary>
        /// LoadContent must come before anything that needs rectangles, because LoadRectangles
        /// sizes them from the loaded textures. The constructor does not call Setup, so readiness
        /// and the countdown are reset only when Setup runs.
        /// </summary>
        public Shop()
        {
            LoadContent();
            SetupItems();
        }
        #endregion

        #region Content Loading
        /// <summary>
        /// Loads every sprite, the font and the click sound through the shared content manager. It
        /// then configures the fixed shader parameters and builds the layout rectangles.
        /// </summary>
        public void LoadContent()
        {
            backgroundEffect = Scorched.ContentManager.Load<Effect>(@"Shaders\Shop\background");
            background = new Texture2D(Scorched.GraphicsManager.GraphicsDevice, Configuration.ScreenWidth,
                                       Configuration.ScreenHeight);
            shopBackground = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\shop_background");
            buttonBuyHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_buy_hover");
            buttonBuyPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_buy_pressed");
            buttonDoneHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_done_hover");
            buttonDonePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_done_pressed");
            buttonDownHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_down_hover");
            buttonDownPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_down_pressed");
            buttonEndHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_end_hover");
            buttonEndPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_end_pressed");
            buttonSellHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_sell_hover");
            buttonSellPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_sell_pressed");
            buttonTopHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_top_hover");
            buttonTopPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_top_pressed");
            buttonUpHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_up_hover");
            buttonUpPressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\button_up_pressed");
            buttonInitialDefenceHover = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\initial_defence_hover");
            buttonInitialDefencePressed = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\initial_defence_pressed");
            powerLamp = Scorched.ContentManager.Load<Texture2D>(@"Sprites\Shop\power_lamp");
            spriteFont = Scorched.ContentManager.Load<SpriteFont>(@"Fonts\Arial14");

            clickSoundEffect = Scorched.ContentManager.Load<SoundEffect>(@"SoundEffects\click");

            // The projection maps pixel coordinates to clip space, with x running from 0 to the
            // viewport width, y from the viewport height at the bottom to 0 at the top, and depth
            // from 0 to 1.
            Matrix projection = Matrix.CreateOrthographicOffCenter(0, Scorched.GraphicsManager.GraphicsDevice.Viewport.Width,
                                                                   Scorched.GraphicsManager.GraphicsDevice.Viewport.Height, 0, 0,
                                                                   1);
            // The half-pixel shift aligns texels with pixels under the orthographic projection.
            // Top-left is (0,0) and y points down, as in SpriteBatch.
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            // With the framework's row-vector convention, halfPixelOffset * projection shifts a
            // vertex by half a pixel first and then projects it. The screen size parameters come
            // from Configuration rather than from the viewport.
            backgroundEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
            backgroundEffect.Parameters["screenWidth"].SetValue(Configuration.ScreenWidth);
            backgroundEffect.Parameters["screenHeight"].SetValue(Configuration.ScreenHeight);

            // Must run after the textures above are loaded, since the panel position and every
            // button size are read from texture dimensions.
            LoadRectangles();
        }

        /// <summary>
        /// For a 1280x720 screen and a 640x320 panel, the panel lands at X = (1280 - 640) / 2 = 320
        /// and Y = (720 - 320) / 3 = 133 under integer division. Every other rectangle is offset
        /// from that corner.
        /// </summary>
        private void LoadRectangles()
        {
            rectBackground = new Rectangle(0, 0, Configuration.ScreenWidth,
                                           Configuration.ScreenHeight);
            // The shop panel is centred horizontally and placed one third of the way down the free
            // vertical space. All other rectangles are offsets from its corner, so they must match
            // the shop_background sprite layout.
            rectShopBackground = new Rectangle(
                (rectBackground.Width - shopBackground.Width)/2,
                (rectBackground.Height - shopBackground.Height)/3,
                shopBackground.Width,
                shopBackground.Height);

            // The line where DrawName writes the tank name and money. Its 400x16 size is not used
            // as a clip.
            rectName = new Rectangle(rectShopBackground.X + 54, rectShopBackground.Y + 70, 400, 16);
            // Each button's hit area is exactly its hover sprite's size, so the click region
            // matches what is drawn.
            rectBuy = new Rectangle(
                rectShopBackground.X + 526,
                rectShopBackground.Y + 225,
                buttonBuyHover.Width,
                buttonBuyHover.Height);
            rectSell = new Rectangle(
                rectShopBackground.X + 577,
                rectShopBackground.Y + 225,
                buttonSellHover.Width,
                buttonSellHover.Height);
            rectDone = new Rectangle(
                rectShopBackground.X + 533,
                rectShopBackground.Y + 259,
                buttonDoneHover.Width,
                buttonDoneHover.Height);
            rectTop = new Rectangle(
                rectShopBackground.X + 481,
                rectShopBackground.Y + 96,
                buttonTopHover.Width,
                buttonTopHover.Height);
            rectUp = new Rectangle(
                rectShopBackground.X + 481,
                rectShopBackground.Y + 124,
                buttonUpHover.Width,
                buttonUpHover.Height);
            rectDown = new Rectangle(
                rectShopBackground.X + 481,
                rectShopBackground.Y + 241,
                buttonDownHover.Width,
                buttonDownHover.Height);
            rectEnd = new Rectangle(
                rectShopBackground.X + 481,
                rectShopBackground.Y + 269,
                buttonEndHover.Width,
                buttonEndHover.Height);
            rectInitialDefence = new Rectangle(
                rectShopBackground.X + 525,
                rectShopBackground.Y + 86,
                buttonInitialDefenceHover.Width,
                buttonInitialDefenceHover.Height);
            rectPowerLamp = new Rectangle(
                rectShopBackground.X + 606,
                rectShopBackground.Y + 8,
                powerLamp.Width,
                powerLamp.Height);

            // Spans from just above the first row to below the last. With rows starting at +110
            // and 11 rows of 16 px, the rows end at +286, inside this rectangle's bottom at +295.
            rectAllItems = new Rectangle(
                rectShopBackground.X + 47,
                rectShopBackground.Y + 98,
                472,
                197);

            rectItems = new Rectangle[shopLines];
            for (int i = 0; i < shopLines; i++)
            {
                // Each row is 16 px high, starting 110 px below the panel top. Row i's rectangle
                // is also where visibleItems[i] is drawn.
                rectItems[i] = new Rectangle(
                    rectShopBackground.X + 50,
                    rectShopBackground.Y + 110 + 16*i,
                    425,
                    16);
            }
        }
        #endregion

        /// <summary>
        /// Starts the autostart timer once. Later calls keep the running countdown.
        /// </summary>
        public void StartCountdown()
        {
            if (countdownStarted)
            {
                return;
            }

            countdownStarted = true;
            // Reloading the full ShopAutostart here is what lets the first branch of the countdown
            // chain in Update fire on the next frame.
            countdownLeft = Configuration.ShopAutostart;
        }

        #region Input Handling
        /// <summary>
        /// Reads only the mouse. The if-else chain handles at most one control per frame, in the
        /// order Buy, Sell, Top, Up, Down, End, Done, InitialDefence, then rows 0 to 10. It returns
        /// true only on the frame Done is released over its button after being pressed there.
        /// </summary>
        private bool HandleButtons(GameTime gameTime, KeyboardState keyboardState,
            KeyboardState lastKeyboardState,
            MouseState mouseState, MouseState lastMouseState)
        {
            bool done = false;

            Point mouseStateLocation = new Point(mouseState.X, mouseState.Y);
            bool leftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;

            // Cleared first, so moving the pointer off every control leaves no hover sprite drawn
            // on the next frame.
            currentButtonHover = Buttons.None;

            // A button fires on release, not on press, and only if the press began on the same
            // button. Moving off a held button keeps currentButtonDown set, so its pressed sprite
            // stays drawn. Buy, Sell and the shield picker are ignored once doneShopping is set.
            if (rectBuy.Contains(mouseStateLocation) && !doneShopping)
            {
                // A new press is recorded only while no other button is held. If a press started
                // elsewhere, entering this rectangle with the button still down just shows the
                // hover sprite.
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Buy;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Buy)
                {
                    BuyClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Buy;
                }
            }
            else if (rectSell.Contains(mouseStateLocation) && !doneShopping)
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Sell;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Sell)
                {
                    SellClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Sell;
                }
            }
            else if (rectTop.Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Top;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Top)
                {
                    TopClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Top;
                }
            }
            else if (rectUp.Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Up;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Up)
                {
                    UpClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Up;
                }
            }
            else if (rectDown.Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Down;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Down)
                {
                    DownClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Down;
                }
            }
            else if (rectEnd.Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.End;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.End)
                {
                    EndClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.End;
                }
            }
            else if (rectDone.Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Done;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Done)
                {
                    DoneClick();
                    currentButtonDown = Buttons.None;

                    // done reports only the release of Done. Update turns it into the ready
                    // signal.
                    done = true;
                }
                else
                {
                    currentButtonHover = Buttons.Done;
                }
            }
            else if (rectInitialDefence.Contains(mouseStateLocation) && !doneShopping)
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.InitialDefence;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.InitialDefence)
                {
                    InitialDefenceClick();
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.InitialDefence;
                }
            }
            else if (rectItems[0].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item0;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item0)
                {
                    // Passes the row position, not the list index. ItemClick maps it back to the
                    // list by key.
                    ItemClick(0);
                    currentButtonDown = Buttons.None;
                }
                else if (lastMouseState.ScrollWheelValue > mouseState.ScrollWheelValue)
                {
                    currentButtonHover = Buttons.Item0;
                }
                else
                {
                    currentButtonHover = Buttons.Item0;
                }
            }
            else if (rectItems[1].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item1;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item1)
                {
                    ItemClick(1);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item1;
                }
            }
            else if (rectItems[2].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item2;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item2)
                {
                    ItemClick(2);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item2;
                }
            }
            else if (rectItems[3].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item3;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item3)
                {
                    ItemClick(3);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item3;
                }
            }
            else if (rectItems[4].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item4;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item4)
                {
                    ItemClick(4);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item4;
                }
            }
            else if (rectItems[5].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item5;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item5)
                {
                    ItemClick(5);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item5;
                }
            }
            else if (rectItems[6].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item6;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item6)
                {
                    ItemClick(6);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item6;
                }
            }
            else if (rectItems[7].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item7;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item7)
                {
                    ItemClick(7);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item7;
                }
            }
            else if (rectItems[8].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item8;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item8)
                {
                    ItemClick(8);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item8;
                }
            }
            else if (rectItems[9].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item9;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item9)
                {
                    ItemClick(9);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item9;
                }
            }
            else if (rectItems[10].Contains(mouseStateLocation))
            {
                if (leftButtonPressed && currentButtonDown == Buttons.None)
                {
                    currentButtonDown = Buttons.Item10;
                }
                else if (!leftButtonPressed && currentButtonDown == Buttons.Item10)
                {
                    ItemClick(10);
                    currentButtonDown = Buttons.None;
                }
                else
                {
                    currentButtonHover = Buttons.Item10;
                }
            }

            // Scrolling anywhere over the list moves the selection one step: wheel down calls
            // DownClick, wheel up calls UpClick.
            if (lastMouseState.ScrollWheelValue > mouseState.ScrollWheelValue)
            {
                // Any wheel movement, whatever its size, moves the selection exactly one step.
                // This runs after the click chain, so one frame can both hover a row and scroll.
                if (rectAllItems.Contains(mouseStateLocation))
                {
                    DownClick();
                }
            }
            else if (lastMouseState.ScrollWheelValue < mouseState.ScrollWheelValue)
            {
                if (rectAllItems.Contains(mouseStateLocation))
                {
                    UpClick();
                }
            }

            return done;
        }

        /// <summary>
        /// Buying a shot on the weapons page with 1000 money and Big Shot selected at price 530
        /// leaves 470 money and one more Big Shot. With only 500 money nothing changes, but the
        /// click sound still plays.
        /// </summary>
        private void BuyClick()
        {
            // Page-switch rows and Single Shot are excluded from trading, and no click sound plays
            // for them. The price used afterwards comes from the current index, not from
            // selectedItem, so the two must stay in step.
            if (selectedItem == "<Show shields>" || selectedItem == "<Show weapons>" || selectedItem == "Single Shot" || selectedItem == "" || doneShopping)
            {
                return;
            }

            AudioPlayer.PlaySound(clickSoundEffect);

            if (shotsPageShowing)
            {
                // Shots have no count limit here. The only gate is the price at the current index.
                if (Scorched.Player.Tank.Money >= ShotItems[selectedShotIndex].Value)
                {
                    Scorched.Player.Tank.Money -= ShotItems[selectedShotIndex].Value;
                    Scorched.Player.Tank.Inventory.AddShot(selectedItem);
                }
            }
            else
            {
                // The 99 check comes before the money check, so no money is taken once the count
                // reaches 99. Whether AddShield caps the count at 99 is up to the inventory.
                if (Scorched.Player.Tank.Inventory.GetItemCount(ShieldItems[selectedShieldIndex].Key) < 99)
                {
                    if (Scorched.Player.Tank.Money >= ShieldItems[selectedShieldIndex].Value)
                    {
                        Scorched.Player.Tank.Money -= ShieldItems[selectedShieldIndex].Value;
                        // A shield purchase costs one listed price and asks the inventory for 10
                        // units. For example, Absorb 1 at 30 money adds 10 Absorb 1 units.
                        Scorched.Player.Tank.Inventory.AddShield(selectedItem, 10);
                    }
                }
            }

            // Called even when nothing was bought, so the owned column always reflects the
            // inventory after the click.
            CalculateVisibleItems();
        }

        /// <summary>
        /// Refunds one listed price and removes one shot or one batch of shield units. It is
        /// blocked for the two switch rows and Single Shot.
        /// </summary>
        private void SellClick()
        {
            if (selectedItem == "<Show shields>" || selectedItem == "<Show weapons>" || selectedItem == "Single Shot")
            {
                return;
            }

            AudioPlayer.PlaySound(clickSoundEffect);

            // The refund is paid only when at least one unit is owned. CalculateVisibleItems runs
            // regardless, so the owned column is redrawn.
            if (Scorched.Player.Tank.Inventory.GetItemCount(selectedItem) > 0)
            {
                // A shot sale removes a single unit and pays back its full price. For example,
                // selling one Trishot returns 700.
                if (shotsPageShowing)
                {
                    Scorched.Player.Tank.Money += ShotItems[selectedShotIndex].Value;
                    Scorched.Player.Tank.Inventory.RemoveShot(selectedItem);
                }
                else
                {
                    Scorched.Player.Tank.Money += ShieldItems[selectedShieldIndex].Value;
                    // A stack of exactly 99 is reduced by 9, which leaves a multiple of 10 (90).
                    // Any other count is reduced by 10. Either way the refund is one full price.
                    if (Scorched.Player.Tank.Inventory.GetItemCount(selectedItem) == 99)
                    {
                        Scorched.Player.Tank.Inventory.RemoveShield(selectedItem, 9);
                    }
                    else
                    {
                        Scorched.Player.Tank.Inventory.RemoveShield(selectedItem, 10);
                    }
                }
            }

            CalculateVisibleItems();
        }

        /// <summary>
        /// Jumps to index 1, the first real item of the current page, not to the switch row at
        /// index 0. The visible window is then pinned to rows 0 to 10.
        /// </summary>
        private void TopClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);

            itemSelectedFlashProgress = 0;

            if (shotsPageShowing)
            {
                selectedShotIndex = 1;
                selectedItem = "Single Shot";
            }
            else
            {
                selectedShieldIndex = 1;
                selectedItem = "Absorb 1";
            }

            CalculateVisibleItems();
        }

        /// <summary>
        /// Steps the selection one row up on the current page. From index 3 on the weapons page it
        /// selects index 2, Big Shot.
        /// </summary>
        private void UpClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);

            itemSelectedFlashProgress = 0;

            if (shotsPageShowing)
            {
                // Moving up past the first real item (index 1) wraps to the other page's first
                // item instead of selecting the switch row.
                selectedShotIndex--;
                // From index 1, the decrement gives 0, so the other page opens with Absorb 1
                // selected. The <= also catches the -1 reached when stepping up from Setup's index
                // 0.
                if (selectedShotIndex <= 0)
                {
                    shotsPageShowing = false;
                    selectedShieldIndex = 1;
                    selectedItem = "Absorb 1";
                }
                else
                {
                    selectedItem = ShotItems[selectedShotIndex].Key;
                }
            }
            else
            {
                selectedShieldIndex--;
                if (selectedShieldIndex <= 0)
                {
                    shotsPageShowing = true;
                    selectedShotIndex = 1;
                    selectedItem = "Single Shot";
                }
                else
                {
                    selectedItem = ShieldItems[selectedShieldIndex].Key;
                }
            }

            CalculateVisibleItems();
        }

        /// <summary>
        /// Steps one row down. After Setup the index is 0 with nothing highlighted, so the first
        /// Down selects index 1, Single Shot or Absorb 1.
        /// </summary>
        private void DownClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);

            itemSelectedFlashProgress = 0;

            if (shotsPageShowing)
            {
                // Down stops at the last entry and does not wrap to the other page.
                if (selectedShotIndex < ShotItems.Count - 1)
                {
                    selectedShotIndex++;
                    selectedItem = ShotItems[selectedShotIndex].Key;
                }
            }
            else
            {
                if (selectedShieldIndex < ShieldItems.Count - 1)
                {
                    selectedShieldIndex++;
                    selectedItem = ShieldItems[selectedShieldIndex].Key;
                }
            }

            CalculateVisibleItems();
        }

        /// <summary>
        /// Selects the last entry of the current page, Mark 8 at index 66 for weapons or Feedback
        /// at index 13 for shields. CalculateVisibleItems then shows a shortened window ending on
        /// it.
        /// </summary>
        private void EndClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);

            itemSelectedFlashProgress = 0;

            if (shotsPageShowing)
            {
                selectedShotIndex = ShotItems.Count - 1;
                selectedItem = ShotItems[ShotItems.Count - 1].Key;
            }
            else
            {
                selectedShieldIndex = ShieldItems.Count - 1;
                selectedItem = ShieldItems[ShieldItems.Count - 1].Key;
            }

            CalculateVisibleItems();
        }

        /// <summary>
        /// Only plays the click. The ready flag, the DoneShopping message and the countdown start
        /// are handled in Update from HandleButtons' return value.
        /// </summary>
        private void DoneClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);
        }

        /// <summary>
        /// Asks the inventory to make the next shield active. The result is shown inside this
        /// button by DrawName through ActiveShield.
        /// </summary>
        private void InitialDefenceClick()
        {
            AudioPlayer.PlaySound(clickSoundEffect);

            Scorched.Player.Tank.Inventory.EquipNextShield();
        }

        /// <summary>
        /// item is a row position in visibleItems. With the weapons window at rows 15..25 around
        /// index 20, clicking row 3 gives the key at list index 18, Pile Driver, and the loop below
        /// turns that key back into index 18.
        /// </summary>
        private void ItemClick(int item)
        {
            // Rows past the end of a short last page have rectangles but no item, so clicks on
            // them are ignored.
            if (item >= visibleItems.Count)
            {
                return;
            }

            AudioPlayer.PlaySound(clickSoundEffect);

            itemSelectedFlashProgress = 0;

            // Set from the clicked row first. The switch-row branches then overwrite it with the
            // other page's first item.
            selectedItem = visibleItems[item].Key;

            // Clicking a switch row flips the page and selects that page's first real item.
            if (visibleItems[item].Key == "<Show shields>")
            {
                shotsPageShowing = false;
                selectedShieldIndex = 1;
                selectedItem = "Absorb 1";
            }
            else if (visibleItems[item].Key == "<Show weapons>")
            {
                shotsPageShowing = true;
                selectedShotIndex = 1;
                selectedItem = "Single Shot";
            }
            else if (shotsPageShowing)
            {
                // Searches by name and stops at the first entry with a matching key. The
                // comparison with the old index happens before the assignment, which is what
                // detects a second click on the same row.
                for (int i = 0; i < ShotItems.Count; i++)
                {
                    if (ShotItems[i].Key == selectedItem)
                    {
                        // Clicking the row that is already selected acts as a Buy, and the index
                        // is still set. The first click selects and a second click buys.
                        if (selectedShotIndex == i)
                        {
                            BuyClick();
                        }
                        selectedShotIndex = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < ShieldItems.Count; i++)
                {
                    if (ShieldItems[i].Key == selectedItem)
                    {
                        if (selectedShieldIndex == i)
                        {
                            BuyClick();
                        }
                        selectedShieldIndex = i;
                        break;
                    }
                }
            }

            // Recentres the window on the new index, so the clicked row usually moves to the
            // middle of the list after selection.
            CalculateVisibleItems();
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Each frame runs, in order: audio, background and lamp animation, flash progress,
        /// countdown, HUD (which can quit), mouse input and the Done handling, and finally the
        /// all-ready or timeout check that leaves the shop.
        /// </summary>
        public override GameState Update(GameTime gameTime, bool isWindowFocused)
        {
            AudioPlayer.Update(gameTime);

            // backgroundPulseCycleLeft counts down from the 7000 ms cycle. Adding the cycle
            // length, rather than resetting, carries the overshoot into the next cycle. It starts
            // at zero, so the first frame wraps it.
            backgroundPulseCycleLeft = backgroundPulseCycleLeft.Subtract(gameTime.ElapsedGameTime);
            if (backgroundPulseCycleLeft <= TimeSpan.Zero)
            {
                backgroundPulseCycleLeft = backgroundPulseCycleLeft.Add(backgroundPulseCycle);
            }

            // position runs from 1 down to 0 over a cycle. The radius and intensity peak at
            // position 0.5 and sit at their minimum at both ends. Example: position 0.25 gives
            // radius min + (max - min) * 0.5.
            float position = (float)backgroundPulseCycleLeft.Ticks / backgroundPulseCycle.Ticks;
            if (position <= 0.5f)
            {
                lightRadius = minLightRadius + (maxLightRadius - minLightRadius) * position * 2;
                lightIntensity = minLightIntensity + (maxLightIntensity - minLightIntensity) * position * 2;
            }
            else
            {
                lightRadius = maxLightRadius - (maxLightRadius - minLightRadius) * (position - 0.5f) * 2;
                lightIntensity = maxLightIntensity - (maxLightIntensity - minLightIntensity) * (position - 0.5f) * 2;
            }

            lampPulseCycleLeft = lampPulseCycleLeft.Subtract(gameTime.ElapsedGameTime);
            if (lampPulseCycleLeft <= TimeSpan.Zero)
            {
                lampPulseCycleLeft = lampPulseCycleLeft.Add(lampPulseCycle);
            }
            // The same triangle wave drives the lamp's red channel between 170 and 255 over 2000
            // ms. For example, position 0.5 gives 255 and position 0.25 gives about 212.
            position = (float)lampPulseCycleLeft.Ticks / lampPulseCycle.Ticks;
            if (position <= 0.5f)
            {
                // The byte cast truncates. Position 0.25 gives 170 + 85 * 0.5 = 212.5, which is
                // stored as 212.
                lampColor.R = (byte)(minLampRed + (maxLampRed - minLampRed) * position * 2);
            }
            else
            {
                lampColor.R = (byte)(maxLampRed - (maxLampRed - minLampRed) * (position - 0.5f) * 2);
            }

            // Progress advances as a fraction of SelectedItemFlashingAnimTime and wraps into [0,
            // 1]. Value-changing clicks reset it to 0 so the flash restarts on the new selection.
            itemSelectedFlashProgress += (float)gameTime.ElapsedGameTime.Ticks/
                                         Configuration.SelectedItemFlashingAnimTime.Ticks;

            // A value of 1.3 wraps to 0.3. A value of exactly 1 is left as it is, which DrawItems
            // treats the same as 0.
            if (itemSelectedFlashProgress > 1)
            {
                itemSelectedFlashProgress %= 1;
            }

            // Set only by the zero branch below, which is the timeout path to the next round.
            bool timeToStartRound = false;

            if (countdownStarted)
            {
                // The old value is kept so that each threshold test can detect the frame on which
                // the countdown crossed it, rather than every frame spent below it.
                TimeSpan oldCountdown = countdownLeft;
                countdownLeft = countdownLeft.Subtract(gameTime.ElapsedGameTime);

                // Each band triggers on the frame the countdown crosses below it, so every message
                // is posted at most once per countdown. The first branch fires on the first tick
                // after StartCountdown, because countdownLeft starts exactly at ShopAutostart. The
                // branches are exclusive, so a frame long enough to cross two thresholds posts
                // only the higher message.
                if (oldCountdown >= Configuration.ShopAutostart && countdownLeft < Configuration.ShopAutostart)
                {
                    // Formats the Seconds component of the ShopAutostart TimeSpan into the first
                    // notice.
                    Hud.Hud.AddTransmission(string.Format("Waiting for all players to get ready. Autostarts in {0}s...",
                        Configuration.ShopAutostart.Seconds), Configuration.SystemTransmissionColor);
                }
                else if (oldCountdown >= TimeSpan.FromSeconds(20) && countdownLeft < TimeSpan.FromSeconds(20))
                {
                    Hud.Hud.AddTransmission("Autostarts in 20s...", Configuration.SystemTransmissionColor);
                }
                else if (oldCountdown >= TimeSpan.FromSeconds(10) && countdownLeft < TimeSpan.FromSeconds(10))
                {
                    Hud.Hud.AddTransmission("Autostarts in 10s...", Configuration.SystemTransmissionColor);
                }
                else if (oldCountdown >= TimeSpan.FromSeconds(3) && countdownLeft < TimeSpan.FromSeconds(3))
                {
                    Hud.Hud.AddTransmission("Autostarts in 3s...", Configuration.SystemTransmissionColor);
                }
                else if (oldCountdown >= TimeSpan.FromSeconds(2) && countdownLeft < TimeSpan.FromSeconds(2))
                {
                    Hud.Hud.AddTransmission("Autostarts in 2s...", Configuration.SystemTransmissionColor);
                }
                else if (oldCountdown >= TimeSpan.FromSeconds(1) && countdownLeft < TimeSpan.FromSeconds(1))
                {
                    Hud.Hud.AddTransmission("Autostarts in 1s...", Configuration.SystemTransmissionColor);
                }
                else if (countdownLeft <= TimeSpan.Zero)
                {
                    timeToStartRound = true;
                }
            }

            // The HUD is updated before input, so on the frame a quit is confirmed the shop
            // returns Quit and no click is processed.
            bool quitConfirmed = Hud.Hud.Update(gameTime, isWindowFocused);
            if (quitConfirmed)
            {
                return new Quit();
            }

            bool done = HandleButtons(gameTime, Scorched.KeyboardState, Scorched.LastKeyboardState, Scorched.MouseState,
                Scorched.LastMouseState);

            // The IsReady check makes Done take effect once per round, even though HandleButtons
            // keeps reporting Done clicks after doneShopping is set.
            if (done && !Scorched.GameInfo.TankInfos[Scorched.GameInfo.MySlot].IsReady)
            {
                // From here on, trading controls are ignored. The Done message carries the local
                // slot and the money left after shopping.
                doneShopping = true;
                Scorched.GameInfo.TankInfos[Scorched.GameInfo.MySlot].IsReady = true;

                DoneShopping doneShoppingMessage = new DoneShopping();
                doneShoppingMessage.Slot = Scorched.GameInfo.MySlot;
                doneShoppingMessage.MoneyLeft = Scorched.Player.Tank.Money;

                NetworkHandler.SendMessage(doneShoppingMessage);
                // Readying yourself also starts the autostart countdown locally. StartCountdown
                // ignores repeat calls, so a countdown already running is not reset.
                StartCountdown();
            }

            // AI tanks start ready (see Setup), so only human players hold the round back.
            bool allPlayersReady = true;

            // One unready tank is enough to hold the round. AI slots were made ready in Setup, so
            // in practice this waits on human slots.
            foreach (GameInfo.TankInfo tankInfo in Scorched.GameInfo.TankInfos)
            {
                if (tankInfo.IsReady == false)
                {
                    allPlayersReady = false;
                    break;
                }
            }

            // The IngameState is set up before the host announces the Ingame state, so the local
            // game is ready when the message goes out. Only the host sends GameInfoChanged.
            if (allPlayersReady || timeToStartRound)
            {
                // The HUD inventory is recalculated before IngameState.Setup, so it reflects what
                // was bought or sold in this visit.
                Hud.Hud.CalculateVisibleInventory();
                Scorched.IngameState.Setup();

                if (Scorched.GameInfo.IsHost)
                {
                    GameInfoChanged gameInfoChanged = new GameInfoChanged();
                    gameInfoChanged.AiAmountDefensive = Scorched.GameInfo.AiAmountDefensive;
                    gameInfoChanged.AiAmountStupid = Scorched.GameInfo.AiAmountStupid;
                    gameInfoChanged.CurrentGameState = GameInfoChanged.GameStates.Ingame;
                    // The round counters and time of day are cast to short to fit the message
                    // fields.
                    gameInfoChanged.CurrentRound = (short)Scorched.GameInfo.CurrentRound;
                    gameInfoChanged.SimultaneousTurns = Scorched.GameInfo.SimultaneousTurns;
                    gameInfoChanged.StartingMoney = Scorched.GameInfo.StartingMoney;
                    gameInfoChanged.TimeOfDay = (short)Scorched.GameInfo.TimeOfDay;
                    gameInfoChanged.TotalRounds = (short)Scorched.GameInfo.TotalRounds;

                    NetworkHandler.SendMessage(gameInfoChanged);
                }

                // Returns the shared IngameState instance that Setup was just called on, not a new
                // state.
                return Scorched.IngameState;
            }

            return null;
        }

        /// <summary>
        /// Shader parameters are set first so DrawBackground uses this frame's light values. Each
        /// helper opens and closes its own SpriteBatch batch, and the HUD is drawn last on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SetupShaderParameters();

            DrawBackground(lightness);
            DrawButtons(lightness);
            DrawName(lightness);
            DrawItems(lightness);
            Hud.Hud.Draw(lightness);
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Resets the state for one shop visit. Items and content stay loaded from construction,
        /// but readiness, the countdown, the page, both indices and the highlight start over.
        /// </summary>
        public override void Setup()
        {
            doneShopping = false;
            countdownStarted = false;
            countdownLeft = Configuration.ShopAutostart;
            shotsPageShowing = true;
            selectedShotIndex = 0;
            selectedShieldIndex = 0;
            selectedItem = "";

            foreach (GameInfo.TankInfo tankInfo in Scorched.GameInfo.TankInfos)
            {
                // Resetting readiness: AI tanks are marked ready at once and humans must press
                // Done. Index 0 with an empty selectedItem means nothing is highlighted until the
                // first navigation.
                tankInfo.IsReady = tankInfo.IsAi;
            }

            // Rebuilds the window for index 0 on the weapons page, which shows rows 0 to 10.
            CalculateVisibleItems();

            Hud.Hud.Setup();
            Hud.Hud.CalculateVisibleInventory();
        }

        /// <summary>
        /// Weapons are searched before shields with a linear scan, so a name present in both lists
        /// would return the weapon price. For example, GetPrice("Absorb 2") returns 200.
        /// </summary>
        public int GetPrice(string itemName)
        {
            for (int i = 0; i < ShotItems.Count; i++)
            {
                if (ShotItems[i].Key == itemName)
                {
                    return ShotItems[i].Value;
                }
            }

            for (int i = 0; i < ShieldItems.Count; i++)
            {
                if (ShieldItems[i].Key == itemName)
                {
                    return ShieldItems[i].Value;
                }
            }

            // Only names listed in ShotItems or ShieldItems have a price. Any other name throws,
            // and switch rows return -1.
            throw new Exception(string.Format("No such item in shop: {0}", itemName));
        }

        /// <summary>
        /// Draws one full-screen quad through backgroundEffect, tinted by lightness, in its own
        /// deferred batch.
        /// </summary>
        private void DrawBackground(float lightness)
        {
            // The background texture is blank, so everything visible comes from the shader, using
            // lightRadius and lightIntensity set in SetupShaderParameters before this draw.
            Scorched.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, backgroundEffect);

            // The pass is applied explicitly after Begin so the effect's technique is active for
            // the quad drawn below.
            backgroundEffect.Techniques[0].Passes[0].Apply();

            Scorched.SpriteBatch.Draw(background, rectBackground,
                ColorUtil.Tint(Color.White, lightness));

            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// Draws the panel, the lamp and the per-button hover or pressed overlays. With
        /// SpriteSortMode.Texture, the batch orders sprites by texture rather than by the order of
        /// the calls.
        /// </summary>
        private void DrawButtons(float lightness)
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);

            Scorched.SpriteBatch.Draw(shopBackground, rectShopBackground, ColorUtil.Tint(Color.White, lightness));
            // The lamp uses lampColor directly and is not tinted by lightness.
            Scorched.SpriteBatch.Draw(powerLamp, rectPowerLamp, lampColor);

            // The pressed check comes first. HandleButtons never sets the hover state for a button
            // on the frame it is pressed, so only one of the two sprites applies per button.
            if (currentButtonDown == Buttons.Buy)
            {
                Scorched.SpriteBatch.Draw(buttonBuyPressed, rectBuy, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Buy)
            {
                Scorched.SpriteBatch.Draw(buttonBuyHover, rectBuy, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.Sell)
            {
                Scorched.SpriteBatch.Draw(buttonSellPressed, rectSell, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Sell)
            {
                Scorched.SpriteBatch.Draw(buttonSellHover, rectSell, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.Top)
            {
                Scorched.SpriteBatch.Draw(buttonTopPressed, rectTop, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Top)
            {
                Scorched.SpriteBatch.Draw(buttonTopHover, rectTop, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.Up)
            {
                Scorched.SpriteBatch.Draw(buttonUpPressed, rectUp, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Up)
            {
                Scorched.SpriteBatch.Draw(buttonUpHover, rectUp, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.Down)
            {
                Scorched.SpriteBatch.Draw(buttonDownPressed, rectDown, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Down)
            {
                Scorched.SpriteBatch.Draw(buttonDownHover, rectDown, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.End)
            {
                Scorched.SpriteBatch.Draw(buttonEndPressed, rectEnd, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.End)
            {
                Scorched.SpriteBatch.Draw(buttonEndHover, rectEnd, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.Done)
            {
                Scorched.SpriteBatch.Draw(buttonDonePressed, rectDone, ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.Done)
            {
                Scorched.SpriteBatch.Draw(buttonDoneHover, rectDone, ColorUtil.Tint(Color.White, lightness));
            }

            if (currentButtonDown == Buttons.InitialDefence)
            {
                Scorched.SpriteBatch.Draw(buttonInitialDefencePressed, rectInitialDefence,
                    ColorUtil.Tint(Color.White, lightness));
            }
            else if (currentButtonHover == Buttons.InitialDefence)
            {
                Scorched.SpriteBatch.Draw(buttonInitialDefenceHover, rectInitialDefence,
                    ColorUtil.Tint(Color.White, lightness));
            }

            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// Paints each visible row at rectItems[i] as name, price and owned count, with the colour
        /// chosen by selection, flash progress and hover.
        /// </summary>
        private void DrawItems(float lightness)
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);

            for (int i = 0; i < visibleItems.Count; i++)
            {
                Color color = ColorUtil.Tint(Configuration.ShopItemColor, lightness);

                if (visibleItems[i].Key == selectedItem)
                {
                    // coeff dips from 1 to 0.5 and back across one flash cycle (1 - p up to p =
                    // 0.5, then p), so the selected row dims to half brightness and recovers.
                    float coeff = itemSelectedFlashProgress <= 0.5f
                                      ? 1 - itemSelectedFlashProgress
                                      : itemSelectedFlashProgress;

                    Color fullColor = ColorUtil.Tint(Configuration.ShopItemColorSelected, lightness);

                    // Each channel is scaled by coeff. With a selected red of 200 and coeff 0.5
                    // the row is drawn with red 100. The new Color has full alpha.
                    float red = fullColor.R*coeff;
                    float green = fullColor.G*coeff;
                    float blue = fullColor.B*coeff;

                    color = new Color((byte)red, (byte)green, (byte)blue);
                }

                // Row i is hovered only if HandleButtons set the matching Item value this frame. A
                // pressed row is not hovered, so it keeps its normal or selected colour.
                if ((i == 0 && currentButtonHover == Buttons.Item0) ||
                    (i == 1 && currentButtonHover == Buttons.Item1) ||
                    (i == 2 && currentButtonHover == Buttons.Item2) ||
                    (i == 3 && currentButtonHover == Buttons.Item3) ||
                    (i == 4 && currentButtonHover == Buttons.Item4) ||
                    (i == 5 && currentButtonHover == Buttons.Item5) ||
                    (i == 6 && currentButtonHover == Buttons.Item6) ||
                    (i == 7 && currentButtonHover == Buttons.Item7) ||
                    (i == 8 && currentButtonHover == Buttons.Item8) ||
                    (i == 9 && currentButtonHover == Buttons.Item9) ||
                    (i == 10 && currentButtonHover == Buttons.Item10))
                {
                    // The hover colour is chosen by comparing against InventoryColor, not
                    // ShopItemColor. Any row whose colour does not match it gets the
                    // selected-hover colour.
                    if (color == Configuration.InventoryColor)
                    {
                        color = ColorUtil.Tint(Configuration.ShopItemColorHover, lightness);
                    }
                    else
                    {
                        color = ColorUtil.Tint(Configuration.ShopItemColorSelectedHover, lightness);
                    }
                }

                // All text uses origin (1, 1), scale 0.75 and layer depth 1, so rows sit one pixel
                // up and left of their rectangle corner at three quarters of the font size.
                Scorched.SpriteBatch.DrawString(
                    spriteFont,
                    visibleItems[i].Key,
                    new Vector2(rectItems[i].X, rectItems[i].Y),
                    color, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);

                // Switch rows show no price or owned count, which hides their -1 sentinel price.
                if (visibleItems[i].Key != "<Show weapons>" &&
                    visibleItems[i].Key != "<Show shields>")
                {
                    Scorched.SpriteBatch.DrawString(
                        spriteFont,
                        visibleItems[i].Value.ToString(),
                        new Vector2(rectItems[i].X + columnPriceX, rectItems[i].Y),
                        color, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);

                    // The owned count is read from the inventory on every draw, so it updates as
                    // soon as a buy or sell changes it.
                    Scorched.SpriteBatch.DrawString(
                        spriteFont,
                        Scorched.Player.Tank.Inventory.GetItemCount(visibleItems[i].Key).ToString(),
                        new Vector2(rectItems[i].X + columnOwnedX, rectItems[i].Y),
                        color, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);
                }
            }

            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// Writes the tank name and current money on the name line. The active shield's text, or
        /// None, goes inside the initial-defence button, offset 4 px right and 3 px down.
        /// </summary>
        private void DrawName(float lightness)
        {
            Scorched.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);

            Color color = ColorUtil.Tint(Configuration.ShopItemColorSelected, lightness);
            Scorched.SpriteBatch.DrawString(
                spriteFont,
                Scorched.Player.Tank.Name + "          $ " + Scorched.Player.Tank.Money,
                new Vector2(rectName.X, rectName.Y),
                color, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);

            Scorched.SpriteBatch.DrawString(
                spriteFont,
                Scorched.Player.Tank.Inventory.ActiveShield != null
                    ? Scorched.Player.Tank.Inventory.ActiveShield.ToString()
                    : "None",
                new Vector2(rectInitialDefence.X + 4, rectInitialDefence.Y + 3),
                color, 0, new Vector2(1, 1), 0.75f, SpriteEffects.None, 1);

            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// Copies the values computed in Update into the shader. It must run before DrawBackground
        /// in each Draw.
        /// </summary>
        private void SetupShaderParameters()
        {
            backgroundEffect.Parameters["lightRadius"].SetValue(lightRadius);
            backgroundEffect.Parameters["lightIntensity"].SetValue(lightIntensity);
        }
        #endregion

        /// <summary>
        /// List order defines navigation order, the visible windows and GetPrice's search order.
        /// The weapons list has 67 entries (indices 0..66) and the shields list has 14.
        /// </summary>
        public void SetupItems()
        {
            ShotItems = new List<KeyValuePair<string, int>>();
            ShieldItems = new List<KeyValuePair<string, int>>();

            // Row 0 of each list is the page-switch entry. It is never bought or sold, and its -1
            // price is never drawn. Navigation treats index 1 as the first real item and index 0
            // as the switch row.
            ShotItems.Add(new KeyValuePair<string, int>("<Show shields>", -1));
            // Listed with a price of 1, but BuyClick and SellClick both refuse Single Shot, so
            // this price is only displayed.
            ShotItems.Add(new KeyValuePair<string, int>("Single Shot", 1));
            ShotItems.Add(new KeyValuePair<string, int>("Big Shot", 530));
            ShotItems.Add(new KeyValuePair<string, int>("Trishot", 700));
            ShotItems.Add(new KeyValuePair<string, int>("5 Shot", 3500));
            ShotItems.Add(new KeyValuePair<string, int>("Skipper", 1200));
            ShotItems.Add(new KeyValuePair<string, int>("Super Skipper", 2300));
            ShotItems.Add(new KeyValuePair<string, int>("Dirtball", 150));
            ShotItems.Add(new KeyValuePair<string, int>("Big Dirtball", 675));
            ShotItems.Add(new KeyValuePair<string, int>("Mountain Mover", 1300));
            ShotItems.Add(new KeyValuePair<string, int>("Zapper", 4300));
            ShotItems.Add(new KeyValuePair<string, int>("Roller", 600));
            ShotItems.Add(new KeyValuePair<string, int>("Large Roller", 7450));
            ShotItems.Add(new KeyValuePair<string, int>("Cruiser", 1500));
            ShotItems.Add(new KeyValuePair<string, int>("Mega Cruiser", 7050));
            ShotItems.Add(new KeyValuePair<string, int>("Dirtslinger", 150));
            ShotItems.Add(new KeyValuePair<string, int>("Laser", 4500));
            ShotItems.Add(new KeyValuePair<string, int>("Big Laser", 8600));
            ShotItems.Add(new KeyValuePair<string, int>("Pile Driver", 2200));
            ShotItems.Add(new KeyValuePair<string, int>("Morph Wall", 500));
            ShotItems.Add(new KeyValuePair<string, int>("Nuke", 9050));
            ShotItems.Add(new KeyValuePair<string, int>("Mega Nuke", 15300));
            ShotItems.Add(new KeyValuePair<string, int>("Sound Blast'er", 1500));
            ShotItems.Add(new KeyValuePair<string, int>("Parachute", 300));
            ShotItems.Add(new KeyValuePair<string, int>("Homing Missile", 800));
            ShotItems.Add(new KeyValuePair<string, int>("Lava", 2700));
            ShotItems.Add(new KeyValuePair<string, int>("Liquid N", 1800));
            ShotItems.Add(new KeyValuePair<string, int>("Scatter Shot", 2500));
            ShotItems.Add(new KeyValuePair<string, int>("Firecracker", 900));
            ShotItems.Add(new KeyValuePair<string, int>("Super Zapper", 10500));
            ShotItems.Add(new KeyValuePair<string, int>("Chain Reaction", 2000));
            ShotItems.Add(new KeyValuePair<string, int>("Dirt Mover", 30));
            ShotItems.Add(new KeyValuePair<string, int>("Cruiser Mine", 70));
            ShotItems.Add(new KeyValuePair<string, int>("Teleport", 4990));
            ShotItems.Add(new KeyValuePair<string, int>("GroundHog", 1200));
            ShotItems.Add(new KeyValuePair<string, int>("Weasel", 1700));
            ShotItems.Add(new KeyValuePair<string, int>("Move Tank", 1250));
            ShotItems.Add(new KeyValuePair<string, int>("Laser Beam", 1800));
            ShotItems.Add(new KeyValuePair<string, int>("Timewarp", 4400));
            ShotItems.Add(new KeyValuePair<string, int>("Crimson Flood", 8100));
            ShotItems.Add(new KeyValuePair<string, int>("Grab Bag", 2500));
            ShotItems.Add(new KeyValuePair<string, int>("Field Medic", 3400));
            ShotItems.Add(new KeyValuePair<string, int>("Tank Displacer", 1700));
            ShotItems.Add(new KeyValuePair<string, int>("Slingshot", 950));
            ShotItems.Add(new KeyValuePair<string, int>("Cruball", 2300));
            ShotItems.Add(new KeyValuePair<string, int>("Homing Weasel", 3200));
            ShotItems.Add(new KeyValuePair<string, int>("Self-Destruct", 1500));
            ShotItems.Add(new KeyValuePair<string, int>("Molten Plastic", 2900));
            ShotItems.Add(new KeyValuePair<string, int>("PlasConverter", 6000));
            ShotItems.Add(new KeyValuePair<string, int>("Defense Wall", 3300));
            ShotItems.Add(new KeyValuePair<string, int>("Smart Bomb", 400));
            ShotItems.Add(new KeyValuePair<string, int>("Crater Maker", 4000));
            ShotItems.Add(new KeyValuePair<string, int>("Flash Blast", 1000));
            ShotItems.Add(new KeyValuePair<string, int>("Big Blast", 2800));
            ShotItems.Add(new KeyValuePair<string, int>("Mega Blast", 6100));
            ShotItems.Add(new KeyValuePair<string, int>("Mega Move Tank", 3300));
            ShotItems.Add(new KeyValuePair<string, int>("Cascade", 3500));
            ShotItems.Add(new KeyValuePair<string, int>("Tracer", 3800));
            ShotItems.Add(new KeyValuePair<string, int>("Pineapple", 3250));
            ShotItems.Add(new KeyValuePair<string, int>("Elevator", 2050));
            ShotItems.Add(new KeyValuePair<string, int>("Sunburst", 2500));
            ShotItems.Add(new KeyValuePair<string, int>("Crazy 8´s", 2750));
            ShotItems.Add(new KeyValuePair<string, int>("Minigun", 2400));
            ShotItems.Add(new KeyValuePair<string, int>("Tommygun", 2550));
            ShotItems.Add(new KeyValuePair<string, int>("Shield Disarm", 7550));
            ShotItems.Add(new KeyValuePair<string, int>("Mark 4", 3500));
            ShotItems.Add(new KeyValuePair<string, int>("Mark 8", 10000));

            // Shield prices are per purchase. Each Buy adds 10 units of the shield, and each Sell
            // refunds one price.
            ShieldItems.Add(new KeyValuePair<string, int>("<Show weapons>", -1));
            ShieldItems.Add(new KeyValuePair<string, int>("Absorb 1", 30));
            ShieldItems.Add(new KeyValuePair<string, int>("Absorb 2", 200));
            ShieldItems.Add(new KeyValuePair<string, int>("Absorb 3", 550));
            ShieldItems.Add(new KeyValuePair<string, int>("Reflect 1", 150));
            ShieldItems.Add(new KeyValuePair<string, int>("Reflect 2", 425));
            ShieldItems.Add(new KeyValuePair<string, int>("Reflect 3", 750));
            ShieldItems.Add(new KeyValuePair<string, int>("Magnetic 1", 175));
            ShieldItems.Add(new KeyValuePair<string, int>("Magnetic 2", 345));
            ShieldItems.Add(new KeyValuePair<string, int>("Magnetic 3", 640));
            ShieldItems.Add(new KeyValuePair<string, int>("X-tinguisher", 950));
            ShieldItems.Add(new KeyValuePair<string, int>("Detonator", 1500));
            ShieldItems.Add(new KeyValuePair<string, int>("Displacer", 1700));
            ShieldItems.Add(new KeyValuePair<string, int>("Feedback", 2000));

            CalculateVisibleItems();
        }

        /// <summary>
        /// Rebuilds the visible rows around the selected index of the current page. It must run
        /// after any change to the page or selection so that the row indices stay aligned with
        /// rectItems.
        /// </summary>
        public void CalculateVisibleItems()
        {
            // A fresh list on every call, so rows from the previous page or window never linger.
            visibleItems = new List<KeyValuePair<string, int>>();

            if (shotsPageShowing)
            {
                // The window is centred on the selected index, shopLines/2 = 5 rows either side,
                // so up to 11 rows. Example: index 20 shows rows 15..25. Near the top the window
                // is pinned to rows 0..10, and near the bottom it is cut short rather than
                // shifted, so the last page can show fewer than 11 rows.
                int start = selectedShotIndex - shopLines/2;
                int end = selectedShotIndex + shopLines/2;

                // Index 2 gives start -3, so the window is pinned to rows 0..10. Without the reset
                // of end, the top pages would show fewer than 11 rows.
                if (start < 0)
                {
                    start = 0;
                    end = shopLines - 1;
                }

                // Index 66, the last weapon, gives start 61 and end 71, which clamps to 66, so six
                // rows are shown with the selection at the bottom.
                if (end >= ShotItems.Count)
                {
                    end = ShotItems.Count - 1;
                }

                for (int i = start; i <= end; i++)
                {
                    visibleItems.Add(ShotItems[i]);
                }
            }
            else
            {
                // Same centring as the shot page. With 14 shield entries, index 1 shows rows
                // 0..10, and index 12 shows rows 7..13 (7 rows), because the end is clamped and
                // the start is left alone.
                int start = selectedShieldIndex - shopLines/2;
                int end = selectedShieldIndex + shopLines/2;

                if (start < 0)
                {
                    start = 0;
                    end = shopLines - 1;
                }

                if (end >= ShieldItems.Count)
                {
                    end = ShieldItems.Count - 1;
                }

                for (int i = start; i <= end; i++)
                {
                    visibleItems.Add(ShieldItems[i]);
                }
            }
        }

        /// <summary>
        /// Names every hit target in HandleButtons. Item0 to Item10 are row positions within the
        /// visible window, not list indices. None means no button is held or hovered.
        /// </summary>
        private enum Buttons
        {
            None,
            Buy,
            Sell,
            Top,
            Up,
            Down,
            End,
            Done,
            InitialDefence,
            Item0,
            Item1,
            Item2,
            Item3,
            Item4,
            Item5,
            Item6,
            Item7,
            Item8,
            Item9,
            Item10
        }
    }
}
