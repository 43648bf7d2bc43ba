/*
 * Holds the scene's time of day and derives from it the sun position, the sun light colour and a
 * lightness factor. Setup picks these values for the chosen time. It then builds the sun's
 * view-projection matrix for shadows, looking from the sun at (500, 0, −500) and multiplying in
 * whatever Terrain.WorldMatrix holds at the time of the call. The result goes to
 * ShadowMap.SunWorldViewProj, which the terrain's shadow pass and shading read.
 */
#region Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;
#endregion

namespace Scorched.World
{
    using static global::Scorched.Scorched;
    public static class Weather
    {
        public enum TimesOfDay
        {
            Dawn = 0,
            Noon = 1,
            Afternoon = 2,
            Dusk = 3,
            Night = 4
        }

        private static Vector3 sunPosition;
        private static Vector3 sunLightColor;
        private static TimesOfDay timeOfDay;

        public static TimesOfDay TimeOfDay { get { return timeOfDay; } }
        public static Vector3 SunPosition { get { return sunPosition; } }
        public static Vector3 SunLightColor { get { return sunLightColor; } }

        public static float Lightness
        {
            get
            {
                // Noon falls through to the default of 1.0, so the values range from 0.4 at night
                // to 1.0.
                switch (timeOfDay)
                {
                    case TimesOfDay.Afternoon:
                        return 0.9f;
                    case TimesOfDay.Dawn:
                        return 0.8f;
                    case TimesOfDay.Dusk:
                        return 0.6f;
                    case TimesOfDay.Night:
                        return 0.4f;
                    default:
                        return 1.0f;
                }
            }
        }

        /// <summary>
        /// Initialisiert die Tageszeit. Lichtquelle und Farben werden anhand der Tageszeit initialisiert.
        /// Für den Schattenwurf wird die Kameraperspektive (Matrix.CreatePerspectiveFieldOfView) verwendet, 
        /// mit diesen Daten wird dann die sunWorldViewProj-Matrix berechnet, die für die Schattenerstellung
        /// notwendig ist. Alle Berechnungen erfolgen aus der Perspektive der Tageslichtquelle.
        /// </summary>
        public static void Setup(TimesOfDay timeOfDay)
        {
            Weather.timeOfDay = timeOfDay;

            // A value outside the enum matches no case and keeps the previous sun position and
            // colour.
            switch (timeOfDay)
            {
                case TimesOfDay.Afternoon:
                    sunLightColor = new Vector3(0.75f, 0.7f, 0.7f);
                    sunPosition = new Vector3(-400, 800, -500.01f);
                    break;
                case TimesOfDay.Dawn:
                    sunLightColor = new Vector3(0.65f, 0.55f, 0.45f);
                    sunPosition = new Vector3(1500, 500, -500.01f);
                    break;
                case TimesOfDay.Dusk:
                    sunLightColor = new Vector3(0.4f, 0.35f, 0.35f);
                    sunPosition = new Vector3(-1200, 500, 500.01f);
                    break;
                case TimesOfDay.Night:
                    sunLightColor = new Vector3(0.13f, 0.13f, 0.2f);
                    sunPosition = new Vector3(900, 1200f, -500.01f);
                    break;
                case TimesOfDay.Noon:
                    sunLightColor = new Vector3(1f, 1f, 1f);
                    sunPosition = new Vector3(490, 1200, -500.01f);
                    break;
            }

            // The far plane is the distance from the sun to the look-at point plus 500, and the
            // near plane is 1000 less, but at least 1. At noon the sun is about 1200 units away,
            // which gives far 1700 and near 700, a 1000-deep range centred on the target.
            int fieldOfViewFar = (int)Vector3.Distance(sunPosition, new Vector3(500f, 0f, -500f)) + 500;
            int fieldOfViewNear = fieldOfViewFar - 1000;
            if (fieldOfViewNear < 1) fieldOfViewNear = 1;

            Matrix sunView = Matrix.CreateLookAt(sunPosition, new Vector3(500f, 0f, -500f), Vector3.Up);
            // Uses a 45° field of view and the current viewport's aspect ratio.
            Matrix sunProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), GraphicsManager.GraphicsDevice.Viewport.AspectRatio, fieldOfViewNear , fieldOfViewFar);

            ShadowMap.SunWorldViewProj = 
                Matrix.Multiply // World -> View -> Projection
                    (
                        Terrain.WorldMatrix, 
                        Matrix.Multiply // View -> Projection
                            (
                                sunView, 
                                sunProjection // Projection
                            )
                    );
        }
    }
}
