/*
 * Runs the between-round screen: a rotating planet fades in from black, then tables of this
 * round's awarded cash and of scores appear, then on the last round the winner, then all fades
 * out. Setup builds new terrain and restarts at BlackIntro. Update counts the current pass down
 * and calls NextPass on timeout or a fresh left click; Draw derives planet and text brightness
 * from the time left. After the final pass the round counter rises and control goes to the
 * start-round state, or after the last round to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.GameStates;
using Scorched.GameStates.Common;
using Scorched.Actors;
using Scorched.GameStates.Common;
using static Scorched.World.Weather;
using Scorched.Network;
using Scorched.World;
using Scorched.Conf;
using Scorched.Cam;
using Scorched.Utils;
using Scorched.Audio;
using Scorched.Network;
using Scorched.Planet;

namespace Scorched.GameStates
{
	public class EndOfRound : GameState
	{
		/// <summary>
		/// Passes run in declaration order, except that ShowWinner is entered only on the last
		/// round and skipped otherwise.
		/// </summary>
		private enum Passes
		{
			BlackIntro,
			FadeIn,
			ShowCash,
			ShowScore,
			ShowWinner,
			FadeOut,
			BlackOutro
		}

		private TimeSpan blackIntro = TimeSpan.FromMilliseconds(300);
		private TimeSpan fadeIn = TimeSpan.FromMilliseconds(1000);
		private TimeSpan showCashAndScore = TimeSpan.FromMilliseconds(5000);
		private TimeSpan showWinner = TimeSpan.FromSeconds(10);
		private TimeSpan fadeOut = TimeSpan.FromMilliseconds(1000);
		private TimeSpan blackOutro = TimeSpan.FromMilliseconds(300);
		/// <summary>
		/// Text fades in over this span at the start of each table or winner pass and out over the
		/// same span at its end.
		/// </summary>
		private TimeSpan textFadeTime = TimeSpan.FromMilliseconds(500);
		private Color textColor = Configuration.OnScreenMessageColor;
		
		private SpriteFont spriteFont;
		/// <summary>
		/// Counts down from the current pass's duration; NextPass reloads it on entering each pass
		/// except BlackOutro.
		/// </summary>
		private TimeSpan timeLeftCurrentPass;
		private Passes currentPass;
		private List<string> leftColumn;
		private List<string> rightColumn;
		private string winnerName;

		/// <summary>
		/// Set by CalculateColumnsPosition: leftColumnX is the left edge of the name column,
		/// rightColumnX the centre of the value column.
		/// </summary>
		private int leftColumnX;
		private int rightColumnX;
		private int columnSpace = 80;

		private int rowHeight = 42;
		private int topRowY = Configuration.ScreenHeight / 5;

		private Planet.Planet planet;

		public EndOfRound()
		{
			leftColumn = new List<string>();
			rightColumn = new List<string>();
			planet = new Planet.Planet();

			spriteFont = Scorched.ContentManager.Load<SpriteFont>("Fonts/Arial28");
		}

		public override GameState Update(GameTime gameTime, bool isWindowFocused)
		{
			AudioPlayer.Update(gameTime);

			bool click = false;
			// Only a released-to-pressed change counts, so holding the button advances just one
			// pass.
			if (Scorched.LastMouseState.LeftButton == ButtonState.Released && Scorched.MouseState.LeftButton == ButtonState.Pressed)
			{
				click = true;
			}

			timeLeftCurrentPass = timeLeftCurrentPass.Subtract(gameTime.ElapsedGameTime);
			if (timeLeftCurrentPass <= TimeSpan.Zero)
			{
				click = true;
			}

			if (click)
			{
				// Each trigger advances exactly one pass; NextPass returns true only when
				// BlackOutro ends.
				var exitRoom = NextPass();
				if (exitRoom)
				{
					Scorched.GameInfo.CurrentRound++;
					// CurrentRound is zero-based: with 3 rounds, finishing round 2 makes it 3,
					// which ends the match.
					if (Scorched.GameInfo.CurrentRound == Scorched.GameInfo.TotalRounds)
					{
						Scorched.MainMenuState.Setup();
                        AudioPlayer.StopMusic(true);
                        if (NetworkHandler.IsConnected)
						{
							NetworkHandler.SendPlayerDisconnected(-1);
						}
						return Scorched.MainMenuState;
					}
                    AudioPlayer.StartMusic();
					Scorched.StartRoundState.Setup();
					return Scorched.StartRoundState;
				}
			}

			float rotationSpeed = 0.001f;
			planet.Rotate(Vector3.Up, rotationSpeed);
			planet.Update(gameTime);
			return null;
		}

		public override void Draw(GameTime gameTime)
		{
			float lightness = 1;
            float textLightness = 0.0f;
			if (currentPass == Passes.BlackIntro || currentPass == Passes.BlackOutro)
			{
				lightness = 0;
			}
			else if (currentPass == Passes.FadeIn)
			{
				// Brightness rises as the pass runs out: 250 ms left of a 1000 ms fade gives 1 -
				// 0.25 = 0.75.
				lightness = 1- (float)timeLeftCurrentPass.Ticks / (float)fadeIn.Ticks;
			}
			else if (currentPass == Passes.FadeOut)
			{
				lightness = (float)timeLeftCurrentPass.Ticks / (float)fadeOut.Ticks;
			}
			else
			{
                TimeSpan timeInPass = currentPass == Passes.ShowWinner? showWinner.Subtract(timeLeftCurrentPass) : showCashAndScore.Subtract(timeLeftCurrentPass);
                // With a 500 ms fade, 300 ms into a 5000 ms pass gives 0.6, and the last 500 ms
                // mirror this back to 0.
                if (timeInPass.Ticks < textFadeTime.Ticks)
                {
                    textLightness = (float)timeInPass.Ticks / (float)textFadeTime.Ticks;
                }
                else if (timeLeftCurrentPass.Ticks < textFadeTime.Ticks)
                {
                    textLightness = (float)timeLeftCurrentPass.Ticks / (float)textFadeTime.Ticks;
                }
                else
                {
                    textLightness = 1;
                }
			}

			planet.Lightness = lightness;
			planet.Draw();
			DrawText(textLightness);
		}

		public override void Setup()
		{
			// Reseeding from the current generator gives each round different terrain while
			// staying driven by the settings' own random sequence.
			Scorched.GameInfo.TerraformerSettings.SeedRandom(Scorched.GameInfo.TerraformerSettings.Random.Next(int.MaxValue));
			Terraformer.Terraform();
			planet.Setup();

			timeLeftCurrentPass = blackIntro;
			currentPass = Passes.BlackIntro;
		}

		private void DrawText(float alpha)
		{
			if (currentPass == Passes.ShowCash || currentPass == Passes.ShowScore)
			{
				Vector2
					pos1 = new Vector2(leftColumnX, topRowY),
					pos2 = new Vector2(rightColumnX, topRowY);
				for (int i = 0; i < leftColumn.Count; i++)
				{
					// Values are centred on rightColumnX by shifting left half their measured
					// width.
					pos2.X = rightColumnX-spriteFont.MeasureString(rightColumn[i]).X/2;
					DrawItem(leftColumn[i], pos1, alpha);
					DrawItem(rightColumn[i], pos2, alpha);
					// Row 0 is the heading, so an extra half row separates it from the tank rows.
					if (i == 0)
					{
						pos1.Y += rowHeight/2;
						pos2.Y += rowHeight / 2;
					}
					pos1.Y += rowHeight;
					pos2.Y += rowHeight;
				}
			}
			else if (currentPass == Passes.ShowWinner)
			{
				var gameOver = "GAME OVER";
				var theWinnerIs = "THE WINNER IS";
				var winTank = winnerName;
				Vector2
					pos1 = new Vector2((Configuration.ScreenWidth - spriteFont.MeasureString(gameOver).X) / 2, topRowY),
					pos2 = new Vector2((Configuration.ScreenWidth - spriteFont.MeasureString(theWinnerIs).X) / 2, topRowY+55),
					pos3 = new Vector2((Configuration.ScreenWidth - spriteFont.MeasureString(winTank).X) / 2, topRowY + 110);

				DrawItem(gameOver, pos1, alpha);
				DrawItem(theWinnerIs, pos2, alpha);
				DrawItem(winTank, pos3, alpha);
			}
		}

		private void DrawItem(string text, Vector2 pos, float alpha)
		{
			Color
				tintedColor1 = textColor,
				tintedColor2, tintedColor3;

			// Alpha is set before tinting and again on each tinted copy so all three layers fade
			// together.
			tintedColor1.A = (byte)(255 * alpha);
			tintedColor2 = ColorUtil.Tint(tintedColor1, 0.6f);
			tintedColor3 = ColorUtil.Tint(tintedColor1, 0.2f);
			tintedColor2.A = (byte)(255 * alpha);
			tintedColor3.A = (byte)(255 * alpha);

			// NonPremultiplied blending lets the alpha written into the colors fade the text; each
			// item opens and closes its own batch.
			Scorched.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
			// With Immediate sorting sprites draw in call order, so the 2- and 1-pixel offset
			// copies end up beneath the final text.
			Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 2, pos.Y + 2), tintedColor3, 0, Vector2.One, 1, SpriteEffects.None, 1);
			Scorched.SpriteBatch.DrawString(spriteFont, text, new Vector2(pos.X + 1, pos.Y + 1), tintedColor2, 0, Vector2.One, 1, SpriteEffects.None, 1);
			Scorched.SpriteBatch.DrawString(spriteFont, text, pos, tintedColor1, 0, Vector2.One, 1, SpriteEffects.None, 1);
			Scorched.SpriteBatch.End();
		}

		private bool NextPass()
		{
			switch (currentPass)
			{
				case Passes.BlackIntro:
					timeLeftCurrentPass = fadeIn;
					currentPass = Passes.FadeIn;
					break;
				case Passes.FadeIn:
					timeLeftCurrentPass = showCashAndScore;
					currentPass = Passes.ShowCash;
					LoadCashText();
					break;
				case Passes.ShowCash:
					timeLeftCurrentPass = showCashAndScore;
					currentPass = Passes.ShowScore;
					LoadScoreText();
					break;
				case Passes.ShowScore:
					// CurrentRound has not been incremented yet here, so TotalRounds - 1 marks the
					// last round.
					if (Scorched.GameInfo.CurrentRound == Scorched.GameInfo.TotalRounds-1)
					{
						timeLeftCurrentPass = showWinner;
						currentPass = Passes.ShowWinner;
						LoadWinnerText();
					}
					else
					{
						timeLeftCurrentPass = fadeOut;
						currentPass = Passes.FadeOut;
					}
					break;
				case Passes.ShowWinner:
					timeLeftCurrentPass = fadeOut;
					currentPass = Passes.FadeOut;
					break;
				case Passes.FadeOut:
					currentPass = Passes.BlackOutro;
					break;
				case Passes.BlackOutro:
					return true;
			}
			return false;
		}

		private void LoadCashText()
		{
			rightColumn.Clear();
			leftColumn.Clear();
			// Both columns sort by the same key with a stable sort, so tied tanks keep the same
			// order and rows stay paired.
			leftColumn = TankList.Tanks.OrderByDescending(t => t.EndOfRoundAwardedMoney).Select(t => t.Name).ToList();
			rightColumn = TankList.Tanks.OrderByDescending(t => t.EndOfRoundAwardedMoney).Select(t => t.EndOfRoundAwardedMoney.ToString()).ToList();
			// The heading goes in at index 0 above the tanks; the displayed round number is
			// one-based.
			leftColumn.Insert(0, String.Format("Round {0}", Scorched.GameInfo.CurrentRound + 1));
			rightColumn.Insert(0,String.Format("Cash"));
			CalculateColumnsPosition();
		}

		private void LoadScoreText()
		{
			rightColumn.Clear();
			leftColumn.Clear();
			leftColumn = TankList.Tanks.OrderByDescending(t => t.Score).Select(t => t.Name).ToList();
			rightColumn = TankList.Tanks.OrderByDescending(t => t.Score).Select(t => t.Score.ToString()).ToList();
			leftColumn.Insert(0, String.Format("Ranking", Scorched.GameInfo.CurrentRound + 1));
			rightColumn.Insert(0, String.Format("Score"));
			CalculateColumnsPosition();
		}

		private void LoadWinnerText()
		{
			// Highest score wins; ties go to the tank earliest in TankList, and First throws if
			// there are no tanks.
			winnerName = TankList.Tanks.OrderByDescending(t => t.Score).ToList().First().Name;
		}

		private void CalculateColumnsPosition()
		{
			int maxLeftColumnWidth = 0;
			int maxRightColumnWidth = 0;
			foreach (var item in leftColumn)
			{
				var size = (int)spriteFont.MeasureString(item).X;
				if (size > maxLeftColumnWidth)
				{
					maxLeftColumnWidth = size;
				}
			}
			foreach (var item in rightColumn)
			{
				var size = (int)spriteFont.MeasureString(item).X;
				if (size > maxRightColumnWidth)
				{
					maxRightColumnWidth = size;
				}
			}

			// Centres the table: screen 1280, widths 200 and 100 give leftColumnX = (1280 - 380) /
			// 2 = 450 and rightColumnX = 450 + 200 + 80 + 50 = 780.
			leftColumnX = (Configuration.ScreenWidth - maxLeftColumnWidth-columnSpace-maxRightColumnWidth)/2;
			rightColumnX = leftColumnX+ maxLeftColumnWidth +columnSpace + maxRightColumnWidth / 2;

		}
	}
}
