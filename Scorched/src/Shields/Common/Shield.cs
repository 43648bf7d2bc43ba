/*
 * Represents a tank's shield as a shared sphere model drawn with one shader, with a fade-in
 * animation when it appears and a per-step hook where subclasses act on shots. CreateShield turns
 * a shield name into the matching subclass and sets its hit points. Each frame, Update(GameTime)
 * slices the frame's time into fixed steps, and each step counts down the activation timer and
 * then calls AffectShots. Draw reads that same timer to set how much of the sphere the shader
 * shows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Cam;

namespace Scorched.Shields.Common
{
    using static global::Scorched.Scorched;
    public abstract class Shield
    {
        protected Model ShieldModel;
        protected int TankId;
        public Vector3 Position;
        public int HitPoints;
        protected Effect ShieldEffect;
        /// <summary>
        /// Upper opacity passed to the shader as maxAlpha; set to 1 here and left to subclasses to
        /// change.
        /// </summary>
        protected float MaxAlpha;
        /// <summary>
        /// Counts down from the configured activation time to zero; while it is nonzero the shield
        /// is still fading in.
        /// </summary>
        private TimeSpan activateTimeLeft;

        public abstract float GetAbsorbFactor();
        public abstract override string ToString();

        /// <summary>
        /// Names must match exactly, including case and spacing, and any other name throws.
        /// HitPoints is assigned by the initializer after the subclass constructor has run, so a
        /// constructor cannot read the final value.
        /// </summary>
        public static Shield CreateShield(string shieldName, int hitPoints, Tank owner)
        {
            if (shieldName == "Absorb 1")
            {
                return new Absorb1(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Absorb 2")
            {
                return new Absorb2(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Absorb 3")
            {
                return new Absorb3(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Reflect 1")
            {
                return new Reflect1(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Reflect 2")
            {
                return new Reflect2(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Reflect 3")
            {
                return new Reflect3(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Magnetic 1")
            {
                return new Magnetic1(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Magnetic 2")
            {
                return new Magnetic2(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Magnetic 3")
            {
                return new Magnetic3(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Detonator")
            {
                return new Detonator(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Displacer")
            {
                return new Displacer(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "X-tinguisher")
            {
                return new Xtinguisher(owner) { HitPoints = hitPoints };
            }
            else if (shieldName == "Feedback")
            {
                return new Feedback(owner) { HitPoints = hitPoints };
            }
            throw new Exception(String.Format("Cannot create shield {0}", shieldName));
        }

        protected Shield(Tank owner)
        {
            ShieldModel = ContentManager.Load<Model>("Models\\shield");
            ShieldEffect = ContentManager.Load<Effect>("Shaders\\Shields\\common");
            MaxAlpha = 1f;
            this.activateTimeLeft = Configuration.ShieldActivateAnimationTime;
            TankId = owner.Id;
            // X and Y are copied from the owner as they are, but Z is negated.
            Position = new Vector3(owner.Position.X, owner.Position.Y, -owner.Position.Z);
        }
        public void Update(GameTime gameTime)
        {
            TimeSpan timeleft = gameTime.ElapsedGameTime;
            // Example: with a 20 ms interval and a 50 ms frame, steps is 2 and the loop runs two
            // 20 ms updates.
            int steps = (int)(timeleft.Ticks / Configuration.ShotUpdateInterval.Ticks);
            for (int s = 0; s < steps; s++)
            {
                Update(Configuration.ShotUpdateInterval);
            }
            // The leftover time, 10 ms in the example, runs as one shorter step. If the frame is
            // an exact multiple of the interval, this last step has zero length.
            TimeSpan lastStepTime = new TimeSpan(gameTime.ElapsedGameTime.Ticks - Configuration.ShotUpdateInterval.Ticks * steps);
            Update(lastStepTime);
        }

        protected virtual void Update(TimeSpan timeElapsed)
        {
            // Once the timer reaches zero it is held there, so this block stops running.
            if (this.activateTimeLeft != TimeSpan.Zero)
            {
                this.activateTimeLeft -= timeElapsed;
                if (this.activateTimeLeft < TimeSpan.Zero)
                {
                    this.activateTimeLeft = TimeSpan.Zero;
                }
            }
            // Runs after the timer update on every step, including the short final one.
            AffectShots(timeElapsed);
        }

        protected virtual void AffectShots(TimeSpan timeElapsed)
        {
        }

        public virtual void Draw(float fadeLightness)
        {
            SetShaderParameters(Position, fadeLightness);
            ShieldEffect.CurrentTechnique.Passes[0].Apply();
            // Every mesh part is given the shield effect before it is drawn, so the model's own
            // effects are replaced on each draw.
            foreach (ModelMesh mesh in ShieldModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = ShieldEffect;
                }
                mesh.Draw();
            }
        }

        protected virtual void SetShaderParameters(Vector3 position, float fadeLightness)
        {
            // Scale is applied before translation, so the model is sized around its own origin and
            // then moved to the shield's position.
            Matrix world = Matrix.CreateScale(Configuration.ShieldModelScale) * Matrix.CreateTranslation(position.X, position.Y, position.Z);
            ShieldEffect.Parameters["world"].SetValue(world);
            ShieldEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            ShieldEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            ShieldEffect.Parameters["cameraPosition"].SetValue(Cam.Camera.Position);
            ShieldEffect.Parameters["shieldCenter"].SetValue(new Vector3(position.X, position.Y, position.Z));
            ShieldEffect.Parameters["maxAlpha"].SetValue(MaxAlpha);
            ShieldEffect.Parameters["fadeLightness"].SetValue(fadeLightness);
            float endLevel = 1f;
            if (activateTimeLeft != TimeSpan.Zero)
            {
                // Maps the remaining activation time onto the range -1 to 1. With the full time
                // left, endLevel is -1; halfway it is 0; at zero this branch is skipped and
                // endLevel stays 1.
                endLevel = 1f - (2f * ((float)activateTimeLeft.Ticks / (float)Configuration.ShieldActivateAnimationTime.Ticks));
            }
            // invisibleBefore is always -1, so during activation only invisibleAfter changes,
            // rising from -1 to 1.
            ShieldEffect.Parameters["invisibleBefore"].SetValue(-1f);
            ShieldEffect.Parameters["invisibleAfter"].SetValue(endLevel);

        }
    }
}
