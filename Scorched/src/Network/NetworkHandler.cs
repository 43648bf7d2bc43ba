/*
 * Keeps one Lidgren client connection for the game and turns its traffic into changes to shared
 * game state. Update drains the incoming queue, rebuilds each data packet as a MessageBase and
 * dispatches it by type to a handler that writes into Scorched.GameInfo, TankList, the HUD and the
 * game-state objects. A joining peer collects info messages, and each one sets a MainMenuState
 * flag. Once GotAllInfo is true, JoinGame enters the target state. The host answers a join by
 * pausing, counting the joiner in waitingForReady and sending a snapshot through the Send methods;
 * every send here uses ReliableOrdered delivery.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Lidgren.Network;

using ScorchedNetworkMessages;
using Scorched.Actors;
using Scorched.Actors.Ai;
using Scorched.World;
using Scorched.Shots.Common;
using Scorched.Shields.Common;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.Conf;
namespace Scorched.Network
{
    /// <summary>
    /// Static state only, so there is one connection per process and every handler and sender works
    /// on the same client and game objects.
    /// </summary>
    public static class NetworkHandler
    {
        /// <summary>
        /// Counts joiners the host is still waiting on. HandlePlayerJoined raises it and pauses the
        /// game; HandlePlayerReady lowers it and unpauses once it reaches zero or below.
        /// </summary>
        static int waitingForReady = 0;
        /// <summary>
        /// Null until the first Connect, and replaced by a new NetClient on every Connect; the Send
        /// methods dereference it without a null check.
        /// </summary>
        public static NetClient client;

        /// <summary>
        /// True only when a client exists and Lidgren reports a server connection; Update and
        /// Disconnect do nothing while it is false.
        /// </summary>
        public static bool IsConnected
        {
            get { return NetworkHandler.client != null && NetworkHandler.client.ServerConnection != null; }
        }

        /// <summary>
        /// Builds a brand-new client for every call instead of reusing the old one. A live
        /// connection is shut down first, so calling this while connected moves the peer to the new
        /// address and port.
        /// </summary>
        public static void Connect(string address, int port, MessageBase hailMessage = null)
        {
            if (IsConnected)
            {
                Disconnect();
            }

            // Lidgren only completes a handshake between peers whose configurations use the same
            // application identifier, so the server must also use "Scorched".
            var config = new NetPeerConfiguration("Scorched");
            client = new NetClient(config);
            client.Start();

            if (hailMessage != null)
            {
                // The hail travels inside the connection request, so the server gets it with the
                // handshake and not as a later data message. HandleAvailableGame uses this to
                // deliver PlayerJoined.
                client.Connect(address, port, hailMessage.ToNetOutgoingMessage(client));
            }
            else
            {
                client.Connect(address, port);
            }
        }

        /// <summary>
        /// The client field stays set after shutdown, so a later Connect simply replaces it.
        /// </summary>
        public static void Disconnect()
        {
            if (IsConnected)
            {
                client.Shutdown("bye");
            }
        }

        /// <summary>
        /// Only FailedNotConnected is reported as failure; any other send result counts as success.
        /// Connect must have run first because client is used directly.
        /// </summary>
        public static bool SendMessage(MessageBase message)
        {
            NetOutgoingMessage outMsg = message.ToNetOutgoingMessage(client);

            NetSendResult res = client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
            if (res == NetSendResult.FailedNotConnected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The whole queue is read first, then dispatched in arrival order. An exception from any
        /// handler ends this call, and the messages after it in the batch are not handled because
        /// they were already taken off the queue.
        /// </summary>
        public static void Update()
        {
            if (!IsConnected)
            {
                return;
            }


            try
            {
                List<MessageBase> messages = GetMessages();

                foreach (var message in messages)
                {
                    // Message types without a case here are read and silently ignored.
                    switch (message.Type)
                    {
                        case MessageType.IncorrectGameVersion:
                            HandleIncorrectGameVersion((IncorrectGameVersion)message);
                            break;
                        case MessageType.AvailableGame:
                            HandleAvailableGame((AvailableGame)message);
                            break;
                        case MessageType.PlayerJoined:
                            HandlePlayerJoined((PlayerJoined)message);
                            break;
                        case MessageType.PlayerDisconnected:
                            HandlePlayerDisconnected((PlayerDisconnected)message);
                            break;
                        case MessageType.GameInfoChanged:
                            HandleGameInfoChanged((GameInfoChanged)message);
                            break;
                        case MessageType.TerraformerSettingsChanged:
                            HandleTerrainSettingsChanged((TerraformerSettingsChanged)message);
                            break;
                        case MessageType.TankInfo:
                            HandleTankInfo((TankInfo)message);
                            break;
                        case MessageType.HeightMapRequested:
                            HandleHeightMapRequested((HeightMapRequested)message);
                            break;
                        case MessageType.InventoryRequested:
                            HandleInventoryRequested((InventoryRequested)message);
                            break;
                        case MessageType.ActiveShots:
                            HandleActiveShots((ActiveShots)message);
                            break;
                        case MessageType.MineRequested:
                            HandleMineRequested((MineRequested)message);
                            break;
                        case MessageType.ChatMessage:
                            HandleChatMessage((ChatMessage)message);
                            break;
                        case MessageType.PlayerReady:
                            HandlePlayerReady((PlayerReady)message);
                            break;
                        case MessageType.PauseChanged:
                            HandlePausedChanged((PauseChanged)message);
                            break;
                        case MessageType.TankPositionChanged:
                            HandleTankPositionChanged((TankPositionChanged)message);
                            break;
                        case MessageType.DoneShopping:
                            HandleDoneShopping((DoneShopping)message);
                            break;
                        case MessageType.ShotFired:
                            HandleShotFired((ShotFired)message);
                            break;
                        case MessageType.ShieldActivated:
                            HandleShieldActivated((ShieldActivated)message);
                            break;
                        case MessageType.DamageDone:
                            HandleDamageDone((DamageDone)message);
                            break;
                        case MessageType.TankMoving:
                            HandleTankMoving((TankMoving)message);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged to the console, so a bad message does not stop the
                // game loop that calls Update.
                System.Console.Out.WriteLine("Got Exception in NetworkHandler.Update: {0}", e);
            }
        }




        private static void HandleIncorrectGameVersion(IncorrectGameVersion message)
        {
            Scorched.MainMenuState.IncorrectClientVersion();
        }

        /// <summary>
        /// Acts only while the main menu is searching. It stores host status and slot, binds the
        /// local player to the tank at that slot, then connects to the port the message names. The
        /// hail carries the preferred name and color, so the game server learns the player's
        /// identity during the handshake.
        /// </summary>
        private static void HandleAvailableGame(AvailableGame message)
        {
            if (Scorched.MainMenuState.IsLookingForGame)
            {
                Scorched.GameInfo.IsHost = message.IsHost;
                Scorched.GameInfo.MySlot = message.Slot;
                Scorched.Player.Tank = Actors.TankList.Tanks[message.Slot];
                PlayerJoined msg = new PlayerJoined
                {
                    Slot = message.Slot,
                    Color = Configuration.PreferedColor.ToVector3(),
                    Name = Configuration.PreferedName,
                };
                // Connect drops the connection that delivered this message and opens the new one
                // on message.Port at the configured server address.
                Connect(Configuration.ServerAddress, message.Port, msg);

                //If we creatd this game, we need to set ourself to being the host
                if (Scorched.GameInfo.IsHost)
                {
                    // A host finishes joining at once, without waiting for the GotAllInfo flags
                    // that a non-host collects through JoinGame.
                    Scorched.GameInfo.TankInfos[message.Slot].IsHost = true;
                    Scorched.MainMenuState.GameFound();
                }
            }
        }

        /// <summary>
        /// A slot must index both TankList.Tanks and GameInfo.TankInfos. With 4 tanks and 4 infos,
        /// slots 0 to 3 pass and -1 or 4 are rejected, which keeps the handlers below from indexing
        /// out of range.
        /// </summary>
        private static bool IsValidSlot(int slot)
        {
            return slot >= 0 && slot < Actors.TankList.Tanks.Count && slot < Scorched.GameInfo.TankInfos.Length;
        }

        /// <summary>
        /// Every peer records the new human player's name and color and marks them not ready. Only
        /// the host then pauses, counts the joiner and sends the snapshot. With ReliableOrdered on
        /// one channel the joiner receives it in the order sent: tank info, positions, game info,
        /// terrain settings, then inventory (or the lobby countdown), then the in-game extras.
        /// </summary>
        private static void HandlePlayerJoined(PlayerJoined message)
        {
            if (!IsValidSlot(message.Slot))
            {
                return;
            }

            //Update the game info and tank infos
            Scorched.GameInfo.TankInfos[message.Slot].IsAi = false;
            Scorched.GameInfo.TankInfos[message.Slot].Name = message.Name;
            // The message color is a Vector3 whose components are passed as floats, so they are
            // read in the 0 to 1 range XNA uses for float colors.
            Scorched.GameInfo.TankInfos[message.Slot].Color = new Microsoft.Xna.Framework.Color(message.Color.X, message.Color.Y, message.Color.Z);
            Scorched.GameInfo.TankInfos[message.Slot].IsReady = false;

            Actors.TankList.Tanks[message.Slot].Name = message.Name;
            Actors.TankList.Tanks[message.Slot].Color = message.Color;

            //Only the host sends data
            if (Scorched.GameInfo.IsHost)
            {
                Scorched.GameInfo.IsPaused = true;
                waitingForReady++;

                //Get the control from the AI and see what stage we need to send info at
                Tank tempTank = AiList.GiveControl(message.Slot);
                // Lobby is the fallback, so any current state not matched below is reported to the
                // joiner as Lobby.
                GameInfoChanged.GameStates currentStage = GameInfoChanged.GameStates.Lobby;
                if (Scorched.GameInfo.CurrentState == Scorched.ShopState)
                {
                    currentStage = GameInfoChanged.GameStates.Shop;
                }
                else if (Scorched.GameInfo.CurrentState == Scorched.StartRoundState)
                {
                    currentStage = GameInfoChanged.GameStates.StartRound;
                }
                else if (Scorched.GameInfo.CurrentState == Scorched.IngameState)
                {
                    currentStage = GameInfoChanged.GameStates.Ingame;
                }
                else if (Scorched.GameInfo.CurrentState == Scorched.EndOfRoundState)
                {
                    currentStage = GameInfoChanged.GameStates.EndOfRound;
                }

                // Sent with the default slot -1, and it also reseeds the host's own tank Random
                // objects (see SendTankInfo).
                SendTankInfo();

                //Send the positions of all the tanks
                SendTankPositions(message.Slot);

                //Update the new client's game info
                SendGameInfo(currentStage, message.Slot);

                //Update the terrain settings
                SendTerraformerSettingsChanged();

                //Send the inventory
                if (currentStage != GameInfoChanged.GameStates.Lobby)
                {
                    SendInventory(tempTank.Inventory, tempTank.Money, message.Slot);
                }
                else
                {
                    Scorched.LobbyState.StartCountdown();
                }
                //We need to send even more info if we are in gameplay
                if (currentStage == GameInfoChanged.GameStates.Ingame)
                {
                    SendHeightMap(message.Slot);
                    SendActiveShots(message.Slot);
                    SendMines(message.Slot);
                    // SendActiveShields skips the joiner's own slot because that index equals
                    // sendToSlot.
                    SendActiveShields(message.Slot);
                }
            }
        }

        /// <summary>
        /// Announces the leaver in both lobby and HUD. If the leaver was host, the lowest-index
        /// human slot other than the leaver's becomes the successor, and only the peer in that slot
        /// sets its own IsHost. Example: slot 0 host leaves, slot 1 AI, slots 2 and 3 human, so
        /// slot 2 takes over and slot 3 changes nothing.
        /// </summary>
        private static void HandlePlayerDisconnected(PlayerDisconnected message)
        {
            if (!IsValidSlot(message.Slot))
            {
                return;
            }
            string disconnected = string.Format("{0} disconnected", Scorched.GameInfo.TankInfos[message.Slot].Name);
            Scorched.LobbyState.AddTransmission(disconnected, Configuration.SystemTransmissionColor);
            Hud.Hud.AddTransmission(disconnected, Configuration.SystemTransmissionColor);

            if (Scorched.GameInfo.TankInfos[message.Slot].IsHost)
            {
                for (int i = 0; i < Scorched.GameInfo.TankInfos.Length; i++)
                {
                    if (i != message.Slot && !Scorched.GameInfo.TankInfos[i].IsAi)
                    {
                        if (i == Scorched.GameInfo.MySlot)
                        {
                            //I'm the new host
                            Hud.Hud.AddTransmission("You are now the host!", Configuration.SystemTransmissionColor);
                            Scorched.LobbyState.AddTransmission("You are now the host!", Configuration.SystemTransmissionColor);
                            Scorched.GameInfo.IsHost = true;
                        }
                        // Breaking on the first human candidate means exactly one successor is
                        // chosen, whether or not it is this peer.
                        break;
                    }
                }
            }

            // This runs after succession, so a newly promoted host also hands the slot to the AI
            // and rebroadcasts tank info.
            if (Scorched.GameInfo.IsHost)
            {
                AiList.TakeOver(message.Slot);
                SendTankInfo();
            }
        }

        /// <summary>
        /// Copies the shared settings and applies weather and sky on every call. It then either
        /// records the target state for a pending join, or, once already in a game, switches state
        /// right away.
        /// </summary>
        private static void HandleGameInfoChanged(GameInfoChanged message)
        {
            Scorched.GameInfo.AiAmountDefensive = message.AiAmountDefensive;
            Scorched.GameInfo.AiAmountStupid = message.AiAmountStupid;
            // TimeOfDay arrives as a short (see SendGameInfo) and is cast back to the enum, so
            // both sides must share the enum's numbering.
            Scorched.GameInfo.TimeOfDay = (Weather.TimesOfDay)message.TimeOfDay;
            Scorched.GameInfo.SimultaneousTurns = message.SimultaneousTurns;
            Scorched.GameInfo.TotalRounds = message.TotalRounds;
            Scorched.GameInfo.StartingMoney = message.StartingMoney;
            Scorched.GameInfo.CurrentRound = message.CurrentRound;
            Weather.Setup(Scorched.GameInfo.TimeOfDay);
            SkyDome.TimeOfDay = Scorched.GameInfo.TimeOfDay;

            if (Scorched.MainMenuState.IsLookingForGame)
            {
                //This handles what state we are supposed to go to
                Scorched.MainMenuState.GotGameInfo = true;

                // Starting money is only provisional; a later InventoryRequested overwrites it
                // with the money the host sends.
                Scorched.Player.Tank.Money = Scorched.GameInfo.StartingMoney;
                // The host sends the height map, shots and mines only for the Ingame stage, so for
                // every other stage the flags are set here to keep GotAllInfo from waiting for
                // messages that will not come.
                if (message.CurrentGameState != GameInfoChanged.GameStates.Ingame)
                {
                    //These 3 are not necessary if we are at a later gamestate
                    Scorched.MainMenuState.GotShotHandler = true;
                    Scorched.MainMenuState.GotTerrain = true;
                    Scorched.MainMenuState.GotInventory = true;
                }
                switch (message.CurrentGameState)
                {
                    case GameInfoChanged.GameStates.Lobby:
                        Scorched.MainMenuState.NextGameState = Scorched.LobbyState;
                        break;
                    case GameInfoChanged.GameStates.StartRound:
                        Scorched.MainMenuState.NextGameState = Scorched.StartRoundState;
                        break;
                    case GameInfoChanged.GameStates.Shop:
                        Scorched.MainMenuState.NextGameState = Scorched.ShopState;
                        break;
                    case GameInfoChanged.GameStates.Ingame:
                        Scorched.MainMenuState.NextGameState = Scorched.IngameState;
                        break;
                    case GameInfoChanged.GameStates.EndOfRound:
                        Scorched.MainMenuState.NextGameState = Scorched.EndOfRoundState;
                        break;
                }

                // Each handler that records joining info repeats this check, so JoinGame runs from
                // whichever of them arrives when the set is complete, whatever the arrival order.
                if (Scorched.MainMenuState.GotAllInfo)
                {
                    JoinGame();
                }
            }
            else
            {
                // When already in a game, the state changes immediately. StartRound goes through
                // LobbyState.StartGame instead of setting CurrentState here, and EndOfRound only
                // sets the state with no setup call.
                switch (message.CurrentGameState)
                {
                    case GameInfoChanged.GameStates.Lobby:
                        Scorched.GameInfo.CurrentState = Scorched.LobbyState;
                        Scorched.LobbyState.LoadGameInfo(Scorched.GameInfo);
                        break;
                    case GameInfoChanged.GameStates.StartRound:
                        Scorched.LobbyState.StartGame();
                        break;
                    case GameInfoChanged.GameStates.Shop:
                        Scorched.GameInfo.CurrentState = Scorched.ShopState;
                        Hud.Hud.CalculateVisibleInventory();
                        Scorched.ShopState.Setup();
                        break;
                    case GameInfoChanged.GameStates.Ingame:
                        Scorched.GameInfo.CurrentState = Scorched.IngameState;
                        Hud.Hud.CalculateVisibleInventory();
                        Scorched.IngameState.Setup();
                        break;
                    case GameInfoChanged.GameStates.EndOfRound:
                        Scorched.GameInfo.CurrentState = Scorched.EndOfRoundState;
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the host's seed to this peer's terraformer settings, then copies every shape
        /// parameter from the message.
        /// </summary>
        private static void HandleTerrainSettingsChanged(TerraformerSettingsChanged message)
        {
            Scorched.GameInfo.TerraformerSettings.SeedRandom(message.RandomSeed);

            Scorched.GameInfo.TerraformerSettings.TerrainTypeName = message.TerrainTypeName;
            Scorched.GameInfo.TerraformerSettings.DissortMaxHeight = message.DissortMaxHeight;
            Scorched.GameInfo.TerraformerSettings.DissortMaxPointyness = message.DissortMaxPointyness;
            Scorched.GameInfo.TerraformerSettings.DissortMaxRadius = message.DissortMaxRadius;
            Scorched.GameInfo.TerraformerSettings.DissortMaxSteepness = message.DissortMaxSteepness;
            Scorched.GameInfo.TerraformerSettings.DissortMinHeight = message.DissortMinHeight;
            Scorched.GameInfo.TerraformerSettings.DissortMinPointyness = message.DissortMinPointyness;
            Scorched.GameInfo.TerraformerSettings.DissortMinRadius = message.DissortMinRadius;
            Scorched.GameInfo.TerraformerSettings.DissortMinSteepness = message.DissortMinSteepness;
            Scorched.GameInfo.TerraformerSettings.DissortNumberOfHills = message.DissortNumberOfHills;
            Scorched.GameInfo.TerraformerSettings.MaxHeight = message.MaxHeight;
            Scorched.GameInfo.TerraformerSettings.MaxPointyness = message.MaxPointyness;
            Scorched.GameInfo.TerraformerSettings.MaxRadius = message.MaxRadius;
            Scorched.GameInfo.TerraformerSettings.MaxSteepness = message.MaxSteepness;
            Scorched.GameInfo.TerraformerSettings.MinHeight = message.MinHeight;
            Scorched.GameInfo.TerraformerSettings.MinPointyness = message.MinPointyness;
            Scorched.GameInfo.TerraformerSettings.MinRadius = message.MinRadius;
            Scorched.GameInfo.TerraformerSettings.MinSteepness = message.MinSteepness;
            Scorched.GameInfo.TerraformerSettings.NumberOfHills = message.NumberOfHills;

            // Marks terrain as received as soon as settings arrive, in any game state.
            Scorched.MainMenuState.GotTerrain = true;

            //Make sure the lobby updates with the new information
            if (Scorched.GameInfo.CurrentState == Scorched.LobbyState ||
                (Scorched.GameInfo.CurrentState == Scorched.MainMenuState && Scorched.MainMenuState.NextGameState != Scorched.LobbyState))
            {
                Scorched.LobbyState.LoadTerraformerSettings(Scorched.GameInfo.TerraformerSettings);
            }

            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Updates both the tank and its info entry for one slot. The tank's Random is rebuilt from
        /// the seed the host sent, and SendTankInfo rebuilds the host's Random from the same seed,
        /// so both sides start the same sequence.
        /// </summary>
        private static void HandleTankInfo(TankInfo message)
        {
            if (!IsValidSlot(message.Slot))
            {
                return;
            }
            Actors.TankList.Tanks[message.Slot].Name = message.Name;
            Actors.TankList.Tanks[message.Slot].Color = message.Color;
            Actors.TankList.Tanks[message.Slot].Random = new System.Random(message.RandomSeed);

            Scorched.GameInfo.TankInfos[message.Slot].Name = message.Name;
            Scorched.GameInfo.TankInfos[message.Slot].Color = new Microsoft.Xna.Framework.Color(message.Color);
            Scorched.GameInfo.TankInfos[message.Slot].IsAi = message.IsAi;
            // AI tanks count as ready at once; human slots stay not ready until, for example,
            // HandleDoneShopping marks them.
            Scorched.GameInfo.TankInfos[message.Slot].IsReady = message.IsAi;
            Scorched.GameInfo.TankInfos[message.Slot].IsHost = message.IsHost;

            // A counter, not a flag: SendTankInfo sends one message per slot, so it grows by one
            // for each slot received.
            Scorched.MainMenuState.GotTankInfo++;
            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Expects 500 by 500 cells of a 4-byte float height and a 2-byte type code, 1,500,000
        /// bytes in all, read in the same x-outer, y-inner order that SendHeightMap writes. A
        /// shorter buffer makes a read throw, and Update catches it.
        /// </summary>
        private static void HandleHeightMapRequested(HeightMapRequested message)
        {
            //The terrain built from the terraformer settings must be done before the host's is laid over it
            Terraformer.AbortThread();
            // BinaryReader reads little-endian values, which match the BitConverter bytes
            // SendHeightMap writes on little-endian machines.
            BinaryReader br = new BinaryReader(new MemoryStream(message.HeightMap));
            for (int x = 0; x < 500; x++)
            {
                for (int y = 0; y < 500; y++)
                {
                    var height = br.ReadSingle();
                    var type = br.ReadInt16();

                    // Starting from dirt means any type code outside 0 to 4 is drawn as dirt, the
                    // same default SendHeightMap uses for unknown colors.
                    var typeColor = Terrain.ColorDirt;
                    if (type == 0)
                    {
                        typeColor = Terrain.ColorDirt;
                    }
                    else if (type == 1)
                    {
                        typeColor = Terrain.ColorLava;
                    }
                    else if (type == 2)
                    {
                        typeColor = Terrain.ColorMoltenLava;
                    }
                    else if (type == 3)
                    {
                        typeColor = Terrain.ColorNormal;
                    }
                    else if (type == 4)
                    {
                        typeColor = Terrain.ColorPlastic;
                    }
                    // Indices are passed as (y, x), mirroring the GetHeight(y, x) and GetColor(y,
                    // x) calls on the sending side, so each cell lands where it was read.
                    Terrain.HeightMap.UpdateVertx(y, x, height, typeColor);
                }
            }
            // Normals and the shadow map are rebuilt once over the full map after every vertex is
            // written, not per cell.
            Terrain.UpdateNormals(0, Terrain.HeightMapSize, 0, Terrain.HeightMapSize);
            ShadowMap.UpdateShadowMap();

            Scorched.MainMenuState.GotTerrain = true;

            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Replaces the local inventory with the host's copy. The 99 Single Shot entry goes in
        /// before the host's shots, so Shots has at least one entry when Shots[0] is read below.
        /// The texts are "name;value;" pairs. For example, "Basic;50;Force;20;" splits into
        /// Basic/50 and Force/20.
        /// </summary>
        private static void HandleInventoryRequested(InventoryRequested message)
        {
            Scorched.Player.Tank.Inventory.Shields.Clear();
            Scorched.Player.Tank.Inventory.Shots.Clear();

            Scorched.Player.Tank.Inventory.Shots.Add(new Inventory.Pair("Single Shot", 99));

            // Empty entries are dropped, so the trailing ';' from SendInventory leaves no blank
            // item. An odd item count makes shields[i + 1] go out of range, and a non-numeric
            // value makes int.Parse throw, both caught in Update.
            var shields = message.Shields.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < shields.Length; i += 2)
            {
                var name = shields[i];
                var value = int.Parse(shields[i + 1]);
                Scorched.Player.Tank.Inventory.AddShield(name, value);
                // Only the first shield pair becomes the selected and active shield.
                if (i == 0)
                {
                    Scorched.Player.Tank.Inventory.SelectedShield = name;
                    Scorched.Player.Tank.Inventory.ActiveShield = Shield.CreateShield(name, value, Scorched.Player.Tank);
                }
            }

            var shots = message.Shots.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < shots.Length; i += 2)
            {
                var name = shots[i];
                var value = int.Parse(shots[i + 1]);
                Scorched.Player.Tank.Inventory.AddShot(name, value);
            }

            // Defaults the selection to the first shot, and to the first shield when any shield
            // exists, so no selection refers to an item from the cleared inventory.
            Scorched.Player.Tank.Inventory.SelectedShot = Scorched.Player.Tank.Inventory.Shots[0].Name;
            if (Scorched.Player.Tank.Inventory.Shields.Count > 0)
                Scorched.Player.Tank.Inventory.SelectedShield = Scorched.Player.Tank.Inventory.Shields[0].Name;
            Scorched.Player.Tank.Money = message.Money;

            Hud.Hud.CalculateVisibleInventory();

            Scorched.MainMenuState.GotInventory = true;

            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Shots are separated by '!' (see SendActiveShots) and appended to the shots already in
        /// ShotHandler rather than replacing them. The CurrentCulture swap applies only while
        /// CreateShot parses.
        /// </summary>
        private static void HandleActiveShots(ActiveShots message)
        {
            var shots = message.SerializedShots.Split(new[] { "!" }, StringSplitOptions.RemoveEmptyEntries);
            // Shots are written and read in the invariant culture, so peers with other decimal
            // separators read the same numbers.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            foreach (var shot in shots)
            {
                if (shot != "")
                {
                    var shotObj = Shot.CreateShot(shot);
                    ShotHandler.Shots.Add(shotObj);
                }
            }
            CultureInfo.CurrentCulture = culture;

            Scorched.MainMenuState.GotShotHandler = true;

            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// Each message adds one mine, so sending the same mine twice places two.
        /// </summary>
        private static void HandleMineRequested(MineRequested message)
        {
            TankList.Mines.Add(new Mine(new Microsoft.Xna.Framework.Vector3(message.X, message.Y, message.Z), message.Rotate));

            // Mines set no Got flag; this only repeats the join check, since GotAllInfo may
            // already be true when mines arrive.
            if (Scorched.MainMenuState.IsLookingForGame && Scorched.MainMenuState.GotAllInfo)
            {
                JoinGame();
            }
        }

        /// <summary>
        /// The sender slot is validated even for system messages, because the color lookup for
        /// player messages indexes Tanks by it. The text is shown in both lobby and HUD.
        /// </summary>
        private static void HandleChatMessage(ChatMessage message)
        {
            if (!IsValidSlot(message.From))
            {
                return;
            }
            string txt = message.Text;
            var color = message.IsSystemMessage ? Configuration.SystemTransmissionColor : Actors.TankList.Tanks[message.From].TextColor;
            Scorched.LobbyState.AddTransmission(txt, color);
            Hud.Hud.AddTransmission(txt, color);
        }

        /// <summary>
        /// Only the host acts. When the waiting count drops to zero or below, it is clamped to 0
        /// and the game unpauses, and the new pause state is broadcast with a connect notice.
        /// Example: two joiners give a count of 2; the first PlayerReady leaves 1 and stays paused;
        /// the second reaches 0 and names the second player.
        /// </summary>
        private static void HandlePlayerReady(PlayerReady message)
        {
            if (!IsValidSlot(message.Slot))
            {
                return;
            }
            if (Scorched.GameInfo.IsHost)
            {
                waitingForReady--;
                if (waitingForReady <= 0)
                {
                    waitingForReady = 0;
                    Scorched.GameInfo.IsPaused = false;

                    var msg = string.Format("System: {0} connected!", Actors.TankList.Tanks[message.Slot].Name);
                    Hud.Hud.AddTransmission(msg, Configuration.SystemTransmissionColor);
                    // The host adds the notice to its own HUD above; other peers show it through
                    // HandlePausedChanged when this arrives.
                    SendGamePausedChanged(msg);
                }
            }
        }

        /// <summary>
        /// Takes the pause flag as sent and shows the reason text in the HUD.
        /// </summary>
        private static void HandlePausedChanged(PauseChanged message)
        {
            Scorched.GameInfo.IsPaused = message.IsPaused;
            Hud.Hud.AddTransmission(message.Reason, Configuration.SystemTransmissionColor);
        }

        private static void HandleTankPositionChanged(TankPositionChanged message)
        {
            if (!IsValidSlot(message.TankId))
            {
                return;
            }
            // Position is overwritten directly with no move animation; HandleTankMoving is the
            // path that sets a destination.
            Actors.TankList.Tanks[message.TankId].Position = new Microsoft.Xna.Framework.Vector3(message.X, message.Y, message.Z);
        }

        /// <summary>
        /// Marks the slot ready and syncs its remaining money. The shop countdown is started on
        /// every such message, not only when the last player finishes.
        /// </summary>
        private static void HandleDoneShopping(DoneShopping message)
        {
            if (!IsValidSlot(message.Slot))
            {
                return;
            }
            Scorched.GameInfo.TankInfos[message.Slot].IsReady = true;
            TankList.Tanks[message.Slot].Money = message.MoneyLeft;

            Scorched.ShopState.StartCountdown();
        }

        /// <summary>
        /// Copies the sender's aim and selected shot onto this peer's copy of the tank, then fires
        /// it locally, so each peer builds the resulting shots itself.
        /// </summary>
        public static void HandleShotFired(ShotFired message)
        {
            if (!IsValidSlot(message.From))
            {
                return;
            }
            TankList.Tanks[message.From].Rotate = message.Rotate;
            TankList.Tanks[message.From].Angle = message.Angle;
            TankList.Tanks[message.From].Power = message.Power;
            TankList.Tanks[message.From].Inventory.SelectedShot = message.Shot;
            ShotHandler.AddShots(TankList.Tanks[message.From].Fire());
        }

        public static void HandleShieldActivated(ShieldActivated message)
        {
            if (!IsValidSlot(message.From))
            {
                return;
            }
            // The shield name comes from ActiveShield.ToString() in SendActiveShields, so that
            // string must be one CreateShield accepts. Any current shield is replaced.
            TankList.Tanks[message.From].Inventory.ActiveShield = Shield.CreateShield(message.Shield, message.HitPoints, TankList.Tanks[message.From]);
        }

        public static void HandleTankMoving(TankMoving message)
        {
            if (!IsValidSlot(message.Tank))
            {
                return;
            }
            // Sets the moving state and target; the movement itself is left to the tank's own
            // update.
            TankList.Tanks[message.Tank].State = Tank.States.Moving;
            TankList.Tanks[message.Tank].Destination = message.Destination;
        }

        /// <summary>
        /// Applies damage, then pays any reward to the slot that caused it. DoneTo is checked
        /// against Tanks only, not TankInfos. The reward is rounded half up: 12.5 gives Floor(13.0)
        /// = 13, 12.4 gives 12, and -0.6 gives -1, which pays nothing because the reward must be
        /// above 0.
        /// </summary>
        public static void HandleDamageDone(DamageDone message)
        {
            if (message.DoneTo >= 0 && message.DoneTo < Actors.TankList.Tanks.Count)
            {
                TankList.Tanks[message.DoneTo].TakeDamage(message.Damage, message.AffectOnlyShield);
            }
            float reward = (float)Math.Floor(message.Reward + 0.5);
            if (reward > 0 && IsValidSlot(message.DoneBy))
            {
                TankList.Tanks[message.DoneBy].Money += (int)reward;
                // The award text appears only when the rewarded slot matches the local player's
                // tank Id.
                if (message.DoneBy == Scorched.Player.Tank.Id)
                {
                    Hud.Hud.AddCashAwardText(
                        string.Format(
                            "${0} Cash Awarded to {1}",
                            (int)reward,
                            TankList.Tanks[message.DoneBy].Name
                            )
                        );
                }
            }
        }

        /// <summary>
        /// Prepares the state chosen in HandleGameInfoChanged. EndOfRound has no branch here, so
        /// that path only calls GameFound.
        /// </summary>
        private static void JoinGame()
        {
            if (Scorched.MainMenuState.NextGameState == Scorched.LobbyState)
            {
                Scorched.LobbyState.LoadGameInfo(Scorched.GameInfo);
            }
            else if (Scorched.MainMenuState.NextGameState == Scorched.StartRoundState)
            {
                Scorched.StartRoundState.Setup();
            }
            else if (Scorched.MainMenuState.NextGameState == Scorched.ShopState)
            {
                Hud.Hud.CalculateVisibleInventory();
                Scorched.ShopState.Setup();
            }
            else if (Scorched.MainMenuState.NextGameState == Scorched.IngameState)
            {
                Hud.Hud.CalculateVisibleInventory();
                Scorched.IngameState.Setup();
            }
            Scorched.MainMenuState.GameFound();
        }

        /// <summary>
        /// Announces the local slot, so the message always describes this peer leaving.
        /// </summary>
        public static void SendPlayerDisconnected(short sendToSlot = -1)
        {
            var outMsg = new PlayerDisconnected
            {
                Slot = Scorched.GameInfo.MySlot
            }.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Sends the current local pause flag, so IsPaused must be set before calling;
        /// HandlePlayerReady sets it to false first.
        /// </summary>
        private static void SendGamePausedChanged(string reason, short sendToSlot = -1)
        {
            var outMsg = new PauseChanged
            {
                IsPaused = Scorched.GameInfo.IsPaused,
                Reason = reason
            }.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Round counts and time of day are cast to short for the wire, so values above 32767 would
        /// wrap. HandleGameInfoChanged casts TimeOfDay back to the enum.
        /// </summary>
        public static void SendGameInfo(GameInfoChanged.GameStates currentGameState, short sendToSlot = -1)
        {
            NetOutgoingMessage outMsg;
            var message = new GameInfoChanged
            {
                SendToSlot = sendToSlot,
                AiAmountDefensive = Scorched.GameInfo.AiAmountDefensive,
                AiAmountStupid = Scorched.GameInfo.AiAmountStupid,
                CurrentGameState = currentGameState,
                CurrentRound = (short)Scorched.GameInfo.CurrentRound,
                SimultaneousTurns = Scorched.GameInfo.SimultaneousTurns,
                StartingMoney = Scorched.GameInfo.StartingMoney,
                TimeOfDay = (short)Scorched.GameInfo.TimeOfDay,
                TotalRounds = (short)Scorched.GameInfo.TotalRounds
            };
            outMsg = message.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Always addressed to slot -1. It sends the settings' Seed, which receivers apply through
        /// SeedRandom.
        /// </summary>
        public static void SendTerraformerSettingsChanged()
        {
            var terraformerSeed = Scorched.GameInfo.TerraformerSettings.Seed;

            NetOutgoingMessage outMsg;
            var message = new TerraformerSettingsChanged
            {
                SendToSlot = -1,
                RandomSeed = terraformerSeed,
                TerrainTypeName = Scorched.GameInfo.TerraformerSettings.TerrainTypeName,
                NumberOfHills = Scorched.GameInfo.TerraformerSettings.NumberOfHills,
                MaxHeight = Scorched.GameInfo.TerraformerSettings.MaxHeight,
                MinHeight = Scorched.GameInfo.TerraformerSettings.MinHeight,
                MaxRadius = Scorched.GameInfo.TerraformerSettings.MaxRadius,
                MinRadius = Scorched.GameInfo.TerraformerSettings.MinRadius,
                MaxPointyness = Scorched.GameInfo.TerraformerSettings.MaxPointyness,
                MinPointyness = Scorched.GameInfo.TerraformerSettings.MinPointyness,
                MaxSteepness = Scorched.GameInfo.TerraformerSettings.MaxSteepness,
                MinSteepness = Scorched.GameInfo.TerraformerSettings.MinSteepness,
                DissortNumberOfHills = Scorched.GameInfo.TerraformerSettings.DissortNumberOfHills,
                DissortMaxHeight = Scorched.GameInfo.TerraformerSettings.DissortMaxHeight,
                DissortMinHeight = Scorched.GameInfo.TerraformerSettings.DissortMinHeight,
                DissortMaxRadius = Scorched.GameInfo.TerraformerSettings.DissortMaxRadius,
                DissortMinRadius = Scorched.GameInfo.TerraformerSettings.DissortMinRadius,
                DissortMaxPointyness = Scorched.GameInfo.TerraformerSettings.DissortMaxPointyness,
                DissortMinPointyness = Scorched.GameInfo.TerraformerSettings.DissortMinPointyness,
                DissortMaxSteepness = Scorched.GameInfo.TerraformerSettings.DissortMaxSteepness,
                DissortMinSteepness = Scorched.GameInfo.TerraformerSettings.DissortMinSteepness
            };
            outMsg = message.ToNetOutgoingMessage(client);

            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// For each slot, draws the next value of that tank's Random as a fresh seed, sends it,
        /// then rebuilds the host's Random from the same seed, so host and receivers start
        /// identical sequences. It loops over TankInfos.Length but indexes Tanks, so Tanks needs at
        /// least that many entries.
        /// </summary>
        public static void SendTankInfo(short sendToSlot = -1)
        {
            for (short i = 0; i < Scorched.GameInfo.TankInfos.Length; i++)
            {
                var randomSeed = Actors.TankList.Tanks[i].Random.Next();
                NetOutgoingMessage outMsg;
                var message = new TankInfo
                {
                    SendToSlot = sendToSlot,
                    Slot = i,
                    RandomSeed = randomSeed,
                    Name = Scorched.GameInfo.TankInfos[i].Name,
                    Color = Scorched.GameInfo.TankInfos[i].Color.ToVector3(),
                    IsHost = Scorched.GameInfo.TankInfos[i].IsHost,
                    IsAi = Scorched.GameInfo.TankInfos[i].IsAi
                };
                outMsg = message.ToNetOutgoingMessage(client);

                client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
                Actors.TankList.Tanks[i].Random = new System.Random(randomSeed);
            }
        }

        /// <summary>
        /// One message per tank, keyed by the tank's Id cast to short; receivers index Tanks by
        /// that value.
        /// </summary>
        public static void SendTankPositions(short sendToSlot = -1)
        {
            foreach (var tank in Actors.TankList.Tanks)
            {
                NetOutgoingMessage outMsg;
                var message = new TankPositionChanged
                {
                    SendToSlot = sendToSlot,
                    TankId = (short)tank.Id,
                    X = tank.Position.X,
                    Y = tank.Position.Y,
                    Z = tank.Position.Z
                };
                outMsg = message.ToNetOutgoingMessage(client);
                client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// Packs the whole 500 by 500 map, 6 bytes per cell, into one message of 1,500,000 bytes.
        /// Colors are compared exactly, and any color that is none of the five known ones is sent
        /// as type 0, dirt.
        /// </summary>
        public static void SendHeightMap(short sendToSlot = -1)
        {
            NetOutgoingMessage outMsg;
            using (var ms = new MemoryStream())
            {
                for (int x = 0; x < 500; x++)
                {
                    for (int y = 0; y < 500; y++)
                    {
                        float height = Terrain.HeightMap.GetHeight(y, x);
                        short type = 0;
                        var color = Terrain.HeightMap.GetColor(y, x);
                        if (color == Terrain.ColorDirt)
                        {
                            type = 0;
                        }
                        else if (color == Terrain.ColorLava)
                        {
                            type = 1;
                        }
                        else if (color == Terrain.ColorMoltenLava)
                        {
                            type = 2;
                        }
                        else if (color == Terrain.ColorNormal)
                        {
                            type = 3;
                        }
                        else if (color == Terrain.ColorPlastic)
                        {
                            type = 4;
                        }

                        // GetBytes(float) gives 4 bytes and GetBytes(short) gives 2, in the
                        // machine's byte order, so each cell is exactly the 6 bytes the reader
                        // expects.
                        ms.Write(BitConverter.GetBytes(height), 0, 4);
                        ms.Write(BitConverter.GetBytes(type), 0, 2);
                    }
                }

                var message = new HeightMapRequested
                {
                    SendToSlot = sendToSlot,
                    HeightMap = ms.ToArray()
                };
                outMsg = message.ToNetOutgoingMessage(client);
                client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// Each shot's text is followed by '!', the separator HandleActiveShots splits on.
        /// Serializing under the invariant culture keeps decimal separators the same as the
        /// receiver's parse. With no shots the payload is empty, and the receiver adds nothing but
        /// still sets GotShotHandler.
        /// </summary>
        public static void SendActiveShots(short sendToSlot = -1)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            foreach (var shot in ShotHandler.Shots)
            {
                sb.Append(shot.Serialize()).Append("!");
            }
            CultureInfo.CurrentCulture = culture;

            NetOutgoingMessage outMsg;
            var message = new ActiveShots
            {
                SendToSlot = sendToSlot,
                SerializedShots = sb.ToString()
            };
            outMsg = message.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// One message per mine; a peer receiving them adds each one, so sending twice duplicates
        /// mines.
        /// </summary>
        public static void SendMines(short sendToSlot = -1)
        {
            foreach (var mine in TankList.Mines)
            {
                NetOutgoingMessage outMsg;
                var message = new MineRequested
                {
                    SendToSlot = sendToSlot,
                    X = mine.Position.X,
                    Y = mine.Position.Y,
                    Z = mine.Position.Z,
                    Rotate = mine.Rotate
                };
                outMsg = message.ToNetOutgoingMessage(client);
                client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// Writes shields and shots as "name;value;" runs, e.g. shields Basic 50 and Force 20 give
        /// "Basic;50;Force;20;". HandleInventoryRequested splits this on ';', so a name containing
        /// ';' would shift the pairing.
        /// </summary>
        public static void SendInventory(Inventory inventory, int money, short sendToSlot = -1)
        {
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            foreach (var shield in inventory.Shields)
            {
                sb1.Append(string.Format("{0};{1};", shield.Name, shield.Value));
            }

            foreach (var shot in inventory.Shots)
            {
                sb2.Append(string.Format("{0};{1};", shot.Name, shot.Value));
            }

            NetOutgoingMessage outMsg;
            var message = new InventoryRequested
            {
                SendToSlot = sendToSlot,
                Shields = sb1.ToString(),
                Shots = sb2.ToString(),
                Money = money,
            };
            outMsg = message.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Sends every tank with a non-null active shield except the one whose index equals
        /// sendToSlot; with the default -1 no tank is skipped. Hit points are cast to short for the
        /// wire.
        /// </summary>
        public static void SendActiveShields(short sendToSlot = -1)
        {
            for (int i = 0; i < Actors.TankList.Tanks.Count; i++)
            {
                if (i != sendToSlot && Actors.TankList.Tanks[i].Inventory.ActiveShield != null)
                {
                    var msg = new ShieldActivated
                    {
                        SendToSlot = sendToSlot,
                        From = (short)Actors.TankList.Tanks[i].Id,
                        Shield = Actors.TankList.Tanks[i].Inventory.ActiveShield.ToString(),
                        HitPoints = (short)Actors.TankList.Tanks[i].Inventory.ActiveShield.HitPoints
                    }.ToNetOutgoingMessage(client);
                    client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
                }
            }
        }

        /// <summary>
        /// Reports the local slot; the host's HandlePlayerReady lowers its waiting count when this
        /// arrives.
        /// </summary>
        public static void SendPlayerReady(short sendToSlot = -1)
        {
            NetOutgoingMessage outMsg;
            var message = new PlayerReady
            {
                SendToSlot = sendToSlot,
                Slot = Scorched.GameInfo.MySlot
            };
            outMsg = message.ToNetOutgoingMessage(client);
            client.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Reads until the queue is empty. Only Data messages are rebuilt as MessageBase, and every
        /// other Lidgren message type is read and dropped here.
        /// </summary>
        private static List<MessageBase> GetMessages()
        {
            List<MessageBase> messages = new List<MessageBase>();
            NetIncomingMessage msg;
            while ((msg = client.ReadMessage()) != null)
            {
                if (msg.MessageType == NetIncomingMessageType.Data)
                {
                    messages.Add(MessageBase.Load(msg));
                }
            }
            return messages;
        }
    }
}
