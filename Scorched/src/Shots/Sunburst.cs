/*
 * A heavy explosive (112 damage) that swaps in its own explosion shader and sound and drives that
 * shader itself each frame. SetShaderParameters splits explosion time into three phases: growth
 * (3030 ms, radius 2 to 18, rings shown), climax (700 ms at radius 18) and shrink (300 ms back
 * toward 2). It then sends the world, view and projection matrices, colors, alpha, animation
 * offset, size factor and ring flag to the effect. It serializes nothing beyond the base
 * properties.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Cam;
using Scorched.Utils;
using ScorchedNetworkMessages;
using Scorched.Network;
using Microsoft.Xna.Framework.Audio;
using Scorched.Actors;
using Scorched.Shots.Common;

namespace Scorched.Shots
{
    public class Sunburst : Shot
    {
        public override string Serialize()
        {
            StringBuilder builder = new StringBuilder();

            //Let the base class serialize the rest
            builder.Append(SerializeBaseProperties());

            return builder.ToString();
        }

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="shooter"></param>
        /// <param name="position"></param>
        /// <param name="speed"></param>
        public Sunburst(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            // Both constructors load the same shader and sound, so deserialized copies look and
            // sound the same; the shader must expose every parameter set below.
            ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\sunburst");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\sunburst");
        }

        public Sunburst(string serialized)
            : base(serialized)
        {
            ExplosionEffect = Scorched.ContentManager.Load<Effect>("Shaders\\Explosions\\sunburst");
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\sunburst"); 
        }

        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 3030); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 700); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 300); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 2.0f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 18.0f; }
        }

        /// <summary>
        /// Color used by the shader for the sphere surface
        /// </summary>
        protected override Color ExplosionColor1
        {
            get { return new Color(247,247,247, 250); }

        }

        /// <summary>
        /// Color used by the shader for the rings
        /// </summary>
        protected override Color ExplosionColor2
        {
            get { return new Color(247, 247, 66, 250); }
        }

        /// <summary>
        /// Color used by the glowing explosion light
        /// </summary>
        public override Color ExplosionLightColor
        {
            get { return new Color(247, 247, 66, 250); }
        }
        /// <summary>
        /// Intensity of the explosion light
        /// </summary>
        public override int ExplosionLightIntensity
        {
            get { return (int)(10 * ExplosionLightFadeFactor); }
        }

        /// <summary>
        /// Determines how much dirt is removed by collisions
        /// </summary>
        public override float DirtRemovalFactor
        {
            get { return 1.00f; }
        }

        public static Vector3 ScorchedTankColor = new Vector3(0.5f, 0.5f, 0.5f);

        public override string ToString()
        {
            return "Sunburst";
        }

        public override int Damage
        {
            get { return 112; }
        }

        /// <summary>
        /// Set parameters sent to the shader
        /// </summary>
        protected override void SetShaderParameters()
        {
            // Alpha is 1 in every phase; only the radius and the rings change.
            float alpha;
            bool drawRings;
            //Here calculate the values of three parameters
            if (CurrentExplosionTime < ExplodeGrowthTime)
            {
                // Growth: the radius grows linearly with time; 1515 ms in gives ratio 0.5 and
                // radius 2 + 16 × 0.5 = 10.
                double radiusDif = ExplosionMaximumRadius - ExplosionInitialRadius;
                double timeDif = ExplodeGrowthTime.Ticks;
                double ratio = (CurrentExplosionTime.Ticks) / timeDif;
                ExplosionRadius = (float)(ExplosionInitialRadius + radiusDif * ratio);

                alpha = 1f;
                drawRings = true;
            }
            else if (CurrentExplosionTime < ExplodeGrowthTime + ExplodeClimaxTime)
            {
                // Climax: held at the maximum radius with rings off.
                ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1f;
                drawRings = false;
            }
            else
            {
                double radiusDif = ExplosionMaximumRadius - ExplosionInitialRadius;
                double timeDif = ExplodeShrinkTime.Ticks;
                // Shrink: time past growth and climax over 300 ms; 150 ms in gives 18 - 16 × 0.5 =
                // 10, and the end gives 2.
                double ratio = (CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks) / timeDif;
                ExplosionRadius = (float)(ExplosionMaximumRadius - radiusDif * ratio);

                alpha = 1f;
                drawRings = false;
            }

            // Current radius as a share of the maximum: 10 / 18 ≈ 0.56, and 1 during climax.
            float sizeFactor = ExplosionRadius / ExplosionMaximumRadius;

            Matrix scale = Matrix.CreateScale(ExplosionRadius);
            // A quarter turn in pitch; with XNA's row-vector order, rot * scale * trans rotates
            // first, then scales, then moves to Position.
            Matrix rot = Matrix.CreateFromYawPitchRoll(0.0f, (float)(Math.PI / 2), 0.0f);
            Matrix trans = Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            Matrix world = rot * scale * trans;

            ExplosionEffect.Parameters["world"].SetValue(world);

            // Camera matrices are read on each call, so the blast follows camera movement.
            ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);

            // Colors reach the shader as 0..1 vectors: 247 becomes about 0.97.
            ExplosionEffect.Parameters["color1"].SetValue(ExplosionColor1.ToVector4());
            ExplosionEffect.Parameters["color2"].SetValue(ExplosionColor2.ToVector4());
            ExplosionEffect.Parameters["alpha"].SetValue(alpha);
            ExplosionEffect.Parameters["animOffset"].SetValue(AnimOffset);
            ExplosionEffect.Parameters["sizeFactor"].SetValue(sizeFactor);
            // Rings are shown only while growing.
            ExplosionEffect.Parameters["showRings"].SetValue(drawRings);
        }
    }
}
