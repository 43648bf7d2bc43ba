// Type: Scorched.GameStates.Intro
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched;
using Scorched.Audio;
using Scorched.Conf;
using Scorched.GameStates.Common;

namespace Scorched.GameStates
{
    /// <summary>
    /// Plays a timed intro from one clock, totalElapsed: black, a first flash (100–2000 ms),
    /// darkness, a second flash that also reveals the outer logo and text (4000–6500 ms), a hold, a
    /// tint fade (9000–10000 ms), then the main menu at 10500 ms.
    /// </summary>
    public class Intro : GameState
    {
        private Rectangle rectLogoOuter;
        private Rectangle rectLogoInner;
        private Rectangle rectPresents;
        private TimeSpan totalElapsed;    
        private Color backgroundColor;
        private Color tintColor;

        // Graphics
        private Texture2D logoOuter;
        private Texture2D logoInner;
        private Texture2D presents;

        // Audio
        private SoundEffect thunder;

        // Times
        private TimeSpan flash1Start = TimeSpan.FromMilliseconds(100);
        private TimeSpan flash1End = TimeSpan.FromMilliseconds(2000);
        private TimeSpan flash2Start = TimeSpan.FromMilliseconds(4000);
        private TimeSpan flash2End = TimeSpan.FromMilliseconds(6500);
        private TimeSpan fadeOutStart = TimeSpan.FromMilliseconds(9000);
        private TimeSpan fadeOutEnd = TimeSpan.FromMilliseconds(10000);
        private TimeSpan introEnd = TimeSpan.FromMilliseconds(10500);

        public Intro()
        {
            totalElapsed = TimeSpan.Zero;
            backgroundColor = Color.Black;
            tintColor = Color.Black;
            logoOuter = Scorched.ContentManager.Load<Texture2D>("Sprites\\Intro\\logo-outer");
            logoInner = Scorched.ContentManager.Load<Texture2D>("Sprites\\Intro\\logo-inner");
            presents = Scorched.ContentManager.Load<Texture2D>("Sprites\\Intro\\presents");
            thunder = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\intro-thunder");
            LoadRectangles();
        }

        private void LoadRectangles()
        {
            // Centres the outer logo on screen; for example, a 1280-wide screen and a 400-wide
            // logo give X = 440.
            rectLogoOuter = new Rectangle((Configuration.ScreenWidth - logoOuter.Width) / 2, 
                (Configuration.ScreenHeight - logoOuter.Height) / 2, logoOuter.Width, logoOuter.Height);
            // The inner logo and the text are placed at fixed pixel offsets from the outer logo's
            // top-left corner, so they follow it when the screen size changes.
            rectLogoInner = new Rectangle(rectLogoOuter.X + 78, rectLogoOuter.Y + 58, logoInner.Width, logoInner.Height);
            rectPresents = new Rectangle((Configuration.ScreenWidth - presents.Width) / 2, rectLogoOuter.Y + 290, presents.Width, presents.Height);
        }
     
        public override void Draw(GameTime gameTime)
        {
            Scorched.GraphicsManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, backgroundColor, 1, 0);
            Scorched.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // The outer logo and text appear only from the second flash on; the inner logo is
            // always drawn, but in black tint on a black background at first.
            if (totalElapsed >= flash2Start)
            {
                Scorched.SpriteBatch.Draw(logoOuter, rectLogoOuter, tintColor);
                Scorched.SpriteBatch.Draw(presents, rectPresents, tintColor);
            }          

            Scorched.SpriteBatch.Draw(logoInner, rectLogoInner, tintColor);
            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// The thunder check runs before totalElapsed is incremented, so the sound plays only on
        /// the first Update.
        /// </summary>
        public override GameState Update(GameTime gameTime, bool isWindowFocused)
        {
            // Play thunder at the beginning
            if (totalElapsed == TimeSpan.Zero)
                AudioPlayer.PlaySound(thunder);

            // Increment total elapsed
            totalElapsed = totalElapsed.Add(gameTime.ElapsedGameTime);

            // At the beginning, nothing is shown
            if (totalElapsed < flash1Start)
            {
                backgroundColor = Color.Black;
            }
            else if (totalElapsed < flash1End) // Flash 1 
            {
                // Background fades from white to black across the first flash. The tint trails it
                // by 0.2, floored at 0; at 1050 ms, color = 1 - 950/1900 = 0.5, so the tint is
                // 0.3.
                float color = (float)(1 - ((totalElapsed.TotalMilliseconds - flash1Start.TotalMilliseconds) / (flash1End.TotalMilliseconds - flash1Start.TotalMilliseconds)));
                backgroundColor = new Color(color, color, color, 1);
                tintColor = new Color(color - 0.2f >= 0 ? color - 0.2f : 0, color - 0.2f >= 0 ? color - 0.2f : 0, color - 0.2f >= 0 ? color - 0.2f : 0, 1);
            }
            else if (totalElapsed < flash2Start) // Show nothing between
            {
                backgroundColor = Color.Black;                
            }
            else if (totalElapsed < flash2End) // Flash 2
            {
                tintColor = new Color(80, 80, 80, 255);

                // Same fade across the second flash, but color is floored at 0.4 after the
                // background is set. The background still reaches black while the tint stays at
                // 0.2 or more; at 5250 ms, color is 0.5 and the tint is 0.3.
                float color = (float)(1 - ((totalElapsed.TotalMilliseconds - flash2Start.TotalMilliseconds)/(flash2End.TotalMilliseconds - flash2Start.TotalMilliseconds)));
                backgroundColor = new Color(color, color, color, 1);
                if (color < 0.4f) color = 0.4f;
                tintColor = new Color(color - 0.2f >= 0 ? color - 0.2f : 0, color - 0.2f >= 0 ? color - 0.2f : 0, color - 0.2f >= 0 ? color - 0.2f : 0, 1);
            }
            else if (totalElapsed >= fadeOutStart)
            {
                // Between 6500 and 9000 ms no branch changes the colours, so the last values hold.
                // Here the tint falls from 0.2 to 0 over one second; at 9500 ms it is 0.1.
                if (totalElapsed < fadeOutEnd)
                {
                    float color = (float)(0.2 - 0.2 * ((totalElapsed.TotalMilliseconds - fadeOutStart.TotalMilliseconds) / (fadeOutEnd.TotalMilliseconds - fadeOutStart.TotalMilliseconds)));
                    tintColor = new Color(color, color, color, 1);
                }
                else if (totalElapsed >= introEnd)
                {
                    // From 10500 ms the intro music starts and the main menu state is returned.
                    // Between 10000 and 10500 ms nothing changes, and on every other frame Update
                    // returns null.
                    AudioPlayer.PlayIntroMusic();
                    return Scorched.MainMenuState;
                }
            }

            return null;
        }

        public override void Setup()
        {
          
        }
    }
}
