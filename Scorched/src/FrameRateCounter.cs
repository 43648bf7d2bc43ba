/*
 * Counts the frames drawn each second and writes that count as text at the top-left of the screen.
 * Draw adds one to a frame counter on every call. Update adds up game time, and once more than a
 * second has gathered it copies the counter into the shown value and resets it, so the text always
 * shows the previous full second's count. LoadContent creates the sprite batch and loads the font,
 * so it has to run before the first Draw.
 */
#region Directives
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Scorched
{
    public class FrameRateCounter : DrawableGameComponent
    {
        #region Fields
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        /// <summary>
        /// frameRate is the value on screen, frameCounter counts Draw calls since the last
        /// rollover, and elapsedTime holds game time that has not yet been used up.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;
        #endregion

        #region Constructor
        public FrameRateCounter(Game game, ContentManager content) : base(game)
        {
            this.content = content;
        }
        #endregion

        #region LoadContent
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            this.spriteFont = this.content.Load<SpriteFont>("Fonts\\Arial14");
        }
        #endregion

        #region UnloadContent
        protected override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                // Taking one second off, rather than setting the time to zero, keeps the leftover:
                // 1.02 s becomes 0.02 s, so the one-second windows do not drift.
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            frameCounter++;

            string fps = string.Format("fps: {0}", frameRate);
            
            spriteBatch.Begin();
            // The text is drawn twice: first in black, one pixel down and to the right, then in
            // white on top, which gives the white text a dark shadow.
            spriteBatch.DrawString(spriteFont, fps, new Vector2(9, 9), Color.Black);
            spriteBatch.DrawString(spriteFont, fps, new Vector2(8, 8), Color.White);
            spriteBatch.End();
        }
        #endregion
    }
}
