/*
 * Defines a liquid shot configured for the LiquidShot base: 40 damage, an amount of 750, the
 * molten lava color while liquid and the lava color once solid. Serialize writes the base
 * properties and then the liquid ones.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;
using Scorched.World;

namespace Scorched.Shots
{
	public class Lava : LiquidShot
	{
		public Lava(int shooter, Vector3 position, Vector3 speed)
			: base(shooter, position, speed)
		{
		}
		public Lava(string serialized)
			: base(serialized)
		{
		}

		public override string Serialize()
		{
			StringBuilder s = new StringBuilder();
			s.Append(SerializeBaseProperties());
			s.Append(SerializeLiquidBaseProperties());
			return s.ToString();
		}
		public override string ToString()
		{
			return @"Lava";
		}
		public override int Damage
		{
			get { return 40; }
		}
		public override Color LiquidMaterial
		{
			get { return Terrain.ColorMoltenLava; }
		}
		public override Color SolidMaterial
		{
			get { return Terrain.ColorLava; }
		}
		public override float Amount
		{
			get { return 750; }
		}
	}
}
