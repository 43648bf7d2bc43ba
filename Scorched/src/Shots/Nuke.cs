/*
 * Defines a heavy explosive shot: 130 damage, full dirt removal, and a radius of 10 that holds for
 * 1.2 s after a 100 ms growth, with no shrink phase. Both constructors load the same nuke shader
 * and sound and set AnimSpeed, so a deserialized shot plays like a fresh one. Only the base
 * properties are serialized.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
	public class Nuke : Shot
	{
		public Nuke(int shooter, Vector3 position, Vector3 speed)
			: base(shooter, position, speed)
		{
			ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\nuke");
			AnimSpeed = 0.08f;
			ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\nuke");
		}
		public Nuke(string serialized)
			: base(serialized)
		{
			ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\nuke");
			AnimSpeed = 0.08f;
			ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\nuke");
		}
		public override string Serialize()
		{
			StringBuilder s = new StringBuilder();
			s.Append(SerializeBaseProperties());
			return s.ToString();
		}
		protected override TimeSpan ExplodeGrowthTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 100); }
		}
		protected override TimeSpan ExplodeClimaxTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 1200); }
		}
		protected override TimeSpan ExplodeShrinkTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 0); }
		}
		protected override float ExplosionInitialRadius
		{
			get { return 10.0f; }
		}
		protected override float ExplosionMaximumRadius
		{
			get { return 10.0f; }
		}
		protected override Color ExplosionColor1
		{
			get { return new Color(200, 0, 0, 250); }
		}
		protected override Color ExplosionColor2
		{
			get { return new Color(255, 255, 0, 250); }
		}
		public override Color ExplosionLightColor
		{
			get { return new Color(240, 100, 0, 250); }
		}
		public override int ExplosionLightIntensity
		{
			// Light starts at 50 and scales with ExplosionLightFadeFactor; a factor of 0.5 gives
			// 25 after the int cast.
			get { return (int)(50 * ExplosionLightFadeFactor); }
		}
		public override float DirtRemovalFactor
		{
			// A factor of 1, against 0.8 for the terrain-raising shots.
			get { return 1; }
		}
		public override string ToString()
		{
			return @"Nuke";
		}
		public override int Damage
		{
			get { return 130; }
		}
	}
}
