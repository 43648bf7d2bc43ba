using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
    /// <summary>
    /// Liquid shot that flows out and sets as plastic terrain. The liquid and solid colours match,
    /// so the change is not visible.
    /// </summary>
    public class MoltenPlastic : LiquidShot
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of MoltenPlastic.
        /// </summary>
        /// <param name="shooter">The shooting tank's ID.</param>
        /// <param name="position">The starting position.</param>
        /// <param name="speed">The starting speed.</param>
        public MoltenPlastic(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
        }

        /// <summary>
        /// Deserializes a Shot.
        /// </summary>
        /// <param name="serialized">The serialized shot.</param>
        /// <returns>The deserialized shot.</returns>
        /// <remarks>
        /// Use Shot.Deserialize to deserialize a shot.  This constructor only deserializes non-abstract shots.
        /// </remarks>
        public MoltenPlastic(string serialized)
            : base(serialized)
        {
        }

        #endregion

        #region Serialize & deserialize

        /// <summary>
        /// Liquid base properties follow the base ones; deserialization is expected to read them in
        /// that same order.
        /// </summary>
        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.SerializeBaseProperties());
            sb.Append(this.SerializeLiquidBaseProperties());
            return sb.ToString();

        }

        #endregion

        #region Overriden methods

        public override string ToString()
        {
            return "Molten Plastic";
        }

        #endregion

        #region Properties

        public override int Damage
        {
            get { return 48; }
        }

        public override Color LiquidMaterial
        {
            get { return Terrain.ColorPlastic; }
        }

        public override Color SolidMaterial
        {
            get { return Terrain.ColorPlastic; }
        }

        public override float Amount
        {
            // Amount of liquid released on impact.
            get { return 850; }
        }
        #endregion
    }
}
