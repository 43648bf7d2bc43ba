/*
 * Keeps a screen-sized render target with a 24-bit depth buffer, fills it with the terrain's
 * shadow-map pass and hands it to Terrain. Setup must run before UpdateShadowMap, since it creates
 * the target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Conf;

namespace Scorched.World
{
	public static class ShadowMap
	{
		static RenderTarget2D shadowMap;
		public static RenderTarget2D RenderTarget
		{
			get { return shadowMap; }
		}
		public static Matrix SunWorldViewProj;
		public static void Setup()
		{
			shadowMap = new RenderTarget2D (Scorched.GraphicsManager.GraphicsDevice, Configuration.ScreenWidth, Configuration.ScreenHeight, false, Scorched.GraphicsManager.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
		}
		public static void UpdateShadowMap()
		{
			// Depth is read and written while the shadow pass draws.
			Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;			
			
			Scorched.GraphicsManager.GraphicsDevice.SetRenderTarget (shadowMap);
			// The target is cleared to white, and at night no terrain is drawn, so the map stays
			// white.
			Scorched.GraphicsManager.GraphicsDevice.Clear (Color.White);
			if (Weather.TimeOfDay != Weather.TimesOfDay.Night) {
				Terrain.DrawShadowMap ();
			}
			
			// Rendering returns to the back buffer before Terrain receives the map.
			Scorched.GraphicsManager.GraphicsDevice.SetRenderTarget (null);
			Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			Terrain.SetShadowMap (shadowMap);
		}
	}
}
