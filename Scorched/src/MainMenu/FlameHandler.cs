/*
 * Animates the main menu fire as two layers of points, 45 front and 10 back, each with a position
 * and a remaining height. The constructor fixes nine spawn columns per layer below the image and
 * scatters the starting flames in rows up the image. Each Update moves every flame up, sways it
 * sideways and shrinks it, and a flame whose height reaches zero respawns below the image.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Scorched.MainMenu
{
    public class FlameHandler
    {
        public Vector2[] FrontFlamePos;
        public float[] FrontFlameHeights;
        public Vector2[] BackFlamePos;
        public float[] BackFlameHeights;
        /// <summary>
        /// The Y of every base is imgHeight + flameMaxSize, 125 units below the bottom edge, so
        /// respawned flames start out of view; the X offsets are fixed and not scaled by imgWidth.
        /// </summary>
        private Vector2[] FrontFlameBasePos;
        private Vector2[] BackFlameBasePos;
        /// <summary>
        /// These counts are divided by the nine bases: 45 front flames make five rows, and 10 back
        /// flames make one row plus one.
        /// </summary>
        private int frontFlames = 45;
        private int backFlames = 10;
        private Random random;
        private int imgWidth;
        private int imgHeight;
        private float flameMaxSize = 125;
        /// <summary>
        /// These rates are per second and are multiplied by elapsed seconds in Update; at 60 frames
        /// per second a flame rises 2.5 units and shrinks 0.75 per frame, before the height factor.
        /// </summary>
        private float flameYSpeed = 150f;
        private float flameXSpeed = 70f;
        private float flameShrinkSpeed = 45;

        public FlameHandler(int imgWidth, int imgHeight)
        {
            this.random = new Random();
            // This must run first, because LoadFlames reads the bases and imgHeight.
            LoadFlameBases(imgWidth, imgHeight);
            LoadFlames();
        }

        private void LoadFlameBases(int imgWidth, int imgHeight)
        {
            this.imgWidth = imgWidth;
            this.imgHeight = imgHeight;

            #region Base-flame positions
            this.FrontFlameBasePos = new Vector2[9];
            this.BackFlameBasePos = new Vector2[9];
            FrontFlameBasePos[0] = new Vector2(21, imgHeight + flameMaxSize);
            FrontFlameBasePos[1] = new Vector2(70, imgHeight + flameMaxSize);
            FrontFlameBasePos[2] = new Vector2(150, imgHeight + flameMaxSize);
            FrontFlameBasePos[3] = new Vector2(212, imgHeight + flameMaxSize);
            FrontFlameBasePos[4] = new Vector2(275, imgHeight + flameMaxSize);
            FrontFlameBasePos[5] = new Vector2(345, imgHeight + flameMaxSize);
            FrontFlameBasePos[6] = new Vector2(390, imgHeight + flameMaxSize);
            FrontFlameBasePos[7] = new Vector2(450, imgHeight + flameMaxSize);
            FrontFlameBasePos[8] = new Vector2(525, imgHeight + flameMaxSize);

            BackFlameBasePos[0] = new Vector2(34, imgHeight + flameMaxSize);
            BackFlameBasePos[1] = new Vector2(88, imgHeight + flameMaxSize);
            BackFlameBasePos[2] = new Vector2(167, imgHeight + flameMaxSize);
            BackFlameBasePos[3] = new Vector2(305, imgHeight + flameMaxSize);
            BackFlameBasePos[4] = new Vector2(230, imgHeight + flameMaxSize);
            BackFlameBasePos[5] = new Vector2(272, imgHeight + flameMaxSize);
            BackFlameBasePos[6] = new Vector2(380, imgHeight + flameMaxSize);
            BackFlameBasePos[7] = new Vector2(465, imgHeight + flameMaxSize);
            BackFlameBasePos[8] = new Vector2(542, imgHeight + flameMaxSize);
            #endregion
        }

        private void LoadFlames()
        {
            // Init flame positions
            this.FrontFlamePos = new Vector2[frontFlames];
            this.FrontFlameHeights = new float[frontFlames];
            this.BackFlamePos = new Vector2[backFlames];
            this.BackFlameHeights = new float[backFlames];
            for (int i = 0; i < frontFlames; i++)
            {
                // Flame i uses column i % 9 and row i / 9, with rows imgHeight / 5 apart and a
                // jitter of -30 to 29; with imgHeight 500, flame 0 starts near Y 100 and flame 44
                // near 500. Height is Y / imgHeight * 125 / 1.5, so lower flames start taller:
                // about 83 at the bottom and 17 in the top row.
                int numBasePos = i % FrontFlameBasePos.Length;
                int numYStartLevel = i / FrontFlameBasePos.Length;
                float posX = FrontFlameBasePos[numBasePos].X;
                float posY = (numYStartLevel + 1) * (imgHeight / ((float)FrontFlamePos.Length / (float)FrontFlameBasePos.Length)) + random.Next(-30, 30);
                float height = posY / imgHeight * flameMaxSize / 1.5f;
                FrontFlamePos[i] = new Vector2(posX, posY);
                FrontFlameHeights[i] = height;
            }
            for (int i = 0; i < backFlames; i++)
            {
                int numBasePos = i % BackFlameBasePos.Length;
                int numYStartLevel = i / BackFlameBasePos.Length;
                float posX = BackFlameBasePos[numBasePos].X;
                // Here the divisor is 10 / 9, so flames 0 to 8 start near 0.9 * imgHeight, while
                // flame 9 starts at 1.8 * imgHeight, below the image, with a height near 150.
                float posY = (numYStartLevel + 1) * (imgHeight / ((float)BackFlamePos.Length / (float)BackFlameBasePos.Length)) + random.Next(-30, 30);
                float height = posY / imgHeight * flameMaxSize / 1.5f;
                BackFlamePos[i] = new Vector2(posX, posY);
                BackFlameHeights[i] = height;
            }
        }

        public void Update(GameTime gameTime)
        {
            float dy = (float)gameTime.ElapsedGameTime.TotalSeconds * flameYSpeed;
            float dx = (float)gameTime.ElapsedGameTime.TotalSeconds * flameXSpeed;
            float shrinkness = (float)gameTime.ElapsedGameTime.TotalSeconds * flameShrinkSpeed;

            for (int i = 0; i < frontFlames; i++)
            {
                // Move flames
                float heightPos = 1.0f - FrontFlamePos[i].Y / imgHeight; // 0 for bottom, 1 for top
                // Rise speed scales from 1x at the bottom edge to 1.5x at the top.
                FrontFlamePos[i].Y -= dy * (1 + heightPos / 2);
                // Drift is rightward in the lower half of the image and leftward in the upper
                // half.
                FrontFlamePos[i].X += (float)Math.Sin(heightPos * 2 * Math.PI) * dx; // change in x position
                FrontFlameHeights[i] -= shrinkness;
                if (FrontFlameHeights[i] <= 0)
                {
                    // This resets X too; the new height of 115 to 134 lasts about 2.6 to 3
                    // seconds.
                    FrontFlamePos[i] = FrontFlameBasePos[i % FrontFlameBasePos.Length];
                    FrontFlameHeights[i] = flameMaxSize + random.Next(-10, 10);
                }
            }
            for (int i = 0; i < backFlames; i++)
            {
                // Move flames
                float heightPos = 1.0f - BackFlamePos[i].Y / imgHeight; // 0 for bottom, 1 for top
                BackFlamePos[i].Y -= dy * (1 + heightPos / 2);
                BackFlamePos[i].X += (float)Math.Sin(heightPos * 2 * Math.PI) * dx; // change in x position
                BackFlameHeights[i] -= shrinkness;
                if (BackFlameHeights[i] <= 0)
                {
                    // Only Y resets, so back flames keep their sideways drift.
                    BackFlamePos[i].Y = imgHeight + flameMaxSize;
                    BackFlameHeights[i] = flameMaxSize + random.Next(-10, 10);
                }
            }
        }
    }
}
