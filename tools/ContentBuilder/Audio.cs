using System;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the placeholder sounds and songs named in ContentSource/Audio.txt: a SoundEffect of
    /// 0.2 s of silence for each name, and for each "Music/" name a Song that points at a copy of
    /// ContentSource/Music/silence.ogg (DesktopGL plays songs as Ogg Vorbis).
    /// </summary>
    static class Audio
    {
        const int Rate = 22050;
        const int Samples = Rate / 5;

        public static void Build(string source, string output)
        {
            string silence = Path.Combine(source, "Music", "silence.ogg");
            foreach (string line in File.ReadAllLines(Path.Combine(source, "Audio.txt")))
            {
                string name = line.Trim();
                if (name.Length == 0 || name.StartsWith("#"))
                    continue;
                string path = Path.Combine(output, name);
                if (name.StartsWith("Music/"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Copy(silence, path + ".ogg", true);
                    Xnb.Write(path + ".xnb", new[] { Xnb.Reader("Song"), Xnb.Reader("Int32") }, 0, w =>
                    {
                        w.Write(Path.GetFileName(name) + ".ogg");
                        w.Write7BitEncodedInt(2);
                        w.Write(OggMilliseconds(silence));
                    });
                }
                else
                {
                    Xnb.Write(path + ".xnb", Xnb.Reader("SoundEffect"), w =>
                    {
                        // WAVEFORMATEX: PCM, 1 channel, 16 bit.
                        w.Write(18);
                        w.Write((short)1);
                        w.Write((short)1);
                        w.Write(Rate);
                        w.Write(Rate * 2);
                        w.Write((short)2);
                        w.Write((short)16);
                        w.Write((short)0);
                        w.Write(Samples * 2);
                        w.Write(new byte[Samples * 2]);
                        w.Write(0);
                        w.Write(Samples);
                        w.Write(Samples * 1000 / Rate);
                    });
                }
            }
        }

        /// <summary>
        /// Length of an Ogg Vorbis file: the granule position (sample count) of its last page over
        /// the sample rate of its identification header.
        /// </summary>
        static int OggMilliseconds(string file)
        {
            var ogg = File.ReadAllBytes(file).AsSpan();
            long samples = BitConverter.ToInt64(ogg.Slice(ogg.LastIndexOf("OggS"u8) + 6));
            int rate = BitConverter.ToInt32(ogg.Slice(ogg.IndexOf("\u0001vorbis"u8) + 12));
            return (int)(samples * 1000 / rate);
        }
    }
}
