/*
 * A header-only message: it carries nothing beyond the MessageBase type and SendToSlot fields, so
 * reading and writing both defer entirely to the base class.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class IncorrectGameVersion : MessageBase {

        public IncorrectGameVersion()
            : base(MessageType.IncorrectGameVersion) {
        }

        public IncorrectGameVersion(NetIncomingMessage message)
            : base(message) {
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            return message;
        }
    }
}
