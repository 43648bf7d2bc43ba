using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.GameStates.Common;

namespace Scorched.GameStates
{
    /// <summary>
    /// Terminal state. Returning null from Update tells the caller there is no next state.
    /// </summary>
    public class Quit : GameState
    {
        /// <summary>
        /// Draws nothing.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }


        /// <summary>
        /// There is no next state, so null is returned.
        /// </summary>
        public override GameState Update(GameTime gameTime, bool isWindowFocused)
        {
            return null;
        }


        /// <summary>
        /// Nothing to set up, as this is the last state.
        /// </summary>
        public override void Setup()
        {
            
        }
    }
}
