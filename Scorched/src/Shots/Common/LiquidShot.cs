/*
 * Models a shot whose liquid, after impact, flows across terrain grid points and pools upward
 * until its amount is used up, then sets. Impact seeds a single grid point and refills AmountLeft.
 * Each later Update scans a snapshot of the covered points and finds the lowest ones. For each
 * point it calls SpreadLiquid, which fades in the colour and adds downhill neighbours at a cost,
 * dealing spread damage as it goes. When nothing changed, RaiseLiquid lifts the lowest points.
 * Once AmountLeft reaches zero, Solidify paints the result and, on the host, pays the accumulated
 * reward to the shooter. The whole state round-trips through a "name:value;" string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Scorched.Audio;
using Scorched.Conf;
using Scorched.Network;
using ScorchedNetworkMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Scorched.World;
using Scorched.Actors;
using Scorched.Hud;
using Scorched.Cam;

namespace Scorched.Shots.Common
{
    using static global::Scorched.Scorched;
    public abstract class LiquidShot : Shot
    {
        #region Members

        /// <summary>
        /// Every grid point the liquid covers, in the order added. Update walks a snapshot array of
        /// this list, so SpreadLiquid can append to it during the loop.
        /// </summary>
        protected List<AffectedPoint> AffectedGround = new List<AffectedPoint>();
        /// <summary>
        /// Holds 1000*X+Z codes for the points in AffectedGround and is used for every membership
        /// test, because AffectedPoint does not override Equals. Any code that adds to or clears
        /// AffectedGround must do the same here.
        /// </summary>
        protected HashSet<int> AffectedGroundHashCodes = new HashSet<int>();
        /// <summary>
        /// Ids of tanks already hit by spreading. It is only added to in the shown code, so each
        /// tank takes spread damage at most once per shot.
        /// </summary>
        private List<int> spreadDamageDoneTo = new List<int>();
        /// <summary>
        /// Ids of tanks already hit by the current raise step. RaiseLiquid clears it before every
        /// raise, so a tank can be hit again on each raise.
        /// </summary>
        private List<int> raiseDamageDoneTo = new List<int>();

        protected SoundEffect SolidifySoundEffect;

        /// <summary>
        /// The remaining liquid budget. Impact sets it to Amount; each new spread point and each
        /// raise subtract from it, and a value of zero or less triggers Solidify.
        /// </summary>
        protected float AmountLeft;
        /// <summary>
        /// The number of points that changed in the previous Update; FadeIn uses it to speed up the
        /// fade once spreading slows.
        /// </summary>
        private int lastNoOfSpreads;
        /// <summary>
        /// The sum of rewards from damaging tanks other than the shooter. It is paid out only in
        /// Solidify.
        /// </summary>
        private float totalReward;

        public abstract Color LiquidMaterial { get; }
        public abstract Color SolidMaterial { get; }
        public abstract float Amount { get; }

        #endregion

        #region Constructors

        protected LiquidShot(int shooter, Vector3 position, Vector3 speed) :
            base(shooter, position, speed)
        {
            ExplosionSoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\liquid");
            SolidifySoundEffect = Scorched.ContentManager.Load<SoundEffect>("SoundEffects\\liquid-solidify");
        }

        /// <summary>
        /// Rebuilds state from a "name:value;" string. Names not listed in the switch, such as base
        /// properties, are ignored. This constructor loads no sound effects, so SolidifySoundEffect
        /// stays null here.
        /// </summary>
        public LiquidShot(string serialized)
            : base(serialized)
        {
            // RemoveEmptyEntries drops the empty piece left after the trailing ';'.
            string[] parameters = serialized.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string parameter in parameters)
            {
                // The text before the first ':' is the key and the text after it is the value.
                string name = parameter.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                string value = parameter.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1];

                switch (name)
                {
                    case "AmountLeft":
                        AmountLeft = float.Parse(value);
                        break;
                    case "LastNoOfSpreads":
                        lastNoOfSpreads = int.Parse(value);
                        break;
                    case "TotalReward":
                        totalReward = float.Parse(value);
                        break;
                    // Keys that repeat, like this one, accumulate one list entry per occurrence.
                    case "SpreadDamageDoneTo":
                        spreadDamageDoneTo.Add(int.Parse(value));
                        break;
                    case "RaiseDamageDoneTo":
                        raiseDamageDoneTo.Add(int.Parse(value));
                        break;
                    case "AffectedGroundHashCode":
                        AffectedGroundHashCodes.Add(int.Parse(value));
                        break;
                    // The value is "X Z OriginalY type", separated by spaces. For example, "12 -7
                    // 3.5 2" gives X=12, Z=-7, OriginalY=3.5 and OriginalColor=ColorLava. A type
                    // code not listed below leaves ColorNormal.
                    case "AffectedGround":
                        string[] tmp = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        Color originalColor = Terrain.ColorNormal;

                        switch (int.Parse(tmp[3]))
                        {
                            case 0:
                                originalColor = Terrain.ColorNormal;
                                break;
                            case 1:
                                originalColor = Terrain.ColorDirt;
                                break;
                            case 2:
                                originalColor = Terrain.ColorLava;
                                break;
                            case 3:
                                originalColor = Terrain.ColorPlastic;
                                break;
                            case 4:
                                originalColor = Terrain.ColorMoltenLava;
                                break;
                        }

                        AffectedGround.Add(new AffectedPoint()
                        {
                            X = int.Parse(tmp[0]),
                            Z = int.Parse(tmp[1]),
                            OriginalY = float.Parse(tmp[2]),
                            OriginalColor = originalColor
                        });
                        break;
                }
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Emits only the liquid fields. LiquidN prepends the base properties itself.
        /// </summary>
        public override string Serialize()
        {
            return SerializeLiquidBaseProperties();
        }

        protected string SerializeLiquidBaseProperties()
        {
            StringBuilder builder = new StringBuilder();

            // String.Format and the float.Parse calls in the constructor both use the current
            // culture, so a round trip works when both ends share a culture.
            builder.Append(String.Format("{0}:{1};", "AmountLeft", AmountLeft));
            builder.Append(String.Format("{0}:{1};", "LastNoOfSpreads", lastNoOfSpreads));
            builder.Append(String.Format("{0}:{1};", "TotalReward", totalReward));

            foreach (int doneTo in spreadDamageDoneTo)
            {
                builder.Append(String.Format("{0}:{1};", "SpreadDamageDoneTo", doneTo));
            }

            foreach (int doneTo in raiseDamageDoneTo)
            {
                builder.Append(String.Format("{0}:{1};", "RaiseDamageDoneTo", doneTo));
            }

            foreach (int hashCode in AffectedGroundHashCodes)
            {
                builder.Append(String.Format("{0}:{1};", "AffectedGroundHashCode", hashCode));
            }

            foreach (AffectedPoint affectedPoint in AffectedGround)
            {
                // This is the reverse of the constructor's type mapping. Any other colour,
                // including the default colour of the initial impact point, is written as 0 and
                // reads back as ColorNormal.
                int type = 0;
                if (affectedPoint.OriginalColor == Terrain.ColorNormal)
                    type = 0;
                else if (affectedPoint.OriginalColor == Terrain.ColorDirt)
                    type = 1;
                else if (affectedPoint.OriginalColor == Terrain.ColorLava)
                    type = 2;
                else if (affectedPoint.OriginalColor == Terrain.ColorPlastic)
                    type = 3;
                else if (affectedPoint.OriginalColor == Terrain.ColorMoltenLava)
                    type = 4;

                builder.Append(String.Format("{0}:{1} {2} {3} {4};", "AffectedGround", affectedPoint.X, affectedPoint.Z,
                    affectedPoint.OriginalY, type));
            }

            return builder.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The zero growth and shrink times, a 1 ms climax and zero radii leave the base explosion
        /// with no size; the liquid's behaviour runs in Update instead.
        /// </summary>
        protected override TimeSpan ExplodeGrowthTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override TimeSpan ExplodeClimaxTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 1); }
        }

        protected override TimeSpan ExplodeShrinkTime
        {
            get { return new TimeSpan(0, 0, 0, 0, 0); }
        }

        protected override float ExplosionInitialRadius
        {
            get { return 0; }
        }

        protected override float ExplosionMaximumRadius
        {
            get { return 0; }
        }

        protected override Color ExplosionColor1
        {
            get { return new Color(0, 0, 0, 250); }
        }

        protected override Color ExplosionColor2
        {
            get { return new Color(0, 0, 0, 250); }
        }

        public override Color ExplosionLightColor
        {
            get { return new Color(0, 0, 0, 250); }
        }

        public override int ExplosionLightIntensity
        {
            // The intensity is always 0, whatever the fade factor.
            get { return (int)(0 * ExplosionLightFadeFactor); }
        }

        public override float DirtRemovalFactor
        {
            get { return 0; }
        }

        #endregion

        #region Drawing

        #endregion

        #region Update

        public override String ToString()
        {
            return "LiquidShot";
        }

        /// <summary>
        /// Resets the covered points, switches to Exploding and refills AmountLeft. The impact
        /// point is then rounded onto the grid, with Z negated.
        /// </summary>
        public override void Impact()
        {
            AffectedGround.Clear();
            AffectedGroundHashCodes.Clear();
            CurrentState = State.Exploding;
            AudioPlayer.PlaySound(ExplosionSoundEffect, Position);

            AmountLeft = Amount;
            // Grid Z is the negated world Z. Terrain lookups below turn it back with Z * -1, and
            // each Terrain method takes its arguments in its own order (GetHeight(z, x),
            // GetColor(x, z), UpdateDirtVertx(Z, X)).
            int zOffset = (int)(Position.Z * -1);
            int xOffset = (int)Position.X;

            // C# % keeps the sign of the dividend, so this rounds up only positive fractions. For
            // X=4.7, 4.7 % 1 is 0.7 and xOffset becomes 5; for Z=-3.6, the remainder is -0.6, so
            // zOffset stays 3.
            if (Position.Z % 1 > 0.5)
            {
                zOffset++;
            }

            if (Position.X % 1 > 0.5)
            {
                xOffset++;
            }

            // The initial point has no OriginalY or OriginalColor set, so they keep their
            // defaults.
            AffectedPoint initialPoint = new AffectedPoint() { X = xOffset, Z = zOffset };

            AffectedGround.Add(initialPoint);
            AffectedGroundHashCodes.Add(initialPoint.GetHashCode());
        }

        /// <summary>
        /// While the shot is flying, the base class handles it. After that, each call runs one
        /// spread-or-raise step and returns true only once the liquid solidifies.
        /// </summary>
        protected override bool Update(TimeSpan timeElapsed)
        {
            if (CurrentState == State.Flying)
                return base.Update(timeElapsed);

            if (Trace != null)
                Trace.Update(timeElapsed);

            List<AffectedPoint> lowestPoints = new List<AffectedPoint>();
            // 10000 is only a start value: the first point is always taken because lowestPoints is
            // empty at that moment.
            float lowestPointHeight = 10000;
            bool pointChanged = false;

            AffectedPoint[] pts = AffectedGround.ToArray();

            int noOfSpreads = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                float pointHeight = Terrain.GetHeight(pts[i].Z * -1, pts[i].X);

                // Points at the same height as the current lowest join the pool, so a flat pool
                // raises as one group.
                if (lowestPoints.Count == 0 || pointHeight == lowestPointHeight)
                {
                    lowestPoints.Add(pts[i]);
                    lowestPointHeight = pointHeight;
                }
                else if (pointHeight < lowestPointHeight)
                {
                    lowestPoints.Clear();
                    lowestPoints.Add(pts[i]);

                    // This re-reads the height of the new single lowest point, which equals
                    // pointHeight.
                    lowestPointHeight = Terrain.GetHeight(lowestPoints[0].Z * -1, lowestPoints[0].X);
                }

                // Spreading runs inside the same scan, so the liquid can solidify partway through
                // the points when the amount runs out.
                pointChanged = SpreadLiquid(pts[i], timeElapsed);

                if (pointChanged)
                    noOfSpreads++;

                if (AmountLeft <= 0)
                    return Solidify();
            }

            // Saved for the next frame's FadeIn call.
            lastNoOfSpreads = noOfSpreads;

            // Raising happens only when no point spread and no point is still below the spread
            // fade threshold, because such points report a change.
            if (noOfSpreads == 0)
            {
                // lowestPoints is empty only when AffectedGround was empty, for example after
                // deserialising with no points. Impact then reseeds the point and refills
                // AmountLeft.
                if (lowestPoints.Count == 0)
                {
                    Impact();
                    return false;
                }
                RaiseLiquid(lowestPoints);

                if (AmountLeft <= 0)
                    return Solidify();
            }
            Terrain.UpdateBuffers();
            return false;
        }

        /// <summary>
        /// Returns true when the point added new neighbours or has not yet faded past
        /// SpreadAtFadeIn. It also moves the point's colour one step toward the liquid material.
        /// </summary>
        private bool SpreadLiquid(AffectedPoint affectedPoint, TimeSpan timeElapsed)
        {
            bool pointChanged = false;
            Color color = Terrain.GetColor(affectedPoint.X, affectedPoint.Z * -1);

            float fadeInPercent = 0;
            
            // The fade ratio is the current channel divided by the target channel: alpha for
            // molten lava, blue for plastic. If the current blue is half of ColorPlastic.B,
            // fadeInPercent is 0.5. Other materials keep 0, so they never spread and always count
            // as changed.
            if(LiquidMaterial == Terrain.ColorMoltenLava)
                fadeInPercent = (float)color.A / (float)Terrain.ColorMoltenLava.A;
            else if(LiquidMaterial == Terrain.ColorPlastic)
                fadeInPercent = (float)color.B / (float)Terrain.ColorPlastic.B;

            if (fadeInPercent > Configuration.SpreadAtFadeIn)
            {
                List<AffectedPoint> slopes = GetSlopesTo(affectedPoint);

                foreach (AffectedPoint slope in slopes)
                {
                    // Neighbours already covered are skipped, which stops the liquid from paying
                    // twice for the same point.
                    if (!AffectedGroundHashCodes.Contains(slope.GetHashCode()))
                    {
                        AffectedGround.Add(slope);
                        AffectedGroundHashCodes.Add(slope.GetHashCode());

                        // The cost is halved when the source point was originally lava. It depends
                        // on the colour of the point spreading, not the neighbour it spreads into.
                        if (affectedPoint.OriginalColor == Terrain.ColorLava)
                        {
                            AmountLeft -= Configuration.SpreadCost / 2;
                        }
                        else
                        {
                            AmountLeft -= Configuration.SpreadCost;
                        }
                        
                        DoSpreadDamage(slope);
                        pointChanged = true;
                    }
                }
            }
            else
            {
                pointChanged = true;
            }

            // Fading continues on every pass until the ratio reaches 1.
            if (fadeInPercent < 1)
            {
                Color newColor = FadeIn(affectedPoint, timeElapsed, lastNoOfSpreads);

                Terrain.UpdateDirtVertx(affectedPoint.Z, affectedPoint.X, newColor);
            }

            return pointChanged;
        }

        /// <summary>
        /// Damages tanks whose XZ position lies within TankModelScale of a newly covered point,
        /// with one tenth of Damage. Every peer records the tank id, but only the host applies the
        /// damage and broadcasts it. The message carries a reward of 0, because the reward is
        /// collected and sent in Solidify.
        /// </summary>
        private void DoSpreadDamage(AffectedPoint newAffectedPoint)
        {
            foreach (Tank tank in TankList.Tanks)
            {
                if (!spreadDamageDoneTo.Contains(tank.Id))
                {
                    float distanceTo = Vector2.Distance(new Vector2(newAffectedPoint.X,newAffectedPoint.Z), new Vector2(tank.Position.X, tank.Position.Z));

                    if (distanceTo < Configuration.TankModelScale)
                    {
                        spreadDamageDoneTo.Add(tank.Id);
                        
                        if (GameInfo.IsHost)
                        {
                            float damage = Damage/10f;
                            float reward = tank.TakeDamage(damage, false);

                            if (tank.Id != Shooter)
                            {
                                totalReward += reward;
                            }

                            DamageDone damageDone = new DamageDone()
                            {
                                DoneTo = (short)tank.Id,
                                DoneBy = (short)Shooter,
                                Damage = damage,
                                AffectOnlyShield = false,
                                Reward = 0
                            };

                            NetworkHandler.SendMessage(damageDone);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lifts all the lowest points toward the lowest neighbour that is strictly higher than
        /// them. For example, with the pool at 5, neighbours at 5, 6.5 and 8, three points and
        /// RaiseCost 2, raiseHeight is 1.5 and the cost is 9. With only 6 left, raiseHeight becomes
        /// 6/(3*2)=1 and AmountLeft becomes 0.
        /// </summary>
        private void RaiseLiquid(List<AffectedPoint> lowestPoints)
        {
            float oldLowestPointHeight = Terrain.GetHeight(lowestPoints[0].Z * -1, lowestPoints[0].X);
            float lowestNeighborHeight = float.MaxValue;
            
            foreach (AffectedPoint point in lowestPoints)
            {
                List<AffectedPoint> neighbors = GetNeighbors(point);

                foreach (AffectedPoint neighbor in neighbors)
                {
                    float neighborPointHeight = Terrain.GetHeight(neighbor.Z * -1, neighbor.X);

                    if (neighborPointHeight > oldLowestPointHeight && neighborPointHeight < lowestNeighborHeight)
                    {
                        lowestNeighborHeight = neighborPointHeight;
                    }
                }
            }
            // If no neighbour is higher, lowestNeighborHeight stays float.MaxValue. The else
            // branch then caps the rise to whatever the remaining amount pays for.
            float raiseHeight = lowestNeighborHeight - oldLowestPointHeight;

            if (AmountLeft - raiseHeight * lowestPoints.Count * Configuration.RaiseCost >= 0)
            {
                AmountLeft -= raiseHeight * lowestPoints.Count * Configuration.RaiseCost;
            }
            else
            {
                raiseHeight = AmountLeft / (lowestPoints.Count * Configuration.RaiseCost);
                AmountLeft = 0;
            }

            // Clearing this list lets each raise step damage the same tank again.
            raiseDamageDoneTo.Clear();
            foreach (AffectedPoint point in lowestPoints)
            {
                DoRaiseDamage(point, oldLowestPointHeight, raiseHeight);
                // Sets both the new height and the liquid colour for each pooled point.
                Terrain.UpdateDirtVertx(point.Z, point.X, oldLowestPointHeight + raiseHeight, LiquidMaterial);
            }
            Terrain.UpdateBuffers();

            // The cross section is rebuilt only while that camera mode is on.
            if (Camera.CrossSectionMode)
            {
                CrossSection.UpdateCrossSection();
            }
        }

        /// <summary>
        /// Damage depends on how much of the rise falls within the lower half of the tank's model.
        /// For example, with TankModelScale 4, yOffset is 2. For a tank at Y 10 its top is 12; a
        /// pool at 11 rising by 3 passes 12, so visibleRaiseHeight is 12-11=1 and the damage is
        /// Damage*1/2.
        /// </summary>
        private void DoRaiseDamage(AffectedPoint lowestPoint, float lowestPointHeight, float raiseHeight)
        {
            foreach (Tank tank in TankList.Tanks)
            {
                if (!raiseDamageDoneTo.Contains(tank.Id))
                {
                    float distanceTo = Vector2.Distance(new Vector2(lowestPoint.X, lowestPoint.Z), new Vector2(tank.Position.X, tank.Position.Z));

                    if (distanceTo < Configuration.TankModelScale)
                    {
                        raiseDamageDoneTo.Add(tank.Id);

                        float yOffset = Configuration.TankModelScale / 2;

                        // A pool that already stands above the tank's top does no damage. The tank
                        // id is still recorded, so the tank is skipped for the rest of this raise
                        // step.
                        if (!(lowestPointHeight > tank.Position.Y + yOffset))
                        {
                            float visibleRaiseHeight;

                            if (lowestPointHeight + raiseHeight < tank.Position.Y + yOffset)
                            {
                                visibleRaiseHeight = raiseHeight;
                            }
                            else
                            {
                                visibleRaiseHeight = tank.Position.Y + yOffset - lowestPointHeight;
                            }
                            
                            // The cap means the damage never exceeds Damage for one raise step.
                            if (visibleRaiseHeight > yOffset)
                            {
                                visibleRaiseHeight = yOffset;
                            }

                            float damage = Damage * visibleRaiseHeight / yOffset;
                            
                            // Only the host applies the damage, credits the reward and broadcasts
                            // it.
                            if (GameInfo.IsHost)
                            {
                                float reward = tank.TakeDamage(damage, false);

                                if (tank.Id != Shooter)
                                {
                                    totalReward += reward;    
                                }

                                DamageDone damageDone = new DamageDone()
                                {
                                    DoneTo = (short)tank.Id,
                                    DoneBy = (short)Shooter,
                                    Damage = damage,
                                    AffectOnlyShield = false,
                                    Reward = 0
                                };

                                NetworkHandler.SendMessage(damageDone);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the point's colour moved one step toward the liquid material. The step is 255 *
        /// elapsed / FadeInTime; for a 16 ms frame and a 1 s FadeInTime that is about 4.08.
        /// </summary>
        private Color FadeIn(AffectedPoint affectedPoint, TimeSpan timeElapsed, int lastNoOfSpreads)
        {
            float AmountToAdd = 255 * ((float)timeElapsed.Ticks / (float)Configuration.FadeInTime.Ticks);
            
            // When few points spread last frame, the step is multiplied by
            // threshold/lastNoOfSpreads. For example, a threshold of 10 with 2 spreads makes it
            // five times larger.
            if (lastNoOfSpreads <= Configuration.AccelerateFadeInThreshold)
            {
                AmountToAdd *= (float)Configuration.AccelerateFadeInThreshold / (float)lastNoOfSpreads;
            }
            
            Color color = Terrain.GetColor(affectedPoint.X, affectedPoint.Z * -1);

            int red = color.R;
            int blue = color.B;
            int green = color.G;
            int alpha = color.A;
            
            if (LiquidMaterial == Terrain.ColorMoltenLava)
            {
                // Each (Byte) cast truncates the step, so 4.08 becomes 4. Molten lava darkens RGB
                // and raises alpha; plastic raises blue and lowers the other channels.
                red -= (Byte)AmountToAdd;
                blue -= (Byte)AmountToAdd;
                green -= (Byte)AmountToAdd;
                alpha += (Byte)AmountToAdd;
            }
            else if(LiquidMaterial == Terrain.ColorPlastic)
            {
                red -= (Byte)AmountToAdd;
                blue += (Byte)AmountToAdd;
                green -= (Byte)AmountToAdd;
                alpha -= (Byte)AmountToAdd;
            }

            //Clamp 
            if (red > 255)
            {
                red = 255;
            }
            else if (red < 0)
            {
                red = 0;
            }

            if (blue > 255)
            {
                blue = 255;
            }
            else if (blue < 0)
            {
                blue = 0;
            }

            if (green > 255)
            {
                green = 255;
            }
            else if (green < 0)
            {
                green = 0;
            }

            if (alpha > 255)
            {
                alpha = 255;
            }
            else if (alpha < 0)
            {
                alpha = 0;
            }

            return new Color((Int32)(Byte)red, (Int32)(Byte)green, (Int32)(Byte)blue, (Int32)(Byte)alpha);
        }

        /// <summary>
        /// Picks the neighbours a point flows into. The limit is the steepest drop among the 8
        /// neighbours times MultipleSpreadFactor. For example, a point at 10 with neighbours at 9
        /// and 8, and a factor of 0.5, gives a limit of -1, so both neighbours qualify. With no
        /// lower neighbour the limit is 0, so neighbours at the same height take the liquid.
        /// </summary>
        private List<AffectedPoint> GetSlopesTo(AffectedPoint affectedPoint)
        {
            List<AffectedPoint> absorbingNeighbors = new List<AffectedPoint>();
            List<AffectedPoint> neighbors = GetNeighbors(affectedPoint);

            float pointHeight = Terrain.GetHeight(affectedPoint.Z * -1, affectedPoint.X);

            float slodeLimit = 0;

            foreach (AffectedPoint absorbingNeighbor in neighbors)
            {
                if (Terrain.GetHeight(absorbingNeighbor.Z * -1, absorbingNeighbor.X) - pointHeight < slodeLimit)
                {
                    slodeLimit = Terrain.GetHeight(absorbingNeighbor.Z * -1, absorbingNeighbor.X) - pointHeight;
                }
            }

            slodeLimit *= Configuration.MultipleSpreadFactor;

            foreach (AffectedPoint neighbor in neighbors)
            {
                float neighborH = Terrain.GetHeight(neighbor.Z * -1, neighbor.X);

                if (neighborH - pointHeight <= slodeLimit)
                {
                    // The neighbour's height and colour are recorded before any liquid changes
                    // them, so LiquidN can later restore them.
                    neighbor.OriginalY = neighborH;
                    neighbor.OriginalColor = Terrain.GetColor(neighbor.X, neighbor.Z * -1);
                    absorbingNeighbors.Add(neighbor);
                }
            }

            return absorbingNeighbors;
        }

        /// <summary>
        /// Returns the 8 surrounding grid points, going round from +X. Each is a fresh object with
        /// a default OriginalY and OriginalColor.
        /// </summary>
        private List<AffectedPoint> GetNeighbors(AffectedPoint affectedPoint)
        {
            AffectedPoint n1 = new AffectedPoint()
            {
                X = affectedPoint.X + 1,
                Z = affectedPoint.Z
            };

            AffectedPoint n2 = new AffectedPoint()
            {
                X = affectedPoint.X + 1,
                Z = affectedPoint.Z + 1,
            };

            AffectedPoint n3 = new AffectedPoint()
            {
                X = affectedPoint.X,
                Z = affectedPoint.Z + 1,
            };

            AffectedPoint n4 = new AffectedPoint()
            {
                X = affectedPoint.X - 1,
                Z = affectedPoint.Z + 1,
            };

            AffectedPoint n5 = new AffectedPoint()
            {
                X = affectedPoint.X - 1,
                Z = affectedPoint.Z
            };

            AffectedPoint n6 = new AffectedPoint()
            {
                X = affectedPoint.X - 1,
                Z = affectedPoint.Z - 1,
            };

            AffectedPoint n7 = new AffectedPoint()
            {
                X = affectedPoint.X,
                Z = affectedPoint.Z - 1,
            };

            AffectedPoint n8 = new AffectedPoint()
            {
                X = affectedPoint.X + 1,
                Z = affectedPoint.Z - 1,
            };

            return new List<AffectedPoint>()
            {
                n1,
                n2,
                n3,
                n4,
                n5,
                n6,
                n7,
                n8
            };
        }

        /// <summary>
        /// Plays the solidify sound when one was loaded and paints every covered point in the solid
        /// material. On the host it then pays out the reward, and it returns true to end the shot's
        /// update.
        /// </summary>
        protected virtual bool Solidify()
        {
            if (SolidifySoundEffect != null)
            {
                AudioPlayer.PlaySound(SolidifySoundEffect, Position);
            }

            foreach (AffectedPoint affectedPoint in AffectedGround)
            {
                Terrain.UpdateDirtVertx(affectedPoint.Z, affectedPoint.X, SolidMaterial);
            }

            // Rounds half up, so 12.5 becomes 13.
            totalReward = (float)Math.Floor(totalReward + 0.5);

            if (totalReward > 0 && GameInfo.IsHost)
            {
                TankList.Tanks[Shooter].Money += (int) totalReward;
                Hud.Hud.AddCashAwardText(String.Format("${0} Cash Awarded to {1}",(int)totalReward,TankList.Tanks[Shooter].Name));  
                
                // A DoneTo of -1 marks this message as a reward-only payment to the shooter, with
                // no damage.
                DamageDone cashReward = new DamageDone()
                {
                    DoneTo = -1,
                    DoneBy = (short)Shooter,
                    Damage = 0f,
                    AffectOnlyShield = false,
                    Reward = totalReward
                };

                NetworkHandler.SendMessage(cashReward);
            }
            
            Terrain.UpdateBuffers();
            return true;
        }

        #endregion
        #region AffectedPoint

        /// <summary>
        /// A grid point with Z negated relative to the world, plus the terrain height and colour it
        /// had before the liquid reached it.
        /// </summary>
        protected class AffectedPoint
        {
            public int X;
            public int Z;
            public float OriginalY;
            public Color OriginalColor;

            public override int GetHashCode()
            {
                // For example, X=3 and Z=-7 give 2993.
                int hashCode = 1000 * X + Z;

                return hashCode;
            }
        }

        #endregion
    }

}
