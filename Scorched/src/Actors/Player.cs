/*
 * Turns mouse input into a movement destination for the local player's tank, and runs the autofire
 * countdown in turn-based games. While the tank is selecting a destination, each Update places the
 * destination along the tank's horizontal facing, using the mouse's height above the HUD. A fresh
 * left click outside the HUD area commits the move, sets the tank to Moving and broadcasts
 * TankMoving. When turns are not simultaneous, TimeTilAutofire is counted down on the tank's turn.
 * When it runs out, a Single Shot is fired locally and broadcast as ShotFired.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ScorchedNetworkMessages;
using Scorched.Hud;
using Scorched.Network;
using Scorched.Shots.Common;

namespace Scorched.Actors
{
    using static global::Scorched.Scorched;
    public class Player
    {
        #region Member Variables

        /// <summary>
        /// The tank this player controls; Update reads and writes its selection flag, destination,
        /// state and firing settings.
        /// </summary>
        public Tank Tank;
        /// <summary>
        /// Signed distance from the latest Update: positive moves along the tank's facing and
        /// negative moves backwards, within plus or minus MaxMoveDistance.
        /// </summary>
        private float currentMoveDistance;
        /// <summary>
        /// Autofire countdown; it only runs while it is zero or more, so once it drops below zero
        /// it stays inactive until it is assigned again.
        /// </summary>
        public TimeSpan TimeTilAutofire;

        #endregion

        #region Properties

        /// <summary>
        /// Largest distance the destination may be placed in either direction; MegaMoveTank sets it
        /// to 160 before starting selection.
        /// </summary>
        public float MaxMoveDistance { get; set; }

        #endregion

        public void Update(GameTime gameTime, KeyboardState keyboardState, KeyboardState lastKeyboardState, MouseState mouseState, MouseState lastMouseState)
        {
            if (Tank.IsSelectingDestination)
            {
                bool destinationCommitted = false;

                // Edge detection: pressed now and released on the previous frame, so holding the
                // button commits only once.
                if (mouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton == ButtonState.Released)
                {
                    // If not clicking on hud, commit to destination
                    if (!Hud.Hud.GetHudArea().Contains(new Point(mouseState.X, mouseState.Y)))
                    {
                        Tank.IsSelectingDestination = false;
                        Tank.State = Tank.States.Moving;
                        var message = new TankMoving {SendToSlot = -1, Tank = Tank.Id, Destination = Tank.Destination};
                        NetworkHandler.SendMessage(message);
                        destinationCommitted = true;
                    }
                }

                // Until a click commits, the destination follows the mouse on every frame.
                if (!destinationCommitted)
                {
                    // Offset distance up to 50% per screen height
                    float barValue = (float)mouseState.Y / (float)Hud.Hud.GetHudArea().Y;
                    // The ratio runs from 0 at the top of the window to 1 at the HUD's top edge;
                    // the cursor inside the HUD or outside the window is clamped into that range.
                    if (barValue > 1)
                    {
                        barValue = 1;
                    }
                    else if (barValue < 0)
                    {
                        barValue = 0;
                    }

                    // Maps 0..1 onto -1..1, and the next line negates it. With MaxMoveDistance
                    // 160, the cursor at the top gives +160, at a quarter gives 80, halfway gives
                    // 0 and at the HUD edge gives -160.
                    barValue = (barValue * 2) - 1;
                    currentMoveDistance = -1 * barValue * MaxMoveDistance;

                    Vector3 directionVector = Tank.DirectionVector;
                    // Z is negated and Y is dropped so the move stays in the horizontal plane;
                    // Normalize makes currentMoveDistance measure world units whatever the barrel
                    // pitch is.
                    directionVector.Z *= -1;
                    directionVector.Y = 0;
                    directionVector.Normalize();

                    Vector3 newDestination = Tank.Position + (directionVector * currentMoveDistance);

                    // The destination is accepted only within 220 units of the point (250, 250) in
                    // X/Z. Otherwise the previous destination stays, so it stops at the last valid
                    // spot as the cursor pushes further.
                    float offsetX = newDestination.X - 250f;
                    float offsetZ = newDestination.Z - 250f;
                    double distance = Math.Sqrt(offsetX * offsetX + offsetZ * offsetZ);
                    if (distance <= 220d)
                    {
                        Tank.Destination = newDestination;
                    }
                }
            }

            if (!GameInfo.SimultaneousTurns && Tank.IsMyTurn && TimeTilAutofire >= TimeSpan.Zero)
            {
                TimeTilAutofire -= gameTime.ElapsedGameTime;

                // Shown only in the last five seconds; Seconds truncates, so 4.7 s left displays
                // "4".
                if (TimeTilAutofire.TotalSeconds <= 5 && TimeTilAutofire.TotalSeconds > 0)
                {
                    global::Scorched.Hud.Hud.ShowInfoText("Autofiring in " + TimeTilAutofire.Seconds, TimeTilAutofire);
                }

                if (TimeTilAutofire < TimeSpan.Zero)
                {
                    // Overrides whatever the player had selected, so ShotFired below reports the
                    // same shot that was fired locally.
                    Tank.Inventory.SelectedShot = "Single Shot";
                    ShotHandler.AddShots(Tank.Fire());
                    var fireMessage = new ShotFired
                                          {
                                              From = (short)Tank.Id, 
                                              Rotate = Tank.Rotate, 
                                              Angle = Tank.Angle, 
                                              Power = Tank.Power, 
                                              Shot = Tank.Inventory.SelectedShot,
                                          };
                    // Sent after firing locally with the same rotation, angle, power and shot
                    // name, so the other clients can reproduce the shot.
                    NetworkHandler.SendMessage(fireMessage);
                }
            }
        }
    }
}
