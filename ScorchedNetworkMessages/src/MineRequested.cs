/*
 * Carries a position as three floats and a Rotate float after the MessageBase header.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class MineRequested : MessageBase {
        public float X;
        public float Y;
        public float Z;
        public float Rotate;

        public MineRequested() : base(MessageType.MineRequested) {
        }

        public MineRequested(NetIncomingMessage message) : base(message) {
            X = message.ReadFloat();
            Y = message.ReadFloat();
            Z = message.ReadFloat();
            Rotate = message.ReadFloat();
        }

        /// <summary>
        /// Writes X, Y, Z, Rotate in the order the reading constructor reads them, as four 32-bit
        /// floats following the header.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(X);
            message.Write(Y);
            message.Write(Z);
            message.Write(Rotate);
            return message;
        }
    }
}
