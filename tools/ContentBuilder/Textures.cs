using System;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the placeholder textures listed in textures.txt: one line per texture,
    /// "name width height r g b a", each a plain image in one colour. Lines starting with # are
    /// comments.
    /// </summary>
    static class Textures
    {
        public static void Build(string source, string output)
        {
            int count = 0;
            foreach (string line in File.ReadAllLines(Path.Combine(source, "textures.txt")))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                    continue;
                if (f.Length != 7)
                    throw new FormatException("textures.txt: expected name width height r g b a: " + line);

                int width = int.Parse(f[1], CultureInfo.InvariantCulture);
                int height = int.Parse(f[2], CultureInfo.InvariantCulture);
                byte[] pixel = new byte[4];
                for (int i = 0; i < 4; i++)
                    pixel[i] = byte.Parse(f[3 + i], CultureInfo.InvariantCulture);

                byte[] data = new byte[width * height * 4];
                for (int i = 0; i < data.Length; i++)
                    data[i] = pixel[i % 4];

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
    }
}
