using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    /// <summary>
    /// Sent when a player leaves the shop.
    /// </summary>
    public class DoneShopping : MessageBase {

        public short Slot;
        /// <summary>
        /// Remaining money is sent as a 16-bit value, so it must lie between -32768 and 32767.
        /// </summary>
        public short MoneyLeft;
        
        public DoneShopping() : base(MessageType.DoneShopping) {
        }

        public DoneShopping(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
            MoneyLeft = message.ReadInt16();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            message.Write(MoneyLeft);
            return message;
        }
    }
}
