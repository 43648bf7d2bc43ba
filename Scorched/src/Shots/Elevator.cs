/*
 * Lifts a round patch of terrain around the impact point and deals no damage. Impact switches the
 * shot to exploding, plays its sound and computes, once, the grid points within
 * ExplosionMaximumRadius, each with a rise factor. Each exploding update raises every point by
 * raisePerSec times the elapsed time, scaled by its factor. The point list is the state those
 * steps share; Serialize writes it and the string constructor reads it back.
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
	public class Elevator : Shot
	{
		/// <summary>
		/// Z holds the negated world Z, because the bounding box is built around −Position.Z.
		/// </summary>
		List<AfffectedPoint> affectedPoints = new List<AfffectedPoint>();

		/// <summary>
		/// Terrain units per second at factor 1.
		/// </summary>
		float raisePerSec = 10f;

		public Elevator(int shooter, Vector3 position, Vector3 speed)
			: base(shooter, position, speed)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\liquid");
		}
		public Elevator(string serialized)
			: base(serialized)
		{
			ExplosionSoundEffect = ContentManager.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(@"SoundEffects\liquid");

			// Parses the 'AffectedPoint:X Z RaiseFactor;' entries that Serialize appends; other
			// entries are skipped here.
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
			return @"Elevator";
		}
		public override int Damage
		{
			get { return 0; }
		}

		/// <summary>
		/// Draws nothing; the effect shows only through the rising terrain.
		/// </summary>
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
			// Square box centred on (Position.X, −Position.Z). It reaches the maximum radius plus
			// 2 units of margin on each side, which makes it 28 units wide for a radius of 12.
			Rectangle bounderies = new Rectangle((int)(Position.X - ExplosionMaximumRadius) - 2, (int)(-1 * Position.Z - ExplosionMaximumRadius) - 2, (int)(ExplosionMaximumRadius * 2) + 4, (int)(ExplosionMaximumRadius * 2) + 4);
			// The loops use <=, so they visit one point past the rectangle's right and bottom
			// edges.
			for (int z = 0; z <= bounderies.Height; z++)
			{
				for (int x = 0; x <= bounderies.Width; x++)
				{
					float differenceZ = Math.Abs((bounderies.Top + z) - (-1 * Position.Z));
					float differenceX = Math.Abs((bounderies.Left + x) - (Position.X));
					float distance = (float)Math.Sqrt(differenceZ * differenceZ + differenceX * differenceX);

					// Points inside the initial radius count as distance 0 and rise fully. Outside
					// it, the rise fades out to zero at ExplosionMaximumRadius.
					distance -= ExplosionInitialRadius;

					if (distance < 0)
						distance = 0;

					// Keeps points at most 12 units from the centre. With an initial radius of 4,
					// this leaves a fade band 8 units wide.
					if (distance <= ExplosionMaximumRadius - ExplosionInitialRadius)
					{
						// A point 4 units beyond the initial radius gets a factor of 1 − 4/8 =
						// 0.5.
						float raiseFactor = 1f - (float)(distance / (ExplosionMaximumRadius - ExplosionInitialRadius));
						affectedPoints.Add(new AfffectedPoint { X = bounderies.X + x, Z = bounderies.Y + z, RaiseFactor = raiseFactor });
					}
				}
			}
			Terrain.UpdateNormals(bounderies.Top, bounderies.Bottom, bounderies.Left, bounderies.Right);
		}
		protected override bool UpdateExploding(TimeSpan timeElapsed)
		{
			CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);
			if (CurrentExplosionTime > ExplodeTotalTime)
			{
				// Same trimming as in the defense wall: the overshoot past ExplodeTotalTime is
				// removed, so the final frame adds only the time that remained.
				timeElapsed = TimeSpan.FromTicks(timeElapsed.Ticks - (CurrentExplosionTime.Ticks - ExplodeTotalTime.Ticks));
			}

			// Example: a 40 ms frame raises a point with factor 0.5 by 10 × 0.04 × 0.5 = 0.2
			// units.
			float raiseAmount = raisePerSec * (float)timeElapsed.TotalSeconds;
			foreach (AfffectedPoint point in affectedPoints)
			{
				float oldHeight = Terrain.GetHeight(-1 * point.Z, point.X);
				// The stored Z is negated for GetHeight and passed unchanged to UpdateDirtVertx.
				// No material color is given here.
				Terrain.UpdateDirtVertx(point.Z, point.X, oldHeight + (raiseAmount * point.RaiseFactor));
			}
			Terrain.UpdateBuffers();
            if (Cam.Camera.CrossSectionMode)
            {
				CrossSection.UpdateCrossSection();
            }
			if (CurrentExplosionTime > ExplodeTotalTime)
			{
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
