using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages
{
    /// <summary>
    /// Tells peers where a tank is heading.
    /// </summary>
    public class TankMoving: MessageBase
    {
        public TankMoving() : base(MessageType.TankMoving)
        {
        }

        /// <summary>
        /// Reads the tank, then three floats for the destination.
        /// </summary>
        public TankMoving(NetIncomingMessage message) : base(message)
        {
            Tank = message.ReadInt32();

            float x = message.ReadFloat();
            float y = message.ReadFloat();
            float z = message.ReadFloat();
            Destination = new Vector3(x, y, z);
        }
        public int Tank;
        public Vector3 Destination;

        /// <summary>
        /// Writes the tank and Destination in X, Y, Z order to match the reading constructor.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer)
        {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Tank);
            message.Write(Destination.X);
            message.Write(Destination.Y);
            message.Write(Destination.Z);            
            return message;
        }
    }
}
