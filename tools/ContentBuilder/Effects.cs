using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    /// <summary>
    /// Packs the effects listed in ContentSource/Shaders/Effects.txt (GLSL plus a list of
    /// parameters) into MonoGame's MGFX v10 OpenGL format inside .xnb files. Each effect has one
    /// technique with one pass. All non-texture parameters share one constant buffer, uploaded
    /// as <c>uniform vec4 uniforms[n]</c>, one vec4 per parameter or array element and four per
    /// matrix; a generated header gives each parameter a GLSL macro of its own name (an array
    /// one takes an index: <c>name(i)</c>, with <c>name_count</c> elements).
    /// </summary>
    static class Effects
    {
        /// <summary>MGFX "MGFX" signature, as an int32.</summary>
        const int Signature = 0x5846474D;

        /// <summary>Parameter types: class, type, rows, columns and GLSL read of a register.</summary>
        static readonly Dictionary<string, (byte Class, byte Type, byte Rows, byte Columns, string Read)> Types = new()
        {
            ["float"] = (0, 3, 1, 1, "{0}.x"),
            ["float2"] = (1, 3, 1, 2, "{0}.xy"),
            ["float3"] = (1, 3, 1, 3, "{0}.xyz"),
            ["float4"] = (1, 3, 1, 4, "{0}"),
            ["bool"] = (0, 1, 1, 1, "({0}.x != 0.0)"),
            ["matrix"] = (2, 3, 4, 4, "mat4({0}, {1}, {2}, {3})"),
            ["texture"] = (3, 7, 0, 0, null),
        };

        /// <summary>Vertex attribute names and the VertexElementUsage they read.</summary>
        static readonly Dictionary<string, byte> Attributes = new()
        {
            ["inPosition"] = 0, ["inColor"] = 1, ["inTexCoord"] = 2, ["inNormal"] = 3,
        };

        /// <summary>One parameter: its type word, sampler state word, array length (0: none), default.</summary>
        class Parameter
        {
            public string Name, Type, Sampler;
            public int Count;
            public float Value;
        }

        /// <summary>One effect of Effects.txt: output paths, parameters, '#' lines, GLSL files.</summary>
        class Effect
        {
            public string[] Paths;
            public List<Parameter> Parameters = new();
            public List<string> Lines = new();
            public string VertexShader, PixelShader;
        }

        /// <summary>
        /// Reads <paramref name="source"/>/Shaders/Effects.txt and writes each effect it lists to
        /// <paramref name="output"/>/Shaders/&lt;path&gt;.xnb.
        /// </summary>
        public static void Build(string source, string output)
        {
            string folder = Path.Combine(source, "Shaders");
            Effect effect = null;
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "Effects.txt")).Append("effect"))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || line.StartsWith("//"))
                    continue;
                if (line.StartsWith("#"))
                    effect.Lines.Add(line);
                else if (words[0] == "effect")
                {
                    if (effect != null)
                    {
                        byte[] mgfx = Pack(effect, folder);
                        foreach (string path in effect.Paths)
                            Xnb.Write(Path.Combine(output, "Shaders", path + ".xnb"),
                                "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework",
                                w => { w.Write(mgfx.Length); w.Write(mgfx); });
                    }
                    effect = new Effect { Paths = words.Skip(1).ToArray() };
                }
                else if (words[0] == "vs")
                    effect.VertexShader = words[1];
                else if (words[0] == "ps")
                    effect.PixelShader = words[1];
                else
                {
                    Match type = Regex.Match(words[0], @"^(\w+)(?::(\w+))?(?:\[(\d+)\])?$");
                    foreach (string word in words.Skip(1))
                    {
                        string[] nameValue = word.Split('=');
                        effect.Parameters.Add(new Parameter
                        {
                            Name = nameValue[0],
                            Type = type.Groups[1].Value,
                            Sampler = type.Groups[2].Value,
                            Count = type.Groups[3].Success ? int.Parse(type.Groups[3].Value) : 0,
                            Value = nameValue.Length > 1 ? float.Parse(nameValue[1], System.Globalization.CultureInfo.InvariantCulture) : 0,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the MGFX bytes of an effect: header, constant buffer, vertex and pixel
        /// shader, parameters, technique.
        /// </summary>
        static byte[] Pack(Effect effect, string folder)
        {
            var header = new StringBuilder();
            var constants = new List<(int Index, int Offset)>();
            var textures = new List<int>();
            int registers = 0;
            for (int i = 0; i < effect.Parameters.Count; i++)
            {
                Parameter p = effect.Parameters[i];
                var t = Types[p.Type];
                if (t.Read == null)
                {
                    header.AppendLine("uniform sampler2D " + p.Name + ";");
                    textures.Add(i);
                    continue;
                }
                string index = p.Count > 0 ? registers + " + (i)" : registers.ToString();
                string read = string.Format(t.Read, Enumerable.Range(0, 4).Select(r => "uniforms[" + index + (r > 0 ? " + " + r : "") + "]").ToArray());
                header.AppendLine(p.Count > 0
                    ? "#define " + p.Name + "(i) " + read + "\n#define " + p.Name + "_count " + p.Count
                    : "#define " + p.Name + " " + read);
                constants.Add((i, registers * 16));
                registers += t.Rows * Math.Max(p.Count, 1);
            }
            header.Insert(0, "uniform vec4 uniforms[" + Math.Max(registers, 1) + "];\n");
            effect.Lines.ForEach(line => header.AppendLine(line));
            string vertexShader = header + Include(folder, effect.VertexShader);
            string pixelShader = header + Include(folder, effect.PixelShader);

            var body = new MemoryStream();
            using (var w = new BinaryWriter(body))
            {
                // One constant buffer: name, size, then each parameter's index and byte offset.
                w.Write(1);
                w.Write("uniforms");
                w.Write((short)(Math.Max(registers, 1) * 16));
                w.Write(constants.Count);
                foreach (var c in constants)
                {
                    w.Write(c.Index);
                    w.Write((ushort)c.Offset);
                }

                // Vertex shader: GLSL, no samplers, constant buffer 0, attributes (usage, index 0).
                w.Write(2);
                w.Write(true);
                WriteShader(w, vertexShader);
                w.Write((byte)0);
                w.Write((byte)1);
                w.Write((byte)0);
                var attributes = Regex.Matches(vertexShader, @"attribute\s+\w+\s+(\w+)\s*;");
                w.Write((byte)attributes.Count);
                foreach (Match a in attributes)
                {
                    w.Write(a.Groups[1].Value);
                    w.Write(Attributes[a.Groups[1].Value]);
                    w.Write((byte)0);
                    w.Write((short)0);
                }
                // Pixel shader: GLSL, one sampler per texture (slot, optional state, uniform name,
                // parameter index), constant buffer 0, no attributes.
                w.Write(false);
                WriteShader(w, pixelShader);
                w.Write((byte)textures.Count);
                for (int slot = 0; slot < textures.Count; slot++)
                {
                    Parameter p = effect.Parameters[textures[slot]];
                    w.Write((byte)0);
                    w.Write((byte)slot);
                    w.Write((byte)slot);
                    w.Write(p.Sampler != "");
                    if (p.Sampler != "")
                    {
                        // LinearWrap or PointClamp: address U, V, W, border colour, filter,
                        // max anisotropy, max mip level, mip bias.
                        byte address = (byte)(p.Sampler == "wrap" ? 0 : 1);
                        w.Write(new byte[] { address, address, address, 0, 0, 0, 0 });
                        w.Write((byte)(p.Sampler == "wrap" ? 0 : 1));
                        w.Write(4);
                        w.Write(0);
                        w.Write(0f);
                    }
                    w.Write(p.Name);
                    w.Write((byte)textures[slot]);
                }
                w.Write((byte)1);
                w.Write((byte)0);
                w.Write((byte)0);

                w.Write(effect.Parameters.Count);
                foreach (Parameter p in effect.Parameters)
                    WriteParameter(w, p, p.Name, p.Count);

                // One technique, named after the effect, with pass "P0": shaders 0 and 1, no
                // blend, depth or rasterizer state of its own.
                w.Write(1);
                w.Write(Path.GetFileName(effect.Paths[0]));
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(0);
                w.Write(1);
                w.Write(false);
                w.Write(false);
                w.Write(false);
                w.Write(Signature);
            }

            byte[] bytes = body.ToArray();
            var mgfx = new MemoryStream();
            using (var w = new BinaryWriter(mgfx))
            {
                // Header: signature, version 10, profile 0 (OpenGL), and a key MonoGame caches
                // effects by, taken from the content so that equal effects share it.
                w.Write(Signature);
                w.Write((byte)10);
                w.Write((byte)0);
                w.Write(bytes.Aggregate(17, (hash, b) => hash * 31 + b));
                w.Write(bytes);
            }
            return mgfx.ToArray();
        }

        /// <summary>
        /// Writes a parameter (class, type, name, empty semantic, no annotations, rows, columns,
        /// elements, no members, then its default values), or with a count an array of that many
        /// unnamed elements.
        /// </summary>
        static void WriteParameter(BinaryWriter w, Parameter p, string name, int count)
        {
            var t = Types[p.Type];
            w.Write(t.Class);
            w.Write(t.Type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write(t.Rows);
            w.Write(t.Columns);
            w.Write(count);
            for (int i = 0; i < count; i++)
                WriteParameter(w, p, "", 0);
            w.Write(0);
            if (count == 0)
                for (int i = 0; i < t.Rows * t.Columns; i++)
                    w.Write(p.Value);
        }

        /// <summary>Writes GLSL source as MonoGame reads it: length, then ASCII bytes.</summary>
        static void WriteShader(BinaryWriter w, string glsl)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(glsl);
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        /// <summary>Reads a GLSL file, replacing each <c>#include "file"</c> line by that file.</summary>
        static string Include(string folder, string file)
        {
            return Regex.Replace(File.ReadAllText(Path.Combine(folder, file)), "^#include \"(.*)\".*$",
                m => Include(folder, m.Groups[1].Value), RegexOptions.Multiline);
        }
    }
}
