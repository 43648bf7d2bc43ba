/*
 * Covers three areas through the running game: how config.txt round-trips and reads bad input, how
 * a new resolution moves the menu's buttons, and how a name and colour picked in the menu reach
 * both the connect request and the player's tank. Settings are read and written on the game's
 * thread through GameHost.Run and Get, and the menu is driven with real clicks and key presses.
 * Each test saves the values it changes and puts them back in a finally block, so tests that run
 * later in the shared "Game" collection see the same settings.
 */
using System;
using System.IO;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Scorched.Conf;
using ScorchedNetworkMessages;
using Xunit;
using static Scorched.Tests.GameFlowTests;
using Game = global::Scorched.Scorched;

namespace Scorched.Tests
{
    /// <summary>
    /// config.txt beside the program, and the name and colour chosen in the main menu.
    /// </summary>
    [Collection("Game")]
    public class SettingsTests
    {
        /// <summary>
        /// AppContext.BaseDirectory is the folder of the test binaries, so this is the file
        /// Configuration reads and writes while the tests run.
        /// </summary>
        static readonly string configPath = Path.Combine(AppContext.BaseDirectory, "config.txt");

        /// <summary>
        /// Runs entirely inside one Run call, so no frame can read the settings while they are half
        /// changed.
        /// </summary>
        [Fact]
        public void ConfigFileKeepsTheSettingsAndSkipsWhatItCannotRead()
        {
            GameHost.Run(() =>
            {
                // A null here records that there was no file, and the finally block then deletes
                // the one that Save creates.
                string before = File.Exists(configPath) ? File.ReadAllText(configPath) : null;
                // The four values are saved so that the finally block can put the game's settings
                // back whether an assertion fails or not.
                var (width, name, color, address) = (Configuration.ScreenWidth, Configuration.PreferedName, Configuration.PreferedColor, Configuration.ServerAddress);
                try
                {
                    Configuration.ScreenWidth = 1280;
                    Configuration.PreferedName = "Bob 7";
                    Configuration.PreferedColor = new Color(1, 2, 3);
                    Configuration.ServerAddress = "127.0.0.1";
                    Configuration.Save();
                    // Each value is changed after Save, so the assertions after Load can only pass
                    // if it really reads them back from the file.
                    Configuration.ScreenWidth = 800;
                    Configuration.PreferedName = "";
                    Configuration.PreferedColor = Color.Red;
                    Configuration.ServerAddress = "";
                    Configuration.Load();
                    Assert.Equal(1280, Configuration.ScreenWidth);
                    Assert.Equal("Bob 7", Configuration.PreferedName);
                    Assert.Equal(new Color(1, 2, 3), Configuration.PreferedColor);
                    Assert.Equal("127.0.0.1", Configuration.ServerAddress);

                    // An unknown key is skipped; a value that can't be parsed keeps its default and
                    // ends the reading, so later lines keep theirs too.
                    File.WriteAllText(configPath, "Unknown=1\nPreferedName=Ann\nScreenWidth=wide\nServerAddress=late\n");
                    // Traced through the written text: Unknown is skipped, Ann is read, "wide"
                    // fails to parse so ScreenWidth stays 1280 from the previous Load, and the
                    // ServerAddress=late line is never reached.
                    Configuration.Load();
                    Assert.Equal("Ann", Configuration.PreferedName);
                    Assert.Equal(1280, Configuration.ScreenWidth);
                    Assert.Equal("127.0.0.1", Configuration.ServerAddress);
                }
                finally
                {
                    (Configuration.ScreenWidth, Configuration.PreferedName, Configuration.PreferedColor, Configuration.ServerAddress) = (width, name, color, address);
                    // This restores the file exactly, or removes it if it did not exist before the
                    // test.
                    if (before == null)
                        File.Delete(configPath);
                    else
                        File.WriteAllText(configPath, before);
                }
            });
        }

        [Fact]
        public void ANewResolutionFromTheOptionsPlacesTheMenuForTheNewSize()
        {
            // The menu object is read once and reused, because its rectangle fields are read again
            // after the resolution changes.
            BackToTheMenu();
            object menu = GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu"));
            try
            {
                ChooseResolution(menu, "rectRight");
                GameHost.Run(() =>
                {
                    // From the starting 1024x768, one step right gives a viewport 1152 wide. The
                    // Find Game button is expected centred as a span 630 wide: (1152 − 630) / 2 =
                    // 261.
                    Assert.Equal(1152, Game.GraphicsManager.GraphicsDevice.Viewport.Width);
                    Assert.Equal((1152 - 630) / 2, Field<Rectangle>(menu, "rectFindGame").X);
                });
            }
            finally
            {
                // One step left again returns to the starting resolution, so the other tests find
                // the menu laid out as before.
                ChooseResolution(menu, "rectLeft");
            }
        }

        /// <summary>
        /// Options, one step with an arrow (the list starts at 1024x768 and holds what fits the
        /// screen), Done.
        /// </summary>
        static void ChooseResolution(object menu, string arrow)
        {
            ClickOn(menu, "rectOptions");
            // The arrow is clicked only once the settings panel reports Open, because its
            // rectangles are read from the menu between frames.
            GameHost.Until(() => Field<object>(menu, "settingsState").ToString() == "Open");
            ClickOn(menu, arrow);
            ClickOn(menu, "rectDone");
            GameHost.Until(() => Field<object>(menu, "settingsState").ToString() == "Closed");
        }

        [Fact]
        public void NameAndColourFromTheMenuReachTheRequestAndTheTank()
        {
            // The test listens on a local port and points the game's find-game address and port at
            // it, so the connect request can be read here.
            var (server, port) = NetworkMessagesTests.Listen();
            var (address, findGamePort, name) = GameHost.Get(() => (Configuration.ServerAddress, Configuration.FindGamePort, Configuration.PreferedName));
            try
            {
                // This is set on the game's thread before Find Game is clicked, because the menu
                // reads these settings when it connects.
                GameHost.Run(() => (Configuration.ServerAddress, Configuration.FindGamePort) = ("127.0.0.1", port));
                BackToTheMenu();
                object menu = GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu"));
                ClickOn(menu, "rectNameContent");
                // Thirty BackSpace presses clear whatever name was there; the X key names B, o, b,
                // space and 7 then type "Bob 7".
                GameHost.Keys(Enumerable.Repeat("BackSpace", 30).Concat(new[] { "B", "o", "b", "space", "7" }).ToArray());
                ClickOn(menu, "rectColor");
                GameHost.Until(() => Field<object>(menu, "colorpickerState").ToString() == "Open");
                Rectangle picker = GameHost.Get(() => Field<Rectangle>(menu, "rectColorpickerContent"));
                // The click lands 125 right of and 20 below the picker's corner. The assertion
                // below shows only that this set some colour other than red.
                GameHost.Click(picker.X + 125, picker.Y + 20);
                Color picked = GameHost.Get(() => Configuration.PreferedColor);
                Assert.NotEqual(Color.Red, picked);

                ClickOn(menu, "rectFindGame");
                NetIncomingMessage connected = null;
                NetworkMessagesTests.Wait(() => (connected = server.ReadMessage()) != null);
                // The first incoming message carries the connection; the RequestGame is decoded
                // from the hail the client sent with it.
                var request = (RequestGame)MessageBase.Load(connected.SenderConnection.RemoteHailMessage);
                Assert.Equal("Bob 7", request.Name);
                Assert.Equal(picked.ToVector3(), request.Color);
                Assert.Equal(Configuration.ClientVersion, request.ClientVersion);

                // The server never answers: offline after 5 s, with the name and colour on our tank.
                GameHost.Until(() => InState(Game.LobbyState));
                GameHost.Run(() =>
                {
                    Assert.Equal("Bob 7", Game.Player.Tank.Name);
                    Assert.Equal(picked.ToVector3(), Game.Player.Tank.Color);
                });
            }
            finally
            {
                // Shutting the server down frees the port, and the finally block puts the address,
                // port and name back for the tests that follow.
                server.Shutdown("bye");
                GameHost.Run(() => (Configuration.ServerAddress, Configuration.FindGamePort, Configuration.PreferedName) = (address, findGamePort, name));
            }
        }
    }
}
