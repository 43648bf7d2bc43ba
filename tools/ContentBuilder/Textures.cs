using System;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the placeholder textures listed in textures.txt: one line per texture,
    /// "name width height r g b a", each a plain image in one colour, or "name width height hues"
    /// for a palette (hue across, darker downwards) to pick colours from. Lines starting with # are
    /// comments. Lines "+ x y width height r g b a" right after a texture paint a rectangle onto it
    /// (marks for controls that the real art paints into a background).
    /// </summary>
    static class Textures
    {
        public static void Build(string source, string output)
        {
            int count = 0;
            string[] lines = File.ReadAllLines(Path.Combine(source, "textures.txt"));
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n];
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                    continue;
                bool hues = f.Length == 4 && f[3] == "hues";
                if (f.Length != 7 && !hues)
                    throw new FormatException("textures.txt: expected name width height r g b a: " + line);

                int width = int.Parse(f[1], CultureInfo.InvariantCulture);
                int height = int.Parse(f[2], CultureInfo.InvariantCulture);
                byte[] data = new byte[width * height * 4];
                for (int i = 0; i < data.Length; i++)
                    data[i] = hues ? Hue(i / 4 % width * 6.0 / width, 1 - i / 4 / width * 0.8 / height, i % 4)
                        : byte.Parse(f[3 + i % 4], CultureInfo.InvariantCulture);
                for (; n + 1 < lines.Length && lines[n + 1].StartsWith("+ "); n++)
                {
                    int[] r = Array.ConvertAll(lines[n + 1].Substring(2).Split((char[])null,
                        StringSplitOptions.RemoveEmptyEntries), s => int.Parse(s, CultureInfo.InvariantCulture));
                    if (r.Length != 8)
                        throw new FormatException("textures.txt: expected + x y width height r g b a: " + lines[n + 1]);
                    for (int y = Math.Max(r[1], 0); y < Math.Min(r[1] + r[3], height); y++)
                        for (int x = Math.Max(r[0], 0); x < Math.Min(r[0] + r[2], width); x++)
                            for (int c = 0; c < 4; c++)
                                data[(y * width + x) * 4 + c] = (byte)r[4 + c];
                }

                string path = Path.Combine(output, f[0].Replace('/', Path.DirectorySeparatorChar) + ".xnb");
                Xnb.Write(path, "Microsoft.Xna.Framework.Content.Texture2DReader, MonoGame.Framework", w =>
                {
                    w.Write(0);                 // SurfaceFormat.Color
                    w.Write((uint)width);
                    w.Write((uint)height);
                    w.Write(1u);                // level count
                    w.Write((uint)data.Length);
                    w.Write(data);
                });
                count++;
            }
            Console.WriteLine(count + " textures");
        }

        /// <summary>
        /// Channel (0 red, 1 green, 2 blue, 3 alpha) of a fully saturated colour of hue h (0..6)
        /// and brightness v (0..1).
        /// </summary>
        static byte Hue(double h, double v, int channel)
        {
            if (channel == 3)
                return 255;
            double distance = Math.Abs((h - channel * 2 + 9) % 6 - 3);
            return (byte)(255 * v * Math.Clamp(2 - distance, 0, 1));
        }
    }
}
