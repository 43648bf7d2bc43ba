/*
 * Works out aiming for computer-controlled tanks: a turret rotation toward a target tank, and an
 * angle and power for the next shot. The three TakeAim overloads use no memory, one remembered
 * shot or two remembered shots, and the one-memory overload falls back to the no-memory one when
 * its power drops below 1. Each result is capped at 99 power and then passed through Stupidify,
 * which replaces the power with a random value from a band set by stupidity and memory freshness.
 * Every overload reads the target tank from TankList.Tanks by index.
 */
using System;
using Microsoft.Xna.Framework;
using Scorched.Conf;

namespace Scorched.Actors.Ai
{
    public static class AimUtil
    {
        /// <summary>
        /// Degrees added to the terrain steepness to form the launch angle in every TakeAim
        /// overload.
        /// </summary>
        public static float angleMargin = 15f;

        /// <summary>
        /// Negates the arctangent of X over Z in degrees, then shifts it by quadrant: X 10, Z 10
        /// gives -45 + 360 = 315; X -10, Z 10 gives 45 unchanged; X 10, Z -10 gives 45 + 180 = 225.
        /// </summary>
        public static float GetRotation(Tank tank, int target)
        {
            var targetTank = TankList.Tanks[target];

            var xDif = targetTank.Position.X - tank.Position.X;
            var zDif = targetTank.Position.Z - tank.Position.Z;

            var rot = -1f * MathHelper.ToDegrees((float) Math.Atan(xDif/zDif));

            if (xDif > 0 && zDif > 0)
            {
                rot += 360;
            }
            else if (zDif < 0)
            {
                rot += 180;
            }

            return rot;
        }

        public static AimInfo TakeAim(int target, TerrainInfo terrainInfo, float amountStupid, Random random)
        {
            float angle = terrainInfo.Steepness + angleMargin;
            var power = (int)(terrainInfo.Distance * 0.2f);

            // Example: steepness 60 gives angle 75 and factor 1 + 30/100 = 1.3, so a distance of
            // 200 gives base power 40 and final power 52; at 45 degrees the factor is 1.
            var angleDifFactor = 1f + Math.Abs(angle - 45f) / 100f;

            power = (int)(power * angleDifFactor);

            if (power > 99)
            {
                power = 99;
            }

            // Certainty 0.1 is the lowest this class sets, and the freshness of 1 passed below
            // adds no extra stupidity.
            var newAimInfo = new AimInfo
                                 {
                                     Angle = angle,
                                     Power = power,
                                     Certainty = 0.1f
                                 };

            return Stupidify(newAimInfo, amountStupid, 1f, random);
        }

        public static AimInfo TakeAim(int target, TerrainInfo terrainInfo, MemoryItem lastItem, float amountStupid, Random random)
        {
            // The tangent of zero is zero, so this is -0.8 times the height difference.
            var hitboxOffset = -0.8f * ((float)(1 - Math.Tan(MathHelper.ToRadians(Math.Abs(0))))) * terrainInfo.HeightDifference;

            var shieldOffset = 0f;
            var activeShield = TankList.Tanks[target].Inventory.ActiveShield == null ? "" : TankList.Tanks[target].Inventory.ActiveShield.ToString();
            // Shields are matched by their ToString text, and for these the target distance is
            // shortened by the shield model scale.
            if (activeShield.StartsWith("Magnetic") || activeShield.StartsWith("Reflect") || activeShield == "X-tinguisher" || activeShield == "Detonator" || activeShield == "Feedback" || activeShield == "Displacer")
            {
                shieldOffset = Configuration.ShieldModelScale * -1;
            }

            var distanceOff = lastItem.DistanceOff;

            var targetDistance = terrainInfo.Distance + hitboxOffset + shieldOffset;
            var guessDistance = targetDistance + distanceOff;
            // Example: distance 100 with both offsets zero and a last miss of +20 gives guess 120
            // and factor 1.2, so a last power of 60 at an unchanged angle becomes 60 / 1.2 = 50.
            var distanceFactor = guessDistance / targetDistance;

            var nowAngle = terrainInfo.Steepness + angleMargin;            
            var lastAngle = lastItem.Angle;

            // Positive when the last angle was further from 45 degrees than the current one, which
            // lowers power by that many hundredths.
            var angleDif = Math.Abs(lastAngle - 45f) - Math.Abs(nowAngle - 45f);
            var angleDifFactor = 1f - angleDif / 100f;

            var certainty = 0.3f;
            // A miss of 20 gives certainty 0.6, and misses of 50 or more keep 0.3.
            if (Math.Abs(distanceOff) < 50)
            {
                certainty = 1 - Math.Abs(distanceOff) / 50;
            }

            // The remembered angle is kept; nowAngle only scales the power.
            var newAimInfo = new AimInfo
                {
                    Power = (int)(lastItem.Power * angleDifFactor / distanceFactor),
                    Angle = lastItem.Angle,
                    Certainty = certainty
                };

            if (newAimInfo.Power > 99)
            {
                newAimInfo.Power = 99;
            }
            else if (newAimInfo.Power < 1)
            {
                // A power under 1 is not clamped; the memoryless estimate is used instead.
                return TakeAim(target, terrainInfo, amountStupid, random);
            }

            return Stupidify(newAimInfo, amountStupid, lastItem.Freshness, random);
        }

        /// <summary>
        /// Treats the two remembered shots as points on a line of miss against power: distDif is
        /// how far the miss moved per unit of power, and the new power is the last power minus the
        /// last miss divided by that rate.
        /// </summary>
        public static AimInfo TakeAim(int target, TerrainInfo terrainInfo, MemoryItem lastItem, MemoryItem secondLastItem, float amountStupid, Random random)
        {
            var distanceOff = lastItem.DistanceOff - secondLastItem.DistanceOff;
            var power = lastItem.Power - secondLastItem.Power;

            var extraAngleNeeded = 0f;
            // A correction applies when the needed angle exceeds the last angle or the last miss
            // was over 40; in the second case it can be negative and lowers the angle.
            if (terrainInfo.Steepness + angleMargin > lastItem.Angle || lastItem.DistanceOff > 40f)
            {
                extraAngleNeeded = terrainInfo.Steepness + angleMargin - lastItem.Angle;
            }

            // When both shots used the same power the rate can't be measured, so the whole
            // distance plus the last miss over the last power stands in for it.
            if (Math.Abs(power) < 1)
            {
                distanceOff = terrainInfo.Distance + lastItem.DistanceOff;
                power = lastItem.Power;
            }

            var hitboxOffset = -0.8f * ((float)(1 - Math.Tan(MathHelper.ToRadians(Math.Abs(0))))) * terrainInfo.HeightDifference;

            var shieldOffset = 0f;
            var activeShield = TankList.Tanks[target].Inventory.ActiveShield == null ? "" : TankList.Tanks[target].Inventory.ActiveShield.ToString();
            if (activeShield.StartsWith("Magnetic") || activeShield.StartsWith("Reflect") || activeShield == "X-tinguisher" || activeShield == "Detonator" || activeShield == "Feedback" || activeShield == "Displacer")
            {
                shieldOffset = Configuration.ShieldModelScale * -1;
            }

            float changeInPower;

            var distDif = distanceOff / power;

            var angleDifFactor = 1f;
            // The angle change scales power only when it is over 10 degrees, by 1 plus the change
            // in distance from 45 over 100.
            if (Math.Abs(extraAngleNeeded) > 10f)
            {
                var aimAngle = lastItem.Angle;
                var targetAngle = lastItem.Angle + extraAngleNeeded;

                var aimAngleDif = Math.Abs(aimAngle - 45f);
                var targetAngleDif = Math.Abs(targetAngle - 45f);

                var angleDif = targetAngleDif - aimAngleDif; // The difference between the angle need and the last used angle

                angleDifFactor = 1f + angleDif / 100f;
            }

            float aimAtAngle;

            var certainty = 0.3f;
            // A near hit (miss under 5) with no angle rise repeats the last shot exactly.
            if (Math.Abs(lastItem.DistanceOff) < 5 && extraAngleNeeded < 1)
            {
                changeInPower = lastItem.Power;
                aimAtAngle = lastItem.Angle;
            }
            else
            {
                // This holds the new power itself, not a change. Example: power 50 missed by +20
                // and power 40 by -10, so distDif is 30 / 10 = 3, and with zero offsets the result
                // is 50 - 20 / 3 ≈ 43.3, truncated to 43 below.
                changeInPower = (lastItem.Power - (lastItem.DistanceOff + hitboxOffset + shieldOffset) / distDif) * angleDifFactor;
                aimAtAngle = lastItem.Angle + extraAngleNeeded;
            }

            if (changeInPower > 99.0)
            {
                changeInPower = 99f;
            }
            else if (changeInPower < 1)
            {
                changeInPower = 1;
            }

            if (Math.Abs(lastItem.DistanceOff) < 50)
            {
                certainty = 1 - Math.Abs(lastItem.DistanceOff) / 50;
            }
            // Unlike the one-memory overload, certainty here never drops below 0.3.
            if (certainty < 0.3f) certainty = 0.3f;

            var newAimInfo = new AimInfo
            {
                Power = (int)changeInPower,
                Angle = aimAtAngle,
                Certainty = certainty
            };
             
            // Freshness is the mean of both memories.
            return Stupidify(newAimInfo, amountStupid, (lastItem.Freshness+secondLastItem.Freshness)/2, random);
        }

        /// <summary>
        /// Sets Power on bestGuess to a random integer in a band around it and returns it; angle
        /// and certainty are left as given.
        /// </summary>
        public static AimInfo Stupidify(AimInfo bestGuess, float amountStupid, float memoryFreshness, Random random)
        {
            var stupidMargin = 0.75f;

            // Memory below 0.75 freshness adds its shortfall, so freshness 0.5 adds 0.25 before
            // the cap at 1.
            if (memoryFreshness < 0.75)
            {
                amountStupid += (0.75f - memoryFreshness);
            }

            if (amountStupid > 1f)
            {
                amountStupid = 1f;
            }

            // Example: power 40 and stupidity 0.5 give a spread of 40 × 0.5 × 0.75 = 15, so min is
            // 25 and max is 55.
            var max = (int)(bestGuess.Power + (bestGuess.Power * amountStupid * stupidMargin));
            var min = (int)(bestGuess.Power - (bestGuess.Power * amountStupid * stupidMargin));

            if (max > 99)
            {
                max = 99;
            }

            if (min < 0)
            {
                min = 0;
            }

            // Random.Next excludes its upper bound, hence max + 1; when min equals max, as with
            // stupidity 0, power is left unchanged.
            if (max != min)
            {
                bestGuess.Power = random.Next(min, max + 1);
            }

            return bestGuess;
        }
    }
}
