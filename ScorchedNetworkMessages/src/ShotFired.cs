/*
 * Carries one shot after the MessageBase header: a 16-bit From value, the three floats Rotate,
 * Power and Angle, and a Shot string.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class ShotFired: MessageBase {
        public short From;
        public float Rotate;
        public float Power;
        public float Angle;

        public string Shot;
        public ShotFired() : base(MessageType.ShotFired) {
        }

        public ShotFired(NetIncomingMessage message) : base(message) {
            From = message.ReadInt16();
            Rotate = message.ReadFloat();
            Power = message.ReadFloat();
            Angle = message.ReadFloat();
            Shot = message.ReadString();
        }

        /// <summary>
        /// The order From, Rotate, Power, Angle, Shot must stay identical to the reading
        /// constructor; swapping two floats would silently swap their values.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(From);
            message.Write(Rotate);
            message.Write(Power);
            message.Write(Angle);
            message.Write(Shot);
            return message;
        }
    }
}
