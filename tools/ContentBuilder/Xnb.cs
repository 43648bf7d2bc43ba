using System;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// Writes an uncompressed DesktopGL .xnb file: header, the type readers, the shared resource
    /// count, then the primary asset written by the body.
    /// </summary>
    static class Xnb
    {
        /// <summary>One type reader, no shared resources.</summary>
        public static void Write(string path, string readerName, Action<BinaryWriter> body)
        {
            Write(path, new[] { readerName }, 0, body);
        }

        /// <summary>
        /// The primary asset is read by the first reader. After it, <paramref name="body"/> writes
        /// each of the <paramref name="sharedResources"/> shared resources as its 7-bit reader
        /// number (index + 1) and its data.
        /// </summary>
        public static void Write(string path, string[] readerNames, int sharedResources, Action<BinaryWriter> body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var content = new MemoryStream();
            using (var writer = new BinaryWriter(content, Encoding.UTF8, true))
            {
                writer.Write7BitEncodedInt(readerNames.Length);
                foreach (string name in readerNames)
                {
                    writer.Write(name);
                    writer.Write(0);
                }
                writer.Write7BitEncodedInt(sharedResources);
                writer.Write7BitEncodedInt(1);
                body(writer);
            }
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("XNBd"));
                file.Write((byte)5);
                file.Write((byte)0);
                file.Write((int)(10 + content.Length));
                file.Write(content.ToArray());
            }
        }

        /// <summary>Full name of MonoGame's content reader for a type, e.g. "Int32".</summary>
        public static string Reader(string type)
        {
            return "Microsoft.Xna.Framework.Content." + type + "Reader, MonoGame.Framework";
        }
    }
}
