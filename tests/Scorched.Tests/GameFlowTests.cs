using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.World;
using Xunit;
using Game = global::Scorched.Scorched;

namespace Scorched.Tests
{
    [Collection("Game")]
    public class GameFlowTests
    {
        /// <summary>
        /// A private field of an object, or a static one of a class given as its Type.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            if (owner is System.Type type)
                return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Clicks the middle of a state's rectangle field, as read between frames.
        /// </summary>
        internal static void ClickOn(object owner, string rectangle)
        {
            Rectangle r = GameHost.Get(() => Field<Rectangle>(owner, rectangle));
            GameHost.Click(r.Center.X, r.Center.Y);
        }

        internal static bool InState(object state)
        {
            return Game.GameInfo.CurrentState == state;
        }

        /// <summary>
        /// Waits for the main menu after the intro, or goes back to it as the end of a game does,
        /// until its buttons are in place.
        /// </summary>
        internal static void BackToTheMenu()
        {
            GameHost.Until(() => Game.MainMenuState != null && !InState(Game.IntroState), 60);
            GameHost.Run(() =>
            {
                if (!InState(Game.MainMenuState))
                {
                    Game.MainMenuState.Setup();
                    Game.GameInfo.CurrentState = Game.MainMenuState;
                }
            });
            object menu = GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu"));
            GameHost.Until(() => Field<object>(menu, "currentPass").ToString() == "Main");
        }

        /// <summary>
        /// Main menu, Find Game with no server (offline after 5 s), lobby as host.
        /// </summary>
        internal static void OpenOfflineLobby()
        {
            BackToTheMenu();
            ClickOn(GameHost.Get(() => Field<object>(Game.MainMenuState, "mainMenu")), "rectFindGame");
            GameHost.Until(() => InState(Game.LobbyState));
        }

        [Fact]
        public void OfflineGamePlaysTwoRoundsAndReturnsToTheMenu()
        {
            OpenOfflineLobby();
            GameHost.Run(() =>
            {
                Assert.True(Game.GameInfo.IsOfflineMode && Game.GameInfo.IsHost);
                Assert.True(Game.GameInfo.TankInfos.Skip(1).All(info => info.IsAi));
                Game.GameInfo.TotalRounds = 2;
            });
            GameHost.Until(() => Field<bool>(Game.LobbyState, "okToStart"));
            ClickOn(Game.LobbyState, "rectButtonStart");
            for (int round = 0; round < 2; round++)
            {
                GameHost.Until(() => InState(Game.ShopState));
                ClickOn(Game.ShopState, "rectDone");
                GameHost.Until(() => InState(Game.IngameState));
                GameHost.Run(() =>
                {
                    Assert.NotEqual(Terrain.HeightMap.GetHeight(250, 250), Terrain.HeightMap.GetHeight(100, 400));
                    foreach (Tank tank in TankList.Tanks.Where(t => t != Game.Player.Tank))
                        tank.TakeDamage(1000, false);
                });
                GameHost.Until(() => InState(Game.EndOfRoundState), 60);
            }
            GameHost.Until(() => InState(Game.MainMenuState), 60);
        }
    }
}
