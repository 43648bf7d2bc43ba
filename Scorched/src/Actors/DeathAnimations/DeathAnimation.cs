/*
 * Base class for a tank's death animation. Update adds each frame's game time to ElapsedTime and
 * returns true once it passes the subclass's LifeTime. Draw does nothing unless a subclass
 * overrides it.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scorched.Actors.DeathAnimations
{
    public abstract class DeathAnimation
    {
        protected Tank Tank;
        protected TimeSpan ElapsedTime;
        protected abstract TimeSpan LifeTime { get; }

        public DeathAnimation(Tank tank)
        {
            this.Tank = tank;
        }

        public virtual Boolean Update(GameTime gameTime)
        {
            ElapsedTime = ElapsedTime.Add(gameTime.ElapsedGameTime);
            if (ElapsedTime > LifeTime) return true;
            return false;
        }

        public virtual void Draw()
        {
        }
    }
}
