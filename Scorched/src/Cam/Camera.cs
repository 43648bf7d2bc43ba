/*
 * Runs one static orbit camera: a look-at point plus yaw, pitch and roll in degrees and a
 * distance, from which the eye position and view matrix are rebuilt whenever input or a setter
 * marks it moved. Update either plays a one-second scripted glide or, while the window has focus,
 * applies right-drag panning, middle-drag rotation and wheel zoom. EnterCrossSectionMode(tanks)
 * plans a glide to a side-on view between two tanks, and when it ends the near clip planes are
 * pushed out to slice the terrain at the look-at point. Setup must run first, since each
 * projection rebuild reads the graphics device.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Hud;
using Scorched.World;

namespace Scorched.Cam
{
    public static class Camera
    {
        #region Variables

        #region Drawing

        /// <summary>
        /// Kept so every projection rebuild can read the current viewport aspect ratio; null until
        /// Setup runs.
        /// </summary>
        private static GraphicsDeviceManager graphics;

        private static Vector3 position;
        private static Vector3 lookAt;
        private static Matrix projectionMatrix;
        private static Matrix projectionMatrixTerrain;
        private static Matrix projectionMatrixCrossSection;
        private static Matrix viewMatrix;
        /// <summary>
        /// Used by Update to pull lookAt back onto a circle of radius worldSize / 2 around the map
        /// center.
        /// </summary>
        private static int worldSize;

        #endregion

        //Mouse movement
        private static float mouseSensitivity;
        
        //Zoom
        private static int zoomSpeed;

        /// <summary>
        /// Dirty flag set by input handling, the glide and the LookAt/Yaw/Pitch/Roll setters, and
        /// cleared by Update after it rebuilds position and viewMatrix from the orbit values.
        /// </summary>
        private static bool isMoved;

        /// <summary>
        /// Orbit angles in degrees, converted with ToRadians at each rebuild; distance is how far
        /// the eye sits from lookAt along the rotated forward vector.
        /// </summary>
        private static float yaw;
        private static float pitch;
        private static float roll;
        private static float distance;

        /// <summary>
        /// Screen point where the current right-button press began; panning is measured from here,
        /// not from the previous frame.
        /// </summary>
        private static int mouseDownOnX;
        private static int mouseDownOnY;

        /// <summary>
        /// Recomputed only when the camera is rebuilt, by comparing the eye height with the terrain
        /// height below it.
        /// </summary>
        public static bool IsUnderground;

        #region CrossSection

        /// <summary>
        /// Set when a scripted glide ends and cleared by any pan, zoom or new glide; while set,
        /// right-drag and middle-drag are ignored.
        /// </summary>
        public static bool CrossSectionMode;
        public static Tank CrossSectionTarget;

        #endregion

        #region Focusing

        /// <summary>
        /// While true, Update ignores user input and moves lookAt, yaw, distance and pitch toward
        /// their destinations at the per-second speeds below.
        /// </summary>
        private static bool isFocusing;
        /// <summary>
        /// Total glide time; each speed is the remaining gap divided by this, so every value
        /// arrives in about one second.
        /// </summary>
        private static TimeSpan focusSpeed = new TimeSpan(0,0,1);
        private static Vector3 focusLookAtDestination;
        private static Vector3 focusLookAtSpeed;

        private static float focusYawDestination;
        private static float focusYawSpeed;  //degrees per second
        private static float focusDistanceDestination;
        private static float focusDistanceSpeed;

        private static float focusPitchDestination;
        private static float focusPitchSpeed;
        /// <summary>
        /// Pitch a glide first climbs to when starting lower; it then descends to pitch 0.
        /// </summary>
        private static int focusPitchOver = 20;
        #endregion
        #endregion
        
        //Initializes the class.
        public static void Setup(GraphicsDeviceManager graphics, int worldSize)
        {
            // Stored before anything else because the projection matrices below read
            // graphics.GraphicsDevice.
            Camera.graphics = graphics;
            Camera.worldSize = worldSize;
            // This eye position is replaced by the SetYawPitchRollDistance call below, which
            // recomputes it from lookAt.
            position = new Vector3(250, 500, 0);
            lookAt = new Vector3(250, 0, -250);
            IsUnderground = false;

            //Mouse movement
            mouseSensitivity = 0.025f;

            //Zoom
            zoomSpeed = 50;

            // Example: yaw 180, pitch 40, distance 300 around lookAt (250, 0, -250) puts the eye
            // at about (250, 193, -20), above the target on its +Z side.
            SetYawPitchRollDistance(180, 40, 0, 300);

            isFocusing = false;
            
            
            // All three projections start with a 45-degree field of view and near plane 1; the
            // cross-section methods later change only the near plane.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                                                                           graphics.GraphicsDevice.Viewport.AspectRatio,
                                                                           1f, 10000f);
            projectionMatrixTerrain = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                                                                           graphics.GraphicsDevice.Viewport.AspectRatio,
                                                                           1f, 10000f);

            projectionMatrixCrossSection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                                                                               graphics.GraphicsDevice.Viewport.AspectRatio,
                                                                               1f, 10000f);
        }

        /// <summary>
        /// Replaces all four orbit values and rebuilds position and viewMatrix at once, without
        /// going through isMoved; lookAt stays fixed.
        /// </summary>
        public static void SetYawPitchRollDistance(float yaw, float pitch, float roll, int distance)
        {
           
           

            Camera.yaw = yaw;
            Camera.pitch = pitch;
            Camera.roll = roll;
            Camera.distance = distance;

            // Forward (0, 0, -1) is rotated by roll, then pitch, then yaw, and scaled to distance,
            // so the eye sits that far from lookAt along it.
            Matrix rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(yaw), MathHelper.ToRadians(pitch), MathHelper.ToRadians(roll));
            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            forward.Normalize();
            forward *= distance;
            position = lookAt + forward;
            viewMatrix = Matrix.CreateLookAt(Camera.position, Camera.lookAt, Vector3.Up);


        }

        /// <summary>
        /// Sets eye and target directly without touching yaw, pitch or distance, so the next
        /// rebuild in Update replaces this position with one derived from the orbit values.
        /// </summary>
        public static void SetPositionLookAt(Vector3 position, Vector3 lookAt)
        {
            Camera.position = position;
            Camera.lookAt = lookAt;
            viewMatrix = Matrix.CreateLookAt(position, lookAt, Vector3.Up);
        }

        /// <summary>
        /// Targets focusPosition immediately, placing the eye at a fixed offset from it, and
        /// rebuilds viewMatrix without setting isMoved.
        /// </summary>
        public static void FocusOn(Vector3 focusPosition)
        {
            lookAt = focusPosition;
            position = lookAt + Configuration.CameraDefaultRelativePosition + new Vector3(-5, -32, -287);
            //Calculate roll, yaw and pitch
            Vector3 cameraDirection = position - lookAt;
            cameraDirection.Normalize();
            // Roll and yaw are recovered from the unit direction from target to eye; since Acos
            // only returns 0 to pi, a direction with negative Y is mirrored to the other half
            // turn.
            roll = (float)Math.Asin(cameraDirection.Z); //In radians
            yaw = (float)Math.Acos(cameraDirection.X / Math.Cos(roll)); //In radians

            if (cameraDirection.Y < 0)
                yaw = MathHelper.TwoPi - yaw;

            viewMatrix = Matrix.CreateLookAt(position, lookAt, Vector3.Up);
        }

        /// <summary>
        /// Plans a glide to a side-on view of the ground between two tanks: stores the tanks,
        /// computes destinations and per-second speeds for lookAt, yaw, distance and pitch, then
        /// sets isFocusing so Update carries it out.
        /// </summary>
        public static void EnterCrossSectionMode(Tank leftTank, Tank rightTank)
        {
            // Resets the near planes to 1 and clears CrossSectionMode so the glide starts from the
            // normal view, even if a cross-section was active.
            ExitCrossSectionMode();
            CrossSection.LeftTank = leftTank;
            CrossSection.RightTank = rightTank;
            Vector3 leftPosition = leftTank.PositionNegZ;
            Vector3 rightPosition = rightTank.PositionNegZ;
            // Heights are zeroed so the midpoint, the side vector and the tank spacing are
            // measured on the ground plane only.
            leftPosition.Y = 0;
            rightPosition.Y = 0;
           
            // position between tanks
            Vector3 crossSectionBetweenPosition = leftPosition + (rightPosition - leftPosition)  / 2;
            // Terrain.GetHeight takes Z first and X second here, as in Update.
            crossSectionBetweenPosition.Y = World.Terrain.GetHeight(crossSectionBetweenPosition.Z, crossSectionBetweenPosition.X);
            focusLookAtDestination = crossSectionBetweenPosition;
            // Per-second speed that brings lookAt to the midpoint in focusSpeed; Update snaps it
            // on arrival.
            focusLookAtSpeed = (crossSectionBetweenPosition - LookAt) / (float)focusSpeed.TotalSeconds;

            // distance between two position is base length. 2 Vectors Normal to from two point of base length.

            Vector3 tempPosition = rightPosition - leftPosition;
            // (-dz, 0, dx) is the tank-to-tank vector turned 90 degrees in the ground plane, the
            // direction from which the camera views the line.
            Vector3 normalVector = new Vector3(-1 * tempPosition.Z, 0, tempPosition.X );
            normalVector.Normalize();

            // Atan covers only half a turn, so the destination is turned 180 degrees depending on
            // which tank lies further along X, which picks the side of the line the camera ends
            // on.
            focusYawDestination = MathHelper.ToDegrees((float) Math.Atan(normalVector.X / normalVector.Z));
            if (leftPosition.X < rightPosition.X)
            {
                focusYawDestination += 180;
            }

            //anti-clock-wise
            yaw = focusYawDestination + ((yaw - focusYawDestination) % 360 + 540) % 360 - 180;
            // a is the angle covered turning upward to the destination and b turning downward;
            // with yaw already within 180 degrees, the shorter one is the direct move.
            float a, b;
            if (yaw >= focusYawDestination)
            {
                a = 360 - Yaw + focusYawDestination;
                b = Yaw - focusYawDestination;
            }
            else
            {
                a = focusYawDestination - yaw;
                b = Yaw + (360 - focusYawDestination);
            }

            // Example: yaw -10, destination 10 gives a = 20 and b = 340, so yaw turns at +20
            // degrees per second.
            if (a <= b)
            {
                focusYawSpeed = (float) (a/focusSpeed.TotalSeconds);
            }
            else
            {
                focusYawSpeed = (float) (-1*b/focusSpeed.TotalSeconds);
            }

            // Zooms to the tank spacing plus 100, e.g. tanks 300 apart give distance 400.
            focusDistanceDestination = Vector3.Distance(leftPosition, rightPosition) + 100;
            focusDistanceSpeed = (float)((focusDistanceDestination - distance) / focusSpeed.TotalSeconds);

            // Below 20 degrees, pitch first climbs to 20 in a quarter of the glide; Update then
            // sends it down to 0 over the remaining three quarters.
            if (Pitch < focusPitchOver)
            {
                focusPitchSpeed = (float) ((focusPitchOver - pitch)/(focusSpeed.TotalSeconds*0.25));
                focusPitchDestination = focusPitchOver;
            }
            else
            {
                // The destination is left as it was; if it is below the current pitch, this upward
                // speed moves pitch away from it, which trips Update's overshoot check and turns
                // it into a descent to 0.
                focusPitchSpeed = (float)(pitch / focusSpeed.TotalSeconds);
            }
            
            // Passes the tanks' own positions, not the Y-zeroed copies used above.
            World.CrossSection.CalculateHeights(leftTank.PositionNegZ, rightTank.PositionNegZ);

            isFocusing = true; 
        }

        //Updates the camera.
        public static void Update(GameTime gameTime, KeyboardState keyboardState, KeyboardState lastKeyboardState, MouseState mouseState, MouseState lastMouseState, bool isWindowFocused)
        {
            // During a glide, user input is skipped entirely; otherwise input is read only while
            // the window has focus.
            if (isFocusing)
            {
                // Forces a rebuild on every glide frame.
                isMoved = true;
                if (lookAt != focusLookAtDestination)
                {
                    // Each value steps by speed times frame time; a step that does not shrink the
                    // gap has passed the destination and is snapped onto it. Zero-length frames
                    // are excluded, because there the unchanged gap would count as arrival.
                    float difference = Vector3.Distance(lookAt, focusLookAtDestination);
                    lookAt += (focusLookAtSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
                    if (gameTime.ElapsedGameTime != TimeSpan.Zero && Vector3.Distance(lookAt, focusLookAtDestination) >= difference)
                        lookAt = focusLookAtDestination;
                }
                if (yaw != focusYawDestination)
                {
                    float difference = Math.Abs(yaw - focusYawDestination);
                    yaw += (focusYawSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
                    if (gameTime.ElapsedGameTime != TimeSpan.Zero && Math.Abs(yaw - focusYawDestination) >= difference)
                        yaw = focusYawDestination;
                }
                if (distance != focusDistanceDestination)
                {
                    float difference = Math.Abs(distance - focusDistanceDestination);
                    distance += (focusDistanceSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
                    if (gameTime.ElapsedGameTime != TimeSpan.Zero && Math.Abs(distance - focusDistanceDestination) >= difference)
                        distance = focusDistanceDestination;
                }
                
                if (pitch != focusPitchDestination)
                {
                    float difference = Math.Abs(pitch - focusPitchDestination);
                    pitch += (focusPitchSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
                    // A pitch overshoot while pitch is still above 0 starts the descent to 0 over
                    // three quarters of focusSpeed instead of snapping.
                    if (gameTime.ElapsedGameTime != TimeSpan.Zero && Math.Abs(pitch - focusPitchDestination) >= difference)
                        if (pitch > 0)
                        {
                            focusPitchSpeed = (float) (-1*pitch/(focusSpeed.TotalSeconds*0.75));
                            focusPitchDestination = 0;
                        }
                        else
                            pitch = focusPitchDestination;
                }

                // Exact float comparison works because each value is snapped onto its destination
                // on arrival; once all four match, the near planes are moved to cut the terrain.
                if (lookAt == focusLookAtDestination && yaw == focusYawDestination && distance == focusDistanceDestination && pitch == focusPitchDestination)
                {
                    isFocusing = false;
                    EnterCrossSectionMode();
                        
                }
            }
            else if(isWindowFocused)
            {
                #region Cross Section Mode

                // Right-drag pans and resets the near planes every frame; the pan rate depends on
                // how far the cursor is from where the press began, so holding it off that point
                // keeps lookAt moving.
                if (mouseState.RightButton == ButtonState.Pressed && !CrossSectionMode)
                {
                    ExitCrossSectionMode();
                    isMoved = true;
                    if (lastMouseState.RightButton == ButtonState.Released)
                    {
                        mouseDownOnX = mouseState.X;
                        mouseDownOnY = mouseState.Y;
                    }
                    // Example: cursor 200 px right of the press point gives (int)(200 * 0.025) = 5
                    // units per frame; offsets under 40 px truncate to 0.
                    var x = (int)((mouseState.X - mouseDownOnX) * mouseSensitivity);
                    var y = (int)((mouseState.Y - mouseDownOnY) * mouseSensitivity);
                    {
                        float moveX = 0;
                        float moveZ = 0;
                        // Only yaw turns the pan directions, and only X and Z change, so panning
                        // stays level whatever the pitch.
                        Matrix rotation = Matrix.CreateRotationY(MathHelper.ToRadians(yaw));
                        Vector3 right = Vector3.Transform(Vector3.Right, rotation);
                        right.Normalize();
                        right *= x;
                        moveX = right.X;
                        moveZ = right.Z;
                        Vector3 backward = Vector3.Transform(Vector3.Backward, rotation);
                        backward.Normalize();
                        backward *= y;
                        moveX += backward.X;
                        moveZ += backward.Z;
                        lookAt.X += moveX;
                        lookAt.Z += moveZ;
                    }
                }
                #endregion

                #region Mouse Move Camera Angle
                // Middle-drag turns the view by the cursor's per-frame movement, 0.1 degrees per
                // pixel.
                if (mouseState.MiddleButton == ButtonState.Pressed && !CrossSectionMode)
                {
                    isMoved = true;

                    float deltaYaw = ((mouseState.X - lastMouseState.X) * mouseSensitivity) * 4.0f;
                    float deltaPitch = ((mouseState.Y - lastMouseState.Y) * mouseSensitivity) * 4.0f;

                    // A pitch change that would reach ±89 is dropped, not clamped, keeping the
                    // view direction off the Up vector that CreateLookAt uses.
                    if (pitch + deltaPitch < 89 && pitch + deltaPitch > -89)
                            pitch += deltaPitch;
                    yaw += deltaYaw;

                }
                #endregion
                #region Mouse scroll wheel
                // Wheel zoom is ignored while the cursor is over the HUD inventory rectangle, and
                // it leaves cross-section mode.
                if (mouseState.ScrollWheelValue != lastMouseState.ScrollWheelValue && !Hud.Hud.rectAllInventory.Contains(new Point(mouseState.X, mouseState.Y)))
                {
                    ExitCrossSectionMode();
                    isMoved = true;
                    if (mouseState.ScrollWheelValue < lastMouseState.ScrollWheelValue)
                    {
                        // Wheel back zooms out, capped at 1400; zooming in stops above distance 0.
                        distance += zoomSpeed;
                        if (distance > 1400) distance = 1400;
                    }
                    else 
                        if(distance - zoomSpeed > 0)
                            distance -= zoomSpeed;
                    Console.WriteLine(distance);
                }
                #endregion
            }
            if (isMoved)
            {
                isMoved = false;
                // Rebuilds the eye from the orbit values as SetYawPitchRollDistance does, then
                // keeps it at least 0.1 above height 0.
                Matrix rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(yaw), MathHelper.ToRadians(pitch), MathHelper.ToRadians(roll));
                Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
                forward.Normalize();
                forward *= distance;

                position = (lookAt + forward);
                if (position.Y < 0.1)
                {
                    position.Y = 0.1f;
                }

                // A lookAt further than 500 from the map center is pulled back along the same
                // direction to distance worldSize / 2.
                Vector3 mapCenter = new Vector3(250, 0, -250);
                Vector3 v = lookAt - mapCenter;
                if (v.Length() > 500)
                {
                    var n = lookAt - mapCenter;
                    n.Normalize();
                    lookAt = mapCenter + n * (worldSize / 2f);
                }


                viewMatrix = Matrix.CreateLookAt(position, lookAt, Vector3.Up);
                // Compares the eye height with the terrain height sampled at (Z, X) beneath it.
                if (position.Y < World.Terrain.GetHeight(position.Z, position.X))
                    IsUnderground = true;
                else
                    IsUnderground = false;
            }
        }

        /// <summary>
        /// Pushes the near planes out to just short of the look-at point so nearer terrain is
        /// clipped away: terrain and cross-section clip 0.1 before it, ProjectionMatrix 30.1 before
        /// it, each floored at 1. E.g. distance 400 gives 399.9 and 369.9.
        /// </summary>
        private static void EnterCrossSectionMode()
        {
            CrossSectionMode = true;
            float terrainClippingOnly = distance - 0.1f;
            float crossSectionClippingOnly = distance - 0.1f;
            float both = terrainClippingOnly - 30f;

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                both > 1f ? both : 1f,
                10000f);
            
            projectionMatrixTerrain = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                terrainClippingOnly > 1f ? terrainClippingOnly : 1f, 
                10000f);

            projectionMatrixCrossSection =
                Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                crossSectionClippingOnly > 1f ? crossSectionClippingOnly : 1f,
                10000f);
        }

        /// <summary>
        /// Restores near plane 1 on all three projections, matching Setup.
        /// </summary>
        private static void ExitCrossSectionMode()
        {
            CrossSectionMode = false;
            float unUsed = 1f;
            float both = 1f;
            
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                unUsed, 10000f);

            projectionMatrixTerrain = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                both,
                10000f);

            projectionMatrixCrossSection =
                Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                both,
                10000f);
        }

        #region Getters


        public static Matrix ProjectionMatrix
        {
            get { return projectionMatrix; }
        }

        public static Matrix ProjectionMatrixTerrain
        {
            get
            {
                return projectionMatrixTerrain;
            }
        }

        public static Matrix ProjectionMatrixCrossSection
        {
            get
            {
                return projectionMatrixCrossSection;
            }
        }

        public static Matrix ViewMatrix
        {
            get { return viewMatrix; }
        }

        /// <summary>
        /// Setting Position neither marks the camera moved nor rebuilds viewMatrix.
        /// </summary>
        public static Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// These setters only mark the camera moved; Update applies the change on its next call.
        /// </summary>
        public static Vector3 LookAt
        {
            get { return lookAt; }
            set { lookAt = value; isMoved = true; }
        }

        public static float Yaw
        {
            get { return yaw; }
            set { yaw = value; isMoved = true; }
        }
        public static float Pitch
        {
            get { return pitch; }
            set { pitch = value; isMoved = true; }
        }


        public static float Roll
        {
            get { return roll; }
            set { roll = value; isMoved = true; }
        }

        /// <summary>
        /// Read-only; it changes through wheel zoom, a glide or SetYawPitchRollDistance.
        /// </summary>
        public static float Distance
        {
            get { return distance; }
        }
        #endregion
    }
}
