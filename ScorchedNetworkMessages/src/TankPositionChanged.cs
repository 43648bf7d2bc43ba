/*
 * Carries a 16-bit TankId and a position as three floats after the MessageBase header.
 */
using Lidgren.Network;

namespace ScorchedNetworkMessages
{
    public class TankPositionChanged: MessageBase
    {
        public short TankId;
        public float X;
        public float Y;
        public float Z;

        public TankPositionChanged() : base(MessageType.TankPositionChanged)
        {
        }

        /// <summary>
        /// The base constructor consumes the header first, so these reads start at TankId.
        /// </summary>
        public TankPositionChanged(NetIncomingMessage message) : base(message)
        {
            TankId = message.ReadInt16();
            X = message.ReadFloat();
            Y = message.ReadFloat();
            Z = message.ReadFloat();
        }

        /// <summary>
        /// TankId is written as a short to match the ReadInt16 in the reading constructor, followed
        /// by X, Y, Z.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer)
        {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(TankId);
            message.Write(X);
            message.Write(Y);
            message.Write(Z);
            return message;
        }
    }
}
