/*
 * Extension that scales a color's RGB channels by lightness, caps each at 255 and keeps alpha. For
 * example, R 200 × 1.5 = 300 becomes 255.
 */
using Microsoft.Xna.Framework;

namespace Scorched.Utils
{
	public static class ColorUtil
	{
		public static Color Tint(this Color color, float lightness)
		{
			float red = color.R*lightness;
			float green = color.G*lightness;
			float blue = color.B*lightness;
			
			if (red > 255)
				red = 255;
			if (green > 255)
				green = 255;
			if (blue > 255)
				blue = 255;
			return new Color((byte)red, (byte)green, (byte)blue, color.A);
		}
	}
}
