/*
 * An explosion-only shot: both constructors put it straight into the exploding state, play the
 * explosion sound and build a textured quad. The explosion runs three 1.5-second phases at a fixed
 * radius of 17. SetShaderParameters sweeps invisibleAfter from 0 to pi during growth and
 * invisibleBefore from 0 to pi during shrink. Once growth has ended, Update plays a second sound
 * once and DrawExplosion adds the quad as a camera-facing billboard above the impact. Only base
 * properties are serialized.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Audio;
using Scorched.Cam;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class DeathWtf : Shot
    {
        private VertexPositionTexture[] billboard;
        private Texture2D billboardTexture;
        private BasicEffect billboardEffect;
        private SoundEffect billboardSoundEffect;
        /// <summary>
        /// Five units above the shot's position, fixed at construction.
        /// </summary>
        private Vector3 billboardPosition;
        /// <summary>
        /// Makes the second sound play once even though Update keeps running every frame after
        /// growth ends.
        /// </summary>
        private bool havePlayedBillboardSoundEffect;

        public DeathWtf(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            // Starts already exploding, so it never flies and plays no fire sound.
            ShouldPlayFireSound = false;
            CurrentState = State.Exploding;
            ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\death-wtf");
            billboardPosition = new Vector3(Position.X, Position.Y + 5, Position.Z);
            billboardTexture = ContentManager.Load<Texture2D>(@"Sprites\wtf");
            billboardSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\sound-blaster");
            billboardEffect = new BasicEffect(GraphicsManager.GraphicsDevice);
            billboardEffect.World = Matrix.Identity;
            billboardEffect.TextureEnabled = true;
            billboardEffect.Texture = billboardTexture;
            billboardEffect.VertexColorEnabled = false;
            billboardEffect.LightingEnabled = false;
            // Must follow the texture load, because CreateBillboard reads the texture's size.
            CreateBillboard();
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        /// <summary>
        /// Repeats the other constructor's setup step for step.
        /// </summary>
        public DeathWtf(string serialized)
            : base(serialized)
        {
            ShouldPlayFireSound = false;
            CurrentState = State.Exploding;
            ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\death-wtf");
            billboardPosition = new Vector3(Position.X, Position.Y + 5, Position.Z);
            billboardTexture = ContentManager.Load<Texture2D>(@"Sprites\wtf");
            billboardSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\sound-blaster");
            billboardEffect = new BasicEffect(GraphicsManager.GraphicsDevice);
            billboardEffect.World = Matrix.Identity;
            billboardEffect.TextureEnabled = true;
            billboardEffect.Texture = billboardTexture;
            billboardEffect.VertexColorEnabled = false;
            billboardEffect.LightingEnabled = false;
            CreateBillboard();
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);
        }

        public override string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(SerializeBaseProperties());
            return sb.ToString();
        }

        /// <summary>
        /// Each phase is 1,500 ms, so the whole explosion lasts 4.5 s.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1500); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1500); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1500); }
        }

        /// <summary>
        /// Initial and maximum radius are equal, so the explosion keeps a constant size.
        /// </summary>
        protected override float ExplosionInitialRadius
        {
            get { return 17.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 17.0f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(33, 248, 232, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(16, 148, 132, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(33, 248, 232, 250); }
        }

        /// <summary>
        /// At a fade factor of 1 the intensity is 10; the int cast truncates, so 0.55 gives 5.
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.95f; }
        }

        public override string ToString()
        {
            return "Death Wtf";
        }

        public override int Damage
        {
            get { return 42; }
        }

        private void CreateBillboard()
        {
            // The height-over-width ratio keeps the texture's proportions: a 256 by 128 texture
            // gives a quad 1 wide and 0.5 tall, with its base at y = 0.
            float aspect = (float)billboardTexture.Height / (float)billboardTexture.Width;
            
            billboard = new VertexPositionTexture[4];
            // The left vertices take u = 1 and the right u = 0. The order bottom-left,
            // bottom-right, top-left, top-right is what a triangle strip needs.
            billboard[0] = new VertexPositionTexture(new Vector3(-0.5f, 0, 0), new Vector2(1, 1));
            billboard[1] = new VertexPositionTexture(new Vector3(0.5f, 0, 0), new Vector2(0, 1));
            billboard[2] = new VertexPositionTexture(new Vector3(-0.5f, aspect, 0), new Vector2(1, 0));
            billboard[3] = new VertexPositionTexture(new Vector3(0.5f, aspect, 0), new Vector2(0, 0));
        }

        private void DrawBillboard()
        {
            // Culling and depth testing are off while drawing, so the quad shows from either side
            // regardless of the depth buffer. Afterwards the states are set to CullClockwise and
            // Default, not to whatever was set before.
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            billboardEffect.View = Camera.ViewMatrix;
            billboardEffect.Projection = Camera.ProjectionMatrix;
            // Scaled by 30, so the quad is 30 units wide. The camera position is flattened to the
            // billboard's height, so the quad turns only about the vertical axis toward the
            // camera.
            billboardEffect.World = Matrix.CreateScale(30.0f) * Matrix.CreateBillboard(billboardPosition,
                new Vector3(Camera.Position.X, billboardPosition.Y, Camera.Position.Z), Vector3.Up, Camera.LookAt);
            billboardEffect.CurrentTechnique.Passes[0].Apply();

            // Four strip vertices make 4 - 2 = 2 triangles.
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, billboard, 0, billboard.Length - 2);

            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        protected override bool Update(TimeSpan timeElapsed)
        {
            var result = base.Update(timeElapsed);

            if (!havePlayedBillboardSoundEffect)
            {
                // Fires on the first frame the explosion time reaches 1.5 s, the end of growth.
                if (CurrentExplosionTime.Ticks >= ExplodeGrowthTime.Ticks)
                {
                    havePlayedBillboardSoundEffect = true;
                    AudioPlayer.PlaySound(billboardSoundEffect, Position);
                }
            }

            return result;
        }

        protected override void DrawExplosion()
        {
            base.DrawExplosion();
            // The billboard shows from the end of growth through climax and shrink.
            if (CurrentExplosionTime.Ticks >= ExplodeGrowthTime.Ticks)
            {
                DrawBillboard();
            }
        }

        protected override void SetShaderParameters()
        {
            base.SetShaderParameters();
            // Example: at 750 ms progressFactor is 0.5, so invisibleAfter is pi/2. During climax
            // the pair stays at 0 and pi. At 3,750 ms the shrink progress is (3750 - 3000) / 1500
            // = 0.5, so invisibleBefore is pi/2.
            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                var progressFactor = (float)CurrentExplosionTime.Ticks / (float)ExplodeGrowthTime.Ticks;
                ExplosionEffect.Parameters["invisibleBefore"].SetValue(0.0f);
                ExplosionEffect.Parameters["invisibleAfter"].SetValue((float)Math.PI * progressFactor);
            }
            else if (CurrentExplosionTime < (ExplodeGrowthTime + ExplodeClimaxTime))
            {
                ExplosionEffect.Parameters["invisibleBefore"].SetValue(0.0f);
                ExplosionEffect.Parameters["invisibleAfter"].SetValue((float)Math.PI);
            }
            else
            {
                var progressFactor = (float)(CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks) / (float)ExplodeShrinkTime.Ticks;
                ExplosionEffect.Parameters["invisibleBefore"].SetValue((float)Math.PI * (progressFactor));
                ExplosionEffect.Parameters["invisibleAfter"].SetValue((float)Math.PI);
            }
        }
    }
}
