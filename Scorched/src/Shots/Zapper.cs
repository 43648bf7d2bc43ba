/*
 * Implements a shot that, when it flies within ZapRange of a living enemy tank, locks onto it with
 * a beam of two crossed quads. It then jumps to the tank's position and spends zapTime (1.5 s)
 * zapping before Impact starts the explosion there. While zapping, Update skips flight and
 * explosion, and UpdateZapColor makes the beam swing between blue and yellow, faster as time runs
 * out. Serialize and the string constructor carry the zapping flag, the remaining time and the
 * beam vertices, so a rebuilt shot resumes mid-zap. Subclasses override ZapRange and the colours.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Cam;
using Shot = Scorched.Shots.Common.Shot;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class Zapper : Shot
    {
        #region Constructors

        public Zapper(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            // A separate effect with vertex colours and no texture or lighting, used only by
            // DrawZap for the beam quads.
            zapEffect = new BasicEffect(GraphicsManager.GraphicsDevice);
            zapEffect.World = Matrix.Identity;
            zapEffect.TextureEnabled = false;
            zapEffect.VertexColorEnabled = true;
            zapEffect.LightingEnabled = false;
            
            zapSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\zap");

            // A new shot starts with the full zap time; the string constructor instead takes
            // ZapTimeLeft from the text, or leaves zero if it is missing.
            zapTimeLeft = zapTime;
            zapColorChangePerMs = zapColorChangePerMsMin;
        }

        public Zapper(string serialized)
            : base(serialized)
        {
            zapEffect = new BasicEffect(GraphicsManager.GraphicsDevice);
            zapEffect.World = Matrix.Identity;
            zapEffect.TextureEnabled = false;
            zapEffect.VertexColorEnabled = true;
            zapEffect.LightingEnabled = false;

            zapSoundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\zap");

            zapColorChangePerMs = zapColorChangePerMsMin;

            // Parse properties from string
            string[] properties = serialized.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string property in properties)
            {
                string propertyName = property.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string propertyValue = property.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (propertyName == "ZapTimeLeft")
                {
                    // Read as raw ticks, matching Serialize, which writes zapTimeLeft.Ticks.
                    zapTimeLeft = new TimeSpan(Int64.Parse(propertyValue));
                }
                else if (propertyName == "IsZapping")
                {
                    isZapping = bool.Parse(propertyValue);
                }
                else if(propertyName == "ZapVertical")
                {
                    // Expects twelve space-separated floats, three per vertex. Colours start white
                    // and are replaced with zapColor each time DrawZap runs.
                    zapVertical = new VertexPositionColor[4];
                    string[] vectorValues = propertyValue.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    zapVertical[0] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[0]), float.Parse(vectorValues[1]), float.Parse(vectorValues[2])), Color.White);
                    zapVertical[1] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[3]), float.Parse(vectorValues[4]), float.Parse(vectorValues[5])), Color.White);
                    zapVertical[2] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[6]), float.Parse(vectorValues[7]), float.Parse(vectorValues[8])), Color.White);
                    zapVertical[3] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[9]), float.Parse(vectorValues[10]), float.Parse(vectorValues[11])), Color.White);
                }
                else if (propertyName == "ZapHorizontal")
                {
                    zapHorizontal = new VertexPositionColor[4];
                    string[] vectorValues = propertyValue.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    zapHorizontal[0] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[0]), float.Parse(vectorValues[1]), float.Parse(vectorValues[2])), Color.White);
                    zapHorizontal[1] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[3]), float.Parse(vectorValues[4]), float.Parse(vectorValues[5])), Color.White);
                    zapHorizontal[2] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[6]), float.Parse(vectorValues[7]), float.Parse(vectorValues[8])), Color.White);
                    zapHorizontal[3] = new VertexPositionColor(new Vector3(float.Parse(vectorValues[9]), float.Parse(vectorValues[10]), float.Parse(vectorValues[11])), Color.White);
                }
            }
        }

        #endregion

        #region Serialization

        public override string Serialize()
        {
            var serializedZapper = new StringBuilder();
            serializedZapper.Append(SerializeBaseProperties());
            serializedZapper.Append(string.Format("{0}:{1};", "IsZapping", isZapping));
            serializedZapper.Append(string.Format("{0}:{1};", "ZapTimeLeft", zapTimeLeft.Ticks));

            // The beam vertices exist only after a tank was hit, so they are written only while
            // zapping; the string constructor creates the arrays only when these entries are
            // present.
            if (isZapping)
            {
                serializedZapper.Append(string.Format("{0}:{1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12};", "ZapVertical", 
                        zapVertical[0].Position.X, zapVertical[0].Position.Y, zapVertical[0].Position.Z,
                        zapVertical[1].Position.X, zapVertical[1].Position.Y, zapVertical[1].Position.Z,
                        zapVertical[2].Position.X, zapVertical[2].Position.Y, zapVertical[2].Position.Z,
                        zapVertical[3].Position.X, zapVertical[3].Position.Y, zapVertical[3].Position.Z));
                serializedZapper.Append(string.Format("{0}:{1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12};", "ZapHorizontal",
                        zapHorizontal[0].Position.X, zapHorizontal[0].Position.Y, zapHorizontal[0].Position.Z,
                        zapHorizontal[1].Position.X, zapHorizontal[1].Position.Y, zapHorizontal[1].Position.Z,
                        zapHorizontal[2].Position.X, zapHorizontal[2].Position.Y, zapHorizontal[2].Position.Z,
                        zapHorizontal[3].Position.X, zapHorizontal[3].Position.Y, zapHorizontal[3].Position.Z));
            }

            return serializedZapper.ToString();
        }

        #endregion

        #region Abstract Members Implementation

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 300); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 150); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 1f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 5f; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(096, 0, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(255, 100, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // Full intensity 10, scaled by the fade factor and truncated.
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0.8f; }
        }

        #endregion

        #region Overrides / Overloads

        public override string ToString()
        {
            return "Zapper";
        }

        public override int Damage
        {
            get { return 56; }
        }

        /// <summary>
        /// The trace keeps updating on every frame. While zapping, the flight and explosion states
        /// are frozen and only the countdown and colour advance; once time runs out, Impact is
        /// called and later frames go through the state switch below.
        /// </summary>
        protected override bool Update(TimeSpan timeElapsed)
        {
            if (Trace != null)
            {
                Trace.Update(timeElapsed);
            }

            if (isZapping)
            {
                // With zapTime 1.5 s and frames of about 16 ms, zapping lasts roughly 90 frames.
                zapTimeLeft = zapTimeLeft.Subtract(timeElapsed);

                if (zapTimeLeft <= TimeSpan.Zero)
                {
                    isZapping = false;
                    Impact();
                }
                else
                {
                    UpdateZapColor(timeElapsed);
                }
            }
            else
            {
                switch (CurrentState)
                {
                    case State.Flying:
                        bool removeShot = UpdateFlying(timeElapsed);
                        if (removeShot)
                        {
                            return true;
                        }
                        break;
                    case State.Exploding:
                        bool explosionCompleted = UpdateExploding(timeElapsed);
                        if (explosionCompleted)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// The proximity test runs on each flying frame. Once it sets isZapping, Update stops
        /// calling this method, so the beam is built only for the first tank found.
        /// </summary>
        protected override bool UpdateFlying(TimeSpan timeElapsed)
        {
            CalculateNextPos(timeElapsed);
            AddTracePoint();

            if (OutOfBounds())
            {
                return true;
            }

            if (IsUnderGround())
            {
                Impact();
                RegisterImpact();
            }

            if (IsInTankProximity())
            {
                isZapping = true;
                AudioPlayer.PlaySound(zapSoundEffect, Position);
            }

            return false;
        }

        /// <summary>
        /// The speed grows from 0.3 to 1.8 per ms as time runs down; with half the time left it is
        /// 0.3 + 1.5 × 0.5 = 1.05. The component bounces inside 0..180: from 170, a 16 ms step
        /// gives about 186, which reflects to 174 and reverses zapSign. R and G share the value,
        /// and B is 180 minus it, so the beam swings between blue and yellow.
        /// </summary>
        private void UpdateZapColor(TimeSpan timeElapsed)
        {
            zapColorChangePerMs = zapColorChangePerMsMin + (zapColorChangePerMsAdd * (1 - ((float)zapTimeLeft.Ticks / (float)zapTime.Ticks)));

            int colorComponent = (int)(zapColor.R + (timeElapsed.TotalMilliseconds * zapColorChangePerMs * zapSign));

            if (colorComponent > 180)
            {
                colorComponent = 360 - colorComponent;
                zapSign *= -1;
            }
            else if (colorComponent < 0)
            {
                colorComponent = colorComponent * -1;
                zapSign *= -1;
            }

            zapColor.R = (byte)colorComponent;
            zapColor.G = (byte)colorComponent;
            zapColor.B = (byte)((180 - colorComponent));
        }

        /// <summary>
        /// The trace is always drawn; while zapping the beam is drawn instead of the explosion, and
        /// while flying only the trace appears.
        /// </summary>
        public override void Draw()
        {
            DrawTrace();

            if (isZapping)
            {
                DrawZap();
            }
            else if (CurrentState == State.Exploding)
            {
                DrawExplosion();
            }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Direction of the colour swing, +1 or -1; it flips whenever the component reflects off 0
        /// or 180.
        /// </summary>
        private float zapSign = 1f;
        private float zapColorChangePerMs;
        private float zapColorChangePerMsMin = .300f;
        private float zapColorChangePerMsAdd = 1.5f;
        private bool isZapping;
        private TimeSpan zapTime = new TimeSpan(0, 0, 0, 1, 500);
        private TimeSpan zapTimeLeft;
        private float zapWidth = 0.5f;
        /// <summary>
        /// Starting colour; its R of 202 lies above 180, so the first colour update reflects it
        /// below 180 at once.
        /// </summary>
        private Color zapColor = new Color(202, 202, 0);
        private VertexPositionColor[] zapVertical;
        private VertexPositionColor[] zapHorizontal;
        private BasicEffect zapEffect;
        private SoundEffect zapSoundEffect;

        #endregion

        #region Subclassing

        protected virtual float ZapRange
        {
            get { return 20f; }
        }

        #endregion

        #region Shot-Specific

        /// <summary>
        /// Recolours every vertex with the current zapColor, then draws each four-vertex array as a
        /// triangle strip of two triangles. Culling is turned off so the flat quads show from both
        /// sides, and then set back to CullCounterClockwise.
        /// </summary>
        protected void DrawZap()
        {
            for (int i = 0; i < zapVertical.Length; i++)
            {
                zapVertical[i].Color = zapColor;
            }

            for (int i = 0; i < zapHorizontal.Length; i++)
            {
                zapHorizontal[i].Color = zapColor;
            }

            zapEffect.View = Camera.ViewMatrix;
            zapEffect.Projection = Camera.ProjectionMatrix;
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            zapEffect.CurrentTechnique.Passes[0].Apply();
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, zapHorizontal, 0, zapHorizontal.Length - 2);
            GraphicsManager.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, zapVertical, 0, zapVertical.Length - 2);
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Uses the full 3D distance, with the tank's Z negated, and acts on the first qualifying
        /// tank in list order. The shooter and dead or dying tanks are skipped.
        /// </summary>
        private bool IsInTankProximity()
        {
            foreach (var tank in TankList.Tanks)
            {
                if (tank.Id != Shooter && tank.State != Tank.States.Dead && tank.State != Tank.States.Dying)
                {
                    var tankPos = tank.Position;
                    tankPos.Z *= -1;
                    if (Vector3.Distance(Position, tankPos) <= ZapRange)
                    {
                        // Half the beam width; each quad extends 0.25 units to either side of the
                        // line from shot to tank.
                        Vector3 toMiddle = new Vector3(0, zapWidth / 2, 0);
                        Vector3 toSide;

                        // The horizontal quad is widened across the beam's main horizontal
                        // direction, so it shows as a band rather than edge-on.
                        if (Math.Abs(Position.X - tankPos.X) > Math.Abs(Position.Z - tankPos.Z))
                        {
                            // Z gleich
                            toSide = new Vector3(0, 0, zapWidth / 2);
                        }
                        else
                        {
                            // X gleich
                            toSide = new Vector3(zapWidth / 2, 0, 0);
                        }

                        // The vertical quad is offset along Y and the horizontal quad along
                        // toSide; both run from the shot's current position to the tank.
                        zapVertical = new VertexPositionColor[4];
                        zapHorizontal = new VertexPositionColor[4];

                        zapVertical[0] = new VertexPositionColor(Position + toMiddle, Color.White);
                        zapVertical[1] = new VertexPositionColor(Position - toMiddle, Color.White);
                        zapVertical[2] = new VertexPositionColor(tankPos + toMiddle, Color.White);
                        zapVertical[3] = new VertexPositionColor(tankPos - toMiddle, Color.White);
                        zapHorizontal[0] = new VertexPositionColor(Position + toSide, Color.White);
                        zapHorizontal[1] = new VertexPositionColor(Position - toSide, Color.White);
                        zapHorizontal[2] = new VertexPositionColor(tankPos + toSide, Color.White);
                        zapHorizontal[3] = new VertexPositionColor(tankPos - toSide, Color.White);

                        // As a result, the later Impact and explosion happen at the tank rather
                        // than where the beam started.
                        Position = tankPos; // Move the zap shot itself to the position of the victim

                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
