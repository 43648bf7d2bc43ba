/*
 * Carries a slot, a name and a color after the MessageBase header, with the Vector3 color split
 * into three floats.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class PlayerJoined : MessageBase {
        public short Slot;
        public string Name;
        public Vector3 Color;

        public PlayerJoined() : base(MessageType.PlayerJoined) {
        }

        public PlayerJoined(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
            Name = message.ReadString();
            // C# evaluates constructor arguments left to right, so the three reads fill X, Y, Z in
            // the order they were written.
            Color = new Vector3(message.ReadFloat(), message.ReadFloat(), message.ReadFloat());
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            message.Write(Name);
            message.Write(Color.X);
            message.Write(Color.Y);
            message.Write(Color.Z);
            return message;
        }
    }
}
