// Type: Scorched.Actors.Ai.MemoryItem
using Scorched;
using Scorched.Conf;
using System;

namespace Scorched.Actors.Ai
{
    public class MemoryItem
    {
        public float Angle;
        public int Power;
        public float DistanceOff;
        public DateTime TimeStamp;

        /// <summary>
        /// Freshness falls linearly from 1 at creation to 0 as age nears
        /// Configuration.AiMemoryTime, and is -1 from that age on. For example, with a 10 s memory
        /// time, an item 2.5 s old gives 1 - 2500/10000 = 0.75.
        /// </summary>
        public float Freshness
        {
            get
            {
                TimeSpan diff = DateTime.Now.Subtract(TimeStamp);
                if (diff < Configuration.AiMemoryTime)
                {
                    return (float)(1 - (diff.TotalMilliseconds / (double)Configuration.AiMemoryTime.TotalMilliseconds));
                }
                else
                {
                    return -1;
                }
            }
        }

        public MemoryItem()
        {
            TimeStamp = DateTime.Now;
        }
    }
}
