/*
 * Plays the real game online against a server process it launches and one or more scripted Lidgren
 * clients. Each test instance picks two free ports, starts the server project with dotnet run,
 * waits for its "Looking for players" line and points the game's configuration at it. Dispose
 * shuts the peers down, kills the server and writes back the saved configuration values. A Peer
 * first asks the find-game port for a game, then reconnects to the game port it was given. Tests
 * either let the game host while a peer joins, or let the peer host and feed the game what a host
 * sends. Peers keep every message they receive, so a later Expect or All searches the whole
 * history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Actors.Ai;
using Scorched.Conf;
using Scorched.Network;
using Scorched.Shots.Common;
using Scorched.World;
using ScorchedNetworkMessages;
using Xunit;
using static Scorched.Tests.GameFlowTests;
using Game = global::Scorched.Scorched;

namespace Scorched.Tests
{
    /// <summary>
    /// Network play of the real game through the server stand-in, started as a process on a port
    /// of its own. The other player is a plain client of the Lidgren stand-in speaking the messages.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Launched with dotnet run in the constructor; Dispose kills it together with its child
        /// processes.
        /// </summary>
        readonly Process server;
        /// <summary>
        /// Find-game port handed to the server and to every Peer; both this port and the next one
        /// are checked free before the server starts.
        /// </summary>
        readonly int port;
        /// <summary>
        /// Every peer made through NewPeer, kept so Dispose can shut each one down.
        /// </summary>
        readonly List<Peer> peers = new List<Peer>();
        /// <summary>
        /// Address, find-game port and client version as they were before the test, written back
        /// and saved in Dispose, including the version the wrong-version test bumps.
        /// </summary>
        readonly (string, int, int) saved = (Configuration.ServerAddress, Configuration.FindGamePort, Configuration.ClientVersion);

        public NetworkTests()
        {
            // AvailableGame carries the game port as a short, so the ports stay below 32768.
            var random = new Random();
            // Next(20000, 30000) yields at most 29999, so port + 1 is at most 30000, under the
            // short limit; the draw repeats until both ports bind.
            do port = random.Next(20000, 30000); while (!Free(port) || !Free(port + 1));
            // Walks up from the test binaries until it reaches the folder holding Scorched.slnx,
            // where the stubs folder lives; TrimEnd lets GetDirectoryName drop a whole folder
            // rather than just a trailing slash.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Scorched.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The port goes after "--", so it reaches the server program as its argument instead
            // of being read by dotnet run. Output is redirected so readiness can be read from it.
            server = Process.Start(new ProcessStartInfo("dotnet",
                "run --project \"" + Path.Combine(root, "stubs", "ScorchedServer") + "\" -- " + port)
            { RedirectStandardOutput = true });
            string line;
            // Skips lines until the server reports it is looking for players; a null line means
            // its output ended first.
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("Looking for players"))
            {
            }
            // Keeps draining the server's output in the background so a full pipe cannot stall the
            // server.
            Task.Run(() => server.StandardOutput.ReadToEnd());
            // A constructor that throws leaves no instance for xUnit to dispose, so the server is
            // cleaned up here before the assertion fails.
            if (line == null)
                Dispose();
            Assert.NotNull(line);
            // From here on, the game's find-game requests go to the local server on this test's
            // port.
            GameHost.Run(() =>
            {
                Configuration.ServerAddress = "127.0.0.1";
                Configuration.FindGamePort = port;
            });
        }

        /// <summary>
        /// Peers first, then the server with its whole process tree, then the configuration; the
        /// wait makes sure the ports are released before the next test.
        /// </summary>
        public void Dispose()
        {
            foreach (Peer peer in peers)
                peer.Client.Shutdown("bye");
            server.Kill(true);
            server.WaitForExit();
            GameHost.Run(() =>
            {
                (Configuration.ServerAddress, Configuration.FindGamePort, Configuration.ClientVersion) = saved;
                // Saving the restored values keeps a test's address, port or bumped version out of
                // the stored configuration.
                Configuration.Save();
            });
        }

        /// <summary>
        /// Probes a port by binding a TCP listener on all addresses; a SocketException counts as
        /// taken.
        /// </summary>
        static bool Free(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The other player: asks the server for a game, joins it, sends and collects messages.
        /// </summary>
        class Peer
        {
            /// <summary>
            /// Replaced in the constructor after the find-game answer. The "Scorched" app
            /// identifier must match the server's, or Lidgren refuses the connection.
            /// </summary>
            public NetClient Client = new NetClient(new NetPeerConfiguration("Scorched"));
            /// <summary>
            /// The find-game server's answer: the game port to join, the slot given to this peer
            /// and whether it hosts.
            /// </summary>
            public AvailableGame Game;
            /// <summary>
            /// Every message read so far. It is never emptied, so Expect also matches messages that
            /// arrived before it was called.
            /// </summary>
            readonly List<MessageBase> received = new List<MessageBase>();

            public Peer(int findGamePort)
            {
                Client.Start();
                // The RequestGame goes out as the hail of the connect, carrying the shared
                // configured client version, so it matches the game's unless a test changes the
                // version.
                Client.Connect("127.0.0.1", findGamePort, new RequestGame { ClientVersion = Configuration.ClientVersion, Name = "Peer" }.ToNetOutgoingMessage(Client));
                Game = Expect<AvailableGame>();
                // Once the answer is in, the find-game connection is closed and a new client is
                // started for the game itself.
                Client.Shutdown("bye");
                Client = new NetClient(new NetPeerConfiguration("Scorched"));
                Client.Start();
                // Joins with the slot the server assigned, again as the connect hail.
                Client.Connect("127.0.0.1", Game.Port, new PlayerJoined { Slot = Game.Slot, Name = "Peer", Color = Vector3.One }.ToNetOutgoingMessage(Client));
                // Returns only once the game connection is up, so Send can be used right away.
                NetworkMessagesTests.Wait(() => Client.ServerConnection != null);
            }

            /// <summary>
            /// Sends reliable and ordered, in the order given, failing the test if Lidgren does not
            /// report Sent.
            /// </summary>
            public void Send(params MessageBase[] messages)
            {
                foreach (MessageBase message in messages)
                    Assert.Equal(NetSendResult.Sent, Client.SendMessage(message.ToNetOutgoingMessage(Client), NetDeliveryMethod.ReliableOrdered));
            }

            /// <summary>
            /// Drains everything Lidgren has queued into the history, then filters the whole
            /// history by type, old messages included.
            /// </summary>
            public List<T> All<T>() where T : MessageBase
            {
                NetIncomingMessage incoming;
                while ((incoming = Client.ReadMessage()) != null)
                    received.Add(MessageBase.Load(incoming));
                return received.OfType<T>().ToList();
            }

            /// <summary>
            /// Polls every 10 ms for up to 30 s. It returns the first match in the history, so two
            /// calls with the same filter give the same message.
            /// </summary>
            public T Expect<T>(Func<T, bool> match = null) where T : MessageBase
            {
                T found = null;
                var watch = Stopwatch.StartNew();
                while ((found = All<T>().FirstOrDefault(m => match == null || match(m))) == null && watch.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(10);
                Assert.True(found != null, "no " + typeof(T).Name + " arrived");
                return found;
            }

            /// <summary>
            /// What a host tells a player who joins: the tanks (this peer in slot 0), their
            /// places, the game's state and the terrain settings.
            /// </summary>
            public void HostTo(short slot, GameInfoChanged.GameStates state)
            {
                // Terrain fields take the defaults of a new TerraformerSettings; only the seed
                // (1234) and type name are set, and the lobby test checks both.
                var terrain = new TerraformerSettings();
                // Four tanks: slot 0 is this hosting peer, the given slot is the human joiner, and
                // the rest are computer players. Positions step 50 apart, so slot 2 stands at
                // (200, 30, -200).
                for (short i = 0; i < 4; i++)
                    Send(new TankInfo { Slot = i, RandomSeed = i, Name = i == 0 ? "Peer" : i == slot ? "Joiner" : "Computer " + i, Color = Vector3.One, IsHost = i == 0, IsAi = i > 0 && i != slot },
                        new TankPositionChanged { TankId = i, X = 100 + 50 * i, Y = 30, Z = -100 - 50 * i });
                // Addressed to the joining slot: 4 rounds and 30000 starting money, which the
                // lobby test reads back from the game.
                Send(new GameInfoChanged { SendToSlot = slot, CurrentGameState = state, TotalRounds = 4, TimeOfDay = 1, StartingMoney = 30000, SimultaneousTurns = true, AiAmountStupid = 0.5f, AiAmountDefensive = 0.5f },
                    new TerraformerSettingsChanged
                    {
                        RandomSeed = 1234, TerrainTypeName = "Peer's", NumberOfHills = terrain.NumberOfHills, MaxHeight = terrain.MaxHeight, MinHeight = terrain.MinHeight,
                        MaxRadius = terrain.MaxRadius, MinRadius = terrain.MinRadius, MaxPointyness = terrain.MaxPointyness, MinPointyness = terrain.MinPointyness,
                        MaxSteepness = terrain.MaxSteepness, MinSteepness = terrain.MinSteepness, DissortNumberOfHills = terrain.DissortNumberOfHills, DissortMaxHeight = terrain.DissortMaxHeight,
                        DissortMinHeight = terrain.DissortMinHeight, DissortMaxRadius = terrain.DissortMaxRadius, DissortMinRadius = terrain.DissortMinRadius,
                        DissortMaxPointyness = terrain.DissortMaxPointyness, DissortMinPointyness = terrain.DissortMinPointyness,
                        DissortMaxSteepness = terrain.DissortMaxSteepness, DissortMinSteepness = terrain.DissortMinSteepness
                    });
            }
        }

        /// <summary>
        /// Blocks until the peer has its game and connection, and registers it for Dispose.
        /// </summary>
        Peer NewPeer()
        {
            var peer = new Peer(port);
            peers.Add(peer);
            return peer;
        }

        /// <summary>
        /// Returns to the menu and empties the static shot and mine lists left by earlier tests,
        /// since later checks count them (one mine, a shot by shooter 0). Then it clicks Find Game
        /// in the main menu.
        /// </summary>
        static void FindGame()
        {
            BackToTheMenu();
            GameHost.Run(() =>
            {
                ShotHandler.Shots.Clear();
                TankList.Mines.Clear();
            });
            ClickOn(GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu")), "rectFindGame");
        }

        /// <summary>
        /// Reads the Text of each item in the owner's "transmissions" field. The owner is a state
        /// object or, for the HUD, its Type.
        /// </summary>
        static IEnumerable<string> Texts(object owner)
        {
            return Field<IEnumerable>(owner, "transmissions").Cast<object>().Select(item => item.GetType().GetProperty("Text").GetValue(item).ToString()).ToList();
        }

        /// <summary>
        /// The game hosts a lobby and a peer joins it as the second player, then reports ready.
        /// </summary>
        Peer HostWithPeer()
        {
            // No peer exists yet, so the server makes the game the host.
            FindGame();
            GameHost.Until(() => InState(Game.LobbyState));
            Peer peer = NewPeer();
            // The peer that joins after the game is a guest in slot 1.
            Assert.Equal((false, (short)1), (peer.Game.IsHost, peer.Game.Slot));
            peer.Expect<GameInfoChanged>(m => m.CurrentGameState == GameInfoChanged.GameStates.Lobby && m.SendToSlot == 1);
            // The host stays paused while a joiner has not reported ready.
            GameHost.Run(() => Assert.True(Game.GameInfo.IsPaused));
            // The ready message goes to the host's slot 0; the host answers by unpausing.
            peer.Send(new PlayerReady { SendToSlot = 0, Slot = 1 });
            peer.Expect<PauseChanged>(m => !m.IsPaused);
            return peer;
        }

        [Fact]
        public void FindGameHostsSlotZeroAndHandsAJoinerTheTanksGameInfoAndTerrain()
        {
            // The game hosts and the peer sits in slot 1.
            Peer peer = HostWithPeer();
            GameHost.Run(() =>
            {
                Assert.True(Game.GameInfo.IsHost && !Game.GameInfo.IsOfflineMode && NetworkHandler.IsConnected && !Game.GameInfo.IsPaused);
                Assert.Equal(0, Game.GameInfo.MySlot);
                // Slot 1 now holds the joined human player, not a computer player.
                Assert.Equal(("Peer", false), (Game.GameInfo.TankInfos[1].Name, Game.GameInfo.TankInfos[1].IsAi));
            });
            // The host sent one TankInfo and one TankPositionChanged for each of the four slots.
            List<TankInfo> tanks = peer.All<TankInfo>();
            Assert.Equal(new short[] { 0, 1, 2, 3 }, tanks.Select(t => t.Slot).OrderBy(s => s));
            Assert.True(tanks.Single(t => t.Slot == 0).IsHost);
            Assert.Equal(4, peer.All<TankPositionChanged>().Count);
            // The peer received the same terrain seed the host uses, so both can build the same
            // terrain.
            int seed = GameHost.Get(() => Game.GameInfo.TerraformerSettings.Seed);
            Assert.Equal(seed, peer.Expect<TerraformerSettingsChanged>().RandomSeed);
        }

        [Fact]
        public void JoinsAHostsLobbyAsSecondPlayerChatsAndFollowsTheHostsSettings()
        {
            // Created before the game looks for a game, so the server makes this peer the host and
            // the game joins as slot 1.
            Peer host = NewPeer();
            Assert.True(host.Game.IsHost);
            FindGame();
            // The game's join arrives as the hail of its connection to the peer.
            host.Expect<PlayerJoined>(m => m.Slot == 1);
            host.HostTo(1, GameInfoChanged.GameStates.Lobby);
            // The game reports ready once it has taken in what HostTo sent.
            host.Expect<PlayerReady>(m => m.Slot == 1 && m.SendToSlot == 0);
            GameHost.Until(() => InState(Game.LobbyState));
            GameHost.Run(() =>
            {
                Assert.False(Game.GameInfo.IsHost || Game.GameInfo.IsOfflineMode);
                Assert.Equal((1, 0), (Game.GameInfo.MySlot, Game.GameInfo.HostSlot));
                Assert.Equal(("Peer", 4, 30000), (Game.GameInfo.TankInfos[0].Name, Game.GameInfo.TotalRounds, Game.GameInfo.StartingMoney));
                Assert.Equal((1234, "Peer's"), (Game.GameInfo.TerraformerSettings.Seed, Game.GameInfo.TerraformerSettings.TerrainTypeName));
            });

            // A GameInfoChanged with no target slot carries lobby settings; the game must take 2
            // rounds and time of day 3 from it.
            host.Send(new ChatMessage { From = 0, Text = "Peer: hello" },
                new GameInfoChanged { CurrentGameState = GameInfoChanged.GameStates.Lobby, TotalRounds = 2, TimeOfDay = 3, StartingMoney = 10000, AiAmountStupid = 0.5f, AiAmountDefensive = 0.5f });
            GameHost.Until(() => Texts(Game.LobbyState).Contains("Peer: hello") && Game.GameInfo.TotalRounds == 2 && (int)Game.GameInfo.TimeOfDay == 3);
            // Chat typed in the lobby reaches the host with the sender's name before ": hi".
            ClickOn(Game.LobbyState, "rectChatInput");
            GameHost.Keys("h", "i", "Return");
            host.Expect<ChatMessage>(m => m.Text.EndsWith(": hi"));
        }

        /// <summary>
        /// The game joins a round in play: the peer hosts and sends what a host sends then.
        /// </summary>
        static Peer JoinRoundInPlay(Peer host)
        {
            FindGame();
            host.Expect<PlayerJoined>(m => m.Slot == 1);
            host.HostTo(1, GameInfoChanged.GameStates.Ingame);
            // 500 × 500 points of 6 bytes each (a float height, then a short that is 3 for x below
            // 250 and 0 otherwise), 1,500,000 bytes in all; heights run from 10 to 49.
            var heightMap = new MemoryStream();
            for (int x = 0; x < 500; x++)
                for (int y = 0; y < 500; y++)
                {
                    heightMap.Write(BitConverter.GetBytes(10f + (x + y) % 40), 0, 4);
                    heightMap.Write(BitConverter.GetBytes((short)(x < 250 ? 3 : 0)), 0, 2);
                }
            // A Big Shot by shooter 0 at (200, 150, -200), serialized on the game's side to be
            // sent as the host's active shots.
            string shot = GameHost.Get(() => Shot.CreateShot(0, "Big Shot", new Vector3(200, 150, -200), new Vector3(0, 0.5f, 0))[0].Serialize());
            // Inventory with 2 Big Shots and 50000 money, the height map, the shot, a mine at
            // (300, 20, -300) and a Reflect 1 shield with 33 points on tank 0, all for slot 1.
            host.Send(new InventoryRequested { SendToSlot = 1, Shields = "", Shots = "Big Shot;2;", Money = 50000 },
                new HeightMapRequested { SendToSlot = 1, HeightMap = heightMap.ToArray() },
                new ActiveShots { SendToSlot = 1, SerializedShots = shot + "!" },
                new MineRequested { SendToSlot = 1, X = 300, Y = 20, Z = -300, Rotate = 1 },
                new ShieldActivated { SendToSlot = 1, From = 0, Shield = "Reflect 1", HitPoints = 33 });
            // The game reports ready after taking in the round state.
            host.Expect<PlayerReady>(m => m.Slot == 1);
            // The mine and shield are applied before this returns, so callers can assert on them.
            GameHost.Until(() => TankList.Mines.Count == 1 && TankList.Tanks[0].Inventory.ActiveShield?.ToString() == "Reflect 1");
            return host;
        }

        [Fact]
        public void JoinsARoundInPlayWithTheHostsHeightMapShotsMinesAndShields()
        {
            Peer host = NewPeer();
            JoinRoundInPlay(host);
            GameHost.Run(() =>
            {
                Assert.Equal(Game.IngameState, Game.MainMenuState.NextGameState);
                // Heights follow 10 + (x + y) % 40: (200, 260) gives 10 + 20 = 30 and (300, 250)
                // gives 10 + 30 = 40.
                Assert.Equal(new[] { 10f + 460 % 40, 10f + 550 % 40 }, new[] { Terrain.HeightMap.GetHeight(200, 260), Terrain.HeightMap.GetHeight(300, 250) });
                Assert.Contains(ShotHandler.Shots, s => s.Shooter == 0 && s.ToString() == "Big Shot");
                Assert.Equal(new Vector3(300, 20, -300), TankList.Mines.Single().Position);
                Assert.Equal(33, TankList.Tanks[0].Inventory.ActiveShield.HitPoints);
                // The game plays slot 1 and took the host's money and Big Shot count as its own.
                Assert.Equal((50000, 2), (Game.Player.Tank.Money, Game.Player.Tank.Inventory.GetItemCount("Big Shot")));
            });
            GameHost.Until(() => InState(Game.IngameState));
        }

        [Fact]
        public void ShotsDamageMovesAndChatOfTheOtherPlayerAreAppliedAndTheGamesShotsSent()
        {
            Peer host = JoinRoundInPlay(NewPeer());
            GameHost.Until(() => InState(Game.IngameState));
            // Tank 2's Big Shot count, its hull plus shield points, and tank 0's money, taken
            // before the host's messages.
            var before = GameHost.Get(() => (TankList.Tanks[2].Inventory.GetItemCount("Big Shot"), TankList.Tanks[2].HitPoints + (TankList.Tanks[2].Inventory.ActiveShield?.HitPoints ?? 0), TankList.Tanks[0].Money));
            // The chat goes last, so with ordered delivery its appearance in the HUD shows the
            // shot, damage and move have arrived.
            host.Send(new ShotFired { From = 2, Rotate = 90, Angle = 45, Power = 60, Shot = "Big Shot" },
                new DamageDone { DoneTo = 2, DoneBy = 0, Damage = 30, Reward = 300 },
                new TankMoving { Tank = 3, Destination = new Vector3(160, 30, -250) },
                new ChatMessage { From = 0, Text = "Peer: hit!" });
            GameHost.Until(() => Texts(typeof(global::Scorched.Hud.Hud)).Contains("Peer: hit!"));
            GameHost.Run(() =>
            {
                Assert.Equal((90f, 45f, 60f), (TankList.Tanks[2].Rotate, TankList.Tanks[2].Angle, TankList.Tanks[2].Power));
                Assert.Equal(before.Item1 - 1, TankList.Tanks[2].Inventory.GetItemCount("Big Shot"));
                // Compared as hull plus shield, so the test passes however the 30 damage is split
                // between them.
                Assert.True(TankList.Tanks[2].HitPoints + (TankList.Tanks[2].Inventory.ActiveShield?.HitPoints ?? 0) < before.Item2);
                // The 300 reward goes to the tank named in DoneBy.
                Assert.Equal(before.Item3 + 300, TankList.Tanks[0].Money);
                Assert.Equal((Tank.States.Moving, 160f, -250f), (TankList.Tanks[3].State, TankList.Tanks[3].Destination.X, TankList.Tanks[3].Destination.Z));
                global::Scorched.Hud.Hud.IsShowingHelp = false;
            });

            // The player's tank is slot 1; the game's shot must reach the host carrying that slot
            // and the tank's aim.
            Tank mine = GameHost.Get(() => Game.Player.Tank);
            GameHost.Until(() => mine.CanFire);
            ClickOn(typeof(global::Scorched.Hud.Hud), "rectButtonFire");
            ShotFired fired = host.Expect<ShotFired>();
            Assert.Equal((1, mine.Angle, mine.Power), (fired.From, fired.Angle, fired.Power));
        }

        [Fact]
        public void APlayerJoiningARoundInPlayGetsItAllAndWhenItDropsAComputerPlayerTakesItsTank()
        {
            // The game hosts alone; the other three tanks are computer players, so Start is
            // possible without a peer.
            FindGame();
            GameHost.Until(() => InState(Game.LobbyState) && Field<bool>(Game.LobbyState, "okToStart"));
            ClickOn(Game.LobbyState, "rectButtonStart");
            GameHost.Until(() => InState(Game.ShopState));
            ClickOn(Game.ShopState, "rectDone");
            GameHost.Until(() => InState(Game.IngameState));
            GameHost.Run(() =>
            {
                // A mine is placed and tank 0's shield dropped, so the joiner should get this mine
                // and shields only from tanks 2 and 3.
                TankList.Mines.Add(new Mine(new Vector3(250, 20, -250), 0));
                TankList.Tanks[0].Inventory.ActiveShield = null;
            });

            // Joins mid-round and takes over slot 1.
            Peer peer = NewPeer();
            byte[] heightMap = peer.Expect<HeightMapRequested>(m => m.SendToSlot == 1).HeightMap;
            GameHost.Run(() =>
            {
                Assert.True(Game.GameInfo.IsPaused);
                // The height map uses 6 bytes a point, so point (260, 200) begins at (200 × 500 +
                // 260) × 6 = 601,560 with its float height.
                Assert.Equal(Terrain.HeightMap.GetHeight(260, 200), BitConverter.ToSingle(heightMap, (200 * 500 + 260) * 6));
            });
            Assert.Equal(GameHost.Get(() => TankList.Tanks[1].Money), peer.Expect<InventoryRequested>(m => m.SendToSlot == 1).Money);
            Assert.Equal(250, peer.Expect<MineRequested>(m => m.SendToSlot == 1).X);
            peer.Expect<ActiveShots>(m => m.SendToSlot == 1);
            peer.Expect<ShieldActivated>(m => m.From == 3);
            // Only tanks 2 and 3 still have shields, since tank 0's was removed above.
            Assert.Equal(new short[] { 2, 3 }, peer.All<ShieldActivated>().Where(m => m.SendToSlot == 1).Select(m => m.From).OrderBy(f => f));
            peer.Send(new PlayerReady { SendToSlot = 0, Slot = 1 });
            peer.Expect<PauseChanged>(m => !m.IsPaused);

            // Once the peer leaves, slot 1 turns back into a computer player with an AI and an
            // "(AI)" name, and the game is no longer paused.
            peer.Client.Shutdown("bye");
            GameHost.Until(() => Texts(typeof(global::Scorched.Hud.Hud)).Contains("Peer disconnected"));
            GameHost.Run(() =>
            {
                Assert.True(Game.GameInfo.TankInfos[1].IsAi && !Game.GameInfo.IsPaused);
                Assert.NotNull(AiList.Ais[1]);
                Assert.EndsWith("(AI)", TankList.Tanks[1].Name);
            });
        }

        [Fact]
        public void AnotherClientVersionIsToldItsVersionIsWrongAndStaysInTheMenu()
        {
            // Only the game's version changes; the server answers with the wrong-version status.
            GameHost.Run(() => Configuration.ClientVersion++);
            FindGame();
            object menu = GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu"));
            GameHost.Until(() => Field<string>(menu, "serverStatus").StartsWith("Incorrect version"));
            // Waits out the look-for-game timeout to show the game neither leaves the menu nor
            // falls back to offline play.
            Thread.Sleep(Configuration.LookingForGameTimeout + TimeSpan.FromSeconds(1));
            GameHost.Run(() =>
            {
                Assert.True(InState(Game.MainMenuState) && !Game.GameInfo.IsOfflineMode);
                Assert.StartsWith("Incorrect version", Field<string>(menu, "serverStatus"));
            });
        }

        [Fact]
        public void StartingMoneyAboveThirtyTwoThousandReachesTheOtherPlayerWhole()
        {
            Peer peer = HostWithPeer();
            Rectangle knob = GameHost.Get(() => Field<Rectangle>(Game.LobbyState, "rectSliderStartingMoney"));
            // Dragging the knob 300 px right sets 50000, above the 32767 a short can hold.
            GameHost.Drag(knob.Center.X, knob.Center.Y, knob.Center.X + 300, knob.Center.Y);
            GameHost.Run(() => Assert.Equal(50000, Game.GameInfo.StartingMoney));
            GameHost.Until(() => Field<bool>(Game.LobbyState, "okToStart"));
            ClickOn(Game.LobbyState, "rectButtonStart");
            GameHost.Until(() => InState(Game.ShopState));
            ClickOn(Game.ShopState, "rectDone");
            // The host's DoneShopping reaches the peer with the full 50000, and the peer's 45000
            // is taken by the game in turn.
            Assert.Equal(50000, peer.Expect<DoneShopping>(m => m.Slot == 0).MoneyLeft);
            peer.Send(new DoneShopping { Slot = 1, MoneyLeft = 45000 });
            GameHost.Until(() => TankList.Tanks[1].Money == 45000);
        }
    }
}
