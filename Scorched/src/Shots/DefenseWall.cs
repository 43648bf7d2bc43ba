/*
 * Raises a straight ridge of terrain across the shot's flight path instead of dealing damage.
 * Impact switches the shot to exploding, plays its sound and works out, once, the grid points near
 * a wall line through the impact position, each with a rise factor. Each exploding update then
 * lifts those points by raisePerSec times the elapsed time, scaled by the factor, and tints them
 * with the plastic color. The point list is the state both steps share, and it is carried through
 * Serialize and the string constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;
using Scorched.Utils;

using Scorched.World;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
	public class DefenseWall : Shot
	{
		List<AfffectedPoint> affectedPoints = new List<AfffectedPoint>();

		/// <summary>
		/// Rise in terrain units per second at factor 1. Points within thicknessTop of the wall
		/// line rise fully, and the rise fades to zero at thicknessTop + thicknessBase. The width
		/// value is half the wall's length, measured on each side of the impact point.
		/// </summary>
		float raisePerSec = 7.5f;
		float thicknessBase = 5f;
		float thicknessTop = 2f;
		float width = 10f;

		public DefenseWall(int shooter, Vector3 position, Vector3 speed)
			: base(shooter, position, speed)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\liquid-solidify");
		}
		public DefenseWall(string serialized)
			: base(serialized)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\liquid-solidify");

			// Expects the format Serialize writes: ';'-separated 'name:value' entries. Only
			// AffectedPoint entries are read here, each holding space-separated X, Z and
			// RaiseFactor.
			var allParams = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var subSplits in allParams)
			{
				string prop = subSplits.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
				string value = subSplits.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1] ;
				if(prop == "AffectedPoint"){
					var achparams = value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
					affectedPoints.Add(new AfffectedPoint{X = int.Parse(achparams[0]), Z = int.Parse(achparams[1]), RaiseFactor = float.Parse(achparams[2])});
				}
			}
		}

		public override string Serialize()
		{
			StringBuilder s = new StringBuilder();
			s.Append(SerializeBaseProperties());

			foreach (AfffectedPoint p in affectedPoints)
			{
				// One entry per point, for example 'AffectedPoint:12 -40 0.5;', appended after the
				// base properties.
				s.Append(string.Format("{0}:{1} {2} {3};", "AffectedPoint", p.X, p.Z, p.RaiseFactor));
			}
			return s.ToString();
		}
		protected override TimeSpan ExplodeGrowthTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 1500); }
		}
		protected override TimeSpan ExplodeClimaxTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 0); }
		}
		protected override TimeSpan ExplodeShrinkTime
		{
			get { return new TimeSpan(0, 0, 0, 0, 0); }
		}
		protected override float ExplosionInitialRadius
		{
			get { return 4f; }
		}
		protected override float ExplosionMaximumRadius
		{
			get { return 12f; }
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
			get { return 0; }
		}
		public override float DirtRemovalFactor
		{
			get { return 0.8f; }
		}
		public override string ToString()
		{
			return @"Defense Wall";
		}
		public override int Damage
		{
			get { return 0; }
		}
		protected override void DrawExplosion()
		{
		}
		
		public override void Impact()
		{
			CurrentState = State.Exploding;
			Audio.AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
			CalculateAffectedTerrain();
		}
		
		private void CalculateAffectedTerrain()
		{
			affectedPoints = new List<AfffectedPoint>();

			// wall normale
			Vector3 normale = new Vector3(-1f*speed.Z, 0f, speed.X);
			// Perpendicular to the shot's horizontal velocity. With purely vertical velocity the
			// wall stands as for a shot along X.
			if (normale == Vector3.Zero) normale = Vector3.UnitZ;
			normale.Normalize();

			// The wall spans 2 × width = 20 units along the normal, centred on the impact point. Y
			// is flattened to 0 so that all distances are horizontal.
			Vector3 wallStart = this.Position + normale*width;
			Vector3 wallEnd = this.Position - normale*width;
			wallStart.Y = 0f; wallEnd.Y = 0f;
			Vector3 wallDirection = wallEnd - wallStart;
			wallDirection.Normalize();

			// on calcule le bounding-box du mur, ±thicknesssBase
			Rectangle bounderies = new Rectangle((int)(Math.Min(wallStart.X, wallEnd.X) - thicknessBase), 
			                                     (int)(Math.Min(wallStart.Z,wallEnd.Z) - thicknessBase), 
			                                     (int)(MathHelper.Distance(wallStart.X, wallEnd.X) + (thicknessBase*2)), 
			                                     (int)(MathHelper.Distance(wallStart.Z, wallEnd.Z) + (thicknessBase*2)));

			// pour chaque pixel du bounding-box
			for (int z = 0; z <= bounderies.Height; z++)
			{
				// Both loops use <=, so they visit Width + 1 by Height + 1 points, reaching one
				// past the rectangle's far edge.
				for (int x = 0; x <= bounderies.Width; x++)
				{
					// on vérifie si le pixel (X, Z) est acceptable, càd la distance le long du wall et entre le wall et le pixel
					Vector3 currentPoint = new Vector3(bounderies.Left+x, 0f, bounderies.Top+z);
					
					// Projects the point onto the infinite line through the wall, so distance is
					// the perpendicular distance to that line. The wall's length is limited only
					// by the bounding box.
					Vector3 proj = Vector3.Dot(wallDirection, currentPoint-wallStart) * wallDirection;
					float distance = Vector3.Distance(currentPoint, wallStart + proj);

					distance -= thicknessTop;

					if (distance < 0)
						distance = 0;

					if (distance <= thicknessBase)
					{
						// Example: a point 4.5 units from the line gives 4.5 − 2 = 2.5, and a
						// factor of 1 − 2.5/5 = 0.5. Points within 2 units get a factor of 1.
						float raiseFactor = 1f - (float)(distance / thicknessBase);
						// Z is stored negated, which is how UpdateExploding reads it back.
						affectedPoints.Add(new AfffectedPoint { X = bounderies.Left + x, Z = -1*(bounderies.Top + z), RaiseFactor = raiseFactor });
					}
				}
			}
		}
		protected override bool UpdateExploding(TimeSpan timeElapsed)
		{
			CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
			if (CurrentExplosionTime > ExplodeTotalTime)
			{
				// Trims the last step to the time remaining. With 20 ms left and a 50 ms frame,
				// CurrentExplosionTime overshoots by 30 ms, so timeElapsed becomes 20 ms and the
				// total rise stops exactly at ExplodeTotalTime.
				timeElapsed = TimeSpan.FromTicks(timeElapsed.Ticks - (CurrentExplosionTime.Ticks - ExplodeTotalTime.Ticks));
			}

			float raiseAmount = raisePerSec * (float)timeElapsed.TotalSeconds;
			foreach (AfffectedPoint point in affectedPoints)
			{
				// The stored Z is negated back for GetHeight and passed unchanged to
				// UpdateDirtVertx.
				float oldHeight = Terrain.GetHeight(-1 * point.Z, point.X);
				Terrain.UpdateDirtVertx(point.Z, point.X, oldHeight + (raiseAmount * point.RaiseFactor), Terrain.ColorPlastic);
			}
			// Buffers are rebuilt once, after all points have changed. The cross-section is
			// resampled only while that view is on.
			Terrain.UpdateBuffers();
            if (Cam.Camera.CrossSectionMode)
            {
				CrossSection.UpdateCrossSection();
            }
			if (CurrentExplosionTime > ExplodeTotalTime)
			{
				// The sound plays again as the wall finishes. True is returned only once
				// CurrentExplosionTime has passed ExplodeTotalTime.
				Audio.AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
				return true;
			}
			return false;
		}

		class AfffectedPoint
		{
			public int X;
			public int Z;
			public float RaiseFactor;
		}
	}
}
