/*
 * Shows a winner sprite above a tank for three seconds as its death animation. The constructor
 * loads the texture, sets up an unlit textured effect and builds a quad whose height follows the
 * texture's aspect ratio. Draw turns the quad each frame to face the camera around the vertical
 * axis. Update leaves the timing to the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Scorched.Shots.Common;

namespace Scorched.Actors.DeathAnimations {
    public class Winner : DeathAnimation {
        VertexPositionTexture[] billboard;
        Texture2D billboardTexture;
        BasicEffect billboardEffect;
        Vector3 billboardPosition;

        public Winner( Tank tank ) : base( tank ) {
            // Sits 10 units above the tank; Z is negated, the same flip applied when the camera
            // focuses on a tank.
            billboardPosition = new Vector3( tank.Position.X, tank.Position.Y + 10f, -1f * tank.Position.Z );
            billboardTexture = Scorched.ContentManager.Load<Texture2D>( "Sprites\\death-winner" );
            billboardEffect = new BasicEffect( Scorched.GraphicsManager.GraphicsDevice );
            billboardEffect.World = Matrix.Identity;
            billboardEffect.TextureEnabled = true;
            billboardEffect.Texture = billboardTexture;
            billboardEffect.VertexColorEnabled = false;
            billboardEffect.LightingEnabled = false;
            CreateBillboard();
        }

        void CreateBillboard() {
            // Height over width, so a 256x128 texture gives 0.5 and the sprite keeps its
            // proportions at any scale.
            float length = (float)billboardTexture.Height / (float)billboardTexture.Width;
            billboard = new VertexPositionTexture[4];
            billboard[0] = new VertexPositionTexture( new Vector3( -0.5f, 0, 0 ), new Vector2( 1, 1 ) );
            billboard[1] = new VertexPositionTexture( new Vector3(  0.5f, 0, 0 ), new Vector2( 0, 1 ) );
            billboard[2] = new VertexPositionTexture( new Vector3( -0.5f, length, 0 ), new Vector2( 1, 0 ) );
            billboard[3] = new VertexPositionTexture( new Vector3(  0.5f, length, 0 ), new Vector2( 0, 0 ) );
        }

        protected override TimeSpan LifeTime {
            get { return new TimeSpan( 0, 0, 0, 0, 3000 ); }
        }

        public override bool Update( GameTime gameTime ) {
            bool isFinished = base.Update( gameTime );
            return isFinished;
        }

        public override void Draw() {
            // Culling is off so the quad shows whichever way its winding faces, and depth is off
            // so it draws over everything; both are restored at the end of Draw.
            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            billboardEffect.View = Camera.ViewMatrix;
            billboardEffect.Projection = Camera.ProjectionMatrix;
            // Scaling first makes the 1-unit quad 30 units wide before it is placed. Giving
            // CreateBillboard a camera position at the billboard's own height keeps the sprite
            // upright, turning it only about Y.
            billboardEffect.World = Matrix.CreateScale(30) * Matrix.CreateBillboard(
                                                                billboardPosition,
                                                                new Vector3( Camera.Position.X, billboardPosition.Y, Camera.Position.Z ),
                                                                Vector3.Up,
                                                                Camera.LookAt );
            billboardEffect.CurrentTechnique.Passes[0].Apply();
            Scorched.GraphicsManager.GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, billboard, 0, billboard.Length - 2 );

            Scorched.GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            Scorched.GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
