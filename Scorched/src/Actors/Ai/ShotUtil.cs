/*
 * Picks a weapon name at random for a computer player, with the pool chosen by a certainty value
 * and the money left for offense. GetShot sorts the call into one of three weighted tables. Each
 * table draws one integer from the caller's Random and maps it to a name through a switch. A name
 * that owns several case labels is proportionally more likely. The higher tiers drop the plain
 * shots at the top of the low table and add names that are absent from it.
 */
using System;

namespace Scorched.Actors.Ai
{
    public static class ShotUtil
    {
        /// <summary>
        /// Both conditions of a tier must hold, and failing either one falls through to the next
        /// tier down. For example, certainty 0.7 with 3000 money misses the high tier on money and
        /// lands in medium, while certainty 0.7 with 1500 lands in low. The bounds are inclusive,
        /// so exactly 0.6 and 5000 pick high. The caller's Random is passed straight through, so a
        /// seeded instance repeats the same choices.
        /// </summary>
        public static string GetShot(float certainty, int moneyLeftOffensive, Random random)
        {
            if (certainty >= 0.6f && moneyLeftOffensive >= 5000)
            {
                return GetShotHighCertainty(random);
            }

            if (certainty >= 0.3f && moneyLeftOffensive >= 2000)
            {
                return GetShotMediumCertainty(random);
            }

            return GetShotLowCertainty(random);
        }

        /// <summary>
        /// Next(34) returns 0 to 33, each equally likely, so a name's chance is its label count
        /// over 34. Single Shot owns 0 to 8, giving 9/34 (about 26%); Tracer gets 4/34, and each
        /// single-label name gets 1/34. Grouping default with 33 makes every value return a name.
        /// </summary>
        private static string GetShotLowCertainty(Random random)
        {
            switch (random.Next(34))
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8: return "Single Shot";
                case 9:
                case 10:
                case 11:
                case 12: return "Tracer";
                case 13:
                case 14: return "Trishot";
                case 15:
                case 16: return "Big Shot";
                case 17:
                case 18: return "Cruball";
                case 19: return "Skipper";
                case 20: return "5 Shot";
                case 21: return "Homing Missile";
                case 22: return "Homing Weasel";
                case 23: return "Super Skipper";
                case 24: return "Slingshot";
                case 25: return "GroundHog";
                case 26: return "Weasel";
                case 27: return "Dirtslinger";
                case 28: return "Dirtball";
                case 29: return "Big Dirtball";
                case 30: return "Cruiser";
                case 31: return "Mega Cruiser";
                case 32: return "Roller";
                case 33:
                default: return "Large Roller";
            }
        }

        /// <summary>
        /// Next(82) returns 0 to 81. The first fifteen names own three labels each, giving 3/82 or
        /// about 3.7% apiece. Later names own two labels or one, and Tracer does not appear in this
        /// tier.
        /// </summary>
        private static string GetShotMediumCertainty(Random random)
        {
            switch (random.Next(82))
            {
                case 0:
                case 1:
                case 2: return "Single Shot";
                case 3:
                case 4:
                case 5: return "Trishot";
                case 6:
                case 7:
                case 8: return "Big Shot";
                case 9:
                case 10:
                case 11: return "Cruball";
                case 12:
                case 13:
                case 14: return "Skipper";
                case 15:
                case 16:
                case 17: return "5 Shot";
                case 18:
                case 19:
                case 20: return "Homing Missile";
                case 21:
                case 22:
                case 23: return "Homing Weasel";
                case 24:
                case 25:
                case 26: return "Super Skipper";
                case 27:
                case 28:
                case 29: return "Slingshot";
                case 30:
                case 31:
                case 32: return "GroundHog";
                case 33:
                case 34:
                case 35: return "Weasel";
                case 36:
                case 37:
                case 38: return "Dirtslinger";
                case 39:
                case 40:
                case 41: return "Dirtball";
                case 42:
                case 43:
                case 44: return "Big Dirtball";
                case 45:
                case 46: return "Cruiser";
                case 47:
                case 48: return "Mega Cruiser";
                case 49:
                case 50: return "Roller";
                case 51:
                case 52: return "Large Roller";
                case 53: return "Mountain Mover";
                case 54:
                case 55: return "Lava";
                case 56: return "Liquid N";
                case 57: return "Molten Plastic";
                case 58:
                case 59: return "Firecracker";
                case 60:
                case 61: return "Scatter Shot";
                case 62:
                case 63: return "Crazy 8´s";
                case 64: return "Crater Maker";
                case 65: return "Tommygun";
                case 66: return "Minigun";
                case 67: return "Elevator";
                case 68: return "Sound Blast'er";
                case 69: return "Chain Reaction";
                case 70: return "Cascade";
                case 71: return "Pineapple";
                case 72: return "Sunburst";
                case 73: return "Big Blast";
                case 74: return "Mega Blast";
                case 75: return "Flash Blast";
                case 76: return "Smart Bomb";
                case 77: return "Pile Driver";
                case 78: return "Timewarp";
                case 79: return "Shield Disarm";
                case 80: return "Laser";
                case 81:
                default: return "Crimson Flood";
            }
        }

        /// <summary>
        /// Next(83) returns 0 to 82. Labels 0 to 81 are listed explicitly, so the default catches
        /// 82 alone. That gives Mega Nuke 1/83, the same as Nuke, while Dirtball holds 3/83. None
        /// of the low tier's names from Single Shot through Dirtslinger appear in this table.
        /// </summary>
        private static string GetShotHighCertainty(Random random)
        {
            switch (random.Next(83))
            {
                case 0:
                case 1:
                case 2: return "Dirtball";
                case 3:
                case 4:
                case 5: return "Big Dirtball";
                case 6:
                case 7: return "Cruiser";
                case 8:
                case 9: return "Mega Cruiser";
                case 10:
                case 11: return "Roller";
                case 12:
                case 13: return "Large Roller";
                case 14:
                case 15: return "Mountain Mover";
                case 16:
                case 17:
                case 18: return "Lava";
                case 19:
                case 20:
                case 21: return "Liquid N";
                case 22:
                case 23:
                case 24: return "Molten Plastic";
                case 25:
                case 26:
                case 27: return "Firecracker";
                case 28:
                case 29:
                case 30: return "Scatter Shot";
                case 31:
                case 32:
                case 33: return "Crazy 8´s";
                case 34:
                case 35:
                case 36: return "Crater Maker";
                case 37:
                case 38:
                case 39: return "Tommygun";
                case 40:
                case 41:
                case 42: return "Minigun";
                case 43:
                case 44:
                case 45: return "Elevator";
                case 46:
                case 47:
                case 48: return "Sound Blast'er";
                case 49:
                case 50:
                case 51: return "Chain Reaction";
                case 52:
                case 53: return "Cascade";
                case 54:
                case 55: return "Pineapple";
                case 56:
                case 57: return "Sunburst";
                case 58:
                case 59: return "Big Blast";
                case 60:
                case 61: return "Mega Blast";
                case 62:
                case 63: return "Flash Blast";
                case 64:
                case 65: return "Smart Bomb";
                case 66:
                case 67: return "Pile Driver";
                case 68:
                case 69: return "Timewarp";
                case 70:
                case 71: return "Shield Disarm";
                case 72:
                case 73: return "Laser";
                case 74:
                case 75: return "Crimson Flood";
                case 76: return "Zapper";
                case 77: return "Big Laser";
                case 78: return "Super Zapper";
                case 79: return "Mark 4";
                case 80: return "Mark 8";
                case 81: return "Nuke";
                // Only value 82 reaches here, since every lower value has its own label.
                default: return "Mega Nuke";
            }
        }
    }
}
