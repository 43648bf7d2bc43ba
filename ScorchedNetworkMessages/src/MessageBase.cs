/*
 * Defines the common header every message starts with, a 16-bit MessageType followed by a 16-bit
 * SendToSlot, and dispatches incoming packets to the matching subclass. Sending builds this header
 * in ToNetOutgoingMessage, and the overrides append their own fields after it. Receiving goes
 * through Load, which peeks at the type without consuming it. The chosen subclass constructor then
 * reads the full header itself, through the base reading constructor, before reading its own
 * fields.
 */
using System;
using Lidgren.Network;

namespace ScorchedNetworkMessages
{
    public abstract class MessageBase
    {
        public MessageType Type;
        public short SendToSlot;

        public MessageBase(MessageType type)
        {
            Type = type;

            // Defaults to -1 for every newly built message unless the caller sets a slot.
            SendToSlot = -1;
        }
        public MessageBase(NetIncomingMessage message)
        {
            // Consumes the same two shorts that ToNetOutgoingMessage writes, leaving the buffer at
            // the first subclass field.
            Type = (MessageType)message.ReadInt16();
            SendToSlot = message.ReadInt16();
        }

        public virtual NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer)
        {
            NetOutgoingMessage message = peer.CreateMessage();
            message.Write((short)Type);
            message.Write(SendToSlot);
            return message;
        }

        public static MessageBase Load(NetIncomingMessage message)
        {
            // Peek, not read: the subclass constructor's base call reads these 16 bits again, so
            // reading here would shift every later field.
            var type = (MessageType)message.PeekInt16();

            switch (type)
            {
                case MessageType.IncorrectGameVersion: return new IncorrectGameVersion(message);
                case MessageType.RequestGame: return new RequestGame(message);
                case MessageType.AvailableGame: return new AvailableGame(message);
                case MessageType.PlayerJoined: return new PlayerJoined(message);
                case MessageType.PlayerReady: return new PlayerReady(message);
                case MessageType.PlayerDisconnected: return new PlayerDisconnected(message);
                case MessageType.GameInfoChanged: return new GameInfoChanged(message);
                case MessageType.TerraformerSettingsChanged: return new TerraformerSettingsChanged(message);
                case MessageType.HeightMapRequested: return new HeightMapRequested(message);
                case MessageType.InventoryRequested: return new InventoryRequested(message);
                case MessageType.ActiveShots: return new ActiveShots(message);
                case MessageType.MineRequested: return new MineRequested(message);
                case MessageType.PauseChanged: return new PauseChanged(message);
                case MessageType.TankInfo: return new TankInfo(message);
                case MessageType.ChatMessage: return new ChatMessage(message);
                case MessageType.TankPositionChanged: return new TankPositionChanged(message);
                case MessageType.DoneShopping: return new DoneShopping(message);
                case MessageType.ShotFired: return new ShotFired(message);
                case MessageType.ShieldActivated: return new ShieldActivated(message);
                case MessageType.TankMoving: return new TankMoving(message);
                case MessageType.DamageDone: return new DamageDone(message);
                // Any 16-bit value that matches none of these cases throws instead of returning
                // null.
                default:
                    throw new Exception($"ERROR: Unhandled message type {type}");
            }
        }
    }
}
