/*
 * Plain data holder for an aim: angle, power and a certainty value.
 */
namespace Scorched.Actors.Ai
{
    public class AimInfo
    {
        public float Angle;
        public int Power;
        public float Certainty;
    }
}
