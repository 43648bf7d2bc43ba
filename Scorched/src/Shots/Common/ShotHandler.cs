/*
 * Keeps the live shots and the shots still waiting out a launch delay, and drives both every
 * frame. Update first releases delayed shots whose delay has run out, then updates each live shot
 * and drops those that report they are finished. In turn-based play it also hands the turn on once
 * the last shot has ended. AddShot and AddShots feed both lists and play the fire sound when a
 * shot goes live, either at once or on release. Draw and the explosion getters read the live list,
 * and the getters fill up to Configuration.DynamicLights light slots whose four arrays line up by
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Hud;
using Scorched.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Cam;

namespace Scorched.Shots.Common
{
    using static global::Scorched.Scorched;
    public static class ShotHandler
    {
        /// <summary>
        /// Live shots, updated and drawn every frame. The Shots property exposes this list itself,
        /// not a copy.
        /// </summary>
        private static List<Shot> shots = new List<Shot>();
        /// <summary>
        /// Shots added with a nonzero Delay. They only show their trace until MoveDelayed moves
        /// them to shots.
        /// </summary>
        private static List<Shot> delayedShots = new List<Shot>();

        public static void Update(GameTime gameTime)
        {
            // Released shots join shots before the loop below, so they get their first update in
            // the same frame.
            MoveDelayed(gameTime.ElapsedGameTime);
            List<Shot> toRemove = new List<Shot>();
            // Loops over a snapshot so the list may change while shots update. Shots added during
            // the loop are first updated on the next frame.
            foreach (Shot shot in shots.ToArray())
            {
                bool remove = shot.Update(gameTime);
                if (remove)
                {
                    toRemove.Add(shot);
                }
            }
            bool noExplode = false;
            // A Tracer finishing on its own does not end the turn. If any other shot finished in
            // the same frame, the turn can still pass.
            if (toRemove.Count == 1 && toRemove[0].ToString() == "Tracer")
            {
                noExplode = true;
            }
            foreach (Shot shot in toRemove)
            {
                shots.Remove(shot);
            }
            // Delayed shots are not updated themselves, but their traces still age by the frame
            // time.
            foreach (Shot shot in delayedShots)
            {
                shot.Trace.Update(gameTime.ElapsedGameTime);
            }
            // The turn passes only in turn-based play, only when nothing is left flying or
            // waiting, and only on the frame in which the last shots finished. The shooter of the
            // first removed shot decides who goes next.
            if (!GameInfo.SimultaneousTurns && shots.Count == 0 && delayedShots.Count == 0 && toRemove.Count > 0 && !noExplode)
            {
                NextShooter(toRemove[0].Shooter);
            }
        }
        /// <summary>
        /// Clears every tank's turn flag and gives the turn to the next tank after lastShooter that
        /// is neither dying nor dead, wrapping round the list. If lastShooter is not found, the
        /// search starts after index 0. If no tank is alive, nobody gets the turn.
        /// </summary>
        public static void NextShooter(int lastShooter)
        {
            int lastShooterIndex = 0;
            for (int i = 0; i < TankList.Tanks.Count; i++)
            {
                if (TankList.Tanks[i].Id == lastShooter)
                {
                    lastShooterIndex = i;
                }
                TankList.Tanks[i].IsMyTurn = false;
            }
            if (TankList.Tanks.All(t => t.State == Tank.States.Dying || t.State == Tank.States.Dead)) return;
            // Example: with four tanks, the last shooter at index 3 and tank 0 dead, the index
            // wraps to 0, skips it, and tank 1 gets the turn. The All check above keeps this loop
            // from running forever.
            do
            {
                lastShooterIndex++;
                if (lastShooterIndex >= TankList.Tanks.Count)
                {
                    lastShooterIndex = 0;
                }
            } while (TankList.Tanks[lastShooterIndex].State == Tank.States.Dying || 
                    TankList.Tanks[lastShooterIndex].State == Tank.States.Dead);
            // The autofire countdown restarts and the turn message shows only when the human
            // player's tank is chosen.
            if (Player.Tank == TankList.Tanks[lastShooterIndex])
            {
                Player.TimeTilAutofire = Configuration.AutofireTime;
                Hud.Hud.ShowInfoText(Configuration.ShowYourTurnText, Configuration.ShowInfoTextTotalTime);
            }
            TankList.Tanks[lastShooterIndex].IsMyTurn = true;
        }
        private static void MoveDelayed(TimeSpan timeElapsed)
        {
            List<Shot> toAdd = new List<Shot>();
            foreach (var shot in delayedShots)
            {
                // Each delayed shot's Delay falls by the frame time. The shot goes live only once
                // Delay is below zero, not when it is exactly zero.
                shot.Delay -= timeElapsed;
                if (shot.Delay < TimeSpan.Zero)
                {
                    if (shot.ShouldPlayFireSound)
                    {
                        AudioPlayer.PlaySound(ContentManager.Load<SoundEffect>("SoundEffects\\fire"),shot.Position);
                    }
                    shots.Add(shot);
                    toAdd.Add(shot);
                }
            }
            // Removal waits until after the loop because a list cannot be changed while foreach
            // runs over it.
            foreach (var shot in toAdd)
            {
                delayedShots.Remove(shot);
            }
        }
        public static void Draw()
        {
            foreach (var shot in shots)
            {
                // In cross-section mode the player's own shots are drawn without depth testing, so
                // nothing in front can hide them. All other shots use the default test.
                if (Camera.CrossSectionMode && shot.Shooter == Player.Tank.Id) 
                {
                GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                }
                else
                {
                    GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
                shot.Draw();
            }
            // Restores the default depth state so that whatever is drawn next does not inherit
            // depth testing turned off.
            GraphicsManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (var shot in delayedShots)
            {
                shot.DrawTrace();
            }

        }
        public static void AddShot(Shot shot)
        {
            // Adding any shot clears the AI's wait for the player.
            Actors.Ai.AiList.WaitingForPlayerToAct = false;
            // Only a delay of exactly zero goes live at once. Any other value, negative included,
            // waits in delayedShots and is released on the next MoveDelayed.
            if (shot.Delay == TimeSpan.Zero)
            {
                if (shot.ShouldPlayFireSound)
                {
                    AudioPlayer.PlaySound(ContentManager.Load<SoundEffect>("SoundEffects\\fire"), shot.Position);
                }
                shots.Add(shot);
            }
            else
            {
                delayedShots.Add(shot);
            }
        }
        /// <summary>
        /// Here the parameter hides the shots field, so the loop walks the given list while AddShot
        /// fills the field.
        /// </summary>
        public static void AddShots(List<Shot> shots)
        {
            Actors.Ai.AiList.WaitingForPlayerToAct = false;
            foreach (Shot shot in shots)
            {
                AddShot(shot);
            }
        }
        public static void RemoveShot(Shot shot)
        {
            shots.Remove(shot);
        }
        public static void UpdateShot(Shot shot)
        {
            // Replaces the live shot that has the same Id, or adds the shot if none matches.
            // Either way it ends up last in the list, which changes its draw order and its place
            // among the explosion lights.
            Shot oldvarialbe = shots.Where(t => t.Id == shot.Id).FirstOrDefault();
            if (oldvarialbe!= null)
            {
                shots.Remove(oldvarialbe);
            }
            shots.Add(shot);
        }
        public static List<Shot> Shots
        {
            get { return shots; }
        }
        private static List<Shot> GetExplosions()
        {
            List<Shot> explosions = new List<Shot>();
            foreach (var shot in shots)
            {
                // Shots with zero light intensity are left out, so they take no light slot.
                if (shot.CurrentState == Shot.State.Exploding && shot.ExplosionLightIntensity > 0)
                {
                    explosions.Add(shot);
                }
            }
            if (explosions.Count > Configuration.DynamicLights)
            {
                // When there are more explosions than slots, the earliest ones in list order are
                // kept.
                explosions = explosions.GetRange(0, Configuration.DynamicLights);
            }
            return explosions;
        }
        public static Vector3[] GetExplosionsPosition()
        {
            List<Shot> shots = GetExplosions();
            // The array length always equals DynamicLights and unused slots stay zero. Example:
            // with 4 slots and 2 explosions the result is [p0, p1, 0, 0]. Each getter rebuilds the
            // list, so the four arrays match by index only if shots does not change between the
            // calls.
            Vector3[] result = new Vector3[Configuration.DynamicLights];
            for (int i = 0; i < result.Length; i++)
            {
                if (shots.Count > i)
                {
                    result[i] = new Vector3(shots[i].Position.X, shots[i].Position.Y, shots[i].Position.Z);
                }
                else
                {
                    result[i] = Vector3.Zero;
                }
            }
            return result;
        }
        public static float[] GetExplosionsRadius()
        {
            List<Shot> shots = GetExplosions();
            float[] result = new float[Configuration.DynamicLights];
            for (int i = 0; i < result.Length; i++)
            {
                if (shots.Count > i)
                {
                    result[i] = shots[i].ExplosionRadius;
                }
                else
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public static Vector4[] GetExplosionLightColor()
        {
            List<Shot> shots = GetExplosions();
            Vector4[] result = new Vector4[Configuration.DynamicLights];
            for (int i = 0; i < result.Length; i++)
            {
                if (shots.Count > i)
                {
                    result[i] = shots[i].ExplosionLightColor.ToVector4();
                }
                else
                {
                    result[i] = Vector4.Zero;
                }
            }
            return result;
        }
        public static float[] GetExplosionLightIntensity()
        {
            List<Shot> shots = GetExplosions();
            float[] result = new float[Configuration.DynamicLights];
            for (int i = 0; i < result.Length; i++)
            {
                if (shots.Count > i)
                {
                    result[i] = shots[i].ExplosionLightIntensity;
                }
                else
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public static List<KeyValuePair<Vector2, Vector2>> GetTracesForRadar()
        {
            List<KeyValuePair<Vector2, Vector2>> result = new List<KeyValuePair<Vector2, Vector2>>();

            foreach (var shot in Shots)
            {
                if (shot.CurrentState == Shot.State.Flying)
                {
                    KeyValuePair<Vector2, Vector2> trace = shot.Trace.GetTraceForRadar();

                    // A trace with both ends at zero counts as empty and is skipped.
                    if (trace.Key != Vector2.Zero || trace.Value != Vector2.Zero)
                    {
                        result.Add(trace);
                    }
                }
            }
            return result;
        }
    }
}
