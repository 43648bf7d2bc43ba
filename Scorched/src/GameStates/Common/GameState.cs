/*
 * Abstract base for game states: by default Update advances the audio player and returns null, and
 * Draw, Setup and UnloadContent do nothing.
 */
using Microsoft.Xna.Framework;
using Scorched.Audio;

namespace Scorched.GameStates.Common
{
    public abstract class GameState
    {
        public virtual GameState Update(GameTime gameTime, bool isWindowFocused) {
            AudioPlayer.Update(gameTime);
            return null;
        }

        public virtual void Draw(GameTime gameTime) { }

        public virtual void Setup(){}
        public virtual void UnloadContent() { }
    }
}
