/*
 * Turns a fired shot into a tank move instead of an explosion. On its first Update, if the shot
 * belongs to the HUD's player, that tank gets a move range of moveDistance, is set to pick a
 * destination, and the move sound plays. For any other shooter nothing changes. No fire sound is
 * played and no damage is dealt.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
	public class MoveTank : Shot
	{
		/// <summary>
		/// Largest distance the tank may move, handed to the player as MaxMoveDistance.
		/// </summary>
		private float moveDistance = 80f;

		public MoveTank(int shooter, Vector3 position, Vector3 speed)
			: base(shooter, position, speed)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\move-tank");
			ShouldPlayFireSound = false;
		}
		public MoveTank(string serialized)
			: base(serialized)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\move-tank");
			ShouldPlayFireSound = false;
		}
		public override string Serialize()
		{
			StringBuilder s = new StringBuilder();
			s.Append(SerializeBaseProperties());
			return s.ToString();
		}
		protected override TimeSpan ExplodeGrowthTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 400); }
		}
		protected override TimeSpan ExplodeClimaxTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 0); }
		}
		protected override TimeSpan ExplodeShrinkTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 200); }
		}
		protected override float ExplosionInitialRadius
		{
			get { return 2.0f; }
		}
		protected override float ExplosionMaximumRadius
		{
			get { return 10.0f; }
		}
		protected override Color ExplosionColor1
		{
			get { return new Color(240, 0, 240, 250); }
		}
		protected override Color ExplosionColor2
		{
			get { return new Color(96, 0, 64, 250); }
		}
		public override Color ExplosionLightColor
		{
			get { return new Color(240, 155, 240, 250); }
		}
		public override int ExplosionLightIntensity
		{
			// Zero times the fade factor, so this is always 0.
			get { return (int)(0 * ExplosionLightFadeFactor); }
		}
		public override float DirtRemovalFactor
		{
			get { return 0.8f; }
		}
		public override string ToString()
		{
			return @"Move Tank";
		}
		public override int Damage
		{
			get { return 0; }
		}
		/// <summary>
		/// Returns true on every call, whether or not the player was updated. It never moves the
		/// shot or touches the terrain.
		/// </summary>
		protected override bool Update(TimeSpan timeElapsed)
		{
			if (Hud.Hud.Player != null && Hud.Hud.Player.Tank.Id == this.Shooter)
			{
				Hud.Hud.Player.MaxMoveDistance = moveDistance;
				Hud.Hud.Player.Tank.IsSelectingDestination = true;
				Audio.AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
			}

			return true;
		}
	}
}
