/*
 * Draws a square minimap in the HUD showing a quadrilateral for the camera's view, a coloured blip
 * for each living tank, and the shot traces from ShotHandler. World X and Z in the range 0–500 are
 * scaled into the 105-pixel square set up in the constructor, with X mirrored. Lines go through
 * DrawLine, which uses Intersects to trim a segment with one end outside the square before
 * stretching a one-pixel texture along it. All drawing in Draw happens inside one SpriteBatch
 * Begin/End pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Scorched.Actors;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.Shots.Common;
using Scorched.Utils;
using Scorched.World;

namespace Scorched.Hud
{
    using static global::Scorched.Scorched;
    public class Radar
    {
        #region Fields and Datamembers

        private Texture2D pixel;
        private Texture2D blip;
        private Vector2 radarUpperLeft;
        private Vector2 radarUpperRight;
        private Vector2 radarLowerLeft;
        private Vector2 radarLowerRight;
        private Vector2 radarCenter;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of Radar.
        /// </summary>
        public Radar(Rectangle rectBackground)
        {
            // Determine according to the radar texture
            this.radarUpperLeft = new Vector2(rectBackground.X + 8, rectBackground.Y + 18);
            // The square is 105 pixels on each side, starting 8 pixels right of and 18 below the
            // background's corner; InsideRadar and the clipping in DrawLine use these four corners
            // as its edges.
            this.radarUpperRight = new Vector2(rectBackground.X + 8 + 105, rectBackground.Y + 18);
            this.radarLowerLeft = new Vector2(rectBackground.X + 8, rectBackground.Y + 18 + 105);
            this.radarLowerRight = new Vector2(rectBackground.X + 8 + 105, rectBackground.Y + 18 + 105);

            // Offset (62, 71) lies close to the middle of the square, (8 + 52.5, 18 + 52.5), and
            // anchors the camera cone.
            this.radarCenter = new Vector2(rectBackground.X + 62, rectBackground.Y + 71);

            this.LoadContent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads all content needed for this radar.
        /// </summary>
        private void LoadContent()
        {
            // Load all content here
            this.pixel = ContentManager.Load<Texture2D>(@"Sprites\Hud\pixel");
            this.blip = ContentManager.Load<Texture2D>(@"Sprites\Hud\radar_blip");
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="lightness"></param>
        public void Draw(float lightness)
        {
            // Start the SpriteBatch in back-to-front mode
            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // Draw the camera cone

            Vector2 uv = new Vector2(500 / 2 - Camera.LookAt.X, -1 * Camera.LookAt.Z - 500 / 2);

            // At Distance 200, dist is 30, and each corner sits dist * 0.5 = 15 pixels from the
            // view point. Lowering the pitch from 90 to 0 widens the half-angle yaw from 45 to 75
            // degrees and yawdif from 135 to 155.
            float dist = 30.0f * (Camera.Distance / 200.0f);
            float yaw = 45 + 30 * (90.0f - Camera.Pitch) / 90.0f;
            float yawdif = 135 + 20 * (90.0f - Camera.Pitch) / 90.0f;

            // uv is the look-at point relative to (250, 250), with Z negated, and scaling by
            // 48/250 places it on the radar; a look-at of X 250, Z -250 puts view exactly on
            // radarCenter.
            Vector2 view = new Vector2(this.radarCenter.X + 48 * uv.X / 250.0f, this.radarCenter.Y + 48 * uv.Y / 250.0f);

            // The corners lie at base ± yaw and base ± yawdif, with base = -Camera.Yaw - 90, so
            // they turn with the camera; at pitch 90 they are 90 degrees apart and form a square
            // around view.
            Vector2 view1 = new Vector2(view.X + (float)Math.Cos(MathHelper.ToRadians(-Camera.Yaw - 90 + yaw)) * dist * 0.5f, view.Y + (float)Math.Sin(MathHelper.ToRadians(-Camera.Yaw - 90 + yaw)) * dist * 0.5f);
            Vector2 view2 = new Vector2(view.X + (float)Math.Cos(MathHelper.ToRadians(-Camera.Yaw - 90 - yaw)) * dist * 0.5f, view.Y + (float)Math.Sin(MathHelper.ToRadians(-Camera.Yaw - 90 - yaw)) * dist * 0.5f);
            Vector2 view3 = new Vector2(view.X + (float)Math.Cos(MathHelper.ToRadians(-Camera.Yaw - 90 + yawdif)) * dist * 0.5f, view.Y + (float)Math.Sin(MathHelper.ToRadians(-Camera.Yaw - 90 + yawdif)) * dist * 0.5f);
            Vector2 view4 = new Vector2(view.X + (float)Math.Cos(MathHelper.ToRadians(-Camera.Yaw - 90 - yawdif)) * dist * 0.5f, view.Y + (float)Math.Sin(MathHelper.ToRadians(-Camera.Yaw - 90 - yawdif)) * dist * 0.5f);

            Color col = Configuration.RadarLineColor.Tint(lightness);

            // Joining view3, view1, view2, view4 in that order follows the angles +yawdif, +yaw,
            // -yaw, -yawdif, so the edges go around the shape without crossing.
            this.DrawLine(view3, view1, col);
            this.DrawLine(view1, view2, col);
            this.DrawLine(view2, view4, col);
            this.DrawLine(view4, view3, col);

            // Draw all tanks            
            foreach (Tank tank in TankList.Tanks)
            {
                if (tank.State == Tank.States.Dead)
                    continue;

                // Find the position on a new point of origin.
                float x = this.radarUpperLeft.X + 5 + 95 * (500 - tank.Position.X) / 500 - this.blip.Width / 2f;
                float z = this.radarUpperLeft.Y + 5 + 95 * (tank.Position.Z) / 500 - this.blip.Height / 2f;

                this.DrawBlip(new Vector2(x, z), new Color(tank.Color.X, tank.Color.Y, tank.Color.Z).Tint(lightness));
            }

            // Draw all shot traces
            {
                Color tailColor = Configuration.RadarTraceColor.Tint(lightness);
                var traces = ShotHandler.GetTracesForRadar();
                foreach (var trace in traces)
                {
                    // Both ends of each trace use the blip mapping, without the centring offset,
                    // with Y mapped the way the blips map Z.
                    Vector2 start = new Vector2(this.radarUpperLeft.X + 5 + 95 * (500 - trace.Key.X) / 500, this.radarUpperLeft.Y + 5 + 95 * (trace.Key.Y) / 500);
                    Vector2 end = new Vector2(this.radarUpperLeft.X + 5 + 95 * (500 - trace.Value.X) / 500, this.radarUpperLeft.Y + 5 + 95 * (trace.Value.Y) / 500);

                    this.DrawLine(start, end, tailColor);
                }

                // End the sprite batch and draw everything on screen
                SpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the blip on the screen.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="color"></param>
        private void DrawBlip(Vector2 position, Color color)
        {
            SpriteBatch.Draw(this.blip, position, color);
        }

        /// <summary>
        /// Draws a line on the screen.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="color"></param>
        private void DrawLine(Vector2 start, Vector2 end, Color color)
        {
            // A segment with both ends outside the square is not drawn at all.
            if (!this.InsideRadar(start) && !this.InsideRadar(end))
                return;

            // Here only one end is outside. It is moved to where the segment meets an edge,
            // testing top, right, bottom and left in that order and keeping the first hit; if no
            // edge reports a hit, the point stays as it was.
            if (!this.InsideRadar(start))
            {
                Vector2 intersection = new Vector2();

                if (this.Intersects(start, end, this.radarUpperLeft, this.radarUpperRight, ref intersection))
                {
                    start = intersection;
                }
                else if (this.Intersects(start, end, this.radarUpperRight, this.radarLowerRight, ref intersection))
                {
                    start = intersection;
                }
                else if (this.Intersects(start, end, this.radarLowerRight, this.radarLowerLeft, ref intersection))
                {
                    start = intersection;
                }
                else if (this.Intersects(start, end, this.radarLowerLeft, this.radarUpperLeft, ref intersection))
                {
                    start = intersection;
                }
            }
            else if (!this.InsideRadar(end))
            {
                Vector2 intersection = new Vector2();

                if (this.Intersects(start, end, this.radarUpperLeft, this.radarUpperRight, ref intersection))
                {
                    end = intersection;
                }
                else if (this.Intersects(start, end, this.radarUpperRight, this.radarLowerRight, ref intersection))
                {
                    end = intersection;
                }
                else if (this.Intersects(start, end, this.radarLowerRight, this.radarLowerLeft, ref intersection))
                {
                    end = intersection;
                }
                else if (this.Intersects(start, end, this.radarLowerLeft, this.radarUpperLeft, ref intersection))
                {
                    end = intersection;
                }
            }

            // compute the distance between point one and point two
            float distance = Vector2.Distance(end, start);

            // compute the angle between them
            float angle = (float)Math.Atan2(end.Y - start.Y, end.X - start.X);

            // Draw this bloody line
            SpriteBatch.Draw(this.pixel, start, null, color, angle, new Vector2(0, 0.5f), new Vector2(distance, 1.2f), SpriteEffects.None, 0);
        }

        /// <summary>
        /// This is an inclusive test that takes the right and top bounds from upperRight and the
        /// left and bottom bounds from lowerLeft.
        /// </summary>
        private bool InsideRadar(Vector2 point)
        {
            if (point.X <= this.radarUpperRight.X && point.Y >= this.radarUpperRight.Y && point.X >= this.radarLowerLeft.X && point.Y <= this.radarLowerLeft.Y)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Finds where two segments cross in parametric form, with r the fraction along the first
        /// segment and s along the second, both required to lie in 0–1. The point is taken at r on
        /// the first segment plus 0.5 on each axis and is written only when true is returned. For
        /// example, (0,0)–(10,0) against (5,-5)–(5,5) gives numerator1 50, numerator2 50 and
        /// denominator 100, so r = s = 0.5 and the intersection is (5.5, 0.5).
        /// </summary>
        private bool Intersects(Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1, Vector2 line2Point2, ref Vector2 intersection)
        {
            float numerator1 = ((line1Point1.Y - line2Point1.Y) * (line2Point2.X - line2Point1.X)) - ((line1Point1.X - line2Point1.X) * (line2Point2.Y - line2Point1.Y));
            float numerator2 = ((line1Point1.Y - line2Point1.Y) * (line1Point2.X - line1Point1.X)) - ((line1Point1.X - line2Point1.X) * (line1Point2.Y - line1Point1.Y));
            float denominator = (line1Point2.X - line1Point1.X) * (line2Point2.Y - line2Point1.Y) - (line1Point2.Y - line1Point1.Y) * (line2Point2.X - line2Point1.X);

            // Detect parallel or coincident lines
            if (denominator == 0)
                return false;

            float r = numerator1 / denominator;
            float s = numerator2 / denominator;

            if ((r < 0 || r > 1) || (s < 0 || s > 1))
                return false;

            intersection.X = line1Point1.X + (0.5f + r * (line1Point2.X - line1Point1.X));
            intersection.Y = line1Point1.Y + (0.5f + r * (line1Point2.Y - line1Point1.Y));

            return true;
        }

        #endregion
    }
}
