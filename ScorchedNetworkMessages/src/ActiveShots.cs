/*
 * Carries a slot number and a string of serialized shots, written after the MessageBase header and
 * read back in the same order by the reading constructor.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class ActiveShots : MessageBase {
        public short Slot;
        public string SerializedShots;

        public ActiveShots() : base(MessageType.ActiveShots) {
        }

        public ActiveShots(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
            SerializedShots = message.ReadString();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            // The order must match the reading constructor.
            message.Write(Slot);
            message.Write(SerializedShots);
            return message;
        }
    }
}
