/*
 * Carries a single 16-bit Slot after the MessageBase header.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class PlayerDisconnected : MessageBase {
        public short Slot;

        public PlayerDisconnected() : base(MessageType.PlayerDisconnected) {
        }

        /// <summary>
        /// This Slot is separate from the header's SendToSlot, which the base constructor has
        /// already consumed before this read.
        /// </summary>
        public PlayerDisconnected(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            return message;
        }
    }
}
