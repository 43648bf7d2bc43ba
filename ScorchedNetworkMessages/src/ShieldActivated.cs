/*
 * Carries a 16-bit From value, a Shield string and 16-bit HitPoints after the MessageBase header.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class ShieldActivated: MessageBase {

        public short From;
        public string Shield;
        /// <summary>
        /// Travels as a short, so it is limited to -32768 through 32767.
        /// </summary>
        public short HitPoints;
        
        public ShieldActivated() : base(MessageType.ShieldActivated) {
        }

        /// <summary>
        /// Reads From, Shield, HitPoints in the order ToNetOutgoingMessage writes them.
        /// </summary>
        public ShieldActivated(NetIncomingMessage message) : base(message) {
            From = message.ReadInt16();
            Shield = message.ReadString();
            HitPoints = message.ReadInt16();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(From);
            message.Write(Shield);
            message.Write(HitPoints);
            return message;
        }
    }
}
