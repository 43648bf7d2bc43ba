/*
 * Draws the sky dome model around the world, lit only by an ambient color that depends on the time
 * of day. Setup stores the world size and sets the time of day, and the model is assigned
 * separately. Draw applies the camera matrices to every mesh effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;

namespace Scorched.World
{
	public static class SkyDome
	{
		static Model model;
		public static Model Model
		{
			set { model = value; }
			get { return model; }
		}
		static int worldSize;
		static Vector3 color;
		static Weather.TimesOfDay timeOfDay;
		public static Weather.TimesOfDay TimeOfDay
		{
			// Setting the time of day also picks the ambient color; a value with no case keeps the
			// previous color.
			set {
				timeOfDay = value;
				switch(timeOfDay)
				{
					case Weather.TimesOfDay.Dawn:
						color = new Vector3(0.0f, 2.0f, 0.0f);
						break;
					case Weather.TimesOfDay.Noon:
						color = new Vector3(0.0f,3.0f,2.0f);
						break;
					case Weather.TimesOfDay.Afternoon:
						color = new Vector3(2.0f, 0.0f, 2.0f);
						break;
					case Weather.TimesOfDay.Dusk:
						color = new Vector3(2.0f, 0.0f, 0.0f);
						break;
					case Weather.TimesOfDay.Night:
						color = new Vector3(0.0f, 0.0f, 2.0f);
						break;
				}
			}
			get { return timeOfDay; }
		}
		
		public static void Setup(int worldSize, Weather.TimesOfDay timeOfDay)
		{
			SkyDome.worldSize = worldSize;
			TimeOfDay = timeOfDay;
		}
		public static void Draw()
		{
			foreach (ModelMesh mesh in model.Meshes)
			{
				// Every effect must be a BasicEffect, or the foreach cast throws.
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.LightingEnabled = true;
					effect.PreferPerPixelLighting = true;
					effect.AmbientLightColor = color;
					// The dome is pitched by -90°, scaled to 1.5 times the world size (2400 for a
					// world size of 1600) and shifted by (-1200, 0, 1200).
					effect.World = Matrix.CreateFromYawPitchRoll(0.0f, MathHelper.ToRadians(-90.0f), 0.0f) * Matrix.CreateScale((worldSize/2.0f) * 3.0f) * Matrix.CreateTranslation(-1200.0f, 0.0f, 1200.0f);
					effect.Projection = Camera.ProjectionMatrix;
					effect.View = Camera.ViewMatrix;
				}
				mesh.Draw();	
			}
		}
	}
}
