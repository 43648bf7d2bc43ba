// Stand-in for the game's server, which is not in this repository: a console program that does
// what the client expects of it. A RequestGame hail on the find-game port is answered with an
// AvailableGame (the game port, IsHost for the first player of a game, the slot) or, for another
// client version, IncorrectGameVersion. On a game port, the PlayerJoined hail and every later
// message go to the other clients of that game (only to SendToSlot when it is 0 or more), and a
// client that drops is announced to the others with PlayerDisconnected (once: a client that sent
// its own PlayerDisconnected has left the game).
// Usage: dotnet run --project stubs/ScorchedServer [find-game port]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using ScorchedNetworkMessages;

namespace ScorchedServer
{
    public static class Configuration
    {
        public static int ClientVersion = 1; // Copied from Scorched.Conf.Configuration
        public static int FindGamePort = 25000;
        public const int SlotsPerGame = 4;
    }

    /// <summary>
    /// One game: its own port and the connections of its players, by slot.
    /// </summary>
    public class Game
    {
        public NetServer Server;
        public int Port;
        public readonly Dictionary<NetConnection, short> Slots = new Dictionary<NetConnection, short>();
        /// <summary>
        /// Slots handed out by AvailableGame whose client has not connected to the game port yet.
        /// </summary>
        public readonly HashSet<short> Reserved = new HashSet<short>();

        public short? FreeSlot()
        {
            for (short slot = 0; slot < Configuration.SlotsPerGame; slot++)
                if (!Reserved.Contains(slot) && !Slots.ContainsValue(slot))
                    return slot;
            return null;
        }

        public bool IsEmpty
        {
            get { return Slots.Count == 0 && Reserved.Count == 0; }
        }
    }

    public static class Program
    {
        static NetServer lobby;
        static readonly List<Game> games = new List<Game>();

        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Configuration.FindGamePort = int.Parse(args[0]);
            lobby = new NetServer(new NetPeerConfiguration("Scorched") { Port = Configuration.FindGamePort });
            lobby.Start();
            Console.WriteLine("Looking for players on port " + Configuration.FindGamePort);
            while (true)
            {
                UpdateLobby();
                foreach (Game game in games.ToList())
                    UpdateGame(game);
                Thread.Sleep(5);
            }
        }

        static void Send(NetServer server, MessageBase message, NetConnection connection)
        {
            server.SendMessage(message.ToNetOutgoingMessage(server), connection, NetDeliveryMethod.ReliableOrdered);
        }

        static void UpdateLobby()
        {
            NetIncomingMessage incoming;
            while ((incoming = lobby.ReadMessage()) != null)
            {
                if (incoming.MessageType != NetIncomingMessageType.StatusChanged ||
                    (NetConnectionStatus)incoming.ReadByte() != NetConnectionStatus.Connected)
                    continue;
                NetConnection connection = incoming.SenderConnection;
                var request = MessageBase.Load(connection.RemoteHailMessage) as RequestGame;
                if (request == null)
                    continue;
                if (request.ClientVersion != Configuration.ClientVersion)
                {
                    Console.WriteLine(request.Name + " has client version " + request.ClientVersion);
                    Send(lobby, new IncorrectGameVersion(), connection);
                    continue;
                }
                Game game = games.FirstOrDefault(g => g.FreeSlot() != null) ?? StartGame();
                short slot = game.FreeSlot().Value;
                bool isHost = game.IsEmpty;
                game.Reserved.Add(slot);
                Console.WriteLine(request.Name + " gets slot " + slot + " of the game on port " + game.Port);
                Send(lobby, new AvailableGame { Port = (short)game.Port, IsHost = isHost, Slot = slot }, connection);
            }
        }

        static Game StartGame()
        {
            for (int port = Configuration.FindGamePort + 1; ; port++)
            {
                if (games.Any(g => g.Port == port))
                    continue;
                var server = new NetServer(new NetPeerConfiguration("Scorched") { Port = port });
                try
                {
                    server.Start();
                }
                catch (SocketException)
                {
                    continue;
                }
                var game = new Game { Server = server, Port = port };
                games.Add(game);
                return game;
            }
        }

        static void UpdateGame(Game game)
        {
            NetIncomingMessage incoming;
            while ((incoming = game.Server.ReadMessage()) != null)
            {
                NetConnection sender = incoming.SenderConnection;
                if (incoming.MessageType == NetIncomingMessageType.StatusChanged)
                {
                    var status = (NetConnectionStatus)incoming.ReadByte();
                    if (status == NetConnectionStatus.Connected)
                    {
                        var joined = MessageBase.Load(sender.RemoteHailMessage) as PlayerJoined;
                        if (joined == null)
                            continue;
                        game.Reserved.Remove(joined.Slot);
                        game.Slots[sender] = joined.Slot;
                        Relay(game, sender, joined);
                    }
                    else if (game.Slots.TryGetValue(sender, out short slot))
                    {
                        Relay(game, sender, new PlayerDisconnected { Slot = slot });
                        Leave(game, sender);
                    }
                }
                else if (game.Slots.ContainsKey(sender))
                {
                    MessageBase message = MessageBase.Load(incoming);
                    Relay(game, sender, message);
                    // A client that announces its own leaving is out of the game: its slot is free
                    // and its dropping later is not announced a second time.
                    if (message is PlayerDisconnected)
                        Leave(game, sender);
                }
            }
        }

        static void Leave(Game game, NetConnection connection)
        {
            Console.WriteLine("Slot " + game.Slots[connection] + " left the game on port " + game.Port);
            game.Slots.Remove(connection);
            if (game.IsEmpty)
            {
                game.Server.Shutdown("bye");
                games.Remove(game);
            }
        }

        /// <summary>
        /// Passes a message to every other client of the game, or only to SendToSlot when it is 0
        /// or more.
        /// </summary>
        static void Relay(Game game, NetConnection sender, MessageBase message)
        {
            foreach (var pair in game.Slots)
                if (pair.Key != sender && (message.SendToSlot < 0 || message.SendToSlot == pair.Value))
                    Send(game.Server, message, pair.Key);
        }
    }
}
