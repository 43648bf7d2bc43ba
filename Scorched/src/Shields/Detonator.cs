/*
 * A shield that can blow up incoming shots in mid-air. Each AffectShots pass scans
 * ShotHandler.Shots for flying shots from other tanks within 35 units, skipping Smart Bomb shots,
 * and gives each one a single 30% roll from the owner tank's Random to be exploded on the spot
 * with a sound. The Ids of shots that have rolled are kept until a pass finds no qualifying shot
 * in range. Drawing puts the shield's own effect on the model, passes grid parameters to the
 * shader and turns off back-face culling while drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Scorched.Actors;
using Scorched.Audio;
using Scorched.Shields.Common;
using Scorched.Shots.Common;

namespace Scorched.Shields
{
    using static global::Scorched.Scorched;
    public class Detonator : Shield
    {
        private SoundEffect soundEffect;

        private int rows = 30;
        private int columns = 50;
        private int scarcity = 3;

        private float detonateDistance = 35f;
        private float detonateChance = 0.3f;
        
        /// <summary>
        /// Ids of shots that already had their roll, so a shot that stays in range is not rolled
        /// again every pass.
        /// </summary>
        private List<Guid> alreadyRegisteredShots = new List<Guid>();

        public Detonator(Tank owner)
            : base(owner)
        {
            this.MaxAlpha = 1.1f;

            this.ShieldEffect = ContentManager.Load<Effect>("Shaders\\Shields\\detonator");
            this.soundEffect = ContentManager.Load<SoundEffect>("SoundEffects\\sound-blaster");
        }

        public override String ToString()
        {
 	        return "Detonator";
        }

        public override float GetAbsorbFactor()
        {
            return 0.5f;
        }

        protected override void AffectShots(TimeSpan timeElapsed)
        {
            var notInProx = true;
            var shotsToUpdate = new List<Shot>();
            foreach (var shot in ShotHandler.Shots)
            {
                if (shot.ToString() != "Smart Bomb" && shot.CurrentState == Shot.State.Flying && shot.Shooter != this.TankId && this.InProximity(shot))
                {
                    notInProx = false;
                    if (!alreadyRegisteredShots.Contains(shot.Id))
                    {
                        alreadyRegisteredShots.Add(shot.Id);
                        // NextDouble lies in [0, 1), so the test succeeds about 30% of the time.
                        if (TankList.Tanks[this.TankId].Random.NextDouble() <= this.detonateChance)
                        {
                            shot.RegisterPredictedImpact();
                            shot.Impact(false);
                            AudioPlayer.PlaySound(this.soundEffect, shot.Position);
                        }
                    }
                }
            }

            // The list is cleared only when no qualifying shot is in range, so an Id stays while
            // any other such shot is still near.
            if (notInProx)
            {
                alreadyRegisteredShots.Clear();
            }

            foreach (var shot in shotsToUpdate)
            {
                ShotHandler.UpdateShot(shot);
            }
        }

        private bool InProximity(Shot shot)
        {
            var distance = Vector3.Distance(shot.Position, this.Position);

            if (distance <= this.detonateDistance) return true;

            return false;
        }

        protected override void SetShaderParameters(Vector3 position, float fadeLightness)
        {
            base.SetShaderParameters(position, fadeLightness);

            this.ShieldEffect.Parameters["rows"].SetValue(this.rows);
            this.ShieldEffect.Parameters["columns"].SetValue(this.columns);
            this.ShieldEffect.Parameters["scarcity"].SetValue(this.scarcity);
        }

        public override void Draw(float fadeLightness)
        {
            this.SetShaderParameters(this.Position, fadeLightness);

            // With culling off, both faces of the shield mesh are drawn; afterwards the state
            // returns to counter-clockwise culling, the XNA default.
            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            foreach (var mesh in ShieldModel.Meshes)
            {
                foreach (var part in mesh.MeshParts)
                {
                    // Every part gets the shield effect before its mesh is drawn, in place of the
                    // model's own effect.
                    part.Effect = ShieldEffect;
                }

                mesh.Draw();
            }

            GraphicsManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
