/*
 * Shield that teleports incoming shots from other tanks: each time AffectShots runs, qualifying
 * flying shots inside the shield radius are moved to a random point at height 200, given a random
 * downward velocity and a delay, and eight visual effect shots are spawned at the new spot. The
 * shot list is changed only after the scan. Drawing renders the same model twice with one shader,
 * inner then outer grid parameters, with culling off so both faces show.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shields.Common;
using Scorched.Audio;
using Scorched.Actors;
using Scorched.Utils;
using Scorched.Cam;
using Scorched.World;
using Scorched.Conf;
using Scorched.Shots;
using Scorched.Shots.Common;
using System.Collections.Generic;

namespace Scorched.Shields
{
	public class Displacer : Shield
	{
		/// <summary>
		/// WarpInDelay holds back the effect shots; DisplaceDelay holds the moved shot before it
		/// flies on.
		/// </summary>
		static public TimeSpan WarpInDelay = TimeSpan.FromMilliseconds(700);
		static public TimeSpan DisplaceDelay = TimeSpan.FromMilliseconds(3000);
		SoundEffect soundEffect;
		/// <summary>
		/// These feed the shader's rows, columns and scarcity parameters; the outer and inner sets
		/// differ only in scarcity.
		/// </summary>
		int rowsOuter = 40;
		int columnsOuter = 67;
		int scarcityOuter = 7;
		float outerModelScale = 1.25f;
		/// <summary>
		/// Horizontal speed components span -2 to 2 and vertical spans -3 to -1.5, so a displaced
		/// shot always starts moving downward.
		/// </summary>
		float maxXZSpeed = 4;
		float maxYSpeed = -3;		
		int rowsInner = 40;
		int columnsInner = 67;
		int scarcityInner = 5;

		public Displacer(Tank owner) : base(owner)
		{
			this.MaxAlpha = 1.4f;
			ShieldEffect = Scorched.ContentManager.Load<Effect>("Shaders/Shields/detonator");
			soundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects/zap");
		}

		public override string ToString()
		{
			return "Displacer";
		}

		public override float GetAbsorbFactor()
		{
			return 0.5f;
		}

		protected override void AffectShots(TimeSpan timeElapsed)
		{
			// Put shots in teleport state and shoot them elsewhere
			List<Shot>
				shotsToRemove = new List<Shot>(),
				shotsToAdd = new List<Shot>();

			foreach (var shot in ShotHandler.Shots)
			{
				// Rollers, cruisers and smart bombs pass through untouched, as do the owner's own
				// shots and shots no longer flying, so no shot is caught twice.
				if (shot.ToString() != "Smart Bomb"
				    && shot.ToString() != "Roller"
				    && shot.ToString() != "Large Roller"
				    && shot.ToString() != "Cruiser"
					&& shot.ToString() != "Mega Cruiser"
				    && shot.CurrentState == Shot.State.Flying
				    && shot.Shooter != TankId
				    && InProximity(shot))
				{
					shot.RegisterPredictedImpact();
					AudioPlayer.PlaySound(soundEffect, shot.Position);
					// X falls in [0, 500) and Z in (-500, 0], drawn from the shield owner's
					// Random, so the outcome follows that generator's sequence.
					shot.Position = new Vector3((float)(500 * TankList.Tanks [TankId].Random.NextDouble()), 200, (float)(-500 * TankList.Tanks [TankId].Random.NextDouble()));
					// Example with every draw at 0.5: X and Z speeds are 4 * 0.5 - 2 = 0, and Y is
					// -3 * 0.5 / 2 - 1.5 = -2.25.
					shot.Speed = new Vector3((float)(maxXZSpeed * TankList.Tanks [TankId].Random.NextDouble() - maxXZSpeed / 2), (float)(maxYSpeed * TankList.Tanks [TankId].Random.NextDouble() / 2 + maxYSpeed / 2), (float)(maxXZSpeed * TankList.Tanks [TankId].Random.NextDouble() - maxXZSpeed / 2));
					shot.ShouldPlayFireSound = false;
					shot.Delay = TimeSpan.FromTicks(DisplaceDelay.Ticks);
					// The same object goes into both lists; removals run before AddShots, so it
					// returns to ShotHandler with its new position and delay.
					shotsToRemove.Add(shot);
					shotsToAdd.Add(shot);
					// Position was already changed above, so the effects appear at the
					// destination. The eight effects cover 45, 135, 225 and 315 degrees in both
					// rotation directions, and only this first one plays sound effects.
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4,
						RotateSign = 1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = true
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*3,
						RotateSign = 1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*5,
						RotateSign = 1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*7,
						RotateSign = 1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4,
						RotateSign = -1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*3,
						RotateSign = -1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*5,
						RotateSign = -1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
					shotsToAdd.Add(new DisplacerEffectShot(TankId,
						shot.Position,
						Vector3.Zero)
					{
						OffsetRadians = MathHelper.PiOver4*7,
						RotateSign = -1,
						ShouldPlayFireSound = false,
						Delay = WarpInDelay,
						ShouldPlaySoundEffects = false
					});
				}
			}

			foreach (var shot in shotsToRemove)
			{
				ShotHandler.RemoveShot(shot);
			}

			ShotHandler.AddShots(shotsToAdd);
		}

		/// <summary>
		/// Inclusive test: a shot exactly ShieldModelScale from the shield's Position still counts.
		/// </summary>
		bool InProximity(Shot shot)
		{
			var distance = Vector3.Distance(shot.Position, Position);
			if (distance <= Configuration.ShieldModelScale)
			{
				return true;
			}
			return false;
		}

		private void SetShaderParametersOuter(Vector3 position, float fadeLightness)
		{
			base.SetShaderParameters(position, fadeLightness);
			ShieldEffect.Parameters["rows"].SetValue(rowsOuter);
			ShieldEffect.Parameters["columns"].SetValue(columnsOuter);
			ShieldEffect.Parameters["scarcity"].SetValue(scarcityOuter);
		}

		private void SetShaderParametersInner(Vector3 position, float fadeLightness)
		{
			base.SetShaderParameters(position, fadeLightness);
			ShieldEffect.Parameters["rows"].SetValue(rowsInner);
			ShieldEffect.Parameters["columns"].SetValue(columnsInner);
			ShieldEffect.Parameters["scarcity"].SetValue(scarcityInner);
		}

		public override void Draw(float fadeLightness)
		{
			// Culling is off while both layers draw and is set back to counter-clockwise culling
			// afterwards for the rest of the scene.
			Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			SetShaderParametersInner(Position, fadeLightness);
			foreach (ModelMesh mesh in ShieldModel.Meshes)
			{
				foreach (ModelMeshPart meshPart in mesh.MeshParts)
				{
					meshPart.Effect = ShieldEffect;
				}
				mesh.Draw();
			}
			// The outer pass reuses the model and effect with its own grid values and is drawn
			// over the inner one.
			SetShaderParametersOuter(Position, fadeLightness);
			foreach (ModelMesh mesh in ShieldModel.Meshes)
			{
				foreach (ModelMeshPart meshPart in mesh.MeshParts)
				{
					meshPart.Effect = ShieldEffect;
				}
				mesh.Draw();
			}
			Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
		}
	}
}
