/*
 * Holds three aggro scores for one target and exposes their sum as Total.
 */
namespace Scorched.Actors.Ai
{
    public class AggroItem
    {
        public float Terrain;
        public float Threat;
        public float ZeroedIn;

        public AggroItem() { }

        public float Total
        {
            get { return Terrain + Threat + ZeroedIn; }
        }
    }
}
