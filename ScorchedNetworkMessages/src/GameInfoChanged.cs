/*
 * Carries the shared game settings and the current game state after the MessageBase header: the
 * state enum and several counters travel as 16-bit values, StartingMoney as a 32-bit integer, and
 * the two AI amounts as floats.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace ScorchedNetworkMessages {

    public class GameInfoChanged : MessageBase {

        /// <summary>
        /// Sent as its ordinal cast to short (Intro is 0, Quit is 7), so both peers need this exact
        /// member order.
        /// </summary>
        public enum GameStates {
            Intro,
            MainMenu,
            Lobby,
            StartRound,
            Shop,
            Ingame,
            EndOfRound,
            Quit
        }

        public GameStates CurrentGameState;
        public short TimeOfDay;
        public bool SimultaneousTurns;
        public short TotalRounds;
        public short CurrentRound;
        public int StartingMoney;
        public float AiAmountStupid;
        public float AiAmountDefensive;

        public GameInfoChanged() : base(MessageType.GameInfoChanged) {
        }

        public GameInfoChanged(NetIncomingMessage message)
            : base(message) {
            // Casts the 16-bit ordinal straight back to GameStates; for example, 5 becomes Ingame.
            CurrentGameState = (GameStates)message.ReadInt16();
            TimeOfDay = message.ReadInt16();
            SimultaneousTurns = message.ReadBoolean();
            TotalRounds = message.ReadInt16();
            CurrentRound = message.ReadInt16();
            StartingMoney = message.ReadInt32();
            AiAmountStupid = message.ReadFloat();
            AiAmountDefensive = message.ReadFloat();
        }

        public override NetOutgoingMessage ToNetOutgoingMessage(NetPeer peer) {
            NetOutgoingMessage message = base.ToNetOutgoingMessage(peer);
            // The enum is written as a short to match the ReadInt16 above, and the field order
            // here mirrors the reading constructor.
            message.Write((short)CurrentGameState);
            message.Write((short)TimeOfDay);
            message.Write(SimultaneousTurns);
            message.Write(TotalRounds);
            message.Write(CurrentRound);
            message.Write(StartingMoney);
            message.Write(AiAmountStupid);
            message.Write(AiAmountDefensive);
            return message;
        }
    }
}
