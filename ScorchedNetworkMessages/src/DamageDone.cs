/*
 * Carries one damage event after the MessageBase header: DoneTo and DoneBy as 16-bit values, the
 * Damage amount, a shield-only flag and a Reward.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;


namespace ScorchedNetworkMessages {
    public class DamageDone : MessageBase {

        public short DoneTo;
        public short DoneBy;
        public float Damage;
        public bool AffectOnlyShield;
        public float Reward;

        public DamageDone() : base(MessageType.DamageDone) {
        }

        /// <summary>
        /// Reads DoneTo, DoneBy, Damage, AffectOnlyShield, Reward in exactly the order
        /// ToNetOutgoingMessage writes them, because nothing on the wire marks where one field
        /// ends.
        /// </summary>
        public DamageDone(NetIncomingMessage message) : base(message) {
            DoneTo = message.ReadInt16();
            DoneBy = message.ReadInt16();
            Damage = message.ReadFloat();
            AffectOnlyShield = message.ReadBoolean();
            Reward = message.ReadFloat();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            message.Write(DoneTo);
            message.Write(DoneBy);
            message.Write(Damage);
            message.Write(AffectOnlyShield);
            message.Write(Reward);
            return message;
        }
    }
}
