/*
 * Animates a tank's death as a glowing vertical beam. The beam first widens around the tank for
 * 0.8 seconds, and then the tank rises at a fixed speed until it reaches maxY, which ends the
 * animation. Update advances the scale and animation-offset fields, and SetShaderParameters passes
 * them to the custom shader on each Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;

namespace Scorched.Actors.DeathAnimations
{
    using static global::Scorched.Scorched;
    public class Skybeam : DeathAnimation
    {
        private Model beamModel;
        private Effect beamEffect;

        private float speed = 20f;
        /// <summary>
        /// Height at which the rising tank stops. Update reports the animation finished only once
        /// the tank reaches it.
        /// </summary>
        private int maxY = 200;
        private float maxScaleXz = 3f;
        private float scaleXz;
        private float scaleY;
        private TimeSpan beamExpand = new TimeSpan(0, 0, 0, 0, 800);

        private Color beamColor1 = new Color(0, 247, 198, 255);
        private Color beamColor2 = new Color(0, 134, 66, 255);
        private float animOffset;
        private float animSpeed = 0.06f;

        public Skybeam(Tank tank)
            : base(tank)
        {
            beamModel = ContentManager.Load<Model>("Models\\skybeam");
            beamEffect = ContentManager.Load<Effect>("Shaders\\Explosions\\skybeam");
        }

        protected override TimeSpan LifeTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 4500); }
        }

        public override bool Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Scroll offset for the shader, kept in (0, 1]. At 0.06 per update, 17 updates give
            // 1.02, which wraps to 0.02.
            animOffset += animSpeed;
            if (animOffset > 1)
            {
                animOffset--;
            }
            if (ElapsedTime < beamExpand)
            {
                // The beam widens linearly over the expansion time. For example, 400 ms of 800
                // gives 3 * 0.5 = 1.5.
                scaleXz = maxScaleXz * ElapsedTime.Ticks / beamExpand.Ticks;
            }
            else
            {
                scaleXz = maxScaleXz;
                // The rise does not depend on frame rate: 20 units per second times the frame's
                // elapsed seconds.
                Tank.Position = new Vector3(Tank.Position.X, Tank.Position.Y + ((float)gameTime.ElapsedGameTime.TotalSeconds * speed), Tank.Position.Z);

                if (Tank.Position.Y >= maxY)
                {
                    return true;
                }
            }
            // Beam height is the remaining distance to maxY, so the beam shortens as the tank
            // rises. A tank at Y 50 gives a scale of 150.
            scaleY = (float)(maxY - Tank.Position.Y);
            return false;
        }

        public override void Draw()
        {
            SetShaderParameters();

            foreach (var mesh in beamModel.Meshes)
            {
                foreach (var part in mesh.MeshParts)
                {
                    // The custom effect replaces each part's effect before every draw.
                    part.Effect = beamEffect;
                }
                mesh.Draw();
            }
        }

        private void SetShaderParameters()
        {
            // Rotation comes before scaling, so scaleY stretches along world Y. Z is negated to
            // place the beam at the tank.
            var world = Matrix.CreateFromYawPitchRoll(0, MathHelper.ToRadians(270), 0) *
                        Matrix.CreateScale(scaleXz, scaleY, scaleXz) *
                        Matrix.CreateTranslation(Tank.Position.X, Tank.Position.Y, -1 * Tank.Position.Z);
            beamEffect.Parameters["world"].SetValue(world);
            beamEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            beamEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            beamEffect.Parameters["color1"].SetValue(beamColor1.ToVector4());
            beamEffect.Parameters["color2"].SetValue(beamColor2.ToVector4());
            beamEffect.Parameters["animOffset"].SetValue(this.animOffset);
        }
    }
}
