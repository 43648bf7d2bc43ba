/*
 * Carries a port, a host flag and a slot after the MessageBase header; the port and slot travel as
 * 16-bit values.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class AvailableGame : MessageBase {
        public short Port;
        public bool IsHost;
        public short Slot;

        public AvailableGame() : base(MessageType.AvailableGame) {
        }

        public AvailableGame(NetIncomingMessage message) : base(message) {
            Port = message.ReadInt16();
            IsHost = message.ReadBoolean();
            Slot = message.ReadInt16();
        }

        /// <summary>
        /// Writes Port, IsHost, Slot in the order the reading constructor reads them, because the
        /// wire carries no field tags.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Port);
            message.Write(IsHost);
            message.Write(Slot);
            return message;
        }
    }
}
