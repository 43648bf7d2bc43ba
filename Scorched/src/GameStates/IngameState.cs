/*
 * Runs a round of play. Setup resets the round and starts an intro in which the camera descends
 * onto the player's tank and the screen fades in. Update advances the world every frame and steps
 * through intro, play and end-of-round fade-out phases, which share the timer fields Setup
 * initialises. Draw renders the world dimmed by the current lightness and the HUD by its own.
 * Update returns the end-of-round state or a Quit when the round or game ends, and null otherwise.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Scorched.Actors;
using Scorched.Actors.Ai;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.GameStates {
    public class IngameState : GameState {
        RenderTarget2D renderTarget;
        Effect undergroundEffect;
        Rectangle rectangle;

        /// <summary>
        /// Lightness factors handed to Draw: 1 is full brightness and 0 is black; fadeLightness
        /// stays 0 until Update sets it.
        /// </summary>
        float hudFadeLightness = 1f;
        float fadeLightness;
        /// <summary>
        /// A fade-out is running only while either timer is above zero; the screen fade runs down
        /// first, then the HUD fade.
        /// </summary>
        TimeSpan fadeOutTimeLeft = TimeSpan.Zero;
        TimeSpan hudFadeOutTimeLeft = TimeSpan.Zero;

        TimeSpan introMoveTimeLeft;
        TimeSpan focusInTime = TimeSpan.FromMilliseconds(2000); // time to move down to tank on level start (ms)
        float focusDistance = 300f; // units above the tank at the start of a round
        TimeSpan introFadeTimeLeft;
        float minimumFadeLightness = 0.1f; // do not go under this to avoid a black screen (fixes the creaky start)

        public IngameState() {
            undergroundEffect = Scorched.ContentManager.Load<Effect>("Shaders\\PostProcessing\\underground");
            rectangle = new Rectangle(0, 0, Configuration.ScreenWidth, Configuration.ScreenHeight);
            // Off-screen target matching the back buffer's size and format, with a 24-bit depth
            // buffer.
            renderTarget = new RenderTarget2D( Scorched.GraphicsManager.GraphicsDevice,
                                               Scorched.GraphicsManager.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                               Scorched.GraphicsManager.GraphicsDevice.PresentationParameters.BackBufferHeight,
                                               false,
                                               Scorched.GraphicsManager.GraphicsDevice.PresentationParameters.BackBufferFormat,
                                               DepthFormat.Depth24 );
        }

        public override GameState Update( GameTime gameTime, bool isWindowFocused ) {
            AudioPlayer.Update(gameTime);
            // Audio and camera update even while paused, so the view can still be moved.
            Camera.Update(gameTime, Scorched.KeyboardState, Scorched.LastKeyboardState, Scorched.MouseState, Scorched.LastMouseState, isWindowFocused);

            if( !Scorched.GameInfo.IsPaused ) {
                ShotHandler.Update(gameTime);

                foreach( var tank in TankList.Tanks ) {
                    tank.Update(gameTime);
                }

                foreach (var mine in TankList.Mines) mine.Update(gameTime);

                bool retVal;
                {
                    // Finished tracers are removed after the loop, because removing from a list
                    // while enumerating it throws.
                    var tracersToRemove = new System.Collections.Generic.List<Tracer>();
                    foreach (Tracer tracer in TankList.Tracers) {
                        retVal = tracer.Update(gameTime);
                        if (retVal)
                            tracersToRemove.Add(tracer);
                    }
                    foreach (Tracer tracer in tracersToRemove)
                        TankList.Tracers.Remove(tracer);
                }

                foreach( var ai in AiList.Ais ) {
                    if (ai != null)
                        ai.Update(gameTime);
                }

                // Phases are checked in order: camera move-in, fade-in, end-of-round fade-out,
                // then normal play; only normal play passes input to the player.
                if (introMoveTimeLeft > TimeSpan.Zero) {
                    introMoveTimeLeft = introMoveTimeLeft.Subtract(gameTime.ElapsedGameTime);
                    fadeLightness = minimumFadeLightness;
                    if (introMoveTimeLeft > TimeSpan.Zero) {
                        // Linear descent and tilt: with 500 of 2000 ms left, the look-at height is
                        // 0.25 × 300 = 75 and the pitch is 40 × 0.75 = 30.
                        Camera.LookAt = new Vector3(Camera.LookAt.X, focusDistance * (float)(introMoveTimeLeft.TotalMilliseconds / focusInTime.TotalMilliseconds), Camera.LookAt.Z);
                        Camera.Pitch = 40 * (float)(1 - introMoveTimeLeft.TotalMilliseconds / focusInTime.TotalMilliseconds);
                    }
                    else {
                        Camera.LookAt = new Vector3(Camera.LookAt.X, 0, Camera.LookAt.Z);
                        Camera.Pitch = 40;
                    }
                }
                else if (introFadeTimeLeft > TimeSpan.Zero) {
                    introFadeTimeLeft = introFadeTimeLeft.Subtract(gameTime.ElapsedGameTime);
                    // Rises toward 1 as the fade runs, e.g. 250 ms left of a 1000 ms fade gives
                    // 0.75, and never drops below the minimum.
                    fadeLightness = 1 - (float)(introFadeTimeLeft.TotalMilliseconds / Configuration.ScreenFadeTime.TotalMilliseconds);
                    if( fadeLightness < minimumFadeLightness ) fadeLightness = minimumFadeLightness;

                    if (introFadeTimeLeft <= TimeSpan.Zero) {
                        if (!Scorched.GameInfo.SimultaneousTurns && Scorched.Player.Tank.CanFire) {
                            Hud.Hud.ShowInfoText( Configuration.ShowYourTurnText, Configuration.ShowInfoTextTotalTime );
                            // The first turn gets twice the usual autofire time.
                            Scorched.Player.TimeTilAutofire = Configuration.AutofireTime + Configuration.AutofireTime;
                        }
                    }
                }
                else if (fadeOutTimeLeft.Add(hudFadeOutTimeLeft) > TimeSpan.Zero) {
                    // we're in the end of round 'fade out' state
                    fadeOutTimeLeft = fadeOutTimeLeft.Subtract(gameTime.ElapsedGameTime);
                    // Time that overshoots the screen fade is carried into the HUD fade. With 50
                    // ms left and an 80 ms frame, the screen timer ends at 0 and the HUD timer
                    // loses 30 ms.
                    if (fadeOutTimeLeft < TimeSpan.Zero) {
                        hudFadeOutTimeLeft = hudFadeOutTimeLeft.Add(fadeOutTimeLeft);
                        fadeOutTimeLeft = TimeSpan.Zero;
                    }

                    fadeLightness = (float)(fadeOutTimeLeft.TotalMilliseconds / Configuration.ScreenFadeTime.TotalMilliseconds);
                    hudFadeLightness = (float)(hudFadeOutTimeLeft.TotalMilliseconds / Configuration.HudFadeTime.TotalMilliseconds);

                    if (fadeOutTimeLeft.Add(hudFadeOutTimeLeft) <= TimeSpan.Zero) {
                        // we're in end of round state
                        AudioPlayer.PlayScoreMusic();
                        ShotHandler.Shots.Clear();
                        // Shots are cleared and the end-of-round state set up before switching to
                        // it.
                        Scorched.EndOfRoundState.Setup();
                        return Scorched.EndOfRoundState;
                    }
                }
                else {
                    // we're in normal game state
                    fadeLightness = 1f;
                    Scorched.Player.Update( gameTime, Scorched.KeyboardState, Scorched.LastKeyboardState, Scorched.MouseState, Scorched.LastMouseState );
                }
            }

            // The HUD updates every frame, paused or not, and can end the game.
            bool userQuit = Hud.Hud.Update( gameTime, isWindowFocused );
            if( userQuit ) {
                return new Quit();
            }

            // Tanks that are neither Dead nor Won count as alive; a Winning tank still counts, and
            // the check below keeps it from being told to Win again.
            int stillAliveCount = 0;
            Tank aliveTank = null;
            foreach( Tank tank in TankList.Tanks ) {
                if( tank.State != Tank.States.Dead && tank.State != Tank.States.Won ) {
                    ++stillAliveCount;
                    aliveTank = tank;
                }
            }
            if( stillAliveCount == 1 && aliveTank.State != Tank.States.Winning ) {
                aliveTank.Win();
            }
            else if( stillAliveCount == 0 && fadeOutTimeLeft == TimeSpan.Zero && hudFadeOutTimeLeft == TimeSpan.Zero ) {
                fadeOutTimeLeft = Configuration.ScreenFadeTime;
                hudFadeOutTimeLeft = Configuration.HudFadeTime;
            }

            // Stored last so that next frame's input checks compare against this frame.
            Scorched.LastKeyboardState = Scorched.KeyboardState;
            Scorched.LastMouseState = Scorched.MouseState;
            return null;
        }

        public override void Draw( GameTime gameTime ) {
            // Pieces that take fadeLightness dim with the screen fade; the sky dome, shots, mines
            // and tracers draw at full brightness, and the HUD uses its own fade.
            Floor.Draw(fadeLightness);
            SkyDome.Draw();
            CrossSection.Draw(fadeLightness);
            Terrain.Draw(fadeLightness);
            ShotHandler.Draw();

            foreach( Tank tank in TankList.Tanks ) {
                tank.Draw(fadeLightness);
            }

            foreach (var mine in TankList.Mines) mine.Draw();

            foreach (var tracer in TankList.Tracers) tracer.Draw();

            Hud.Hud.Draw(hudFadeLightness);
        }

        public override void Setup() {
            AiList.WaitingForPlayerToAct = true;
            ShadowMap.UpdateShadowMap();

            hudFadeLightness = 1f;
            fadeOutTimeLeft  = TimeSpan.Zero;
            hudFadeOutTimeLeft = TimeSpan.Zero;

            // Both intro timers start full; the fade-in counts down only after the camera move has
            // ended.
            introMoveTimeLeft  = focusInTime;
            introFadeTimeLeft = Configuration.ScreenFadeTime;

            // Only the host equips the AI tanks with shields.
            if (Scorched.GameInfo.IsHost) {
                AiList.EquipShields();
            }

            // get us setup to focus on my tank at the start of the round
            Camera.FocusOn(new Vector3(Scorched.Player.Tank.Position.X, Scorched.Player.Tank.Position.Y, -1f * Scorched.Player.Tank.Position.Z));

            // which tank gets to go first?
            if (Scorched.GameInfo.SimultaneousTurns) {
                foreach (var tank in TankList.Tanks) {
                    tank.TimeToFire = Configuration.TurnTime;
                }
            }
            else {
                // In turn-based play every tank's timer and turn flag are cleared and the first
                // tank in the list moves first, so the list must hold at least one tank.
                foreach (var tank in TankList.Tanks) {
                    tank.TimeToFire = TimeSpan.Zero;
                    tank.IsMyTurn = false;
                }
                TankList.Tanks[0].IsMyTurn = true;
            }

            Hud.Hud.Setup();

            if (Configuration.ShowHelpAtStartup) {
                Hud.Hud.IsShowingHelp = true;
            }
        }
    }
}
