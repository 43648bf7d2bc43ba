/*
 * Serializes a short slot and an int money amount after the base message fields, and reads them
 * back in that same order.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    /// <summary>
    /// Sent when a player leaves the shop.
    /// </summary>
    public class DoneShopping : MessageBase {

        public short Slot;
        public int MoneyLeft;
        
        public DoneShopping() : base(MessageType.DoneShopping) {
        }

        public DoneShopping(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
            MoneyLeft = message.ReadInt32();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            // Base fields are written first, so the reading constructor's base call consumes them
            // before Slot is read.
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            message.Write(MoneyLeft);
            return message;
        }
    }
}
