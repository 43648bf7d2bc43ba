/*
 * Builds and draws a vertical slice of the terrain along a line, shown only in the camera's
 * cross-section mode. CalculateHeights stores the line and walks the terrain from its start point
 * in both directions, in steps of sampleLength. It turns those heights into a triangle strip. Both
 * UpdateCrossSection overloads rebuild the strip on the stored line; the one taking an explosion
 * does so only when the blast lies near that line. Setup must run first to load the effect, and
 * Draw renders the last strip built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Cam;

namespace Scorched.World
{
	public static class CrossSection
	{
		private static GraphicsDevice device;
		private static Effect crossSectionEffect;
		private static VertexPositionNormalColored[] dirtStripe;

		private static Vector3 startPoint;
		private static Vector3 endPoint;

		public static float sampleLength = 2f;
		/// <summary>
		/// Height that maps to 1 in the vertex color's green channel.
		/// </summary>
		public static float textureAnchorMaxHeight = 100;

		public static Tank LeftTank = null;
		public static Tank RightTank = null;
		
		public static void Setup(GraphicsDevice device, Microsoft.Xna.Framework.Content.ContentManager content, int worldSize)
		{
			CrossSection.device = device;

			var dummyTexture = content.Load<Texture2D>(@"Textures\\crossSectionDetail0");

			crossSectionEffect = content.Load<Effect> (@"Shaders\Terrain\CrossSection");
			crossSectionEffect.Parameters["colorTop"].SetValue(new Color(80, 35, 0).ToVector4());
			crossSectionEffect.Parameters["colorBottom"].SetValue(new Color(0, 0, 0).ToVector4());
			crossSectionEffect.Parameters["textureScaleDetail0"].SetValue(5f);
			crossSectionEffect.Parameters["TextureDetail0"].SetValue(dummyTexture);
		}

		public static void UpdateCrossSection(Vector3 explosionPosition, float explosionRadius)
		{
			if (! Camera.CrossSectionMode)
				return;

			Vector3 p1 = startPoint;
			Vector3 p2 = endPoint;
			p1.Y = 0;
			p2.Y = 0;
			explosionPosition.Y = 0;

			var crossSectionLength = Math.Sqrt (Vector3.Dot (p1 - p2, p1 - p2));
			// The cross product's length divided by the line's length gives the horizontal
			// distance from the explosion to the infinite line. For example, with a line along X,
			// an explosion 3 units off it and a radius of 5, the strip is rebuilt.
			var distance = Vector3.Cross (p1 - p2, p1 - explosionPosition).Length () / crossSectionLength;
			if (distance > explosionRadius)
				return;

			CalculateHeights (startPoint, endPoint);
		}

		public static void UpdateCrossSection()
		{
			CalculateHeights (startPoint, endPoint);
		}

		public static void CalculateHeights(Vector3 startPoint, Vector3 endPoint)
		{
			CrossSection.startPoint = startPoint;
			CrossSection.endPoint = endPoint;
			var normale = endPoint - startPoint;
			normale.Y = 0;
			if (normale != Vector3.Zero)
				normale.Normalize ();
			// A horizontal step of sampleLength (2 units). When start and end coincide, it falls
			// back to Vector3.Forward.
			normale *= sampleLength;
			if(normale == Vector3.Zero)
				normale = Vector3.Forward * sampleLength;

			var backward = SampleBackward(startPoint, -1 * normale);
			var forward = SampleForward(startPoint, normale);

			// Backward samples come first, farthest first, followed by the forward ones, so the
			// strip runs in one direction. The start point is sampled by both walks.
			dirtStripe = new VertexPositionNormalColored[backward.Length + forward.Length];
			Array.Copy(backward, 0, dirtStripe, 0, backward.Length);
			Array.Copy(forward, 0, dirtStripe, backward.Length, forward.Length);

			for (int i = 0; i < dirtStripe.Length; i++)
			{
				var vertex = dirtStripe[i];
				// Red gives the vertex's fraction along the strip; green gives its height over
				// textureAnchorMaxHeight.
				float w = ((float)i)/dirtStripe.Length;
				float h = vertex.Position.Y/textureAnchorMaxHeight;
				dirtStripe[i].Color = new Color(w, h, 0);
			}

			crossSectionEffect.Parameters["textureWidthHeightRation"].SetValue(sampleLength * dirtStripe.Length / textureAnchorMaxHeight);
			crossSectionEffect.Parameters["lightness"].SetValue(Weather.Lightness);
		}

		private static VertexPositionNormalColored[] SampleForward(Vector3 startPos, Vector3 speed)
		{
			List<VertexPositionNormalColored> result = new List<VertexPositionNormalColored>();
			Vector3 vertex = startPos;
			// Each step adds a bottom vertex at Y = −10 and a top vertex 0.2 above the terrain, so
			// consecutive pairs form the strip. Sampling stops at the first point with a height
			// below zero, and stops at once if the start height is below zero.
			while (vertex.Y >= 0)
			{
				vertex.Y += 0.2f;
				result.Add(new VertexPositionNormalColored(new Vector3 (vertex.X, -10, vertex.Z), Color.White, Vector3.Forward));
				result.Add(new VertexPositionNormalColored (vertex, Color.White, Vector3.Forward));
				vertex += speed;
				vertex.Y = Terrain.GetHeight (vertex.Z, vertex.X);
			}
			return result.ToArray();
		}

		private static VertexPositionNormalColored[] SampleBackward(Vector3 startPos, Vector3 speed)
		{
			Stack<VertexPositionNormalColored> result = new Stack<VertexPositionNormalColored>();
			Vector3 vertex = startPos;
			while(vertex.Y >= 0)
			{
				vertex.Y += 0.2f;
				// Pushed top, then bottom. Stack.ToArray returns the last pushed item first, which
				// gives the same bottom-then-top order as SampleForward, with the farthest sample
				// leading.
				result.Push(new VertexPositionNormalColored(vertex, Color.White, Vector3.Forward));
				result.Push(new VertexPositionNormalColored(new Vector3(vertex.X, -10, vertex.Z), Color.White, Vector3.Forward));
				vertex += speed;
				vertex.Y = Terrain.GetHeight(vertex.Z, vertex.X);
			}
			return result.ToArray(); ;
		}
		private static void SetShaderParameters(float fadeLightness)
		{
			crossSectionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
			crossSectionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrixCrossSection);
		}
		
		public static void Draw(float fadeLightness)
		{
			if (! Camera.CrossSectionMode)
				return;

			SetShaderParameters(fadeLightness);

			crossSectionEffect.CurrentTechnique.Passes[0].Apply();
			// A triangle strip of n vertices holds n − 2 triangles, so at least three vertices are
			// needed. dirtStripe must already have been built by CalculateHeights.
			var count = dirtStripe.Length - 2;
			if (count >= 1)
				device.DrawUserPrimitives<VertexPositionNormalColored>(PrimitiveType.TriangleStrip, dirtStripe, 0, count, VertexPositionNormalColored.VertexDeclaration);
		}
	}
}
