/*
 * Plain data holder for a steepness, a height difference and a distance.
 */
using Microsoft.Xna.Framework;

namespace Scorched.Actors.Ai
{
	public class TerrainInfo
	{
		public float Steepness;
		public float HeightDifference;
		public float Distance;
	}
}
