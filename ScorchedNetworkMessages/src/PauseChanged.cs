/*
 * Carries a pause flag and a reason string after the MessageBase header.
 */
using Lidgren.Network;

namespace ScorchedNetworkMessages {
    public class PauseChanged : MessageBase {
        public bool IsPaused;
        public string Reason;

        public PauseChanged() : base(MessageType.PauseChanged) {
        }

        public PauseChanged(NetIncomingMessage message) : base(message) {
            IsPaused = message.ReadBoolean();
            Reason = message.ReadString();
        }

        /// <summary>
        /// Writes IsPaused then Reason, matching the reading constructor; the fields carry no tags,
        /// so order alone pairs them.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(IsPaused);
            message.Write(Reason);
            return message;
        }
    }
}
