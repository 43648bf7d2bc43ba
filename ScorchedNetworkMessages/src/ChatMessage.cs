/*
 * Carries chat text, a 16-bit From value and a system-message flag, serialized after the
 * MessageBase header in one fixed field order.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class ChatMessage : MessageBase {
        public short From;
        public string Text;
        public bool IsSystemMessage;

        public ChatMessage() : base(MessageType.ChatMessage) {
        }

        public ChatMessage(NetIncomingMessage message) : base(message) {
            From = message.ReadInt16();
            Text = message.ReadString();
            IsSystemMessage = message.ReadBoolean();
        }

        /// <summary>
        /// From, Text, IsSystemMessage: changing this order requires the same change in the reading
        /// constructor.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(From);
            message.Write(Text);
            message.Write(IsSystemMessage);
            return message;
        }
    }
}
