/*
 * Shield with the display name "Absorb 3", a maximum alpha of 0.9 and an absorb factor of 0.5; all
 * other behaviour comes from the Shield base class.
 */
using Scorched.Shields.Common;
using Scorched.Audio;
using Scorched.Actors;
using Scorched.Utils;
using Scorched.Cam;
using Scorched.World;
using Scorched.Conf;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots;
using Scorched.Shots.Common;
using Scorched.GameStates;

namespace Scorched.Shields
{
	public class Absorb3 : Shield
	{
		public Absorb3(Tank owner) : base(owner)
		{
			this.MaxAlpha = 0.9f;
		}

		public override string ToString()
		{
			return "Absorb 3";
		}

		public override float GetAbsorbFactor()
		{
			return 0.5f;
		}
	}
}
