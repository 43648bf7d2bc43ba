/*
 * Plays the timed intro shown before each round, then hands off to the shop state. The intro is a
 * fixed sequence of passes: black, planet fade-in, round caption, fade-out, black. Update counts
 * down the current pass and advances it when time runs out or on a fresh left click. Draw turns
 * the time left in the pass into planet brightness and caption opacity. Setup resets the planet
 * and pass timer; on the host it also places every tank at a spawn position and broadcasts it,
 * while clients set tanks up where they already are.
 */
using System;
using Scorched.GameStates.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Planet;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Utils;
using ScorchedNetworkMessages;
using Scorched.Network;

namespace Scorched.GameStates
{
    public class StartRound : GameState
    {
        SpriteFont spriteFont;

        /// <summary>
        /// Time still to run in currentPass; Update counts it down and NextPass reloads it with the
        /// next pass's duration.
        /// </summary>
        TimeSpan timeLeftCurrentPass;
        Passes currentPass;

        Planet.Planet planet;

        /// <summary>
        /// Pass durations; the whole intro lasts 300 + 1000 + 5000 + 1000 + 300 = 7600 ms unless
        /// clicks skip passes.
        /// </summary>
        TimeSpan blackIntro = TimeSpan.FromMilliseconds(300);
        TimeSpan fadeIn = TimeSpan.FromMilliseconds(1000);
        TimeSpan showRound = TimeSpan.FromMilliseconds(5000);
        TimeSpan fadeOut = TimeSpan.FromMilliseconds(1000);
        TimeSpan blackOutro = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// The caption fades in over the first 500 ms of ShowRound and out over its last 500 ms.
        /// </summary>
        TimeSpan textFadeTime = TimeSpan.FromMilliseconds(500);

        Color textColor = Configuration.OnScreenMessageColor;

        int topRowY = Configuration.ScreenHeight / 5;

        public StartRound()
        {
            planet = new Planet.Planet();

            spriteFont = Scorched.ContentManager.Load<SpriteFont>("Fonts\\Arial28");

            Setup();
        }
              
        public override GameState Update(GameTime gameTime, bool isWindowFocused)
        {
            AudioPlayer.Update(gameTime);

            bool shouldTransition = false;

            // Only a release-to-press edge counts, so holding the button advances one pass rather
            // than one per frame; a click skips just the current pass.
            if (Scorched.LastMouseState.LeftButton == ButtonState.Released
                    && Scorched.MouseState.LeftButton == ButtonState.Pressed)
            {
                shouldTransition = true;
            }

            // The remainder may go negative; the overshoot is dropped because NextPass assigns a
            // fresh duration.
            timeLeftCurrentPass = timeLeftCurrentPass.Subtract(gameTime.ElapsedGameTime);

            if (timeLeftCurrentPass <= TimeSpan.Zero)
            {
                shouldTransition = true;
            }

            // At most one pass is advanced per update, even if a long frame outlasts several
            // passes.
            if (shouldTransition)
            {
                NextPass();
            }

            float size = 0.001f;

            planet.Rotate(Vector3.Up, size);
            planet.Update(gameTime);

            if (currentPass == Passes.Exit)
            {
                // The shop state is set up before it is returned; every other pass returns null.
                Scorched.ShopState.Setup();
                return Scorched.ShopState;
            }

            return null;
        }

        public override void Draw(GameTime gameTime)
        {
            float planetAlpha = 1.0f;
            float textAlpha = 0.0f;

            // BlackIntro is value 0, so this covers BlackIntro and BlackOutro, where the planet is
            // fully dark.
            if ((int)currentPass <= (int)Passes.BlackIntro || currentPass == Passes.BlackOutro)
            {
                planetAlpha = 0f;
            }
            else if (currentPass == Passes.FadeIn)
            {
                // Brightness rises from 0 to 1: with 250 ms of the 1000 ms fade left, alpha is 1 -
                // 0.25 = 0.75.
                planetAlpha = 1 - ((float)timeLeftCurrentPass.Ticks / (float)fadeIn.Ticks);
            }
            else if (currentPass == Passes.FadeOut)
            {
                // Brightness falls from 1 to 0: with 250 ms left it is 0.25.
                planetAlpha = ((float)timeLeftCurrentPass.Ticks / (float)fadeOut.Ticks);
            }
            else
            {
                // In ShowRound the planet stays at full brightness and only the caption fades;
                // drawTime is the time already spent in this pass.
                TimeSpan drawTime = showRound.Subtract(timeLeftCurrentPass);

                if (drawTime.Ticks < textFadeTime.Ticks)
                {
                    // Fade in: 200 ms into the pass gives 200 / 500 = 0.4.
                    textAlpha = (float)drawTime.Ticks / (float)textFadeTime.Ticks;
                }
                else if (timeLeftCurrentPass.Ticks < textFadeTime.Ticks)
                {
                    // Fade out: 100 ms left gives 0.2.
                    textAlpha = (float)timeLeftCurrentPass.Ticks / (float)textFadeTime.Ticks;
                }
                else
                {
                    textAlpha = 1.0f;
                }
            }

            planet.Lightness = planetAlpha;
            planet.Draw();

            DrawText(textAlpha);
            
        }

        public override void Setup()
        {
            
            planet.Setup();

            timeLeftCurrentPass = blackIntro;
            currentPass = Passes.BlackIntro;

            // The host decides spawn positions and sends each tank's position in a
            // TankPositionChanged message; clients reuse the position they already hold.
            if (Scorched.GameInfo.IsHost)
            {
                foreach (Tank tank in TankList.Tanks)
                {
                    tank.Setup(tank.GetSpawnPosition());

                    var message = new TankPositionChanged();
                    message.TankId = (short)tank.Id;
                    message.X = tank.Position.X;
                    message.Y = tank.Position.Y;
                    message.Z = tank.Position.Z;
                    NetworkHandler.SendMessage(message);
                }
            }
            else
            {
                foreach (Tank tank in TankList.Tanks)
                {
                    tank.Setup(tank.Position);
                }
            }
        }

        private void DrawText(float alpha)
        {
            // CurrentRound is shown one higher, so index 0 of 10 rounds reads ROUND 1 OF 10.
            string round = string.Format("ROUND {0} OF {1}", Scorched.GameInfo.CurrentRound + 1, Scorched.GameInfo.TotalRounds);

            Vector2 roundPos = new Vector2((Configuration.ScreenWidth - spriteFont.MeasureString(round).X) / 2, topRowY);
            DrawItem(round, roundPos, alpha);
        }

        private void DrawItem(string text, Vector2 pos, float alpha)
        {
            Color textColor = this.textColor;
            // Alpha 0..1 maps to 0..255 and is truncated: 0.5 gives 127. The tinted shadows get
            // the same alpha set again after tinting.
            textColor.A = (byte)(255 * alpha);
            Color shadow1 = ColorUtil.Tint(textColor, 0.6f);
            shadow1.A = (byte)(255 * alpha);
            Color shadow2 = ColorUtil.Tint(textColor, 0.2f);
            shadow2.A = (byte)(255 * alpha);

            Scorched.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Deferred sorting draws in call order, back to front: the darker shadow at +2,+2, the
            // lighter one at +1,+1, then the text on top.
            Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 2, pos.Y + 2), shadow2, 0, new Vector2(1, 1), 1.0f, SpriteEffects.None, 1.0f);
            Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 1, pos.Y + 1), shadow1, 0, new Vector2(1, 1), 1.0f, SpriteEffects.None, 1.0f);
            Scorched.SpriteBatch.DrawString(spriteFont, text, pos, textColor, 0, new Vector2(1, 1), 1.0f, SpriteEffects.None, 1.0f);

            Scorched.SpriteBatch.End();
        }

        /// <summary>
        /// Order matters: NextPass walks these in sequence and Draw compares numeric values against
        /// BlackIntro.
        /// </summary>
        private enum Passes
        {
            BlackIntro,
            FadeIn,
            ShowRound,
            FadeOut,
            BlackOutro,
            Exit
        }

        /// <summary>
        /// Moves to the following pass and loads its duration; BlackOutro goes to Exit without a
        /// timer, and Exit stays as it is.
        /// </summary>
        private void NextPass()
        {
            switch (currentPass)
            {
                case Passes.BlackIntro:
                    timeLeftCurrentPass = fadeIn;
                    currentPass = Passes.FadeIn;
                    break;
                case Passes.FadeIn:
                    timeLeftCurrentPass = showRound;
                    currentPass = Passes.ShowRound;
                    break;
                case Passes.ShowRound:
                    timeLeftCurrentPass = fadeOut;
                    currentPass = Passes.FadeOut;
                    break;
                case Passes.FadeOut:
                    timeLeftCurrentPass = blackOutro;
                    currentPass = Passes.BlackOutro;
                    break;
                case Passes.BlackOutro:
                    currentPass = Passes.Exit;
                    break;
                default:
                    break;
            }
        }
    }
}
