/*
 * Death animation that, when constructed, fires a "Death Wtf" shot from 5 units above the tank,
 * with Z negated and zero velocity, through ShotHandler. It gives the base class a 4.5-second
 * lifetime, leaves finishing to the base update, and draws nothing itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Shots.Common;

namespace Scorched.Actors.DeathAnimations
{
    public class Wtf : DeathAnimation
    {
        protected VertexDeclaration VertexDeclaration;

        public Wtf(Tank tank)
            : base(tank)
        {
            var position = new Vector3(tank.Position.X, tank.Position.Y + 5, -1 * tank.Position.Z);
            ShotHandler.AddShots(Shot.CreateShot(tank.Id, "Death Wtf", position, Vector3.Zero));
        }

        protected override TimeSpan LifeTime { get { return new TimeSpan(0, 0, 0, 0, 4500); } }

        public override bool Update(GameTime gameTime)
        {
            bool finished = base.Update(gameTime);
            return finished;
        }

        public override void Draw()
        {
        }
    }
}
