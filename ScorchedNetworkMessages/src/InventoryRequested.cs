/*
 * Carries Money as a 32-bit integer plus shield and shot strings after the MessageBase header.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class InventoryRequested: MessageBase {
        public string Shields;
        public string Shots;
        public int Money;

        public InventoryRequested() : base(MessageType.InventoryRequested) {
        }

        public InventoryRequested(NetIncomingMessage message)
            : base(message) {
            // Money comes first on the wire even though it is declared last, so the write order
            // below must keep Money, Shields, Shots.
            Money = message.ReadInt32();
            Shields = message.ReadString();
            Shots = message.ReadString();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Money);
            message.Write(Shields);
            message.Write(Shots);
            return message;
        }
    }
}
