/*
 * Carries a 32-bit ClientVersion, a name and a color after the MessageBase header, with the color
 * sent as three floats.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {
    public class RequestGame : MessageBase {
        public int ClientVersion;
        public string Name;
        public Vector3 Color;

        public RequestGame() : base(MessageType.RequestGame) {
        }

        public RequestGame(NetIncomingMessage message) : base(message) {
            ClientVersion = message.ReadInt32();
            Name = message.ReadString();
            Color = new Vector3(message.ReadFloat(), message.ReadFloat(), message.ReadFloat());
        }

        /// <summary>
        /// The field order ClientVersion, Name, Color.X, Color.Y, Color.Z must match the reading
        /// constructor, which rebuilds the color from the three floats left to right.
        /// </summary>
        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(ClientVersion);
            message.Write(Name);
            message.Write(Color.X);
            message.Write(Color.Y);
            message.Write(Color.Z);
            return message;
        }
    }
}
