/*
 * Defines the five-shot weapon. CalculateSpread turns one aimed velocity into five scaled
 * variants, numbered 1 to 5, that range from 90% to 110% of the speed. The rest of the class gives
 * the Shot base class fixed values for explosion timing, radius, colours, light, dirt removal and
 * damage. Serialize writes only the base properties, so the string constructor has no extra state
 * to restore.
 */
#region Directives
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Scorched;
using Scorched.Shots.Common;
#endregion

namespace Scorched.Shots
{
    public class Fiveshot : Shot
    {
        #region Utilities
        /// <summary>
        /// Berechnet die leicht versetzte Flugbahn für einen bestimmten Schuss
        /// </summary>
        /// <param name="speed">Die Geschwindigkeit des Schusses</param>
        /// <param name="shotNumber">Die Nummer des Schusses</param>
        public static Vector3 CalculateSpread(Vector3 speed, int shotNumber)
        {
            // Each number scales the whole velocity vector, which keeps the direction and changes
            // only the speed. For example, (10, 20, 0) with shot 1 gives (9, 18, 0). Any number
            // outside 1–5 throws.
            switch (shotNumber)
            {
                case 1:
                    return speed * 0.9f;
                case 2:
                    return speed * 0.95f;
                case 3:
                    return speed;
                case 4:
                    return speed * 1.05f;
                case 5:
                    return speed * 1.1f;
                default:
                    throw new Exception(string.Format("Illegal shotNumber for Fiveshot. Must be 1-5"));
            }
        }
        #endregion

        #region Constructors

        public Fiveshot(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed) { }

        public Fiveshot(string serialized)
            : base(serialized) { }
        #endregion

        #region Serialize
        public override string Serialize()
        {
            return SerializeBaseProperties();
        }
        #endregion

        #region Effect settings
        /// <summary>
        /// The explosion grows for 350 ms, has no hold time at its peak, then shrinks for 200 ms.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime { get { return new TimeSpan(0, 0, 0, 0, 350); } }
        protected override TimeSpan ExplodeClimaxTime { get { return new TimeSpan(0, 0, 0, 0, 0); } }
        protected override TimeSpan ExplodeShrinkTime { get { return new TimeSpan(0, 0, 0, 0, 200); } }

        protected override float ExplosionInitialRadius { get { return 2.0f; } }
        protected override float ExplosionMaximumRadius { get { return 12.0f; } }

        protected override Color ExplosionColor1 { get { return new Color(240, 240, 0, 250); } }
        protected override Color ExplosionColor2 { get { return new Color(080, 080, 0, 250); } }
        #endregion

        #region Light settings
        public override Color ExplosionLightColor
        {
            get
            {
                return new Color(250, 250, 000, 250);
            }
        }

        public override int ExplosionLightIntensity
        {
            get
            {
                // The intensity is 5 scaled by ExplosionLightFadeFactor and truncated: a factor of
                // 0.5 gives 2.5, which becomes 2.
                return (int)(5f * ExplosionLightFadeFactor);
            }
        }
        #endregion

        #region Terrain removal settings
        /// <summary>
        /// A per-shot factor that this class passes on to the terrain-removal logic of its base.
        /// </summary>
        public override float DirtRemovalFactor { get {  return 0.8f; } }
        #endregion

        #region ToString
        public override string ToString()
        {
            return "5 Shot";
        }
        #endregion

        #region Damage
        public override int Damage
        {
            get { return 28; }
        }
        #endregion
    }
}
