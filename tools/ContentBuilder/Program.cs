using System;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Builds the game's placeholder content: reads Scorched/ContentSource and writes the
    /// .xnb files (and the files they point at) into Scorched/Content, or the folder given.
    /// The game's build runs it. Usage: dotnet run --project tools/ContentBuilder [root [output]]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            string source = Path.Combine(root, "Scorched", "ContentSource");
            string output = args.Length > 1 ? args[1] : Path.Combine(root, "Scorched", "Content");
            Textures.Build(source, output);
            Audio.Build(source, output);
            Models.Build(source, output);
            Effects.Build(source, output);
            Directory.CreateDirectory(Path.Combine(output, "Fonts"));
            foreach (string font in Directory.GetFiles(Path.Combine(source, "Fonts"), "*.xnb"))
                File.Copy(font, Path.Combine(output, "Fonts", Path.GetFileName(font)), true);
            Console.WriteLine("Content written to " + output);
        }
    }
}
