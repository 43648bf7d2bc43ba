using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ContentBuilder
{
    /// <summary>
    /// Writes the placeholder models: simple shapes, each one bone, one mesh and one part with a
    /// BasicEffect, sized and turned for the game's Draw code (the matrices quoted are the
    /// game's). Vertices carry position, normal, texture coordinate, tangent and binormal, so the
    /// game's own effects that replace the BasicEffect find what they read.
    /// </summary>
    static class Models
    {
        public static void Build(string source, string output)
        {
            // Tank: Z up, front +Y (yaw(rotate) pitch(-90) * scale 3, at 3 above the ground, so
            // the ground is z = -1); tracks, hull, and a ball turret around the gun's pivot.
            var s = new Shape();
            s.Box(new Vector3(-0.7f, 0, -0.8f), new Vector3(0.4f, 2.2f, 0.4f));
            s.Box(new Vector3(0.7f, 0, -0.8f), new Vector3(0.4f, 2.2f, 0.4f));
            s.Box(new Vector3(0, 0, -0.45f), new Vector3(1.2f, 2.0f, 0.5f));
            s.Sphere(0.5f, 24);
            Write(output, "tank", 0.8f, s);

            // Gun: translate(T = (0.4, 17, 5)) * yaw pitch * scale 0.3 about the tank centre; after
            // T the barrel runs along -Z at y = 3.5 to the muzzle at z = -18 (GetMuzzlePosition).
            var t = new Vector3(0.4f, 17, 5);
            s = new Shape();
            s.Tube(new Vector3(0, 3.5f, 2) - t, new Vector3(0, 3.5f, -18) - t, 0.8f, 0.8f, 12, true);
            Write(output, "gun", 0.5f, s);

            // Parachute: Z up, scale 6, 6 above the tank; canopy and four lines down to the turret.
            s = new Shape { Transform = Shape.Frame(Vector3.Zero, Vector3.UnitZ) };
            s.Sphere(0.8f, 24, 30, 90);
            s.Transform = Matrix4x4.Identity;
            for (int i = 0; i < 4; i++)
            {
                var corner = new Vector3(i % 2 * 2 - 1, i / 2 * 2 - 1, 0);
                s.Tube(corner * 0.49f + new Vector3(0, 0, 0.4f), corner * 0.1f - new Vector3(0, 0, 0.75f), 0.01f, 0.01f, 4, false);
            }
            Write(output, "parachute", 1, s);

            // Wing: scale 7 * translate(0, 6.3, 0), flapped about the origin: a flat plate from
            // its root at y = -0.9 to y = 0.
            s = new Shape();
            s.Box(new Vector3(0, -0.45f, 0), new Vector3(0.35f, 0.9f, 0.03f));
            Write(output, "wing", 1, s);

            // Mine (pitch 90 puts +Z down, scale 2, 2.5 above the ground) and tracer (lifted
            // 0.49 * scaleY): a ball of radius 0.5 on a spike down to the mine's ground at z = 1.25.
            s = new Shape();
            s.Sphere(0.5f, 16);
            s.Tube(new Vector3(0, 0, 0.4f), new Vector3(0, 0, 1.25f), 0.12f, 0, 8, true);
            Write(output, "mine", 0.7f, s);

            // Roller: scale 0.8, lifted 0.4, spun by pitch: a wheel of radius 0.5 on the X axis.
            s = new Shape();
            s.Tube(new Vector3(-0.3f, 0, 0), new Vector3(0.3f, 0, 0), 0.5f, 0.5f, 16, true);
            s.Box(Vector3.Zero, new Vector3(0.62f, 0.15f, 0.8f));
            Write(output, "roller", 0.6f, s);

            // Spheres of radius 1 (shield: scale ShieldModelScale; explosion: scale radius;
            // planet: Y up, uv from u = 0 at +X, v = 0 at the north pole).
            s = new Shape();
            s.Sphere(1, 32);
            Write(output, "shield", 1, s);
            s = new Shape();
            s.Sphere(1, 64);
            Write(output, "explosion-hipoly", 1, s);
            s = new Shape();
            s.Sphere(1, 48);
            Write(output, "Planet/sphere", 1, s);

            // Sky dome: pitch(-90) * scale 1.5 * WorldSize * translate(-1200, 0, 1200), drawn with
            // culling on: a dome of radius 1.6 (2400 units) seen from inside, centred so that it
            // sits over the map centre (250, 0, -250) at WorldSize 1000.
            s = new Shape { Transform = Shape.Frame(new Vector3(1450, 1450, 0) / 1500, Vector3.UnitZ), Inward = true };
            s.Sphere(1.6f, 48, -5, 90);
            Write(output, "skydome", 0.33f, s);

            // Cone (pitch 90, scale radius, lifted radius / 2): the funnel the dirt mover digs,
            // tip at z = 0.5 (down), rim of radius 1 and a lid at z = -0.5.
            s = new Shape();
            s.Tube(new Vector3(0, 0, 0.5f), new Vector3(0, 0, -0.5f), 0, 1, 32, true);
            Write(output, "cone", 1, s);

            // Cube: scale(width, height, thickness), lifted by height, so it spans -1..1.
            s = new Shape();
            s.Box(Vector3.Zero, new Vector3(2));
            Write(output, "cube", 1, s);

            // Sky beam: pitch(270) * scale(3, height, 3): open tube of radius 1 from z = 0 to 1.
            s = new Shape();
            s.Tube(Vector3.Zero, Vector3.UnitZ, 1, 1, 24, false);
            Write(output, "skybeam", 1, s);

            // Pile driver: pitch 90, lowered 25.5: open shaft of radius 14 (its blast radius) and
            // 51 deep (its depth).
            s = new Shape();
            s.Tube(new Vector3(0, 0, -25.5f), new Vector3(0, 0, 25.5f), 14, 14, 32, false);
            Write(output, "piledriver", 1, s);
        }

        /// <summary>
        /// Writes Models/name.xnb: bone "name", mesh "name", one part; the vertex buffer, index
        /// buffer and BasicEffect (diffuse grey, specular 0.2, power 16) are shared resources.
        /// </summary>
        static void Write(string output, string name, float grey, Shape s)
        {
            int count = s.Vertices.Count / Shape.Floats;
            if (count > ushort.MaxValue)
                throw new InvalidOperationException(name + " has too many vertices");
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);
            for (int i = 0; i < count; i++)
            {
                min = Vector3.Min(min, s.Position(i));
                max = Vector3.Max(max, s.Position(i));
            }
            Vector3 centre = (min + max) / 2;
            float radius = 0;
            for (int i = 0; i < count; i++)
                radius = Math.Max(radius, Vector3.Distance(centre, s.Position(i)));

            string[] readers =
            {
                Xnb.Reader("Model"), Xnb.Reader("String"), Xnb.Reader("VertexBuffer"),
                Xnb.Reader("VertexDeclaration"), Xnb.Reader("IndexBuffer"), Xnb.Reader("BasicEffect"),
            };
            Xnb.Write(Path.Combine(output, "Models", name + ".xnb"), readers, 3, w =>
            {
                w.Write(1u);
                w.Write7BitEncodedInt(2);
                w.Write(name);
                foreach (float f in new[] { 1f, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 })
                    w.Write(f);
                w.Write((byte)0); // no parent
                w.Write(0u); // no children
                w.Write(1); // meshes
                w.Write7BitEncodedInt(2);
                w.Write(name);
                w.Write((byte)1); // parent bone 0
                w.Write(centre.X);
                w.Write(centre.Y);
                w.Write(centre.Z);
                w.Write(radius);
                w.Write7BitEncodedInt(0); // tag
                w.Write(1); // parts
                w.Write(0);
                w.Write(count);
                w.Write(0);
                w.Write(s.Indices.Count / 3);
                w.Write7BitEncodedInt(0); // tag
                w.Write7BitEncodedInt(1); // shared resources 1..3
                w.Write7BitEncodedInt(2);
                w.Write7BitEncodedInt(3);
                w.Write((byte)1); // root bone 0
                w.Write7BitEncodedInt(0); // tag

                // Vertex buffer: declaration (stride; offset, format, usage, usage index each)
                // then the vertices. Formats: Vector2 1, Vector3 2. Usages: Position 0,
                // TextureCoordinate 2, Normal 3, Binormal 4, Tangent 5.
                w.Write7BitEncodedInt(3);
                w.Write(Shape.Floats * 4);
                int[] elements = { 0, 2, 0, 12, 2, 3, 24, 1, 2, 32, 2, 5, 44, 2, 4 };
                w.Write(elements.Length / 3);
                for (int i = 0; i < elements.Length; i += 3)
                {
                    w.Write(elements[i]);
                    w.Write(elements[i + 1]);
                    w.Write(elements[i + 2]);
                    w.Write(0);
                }
                w.Write((uint)count);
                foreach (float f in s.Vertices)
                    w.Write(f);

                w.Write7BitEncodedInt(5);
                w.Write(true); // 16 bit
                w.Write(s.Indices.Count * 2);
                foreach (int i in s.Indices)
                    w.Write((ushort)i);

                // BasicEffect: no texture, diffuse, emissive, specular, power, alpha, no vertex
                // colour.
                w.Write7BitEncodedInt(6);
                w.Write("");
                foreach (float f in new[] { grey, grey, grey, 0, 0, 0, 0.2f, 0.2f, 0.2f, 16, 1 })
                    w.Write(f);
                w.Write(false);
            });
        }
    }

    /// <summary>
    /// Vertices (position, normal, uv, tangent, binormal) and triangles of one mesh part. Shapes
    /// are built about the local Y axis and placed by <see cref="Transform"/> (rigid only).
    /// </summary>
    sealed class Shape
    {
        public const int Floats = 14;
        public readonly List<float> Vertices = new List<float>();
        public readonly List<int> Indices = new List<int>();
        public Matrix4x4 Transform = Matrix4x4.Identity;

        /// <summary>Reverses normals and winding, for a surface seen from inside.</summary>
        public bool Inward;

        public Vector3 Position(int i)
        {
            return new Vector3(Vertices[i * Floats], Vertices[i * Floats + 1], Vertices[i * Floats + 2]);
        }

        /// <summary>Maps local Y to <paramref name="axis"/> and the origin to <paramref name="origin"/>, keeping handedness.</summary>
        public static Matrix4x4 Frame(Vector3 origin, Vector3 axis)
        {
            Vector3 y = Vector3.Normalize(axis);
            Vector3 x = Vector3.Normalize(Vector3.Cross(MathF.Abs(y.Y) < 0.9f ? Vector3.UnitY : Vector3.UnitX, y));
            Vector3 z = Vector3.Cross(x, y);
            return new Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, origin.X, origin.Y, origin.Z, 1);
        }

        /// <summary>
        /// A grid of nu by nv quads over p(u, v), u and v from 0 to 1. The normal is dp/du x dp/dv;
        /// triangles are wound clockwise seen from that side, the front face of XNA's default
        /// culling. Texture coordinates are (u, 1 - v).
        /// </summary>
        public void Surface(Func<float, float, Vector3> p, int nu, int nv)
        {
            const float e = 1e-3f;
            int first = Vertices.Count / Floats;
            for (int j = 0; j <= nv; j++)
            {
                for (int i = 0; i <= nu; i++)
                {
                    float u = (float)i / nu, v = (float)j / nv, dv = Math.Clamp(v, e, 1 - e);
                    Vector3 tu = Vector3.Normalize(Vector3.TransformNormal(p(u + e, dv) - p(u - e, dv), Transform));
                    Vector3 tv = Vector3.TransformNormal(p(u, dv + e) - p(u, dv - e), Transform);
                    Vector3 n = Vector3.Normalize(Vector3.Cross(tu, tv)) * (Inward ? -1 : 1);
                    Vector3 b = Vector3.Cross(n, tu);
                    Vector3 pos = Vector3.Transform(p(u, v), Transform);
                    Vertices.AddRange(new[] { pos.X, pos.Y, pos.Z, n.X, n.Y, n.Z, u, 1 - v, tu.X, tu.Y, tu.Z, b.X, b.Y, b.Z });
                }
            }
            for (int j = 0; j < nv; j++)
            {
                for (int i = 0; i < nu; i++)
                {
                    int a = first + j * (nu + 1) + i, c = a + nu + 1;
                    Indices.AddRange(Inward ? new[] { a, a + 1, c + 1, a, c + 1, c } : new[] { a, c + 1, a + 1, a, c, c + 1 });
                }
            }
        }

        /// <summary>
        /// Surface of revolution about local Y through outline points (radius, height), one
        /// band per outline edge; an outline running upward on the outside faces out.
        /// </summary>
        public void Revolve(int sides, List<Vector2> outline)
        {
            for (int k = 0; k + 1 < outline.Count; k++)
            {
                Vector2 from = outline[k], to = outline[k + 1];
                Surface((u, v) => Around(u, Vector2.Lerp(from, to, v)), sides, 1);
            }
        }

        /// <summary>Sphere (or the band between two latitudes, in degrees) around the local origin.</summary>
        public void Sphere(float radius, int sides, float from = -90, float to = 90)
        {
            Surface((u, v) =>
            {
                float latitude = (from + (to - from) * v) * MathF.PI / 180;
                return Around(u, new Vector2(MathF.Cos(latitude), MathF.Sin(latitude)) * radius);
            }, sides, (int)MathF.Ceiling(sides * (to - from) / 360));
        }

        /// <summary>Cylinder or cone from a (radius ra) to b (radius rb), with flat ends if caps.</summary>
        public void Tube(Vector3 a, Vector3 b, float ra, float rb, int sides, bool caps)
        {
            Matrix4x4 saved = Transform;
            Transform = Frame(a, b - a) * saved;
            float length = Vector3.Distance(a, b);
            var outline = new List<Vector2>();
            if (caps && ra > 0)
                outline.Add(Vector2.Zero);
            outline.Add(new Vector2(ra, 0));
            outline.Add(new Vector2(rb, length));
            if (caps && rb > 0)
                outline.Add(new Vector2(0, length));
            Revolve(sides, outline);
            Transform = saved;
        }

        /// <summary>Axis-aligned box (in the local frame) around a centre.</summary>
        public void Box(Vector3 centre, Vector3 size)
        {
            Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            for (int k = 0; k < 6; k++)
            {
                Vector3 n = axes[k % 3] * (k < 3 ? 0.5f : -0.5f);
                Vector3 du = axes[(k + 1) % 3], dv = axes[(k + 2) % 3];
                if (k >= 3)
                    (du, dv) = (dv, du);
                Surface((u, v) => centre + (n + (u - 0.5f) * du + (v - 0.5f) * dv) * size, 1, 1);
            }
        }

        /// <summary>Point at turn u (counter-clockwise seen from +Y, from +X) of a circle (radius, height).</summary>
        static Vector3 Around(float u, Vector2 circle)
        {
            float angle = u * MathF.Tau;
            return new Vector3(circle.X * MathF.Cos(angle), circle.Y, -circle.X * MathF.Sin(angle));
        }
    }
}
