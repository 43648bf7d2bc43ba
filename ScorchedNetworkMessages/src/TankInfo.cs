/*
 * Carries one tank's setup after the MessageBase header: slot, a 32-bit RandomSeed, name, color as
 * three floats, and the AI and host flags.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages{
    public class TankInfo : MessageBase {
        public short Slot;
        public int RandomSeed;
        public string Name;
        public Vector3 Color;
        public bool IsAi;
        public bool IsHost;

        public TankInfo() : base(MessageType.TankInfo) {
        }

        public TankInfo(NetIncomingMessage message) : base(message) {
            Slot = message.ReadInt16();
            RandomSeed = message.ReadInt32();
            Name = message.ReadString();
            // Arguments are evaluated left to right, so the three reads fill X, Y, Z in write
            // order.
            Color = new Vector3(message.ReadFloat(), message.ReadFloat(), message.ReadFloat());
            IsAi = message.ReadBoolean();
            IsHost = message.ReadBoolean();
        }

        /// <summary>
        /// Writes Slot, RandomSeed, Name, Color.X, Color.Y, Color.Z, IsAi, IsHost, and the reading
        /// constructor mirrors this order.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(Slot);
            message.Write(RandomSeed);
            message.Write(Name);
            message.Write(Color.X);
            message.Write(Color.Y);
            message.Write(Color.Z);
            message.Write(IsAi);
            message.Write(IsHost);
            return message;
        }
    }
}
