/*
 * Plays offline rounds in the real game through GameHost and the reflection helpers from
 * GameFlowTests. OpenShop and StartRound take the game from the offline lobby through Start into
 * the shop and on into the round, and other tests can reuse them. The tests cover lobby settings,
 * chat and help, shop buying and selling, aiming and firing from the HUD, terrain heights, turn
 * order and the end of a round.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.Shots.Common;
using Scorched.World;
using Xunit;
using static Scorched.Tests.GameFlowTests;
using Game = global::Scorched.Scorched;

namespace Scorched.Tests
{
    /// <summary>
    /// The lobby, the shop and the rules a round rests on, played in the real game.
    /// </summary>
    [Collection("Game")]
    public class RoundTests
    {
        /// <summary>
        /// Offline lobby, Start, and on into the shop of the first round.
        /// </summary>
        internal static void OpenShop()
        {
            OpenOfflineLobby();
            // Start is clicked only once the lobby reports it can start.
            GameHost.Until(() => Field<bool>(Game.LobbyState, "okToStart"));
            ClickOn(Game.LobbyState, "rectButtonStart");
            GameHost.Until(() => InState(Game.ShopState));
        }

        internal static void StartRound()
        {
            OpenShop();
            ClickOn(Game.ShopState, "rectDone");
            GameHost.Until(() => InState(Game.IngameState));
        }

        [Fact]
        public void HostChangesTheLobbySettingsChatsAndReadsTheHelp()
        {
            OpenOfflineLobby();
            object lobby = Game.LobbyState;
            ClickOn(lobby, "rectChatInput");
            GameHost.Keys("h", "i", "Return");
            // Chat lines carry the sender's name before ": hi".
            GameHost.Run(() => Assert.Contains(Field<IEnumerable>(lobby, "transmissions").Cast<object>(),
                item => item.GetType().GetProperty("Text").GetValue(item).ToString().EndsWith(": hi")));

            ClickOn(lobby, "rectButtonHelp");
            GameHost.Until(() => Game.LobbyState.IsShowingHelp);
            ClickOn(lobby, "rectButtonHelpDone");
            GameHost.Until(() => !Game.LobbyState.IsShowingHelp);

            // Settings before the clicks, so each click can be shown to have changed its value.
            var before = GameHost.Get(() => (Game.GameInfo.TimeOfDay, Game.GameInfo.SimultaneousTurns, Game.GameInfo.TotalRounds,
                Game.GameInfo.TerraformerSettings.TerrainTypeName, Configuration.MusicOn));
            ClickOn(lobby, "rectTimeOfDayRight");
            ClickOn(lobby, "rectSimultaneousTurns");
            ClickOn(lobby, "rectMusicSwitch");
            Rectangle knob = GameHost.Get(() => Field<Rectangle>(lobby, "rectSliderRounds"));
            // Drags 40 px toward the side with room, so the round count changes either way; with 5
            // rounds the knob moves left.
            int toX = before.TotalRounds >= 3 ? knob.X - 40 : knob.X + 40;
            GameHost.Drag(knob.Center.X, knob.Center.Y, toX, knob.Center.Y);
            // A new terrain type builds a new terrain before the game can start.
            ClickOn(lobby, "rectTerrainTypeRight");
            GameHost.Until(() => Field<bool>(lobby, "okToStart"));
            GameHost.Run(() =>
            {
                Assert.NotEqual(before.TimeOfDay, Game.GameInfo.TimeOfDay);
                Assert.NotEqual(before.SimultaneousTurns, Game.GameInfo.SimultaneousTurns);
                Assert.NotEqual(before.TotalRounds, Game.GameInfo.TotalRounds);
                Assert.NotEqual(before.TerrainTypeName, Game.GameInfo.TerraformerSettings.TerrainTypeName);
                Assert.NotEqual(before.MusicOn, Configuration.MusicOn);
                // The music switch is restored so later tests start with the original setting.
                Configuration.MusicOn = before.MusicOn;
            });
        }

        [Fact]
        public void ShopBuysAndSellsWithinTheMoney()
        {
            OpenShop();
            object shop = Game.ShopState;
            Tank tank = GameHost.Get(() => Game.Player.Tank);
            // Buy before any row is picked buys nothing.
            var before = GameHost.Get(() => (tank.Money, tank.Inventory.Shots.Count));
            ClickOn(shop, "rectBuy");
            GameHost.Run(() => Assert.Equal(before, (tank.Money, tank.Inventory.Shots.Count)));
            // Row 2 of the shop is Big Shot.
            Rectangle bigShot = GameHost.Get(() => Field<Rectangle[]>(shop, "rectItems")[2]);
            GameHost.Click(bigShot.Center.X, bigShot.Center.Y);
            var (money, count) = GameHost.Get(() => (tank.Money, tank.Inventory.GetItemCount("Big Shot")));
            ClickOn(shop, "rectBuy");
            // One Big Shot costs 530.
            GameHost.Run(() => Assert.Equal((money - 530, count + 1), (tank.Money, tank.Inventory.GetItemCount("Big Shot"))));
            // Selling refunds the full 530, back to the starting money and count.
            ClickOn(shop, "rectSell");
            GameHost.Run(() =>
            {
                Assert.Equal((money, count), (tank.Money, tank.Inventory.GetItemCount("Big Shot")));
                // 100 is below the 530 price, so the next Buy must change nothing.
                tank.Money = 100;
            });
            ClickOn(shop, "rectBuy");
            GameHost.Run(() => Assert.Equal((100, count), (tank.Money, tank.Inventory.GetItemCount("Big Shot"))));

            // The first row switches to the shields, which come in tens.
            Rectangle shieldsRow = GameHost.Get(() => Field<Rectangle[]>(shop, "rectItems")[0]);
            GameHost.Click(shieldsRow.Center.X, shieldsRow.Center.Y);
            // Money is raised so the shield purchase can be afforded.
            GameHost.Run(() => tank.Money = 20000);
            int shields = GameHost.Get(() => tank.Inventory.GetItemCount("Absorb 1"));
            ClickOn(shop, "rectBuy");
            // One Buy adds 10 Absorb 1.
            GameHost.Run(() => Assert.Equal(shields + 10, tank.Inventory.GetItemCount("Absorb 1")));
            GameHost.Run(() => Assert.True(tank.Money < 20000));
        }

        [Fact]
        public void PlayerAimsPicksWeaponAndShieldFiresAndTheComputerPlayersFireToo()
        {
            StartRound();
            // The terrain is drawn from the buffers filled from the stripes its thread builds.
            GameHost.Until(() => Terrain.vertexBuffer != null);
            Type hud = typeof(global::Scorched.Hud.Hud);
            Tank tank = GameHost.Get(() => Game.Player.Tank);
            // The help overlay is closed before the HUD buttons are clicked.
            GameHost.Run(() => global::Scorched.Hud.Hud.IsShowingHelp = false);
            GameHost.Until(() => tank.CanFire);
            var aim = GameHost.Get(() => (tank.Angle, tank.Power, tank.Rotate));
            ClickOn(hud, "rectButtonAngleArrowRight");
            ClickOn(hud, "rectButtonPowerArrowLeft");
            ClickOn(hud, "rectButtonRotateArrowRight");
            // Right raises the angle, left lowers the power and the rotation changes.
            GameHost.Run(() => Assert.True(tank.Angle > aim.Angle && tank.Power < aim.Power && tank.Rotate != aim.Rotate));

            // The first row shows the shields, whose first is raised with the fire button; the
            // first row then goes back to the weapons: Single Shot, Big Shot.
            Rectangle[] rows = GameHost.Get(() => Field<Rectangle[]>(hud, "rectInventory"));
            GameHost.Click(rows[0].Center.X, rows[0].Center.Y);
            // The shield is cleared so Fire has to raise the selected one.
            GameHost.Run(() => tank.Inventory.ActiveShield = null);
            ClickOn(hud, "rectButtonFire");
            GameHost.Run(() => Assert.Equal(tank.Inventory.SelectedShield, tank.Inventory.ActiveShield?.ToString()));
            GameHost.Click(rows[0].Center.X, rows[0].Center.Y);
            // With the weapons back in the first row, row 2 is Big Shot.
            GameHost.Click(rows[2].Center.X, rows[2].Center.Y);
            int bigShots = GameHost.Get(() => tank.Inventory.GetItemCount("Big Shot"));
            GameHost.Run(() => Assert.Equal("Big Shot", tank.Inventory.SelectedShot));
            ClickOn(hud, "rectButtonFire");
            // Shooters are gathered across polls, since shots vanish after they land; four means
            // the player and all three computer players fired.
            var shooters = new System.Collections.Generic.HashSet<int>();
            GameHost.Until(() =>
            {
                shooters.UnionWith(ShotHandler.Shots.Select(shot => shot.Shooter));
                return shooters.Count == 4;
            }, 90);
            // Firing used one Big Shot.
            GameHost.Run(() => Assert.Equal(bigShots - 1, tank.Inventory.GetItemCount("Big Shot")));

            ClickOn(hud, "rectChatInput");
            GameHost.Keys("g", "g", "Return");
            GameHost.Run(() => Assert.Contains(Field<IEnumerable>(hud, "transmissions").Cast<object>(),
                item => item.GetType().GetProperty("Text").GetValue(item).ToString().EndsWith(": gg")));
        }

        [Fact]
        public void TerraformerRaisesEachHillFromTheBaseAndNoWhereElse()
        {
            OpenOfflineLobby();
            GameHost.Until(() => Field<bool>(Game.LobbyState, "okToStart"));
            GameHost.Run(() =>
            {
                TerraformerSettings settings = Game.GameInfo.TerraformerSettings;
                // With no hills, the terrain stays at the 20 base everywhere.
                settings.DissortNumberOfHills = 0;
                settings.NumberOfHills = 0;
                Terraformer.Terraform();
                Terraformer.AbortThread();
                Assert.Equal(20f, Terrain.HeightMap.GetHeight(250, 250));
                Assert.Equal(20f, Terrain.HeightMap.GetHeight(100, 400));

                settings.NumberOfHills = 1;
                // One hill with radius 600 and height 60 covers the middle of the map, so the
                // middle rises above 20 but no higher than 20 + 60.
                settings.MinRadius = settings.MaxRadius = 600;
                settings.MinHeight = settings.MaxHeight = 60;
                Terraformer.Terraform();
                Terraformer.AbortThread();
                float middle = Terrain.HeightMap.GetHeight(250, 250);
                Assert.InRange(middle, 21f, 20f + 60f);
            });
        }

        [Fact]
        public void TurnPassesToTheNextLivingTankAndRoundsEndWithOneLeft()
        {
            StartRound();
            GameHost.Run(() =>
            {
                // Turn-based, so only one tank has its turn at a time.
                Game.GameInfo.SimultaneousTurns = false;
                // Tank 2 is dead, so the turn after tank 1 skips it to tank 3.
                TankList.Tanks[2].TakeDamage(1000, false);
                ShotHandler.NextShooter(TankList.Tanks[1].Id);
                Assert.True(TankList.Tanks[3].IsMyTurn);
                // After tank 3 the turn wraps to tank 0.
                ShotHandler.NextShooter(TankList.Tanks[3].Id);
                Assert.True(TankList.Tanks[0].IsMyTurn);
                Assert.False(TankList.Tanks[1].IsMyTurn || TankList.Tanks[3].IsMyTurn);

                // A kill earns ten times the damage and a flat 5000.
                Assert.Equal(10 * 1000 + 5000, TankList.Tanks[1].TakeDamage(1000, false));
                // Tank 3 dies too, leaving only tank 0 and ending the round.
                TankList.Tanks[3].TakeDamage(1000, false);
            });
            GameHost.Until(() => InState(Game.EndOfRoundState), 60);
        }

        [Fact]
        public void ATurnBasedRoundEndsWhenOneShotLeavesNoTankAlive()
        {
            StartRound();
            GameHost.Run(() =>
            {
                Game.GameInfo.SimultaneousTurns = false;
                // A Single Shot 50 above tank 0 with no velocity, landed at once and added before
                // every tank dies.
                Shot shot = Shot.CreateShot(0, "Single Shot", TankList.Tanks[0].PositionNegZ + new Vector3(0, 50, 0), Vector3.Zero)[0];
                shot.Impact(false);
                ShotHandler.AddShot(shot);
                // 1000 damage kills every tank, so the round must end with no tank alive.
                TankList.Tanks.ForEach(tank => tank.TakeDamage(1000, false));
            });
            GameHost.Until(() => InState(Game.EndOfRoundState), 60);
        }
    }
}
