/*
 * Holds a sound instance and, when Is3D is set, Apply3D sets its volume and stereo pan from where
 * the source lies relative to the camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Scorched.Conf;
using Scorched.Cam;


namespace Scorched.Audio
{
	public class SoundItem
	{
		public SoundEffectInstance Instance { get; set; }

		public Vector3 Position { get; set; }
		public bool Is3D { get; set; }

		public SoundItem()
		{
			Is3D = false;
			Position = Vector3.Zero;
		}

		public void Apply3D()
		{
			if (!Is3D)
			{
				return;
			}

			var distance = Vector3.Distance(Camera.Position, Position);
			if (distance > Configuration.AudioMaxDistance)
			{
				Instance.Volume = 0;
			}
			else
			{
				// Linear falloff: at half of AudioMaxDistance the volume is 0.5.
				Instance.Volume = 1 - (distance / Configuration.AudioMaxDistance);
			}

			Vector3 v1 = Camera.Position - Camera.LookAt;
			Vector3 v2 = Camera.Position - Position;
			v1.Y = 0;
			v2.Y = 0;
			v1.Normalize();
			v2.Normalize();
			float angle = (float)Math.Acos(Vector3.Dot(v2, v1));
			if (float.IsNaN(angle))
			{
				return;
			}
			// Multiplier is 1 straight ahead or behind and 0 side-on, so pan reaches full strength
			// at 90 degrees; the cross-product sign below picks the side.
			float multiplier = (angle - MathHelper.PiOver2) / MathHelper.PiOver2;
			if (multiplier < 0)
			{
				multiplier *= -1;
			}

			if (((v1.X * v2.Z) - (v1.Z * v2.X)) < 0)
			{
				Instance.Pan = -1 * (1 - multiplier);
			}
			else
			{
				Instance.Pan = (1 - multiplier);
			}
		}
	}
}
