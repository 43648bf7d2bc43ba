/*
 * Raises a wall that deals no damage where the shot lands. Once exploding, the wall first grows as
 * a flat strip to full width, then rises to full height while partSolid ramps from 0 to 1. It then
 * writes a ridge into the terrain and sinks while fading out. UpdateExploding advances this
 * timeline and sets width, height and partSolid. AffectTerrain reads those values once growth is
 * over, and SetShaderParameters passes the same values, together with the constructors' rotation,
 * to the wall shader. Serialize and the string constructor carry the grown size and the sound
 * flags, so a restored shot resumes mid-animation.
 */
using System;
using System.Linq;
using System.Text;
using Scorched.Shots.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.World;
using Scorched.Cam;
using Scorched.Conf;
using Scorched.Audio;

namespace Scorched.Shots
{
    using static global::Scorched.Scorched;
    public class MorphWall : Shot
    {
        /// <summary>
        /// Yaw of the wall model in radians, taken from the horizontal direction of travel; it is
        /// never serialized, and both constructors recompute it from speed.
        /// </summary>
        float rotation;
        float width;
        float height;
        /// <summary>
        /// Share of the wall drawn as solid, from 0 to 1, ramped while the height passes from
        /// heightSolidifyMin to heightSolidifyMax.
        /// </summary>
        float partSolid;

        /// <summary>
        /// The timeline runs these two phases back to back: 2000 ms of widening, then 2000 ms of
        /// rising, giving 4000 ms of growth.
        /// </summary>
        TimeSpan growthTimeWidth = new TimeSpan(0, 0, 0, 0, 2000);
        TimeSpan growthTimeHeight = new TimeSpan(0, 0, 0, 0, 2000);
        /// <summary>
        /// Fixed depth of the wall; it is also the floor for width and height during growth and the
        /// half-width of the strip AffectTerrain raises.
        /// </summary>
        float thickness = 2;
        float maxWidth = 20;
        float maxHeight = 12;
        /// <summary>
        /// Heights at which partSolid starts rising and at which it reaches 1.
        /// </summary>
        float heightSolidifyMin = 5;
        float heightSolidifyMax = 8;

        SoundEffect wallSoundEffect;
        /// <summary>
        /// Each flag lets its sound play once; both are serialized so a restored shot does not
        /// replay a sound already heard.
        /// </summary>
        bool hasPlayedRaisedWallSfx = false;
        bool hasPlayedFallWallSfx = false;


        public MorphWall(int shooter, Vector3 position, Vector3 speed)
            : base(shooter, position, speed)
        {
            ExplosionModel = ContentManager.Load<Model>(@"Models\cube");
            ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\morph-wall");
            ExplosionEffect.Parameters["color"].SetValue(new Color(176, 176, 176).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\morph-wall");
            wallSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\liquid-solidify");

            // Only the horizontal heading counts, so the vertical part is dropped before
            // normalizing.
            Vector3 n = speed;
            n.Y = 0;
            // A shot with no horizontal speed keeps a zero vector here and a quarter turn, as for
            // a shot along X.
            if (n != Vector3.Zero) n.Normalize();

            // Acos only returns 0 to pi, so the reference axis switches with the sign of X.
            // Example: n = (0,0,-1) gives 0, and n = (1,0,0) gives pi/2.
            if (speed.X <= 0)
            {
                rotation = (float)Math.Acos(Vector3.Dot(Vector3.Forward, n));
            }
            else
            {
                rotation = (float)Math.Acos(Vector3.Dot(Vector3.Backward, n));
            }
        }

        public MorphWall(string serialized)
            : base(serialized)
        {
            ExplosionModel = ContentManager.Load<Model>(@"Models\cube");
            ExplosionEffect = ContentManager.Load<Effect>(@"Shaders\Explosions\morph-wall");
            ExplosionEffect.Parameters["color"].SetValue(new Color(176, 176, 176).ToVector4());
            ExplosionSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\morph-wall");
            wallSoundEffect = ContentManager.Load<SoundEffect>(@"SoundEffects\liquid-solidify");

            // Reads the speed field rather than a parameter; the derivation is the same as in the
            // other constructor.
            Vector3 n = speed;
            n.Y = 0;
            if (n != Vector3.Zero) n.Normalize();

            if (speed.X <= 0)
            {
                rotation = (float)Math.Acos(Vector3.Dot(Vector3.Forward, n));
            }
            else
            {
                rotation = (float)Math.Acos(Vector3.Dot(Vector3.Backward, n));
            }

            // The string is a run of Name:value; entries; any name not matched below is passed
            // over.
            string[] values = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string value in values)
            {
                string ident = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string val = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                if (ident == "Width") width = float.Parse(val);
                else if (ident == "Height") height = float.Parse(val);
                else if (ident == "PartSolid") partSolid = float.Parse(val);
                else if (ident == "HasPlayedRaisedWallSfx") hasPlayedRaisedWallSfx = bool.Parse(val);
                else if (ident == "HasPlayedFallWallSfx") hasPlayedFallWallSfx = bool.Parse(val);
            }

        }

        public override string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            // Base properties come first; the entries below follow in the Name:value; form that
            // the string constructor matches by name, so their order is free.
            sb.Append(SerializeBaseProperties());
            sb.Append(string.Format("{0}:{1};", "Width", width));
            sb.Append(string.Format("{0}:{1};", "Height", height));
            sb.Append(string.Format("{0}:{1};", "PartSolid", partSolid));
            sb.Append(string.Format("{0}:{1};", "HasPlayedRaisedWallSfx", hasPlayedRaisedWallSfx));
            sb.Append(string.Format("{0}:{1};", "HasPlayedFallWallSfx", hasPlayedFallWallSfx));


            return sb.ToString();
        }


        // Explosion specific....
        protected override TimeSpan ExplodeGrowthTime
        {
            // Growth totals 4000 ms; past it, UpdateExploding switches to the terrain and sinking
            // phase.
            get { return growthTimeWidth + growthTimeHeight; }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 800); }
        }


        protected override float ExplosionInitialRadius
        {
            get { return 2f; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 10f; }
        }


        protected override Color ExplosionColor1
        {
            get { return new Color(240, 0, 240, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(96, 0, 64, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(240, 155, 240, 250); }
        }

        public override int ExplosionLightIntensity
        {
            get { return 0; }
        }

        public override float DirtRemovalFactor
        {
            get { return -1; }
        }

        public override string ToString()
        {
            return "Morph Wall";
        }

        public override int Damage
        {
            get { return 0; }
        }


        protected override bool UpdateExploding(TimeSpan timeElapsed)
        {
            CurrentExplosionTime = CurrentExplosionTime.Add(timeElapsed);

            // AnimOffset advances by AnimSpeed per update rather than by elapsed time, and wraps
            // to stay at or below 1 for the shader.
            AnimOffset += AnimSpeed;
            if (AnimOffset > 1f)
            {
                AnimOffset -= 1;
            }

            // Width phase. Example: at 500 ms the width is 20 * 500 / 2000 = 5; at 50 ms it would
            // be 0.5 and is raised to thickness.
            if (CurrentExplosionTime <= growthTimeWidth)
            {
                width = maxWidth * CurrentExplosionTime.Ticks / growthTimeWidth.Ticks;

                height = thickness;
                if (width < thickness)
                {
                    width = thickness;
                }
            }
            else if (CurrentExplosionTime <= growthTimeWidth.Add(growthTimeHeight))
            {
                width = maxWidth;
                // Height phase. Example: at 3000 ms the height is 12 * 1000 / 2000 = 6, which lies
                // in the 5 to 8 band, so partSolid = (6 - 5) / 3 ≈ 0.33.
                height = maxHeight * (CurrentExplosionTime.Ticks - growthTimeWidth.Ticks) / growthTimeHeight.Ticks;

                if (height < heightSolidifyMin)
                {
                    partSolid = 0;
                }
                else if (height < heightSolidifyMax)
                {
                    // The rising sound plays on the first update whose height falls within that
                    // band.
                    if (!hasPlayedRaisedWallSfx)
                    {
                        AudioPlayer.PlaySound(wallSoundEffect, Position);
                        hasPlayedRaisedWallSfx = true;
                    }
                    partSolid = (height - heightSolidifyMin) / (heightSolidifyMax - heightSolidifyMin);
                }
                else
                {
                    partSolid = 1;
                }
                // The clamp comes after partSolid is set, so partSolid is still computed from the
                // unclamped height.
                if (height < thickness)
                {
                    height = thickness;
                }
            }
            else
            {
                // Final phase, reached after 4000 ms; the second sound plays on the first update
                // here.
                if (!hasPlayedFallWallSfx)
                {
                    AudioPlayer.PlaySound(wallSoundEffect, Position);
                    hasPlayedFallWallSfx = true;
                }

                width = maxWidth;
                height = maxHeight;

                // The terrain ridge is written once, on the first update of this phase. Later
                // updates take the else branch and lower Position.Y by DirtFallSpeedPerSec times
                // the step; SetShaderParameters turns this into a sinking model.
                if (!TerrainAffected && CurrentExplosionTime > ExplodeGrowthTime)
                {
                    TerrainAffected = true;
                    AffectTerrain();
                }
                else if (CurrentExplosionTime > ExplodeGrowthTime.Add(ExplodeClimaxTime))
                {
                    Position.Y -= (float)(Configuration.DirtFallSpeedPerSec * timeElapsed.TotalSeconds);
                }

                // Returning true past ExplodeTotalTime reports the explosion finished; every
                // earlier update returns false.
                if (CurrentExplosionTime > ExplodeTotalTime)
                {
                    return true;
                }

            }

            return false;
        }

        protected override void AffectTerrain()
        {
            // Turning the horizontal speed a quarter turn in the XZ plane gives the wall's run,
            // across the shot's path; a shot with no horizontal speed uses the Z axis.
            Vector3 stripDir = new Vector3(-1 * speed.Z, 0f, speed.X);

            if (stripDir == Vector3.Zero) stripDir = Vector3.UnitZ;
            stripDir.Normalize();
            // The endpoints lie width units to either side of the impact, so at full size the
            // ridge spans 2 * 20 = 40 units.
            Vector3 left = Position + (stripDir * width);
            Vector3 right = Position - (stripDir * width);

            left.Y = 0;
            right.Y = 0;

            Vector3 wall = right - left;

            wall.Normalize();

            // The scan area is the endpoints' bounding box, grown by thickness on every side and
            // cast to integer grid cells.
            Rectangle affectedRect = new Rectangle((int)((left.X < right.X ? left.X : right.X) - thickness), (int)((left.Z < right.Z ? left.Z : right.Z) - thickness), (int)(MathHelper.Distance(left.X, right.X) + (thickness * 2)), (int)(MathHelper.Distance(left.Z, right.Z) + (thickness * 2)));

            for (int z = 0; z <= affectedRect.Height; z++)
            {
                for (int x = 0; x <= affectedRect.Width; x++)
                {
                    Vector3 tmp = new Vector3(affectedRect.Left + x, 0, affectedRect.Top + z);

                    // Projecting onto the wall direction and measuring from that point gives each
                    // grid point's perpendicular distance to the line through the endpoints;
                    // points within thickness are raised.
                    Vector3 proj = Vector3.Dot(wall, tmp - left) * wall;


                    float distance = (Vector3.Distance(tmp, left + proj));

                    if (distance <= thickness)
                    {
                        // The target is ground plus twice the wall height, capped near the wall's
                        // base. Example: with ground 10, height 12 and Position.Y 5, val starts at
                        // 34; since 5 + 12 < 34, it becomes 5 + 24 = 29.
                        float val = Terrain.GetHeight(affectedRect.Top + z, affectedRect.Left + x) + (height * 2);

                        if (Position.Y + height < val)
                        {
                            val = Position.Y + (height * 2);
                        }
                        // The Z index is passed negated here but unnegated to GetHeight; raised
                        // cells get the lava colour.
                        Terrain.UpdateDirtVertx(-1 * (affectedRect.Top + z), affectedRect.Left + x, val, Terrain.ColorLava);
                    }
                }
            }

            // After the height edits, the normals for the scanned rectangle, the shadow map and
            // the cross section around the impact are refreshed.
            Terrain.UpdateNormals(affectedRect.Top, affectedRect.Bottom, affectedRect.Left, affectedRect.Right);
            ShadowMap.UpdateShadowMap();
            CrossSection.UpdateCrossSection(Position, ExplosionMaximumRadius);
        }

        protected override void SetShaderParameters()
        {
            float alpha;

            // The wall is opaque until growth and climax end; alpha then falls linearly over the
            // 800 ms shrink. Example: 400 ms in gives 1 - 0.5 = 0.5.
            if (CurrentExplosionTime < ExplodeGrowthTime.Add(ExplodeClimaxTime))
            {
                alpha = 1;
            }
            else
            {
                long tmpTimeElapsed = CurrentExplosionTime.Ticks - ExplodeGrowthTime.Ticks - ExplodeClimaxTime.Ticks;
                float factor = (float)tmpTimeElapsed / (float)ExplodeShrinkTime.Ticks;
                ExplosionRadius = ExplosionMaximumRadius;
                alpha = 1 - factor;
            }

            ExplosionEffect.Parameters["height"].SetValue(height);
            ExplosionEffect.Parameters["width"].SetValue(width);
            ExplosionEffect.Parameters["thickness"].SetValue(thickness);

            // The cube is scaled to width, height and thickness, yawed by rotation and lifted by
            // height above Position, so the model follows Position.Y as the wall sinks.
            Matrix world = Matrix.CreateScale(width, height, thickness) * Matrix.CreateFromYawPitchRoll(rotation, 0, 0) * Matrix.CreateTranslation(Position.X, Position.Y + height, Position.Z);

            ExplosionEffect.Parameters["world"].SetValue(world);
            ExplosionEffect.Parameters["view"].SetValue(Camera.ViewMatrix);
            ExplosionEffect.Parameters["proj"].SetValue(Camera.ProjectionMatrix);
            ExplosionEffect.Parameters["alpha"].SetValue(alpha);
            ExplosionEffect.Parameters["lightness"].SetValue(Weather.Lightness);
            ExplosionEffect.Parameters["maxHeight"].SetValue(maxHeight);
            ExplosionEffect.Parameters["animOffset"].SetValue(AnimOffset);
            ExplosionEffect.Parameters["partSolid"].SetValue(partSolid);
        }

    }
}
