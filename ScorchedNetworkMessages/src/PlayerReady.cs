/*
 * Carries only a 16-bit Slot after the MessageBase header, read and written in one step.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class PlayerReady : MessageBase {
        public short Slot;

        public PlayerReady() : base(MessageType.PlayerReady) {
        }

        public PlayerReady(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
        }

        /// <summary>
        /// The base call writes the header first, then Slot follows.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            return message;
        }
    }
}
