/*
 * Carries a raw height-map byte array after the MessageBase header.
 */
using Lidgren.Network;

namespace ScorchedNetworkMessages {
    public class HeightMapRequested : MessageBase {
        public byte[] HeightMap;

        public HeightMapRequested() : base(MessageType.HeightMapRequested) {
        }

        public HeightMapRequested(NetIncomingMessage message)
            : base(message) {
            // Reads a fixed 1,500,000 bytes: the write below adds no length, so the reader always
            // takes this many bytes.
            HeightMap = message.ReadBytes(1500000);
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(HeightMap);
            return message;
        }
    }
}
