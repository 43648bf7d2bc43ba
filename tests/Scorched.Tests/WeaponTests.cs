/*
 * Checks the shop's weapons and shields, the ground, tank movement and computer aiming by calling
 * the game's own types directly on its thread, inside a live offline round. InQuietRound starts or
 * reuses that round, removes the computer players for the duration of the test and later puts them
 * back. FlatPatch prepares a level piece of ground, and Fire creates shots and advances
 * ShotHandler by the fixed Step until they are done. All parts share the round's static state
 * (TankList, ShotHandler.Shots, Terrain and the player's tank), so many of them put a tank, shield
 * or shot list back when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Actors.Ai;
using Scorched.Shields.Common;
using Scorched.Shots.Common;
using Scorched.World;
using Xunit;
using G = global::Scorched.Scorched;

namespace Scorched.Tests
{
    /// <summary>
    /// The weapons and shields of the shop, inside an offline round. Each test stops the computer
    /// players, waits for the sky to clear and then runs the shots step by step, 60 steps a second
    /// as the game does, on a flat patch of the real height map away from the tanks.
    /// </summary>
    [Collection("Game")]
    public class WeaponTests
    {
        /// <summary>
        /// One step advances 1/60 s: TicksPerSecond / 60 = 10,000,000 / 60 = 166,666 ticks. The
        /// total time stays zero.
        /// </summary>
        static readonly GameTime Step = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));

        /// <summary>
        /// Runs the test inside a round with the computer players stopped and no shot in the air;
        /// several parts run a few frames apart, so that the sounds they start can end.
        /// </summary>
        static void InQuietRound(params Action[] parts)
        {
            // A round already in progress is reused, so the tests can run in any order after one
            // another.
            if (!GameHost.Get(() => GameFlowTests.InState(G.IngameState)))
                RoundTests.StartRound();
            Ai[] ais = null;
            GameHost.Run(() =>
            {
                // The computer players are copied out, and their array is then cleared to nulls in
                // place, so no computer player acts while the test runs.
                ais = AiList.Ais.ToArray();
                Array.Clear(AiList.Ais);
                // No tank has the turn, and the player's autofire is pushed an hour away, so
                // nothing fires on its own.
                TankList.Tanks.ForEach(t => t.IsMyTurn = false);
                G.Player.TimeTilAutofire = TimeSpan.FromHours(1);
            });
            try
            {
                // This waits up to 60 s for shots already in the air to end, so they cannot change
                // the ground or the tanks under the test.
                GameHost.Until(() => ShotHandler.Shots.Count == 0, 60);
                foreach (Action part in parts)
                {
                    GameHost.Run(part);
                    // Twenty frames is a third of a second at 60 frames a second between parts.
                    GameHost.Frames(20);
                }
            }
            finally
            {
                // The saved computer players are copied back into the same array. This runs in
                // finally, so a failed assertion does not leave the round without them.
                GameHost.Run(() => Array.Copy(ais, AiList.Ais, ais.Length));
            }
        }

        /// <summary>
        /// A flat square of ground at height 30, side 61, centred far from every tank; returns
        /// its centre in shot coordinates (Z negated).
        /// </summary>
        static Vector3 FlatPatch()
        {
            // Candidates form a 13×13 grid from 70 to 430 in steps of 30, kept within 170 of (250,
            // 250); (70, 70), for example, is 254 away and is dropped. The candidate whose nearest
            // tank, measured on X and Z, is farthest away is chosen.
            var centre = (from x in Enumerable.Range(0, 13) from z in Enumerable.Range(0, 13)
                          let p = new Vector2(70 + 30 * x, 70 + 30 * z)
                          where Vector2.Distance(p, new Vector2(250, 250)) < 170
                          orderby TankList.Tanks.Min(t => Vector2.Distance(p, new Vector2(t.Position.X, t.Position.Z))) descending
                          select p).First();
            // Candidate X is the column and candidate Y is the row. Every cell within 30 of the
            // centre, 61 by 61, is set to height 30 with the normal colour.
            for (int row = (int)centre.Y - 30; row <= centre.Y + 30; row++)
                for (int col = (int)centre.X - 30; col <= centre.X + 30; col++)
                    Terrain.UpdateDirtVertx(row, col, 30f, Terrain.ColorNormal);
            // Normals are recomputed one cell past the square on every side, so the cells
            // bordering the flattened area are refreshed too.
            Terrain.UpdateNormals((int)centre.Y - 31, (int)centre.Y + 31, (int)centre.X - 31, (int)centre.X + 31);
            // Shot coordinates put the row on negative Z, so the height 30 becomes Y and the row
            // becomes −Z.
            return new Vector3(centre.X, 30, -centre.Y);
        }

        static List<Shot> Fire(int shooter, string name, Vector3 position, Vector3 speed)
        {
            List<Shot> shots = Shot.CreateShot(shooter, name, position, speed);
            ShotHandler.AddShots(shots);
            // ShotHandler is stepped directly rather than through game frames: at least 400 steps
            // even after the list empties, and at most 1200 (20 s of game time). The shots are
            // returned so that callers can check where they ended.
            for (int i = 0; i < 1200 && (ShotHandler.Shots.Count > 0 || i < 400); i++)
                ShotHandler.Update(Step);
            return shots;
        }

        /// <summary>
        /// Every weapon of the shop that is fired, and the shots the game makes by itself.
        /// </summary>
        static IEnumerable<string> Weapons()
        {
            // The shop's names are used, except those starting with "<" and the Parachute and Grab
            // Bag items, plus three shot names that are not bought.
            return G.ShopState.ShotItems.Select(item => item.Key)
                .Where(name => !name.StartsWith("<") && name != "Parachute" && name != "Grab Bag")
                .Concat(new[] { "Shield Disarm Hit", "Death Wtf", "Death Explosion" });
        }

        static float Height(Vector3 p)
        {
            // Terrain.GetHeight takes the shot-coordinate Z first and X second. GetColor below
            // takes X first.
            return Terrain.GetHeight(p.Z, p.X);
        }

        [Fact]
        public void EveryWeaponComesBackFromItsSerializedForm()
        {
            InQuietRound(() =>
            {
                Tank me = G.Player.Tank;
                Shield shield = me.Inventory.ActiveShield;
                foreach (string name in Weapons())
                    foreach (Shot shot in Shot.CreateShot(me.Id, name, me.GetMuzzlePosition(), new Vector3(0.5f, 1, 0.5f)))
                    {
                        // Each shot is rebuilt from its own Serialize output; type and ToString
                        // must match.
                        Shot copy = Shot.CreateShot(shot.Serialize());
                        Assert.Equal(shot.GetType(), copy.GetType());
                        Assert.Equal(shot.ToString(), copy.ToString());
                    }
                // The tank is reset in place and its earlier shield restored, so later tests start
                // with the same player's tank.
                me.Setup(me.Position);
                me.Inventory.ActiveShield = shield;
            });
        }

        /// <summary>
        /// A Detonator shield sets shells off in the air, whatever they are.
        /// </summary>
        [Fact]
        public void EveryWeaponSetOffInTheAirFinishes()
        {
            Tank me = GameHost.Get(() => G.Player.Tank);
            Shield shield = GameHost.Get(() => me.Inventory.ActiveShield);
            // The tank, its shield and the weapon list are read before the round starts. Each
            // weapon becomes its own part, so 20 frames separate one weapon from the next.
            InQuietRound(GameHost.Get(() => Weapons().ToList()).Select(name => (Action)(() =>
            {
                List<Shot> shots = Shot.CreateShot(me.Id, name, FlatPatch() + new Vector3(0, 20, 0), new Vector3(0.3f, -0.5f, 0));
                // Impact(false) is called before the shots are added, so each shell goes off 20
                // above fresh ground instead of flying.
                shots.ForEach(shot => shot.Impact(false));
                ShotHandler.AddShots(shots);
                // Up to 900 steps (15 s) are run, and anything left is cleared; the test fails
                // only if a weapon throws.
                for (int i = 0; i < 900 && ShotHandler.Shots.Count > 0; i++)
                    ShotHandler.Update(Step);
                ShotHandler.Shots.Clear();
                me.Setup(me.Position);
                me.Inventory.ActiveShield = shield;
                // A tank mover among the weapons can leave the player picking a destination, and
                // clearing it keeps later tests from waiting on that.
                me.IsSelectingDestination = false;
            })).ToArray());
        }

        [Fact]
        public void EveryShieldIsCreatedByNameAndAnUnknownNameIsRefused()
        {
            GameHost.Run(() =>
            {
                // The tank at index 1 only serves as the owner each shield is created for.
                Tank tank = TankList.Tanks[1];
                foreach (string name in G.ShopState.ShieldItems.Select(item => item.Key).Where(name => !name.StartsWith("<")))
                {
                    Shield shield = Shield.CreateShield(name, 30, tank);
                    Assert.Equal(name, shield.ToString());
                    Assert.Equal(30, shield.HitPoints);
                }
                // Assert.Throws passes only for exactly System.Exception, not a subclass of it.
                Assert.Throws<Exception>(() => Shield.CreateShield("Absorb 4", 30, tank));
            });
        }

        /// <summary>
        /// Craters, dirt, walls, diggers and harmless shots, each on a fresh patch.
        /// </summary>
        [Fact]
        public void EachKindOfWeaponChangesTheGroundItsOwnWay()
        {
            InQuietRound(() =>
            {
                // Sign is the expected change at the centre: −1 lowered, +1 raised, 0 unchanged.
                var cases = new (string Name, int Sign)[]
                {
                    ("Big Shot", -1), ("Nuke", -1), ("Dirt Mover", -1), ("GroundHog", -1), ("Pile Driver", -1),
                    ("Dirtball", 1), ("Big Dirtball", 1), ("Elevator", 1), ("Defense Wall", 1), ("Morph Wall", 1),
                    ("Sound Blast'er", 0), ("Big Blast", 0), ("Tracer", 0),
                };
                foreach (var c in cases)
                {
                    Vector3 centre = FlatPatch();
                    int tracers = TankList.Tracers.Count;
                    Fire(G.Player.Tank.Id, c.Name, centre + new Vector3(0, 20, 0), new Vector3(0.05f, -1, 0.02f));
                    // Rounding first means a change under half a unit counts as none: a height of
                    // 29.6 gives −0.4, which rounds to 0, sign 0.
                    Assert.True(Math.Sign(Math.Round(Height(centre) - 30)) == c.Sign, c.Name + " left the ground at " + Height(centre));
                    if (c.Name == "Tracer")
                        Assert.Equal(tracers + 1, TankList.Tracers.Count);
                }
                // At 16 from the centre the Single Shot (radius 14) leaves the ground, the Mega Nuke
                // (radius 20) digs it.
                var edges = new[] { "Single Shot", "Mega Nuke" }.Select(name =>
                {
                    Vector3 centre = FlatPatch();
                    Fire(G.Player.Tank.Id, name, centre + new Vector3(0, 20, 0), new Vector3(0, -1, 0));
                    // The measurement is taken 16 along X from the centre, on a fresh patch for
                    // each shot.
                    return Height(centre + new Vector3(16, 0, 0));
                }).ToList();
                Assert.True(edges[0] > 29 && edges[1] < 25, string.Join(", ", edges));
            });
        }

        [Fact]
        public void LavaPoolsInAHollowAndHardens()
        {
            InQuietRound(() =>
            {
                Vector3 centre = FlatPatch();
                for (int row = (int)-centre.Z - 30; row <= -centre.Z + 30; row++)
                    for (int col = (int)centre.X - 30; col <= centre.X + 30; col++)
                        Terrain.UpdateDirtVertx(row, col, 30f + 0.02f * Vector3.DistanceSquared(new Vector3(col, 30, -row), centre), Terrain.ColorNormal);
                Fire(G.Player.Tank.Id, "Lava", centre + new Vector3(0.3f, 20, -0.3f), new Vector3(0.01f, -1, 0));
                // A level pool: the bottom and a cell 6 away (at 30.72 before) end at one height.
                Vector3 side = centre + new Vector3(6, 0, 0);
                Assert.True(Height(centre) > 31 && Height(centre) < 36 && Math.Abs(Height(side) - Height(centre)) < 0.1f, Height(centre) + " " + Height(side));
                // The side cell must take the lava colour as well as the pool's height.
                Assert.Equal(Terrain.ColorLava, Terrain.GetColor(side.X, side.Z));
            }, () =>
            {
                // A dead-end channel falls 2 a cell from the landing cell along X; one cell the
                // other way is a pit 1 deep; all else is a wall at 40. Nothing is raised before
                // the lava has run to the channel's end.
                Vector3 centre = FlatPatch();
                // The row is −Z of the shot-coordinate centre, and the column is its X.
                int row = (int)-centre.Z, col = (int)centre.X;
                for (int z = row - 30; z <= row + 30; z++)
                    for (int x = col - 30; x <= col + 30; x++)
                        Terrain.UpdateDirtVertx(z, x, x == col - 1 && z == row ? 29f : x >= col && x <= col + 10 && z == row ? 31f - 2 * (x - col) : 40f, Terrain.ColorNormal);
                // The landing cell is set to 30, one below the 31 the channel formula gave it, so
                // both neighbours sit one below it at 29.
                Terrain.UpdateDirtVertx(row, col, 30f, Terrain.ColorNormal);
                Terrain.UpdateNormals(row - 31, row + 31, col - 31, col + 31);
                // The shot is added without Fire, because the stepping must stop as soon as the
                // channel's end changes colour.
                ShotHandler.AddShots(Shot.CreateShot(G.Player.Tank.Id, "Lava", centre + new Vector3(0.3f, 20, -0.3f), new Vector3(0.01f, -1, 0)));
                Vector3 end = centre + new Vector3(10, 0, 0);
                // At most 1200 steps (20 s) are run while the cell 10 along X keeps the normal
                // colour.
                for (int i = 0; i < 1200 && Terrain.GetColor(end.X, end.Z) == Terrain.ColorNormal; i++)
                    ShotHandler.Update(Step);
                Assert.NotEqual(Terrain.ColorNormal, Terrain.GetColor(end.X, end.Z));
                // Index 0 is the pit at col−1 and index 1 the first channel cell at col+1; both
                // were set to 29.
                Assert.Equal(new[] { 29f, 29f }, new[] { Height(centre + new Vector3(-1, 0, 0)), Height(centre + new Vector3(1, 0, 0)) });
                // Up to 2400 more steps let the lava finish, so no shot is left for the next test.
                for (int i = 0; i < 2400 && ShotHandler.Shots.Count > 0; i++)
                    ShotHandler.Update(Step);
            });
        }

        [Fact]
        public void DamageFallsWithDistanceAndShieldsTakeTheirShare()
        {
            InQuietRound(() =>
            {
                Tank tank = TankList.Tanks[1];
                Shield shield = tank.Inventory.ActiveShield;
                int hitPoints = tank.HitPoints;
                try
                {
                    var losses = new List<int>();
                    foreach (float distance in new[] { 4f, 10f, 16f })
                    {
                        tank.Inventory.ActiveShield = null;
                        tank.HitPoints = 50;
                        // The shot sits 4, 10 or 16 along X from the tank's centre with no speed,
                        // and its radius is forced to 14. The 16 case still expects damage: with
                        // the 3 from centre to hull used in the blast-edge test below, that is 13
                        // from the hull, inside 14.
                        Shot shot = Shot.CreateShot(0, "Single Shot", tank.PositionNegZ + new Vector3(distance, 0, 0), Vector3.Zero)[0];
                        shot.ExplosionRadius = 14;
                        tank.TakeDamage(shot);
                        losses.Add(50 - tank.HitPoints);
                    }
                    Assert.True(losses[0] > losses[1] && losses[1] > losses[2] && losses[2] > 0, string.Join(",", losses));

                    // The absorb factor scales the damage the shield takes in place of the tank.
                    foreach (var (name, left) in new[] { ("Absorb 1", 30), ("Absorb 2", 35), ("Absorb 3", 40), ("Reflect 3", 40) })
                    {
                        tank.HitPoints = 50;
                        tank.Inventory.ActiveShield = Shield.CreateShield(name, 50, tank);
                        tank.TakeDamage(20, false);
                        Assert.Equal(left, tank.Inventory.ActiveShield.HitPoints);
                        Assert.Equal(50, tank.HitPoints);
                    }
                }
                finally
                {
                    // The tank's own shield and hit points are put back whatever the loop did.
                    tank.Inventory.ActiveShield = shield;
                    tank.HitPoints = hitPoints;
                }
            });
        }

        /// <summary>
        /// An enemy shell inside each shield: reflected, pulled up, sent back, caught, displaced or
        /// set off.
        /// </summary>
        [Fact]
        public void ShieldsActOnEnemyShells()
        {
            InQuietRound(() =>
            {
                Tank tank = TankList.Tanks[1];
                // Setup resets the tank in place before any shield is tried.
                tank.Setup(tank.Position);
                Shield old = tank.Inventory.ActiveShield;
                try
                {
                    foreach (string name in new[] { "Reflect 1", "Magnetic 1", "Feedback", "X-tinguisher", "Displacer", "Detonator" })
                    {
                        Shield shield = tank.Inventory.ActiveShield = Shield.CreateShield(name, 50, tank);
                        // The Big Shot count is read before the shell arrives, so the X-tinguisher
                        // check can expect exactly one more.
                        int caught = tank.Inventory.GetItemCount("Big Shot");
                        // Detonator gets 30 shells and every other shield one. The shell starts 10
                        // above the tank for Magnetic and 5 above for the rest, moving 0.3 along X
                        // and −1 down.
                        var shells = Enumerable.Range(0, name == "Detonator" ? 30 : 1)
                            .Select(i => Shot.CreateShot(0, "Big Shot", tank.PositionNegZ + new Vector3(1, name.StartsWith("Magnetic") ? 10 : 5, 0), new Vector3(0.3f, -1, 0))[0]).ToList();
                        ShotHandler.Shots.AddRange(shells);
                        // A single shield update of one step must already show its effect on the
                        // shell.
                        shield.Update(Step);
                        Shot shell = shells[0];
                        if (name == "Reflect 1") Assert.True(shell.Speed.Y > 0);
                        if (name == "Magnetic 1") Assert.True(shell.Speed.Y > -1);
                        // Feedback negates the speed exactly: (0.3, −1, 0) becomes (−0.3, 1, 0).
                        if (name == "Feedback") Assert.Equal(new Vector3(-0.3f, 1, 0), shell.Speed);
                        if (name == "X-tinguisher") Assert.True(!ShotHandler.Shots.Contains(shell) && tank.Inventory.GetItemCount("Big Shot") == caught + 1);
                        if (name == "Displacer") Assert.True(shell.Position.Y == 200 && shell.Delay > TimeSpan.Zero);
                        // Of the 30 shells, at least one must be exploding.
                        if (name == "Detonator") Assert.Contains(shells, s => s.CurrentState == Shot.State.Exploding);
                        // The list is cleared before the next shield, so its checks see only its
                        // own shells.
                        ShotHandler.Shots.Clear();
                    }
                }
                finally
                {
                    // The displaced shell comes back after its delay; it is let out and dropped.
                    for (int i = 0; i < 300; i++)
                        ShotHandler.Update(Step);
                    ShotHandler.Shots.Clear();
                    tank.Inventory.ActiveShield = old;
                }
            });
        }

        [Fact]
        public void RollerRunsDownhillAndStopsInTheValley()
        {
            InQuietRound(() =>
            {
                // A V-shaped valley, its bottom running along Z and then along X through the centre;
                // the roller lands on a side heading uphill, away from the bottom.
                foreach (Vector3 across in new[] { Vector3.UnitX, Vector3.UnitZ })
                {
                    Vector3 centre = FlatPatch();
                    for (int row = (int)-centre.Z - 30; row <= -centre.Z + 30; row++)
                        for (int col = (int)centre.X - 30; col <= centre.X + 30; col++)
                            Terrain.UpdateDirtVertx(row, col, 30f + 4 * Math.Abs(Vector3.Dot(new Vector3(col, 0, -row) - centre, across)), Terrain.ColorNormal);
                    Terrain.UpdateNormals((int)-centre.Z - 31, (int)-centre.Z + 31, (int)centre.X - 31, (int)centre.X + 31);
                    // The valley's height is 30 + 4 × the distance along the across direction, so
                    // 54 at the landing point 6 out. The roller drops from 60 above that, moving
                    // 0.3 further outward, uphill.
                    Shot roller = Fire(G.Player.Tank.Id, "Roller", centre + 6 * across + new Vector3(0, 60, 0), 0.3f * across - Vector3.UnitY)[0];
                    // Stop is the signed distance from the valley bottom along the across
                    // direction; the roller must be exploding within 2 of it.
                    float stop = Vector3.Dot(roller.Position - centre, across);
                    Assert.True(roller.CurrentState == Shot.State.Exploding && Math.Abs(stop) < 2, "across " + across + " the roller stopped at " + stop);
                }
            });
        }

        [Fact]
        public void TankMoversMoveTheTank()
        {
            InQuietRound(() =>
            {
                Tank me = G.Player.Tank;
                Vector3 start = me.Position;
                Fire(me.Id, "Teleport", me.GetMuzzlePosition(), Vector3.Zero);
                Assert.True(Vector3.Distance(start, me.Position) > 1);
                // The tank must stand 3 above the ground at its new place; precision 2 compares to
                // two decimal places.
                Assert.Equal(Terrain.GetHeight(-me.Position.Z, me.Position.X) + 3, me.Position.Y, 2);

                // The Tank Displacer teleports the tank it lands on.
                start = me.Position;
                // This shell starts 6 above the player's own tank and falls onto it.
                Fire(me.Id, "Tank Displacer", me.PositionNegZ + new Vector3(0, 6, 0), new Vector3(0, -0.5f, 0));
                Assert.True(Vector3.Distance(start, me.Position) > 1);

                Fire(me.Id, "Move Tank", me.GetMuzzlePosition(), Vector3.Zero);
                // Move Tank does not move the tank at once; it sets IsSelectingDestination, which
                // is cleared here so the round does not wait for a pick.
                Assert.True(me.IsSelectingDestination);
                me.IsSelectingDestination = false;

                // A bought parachute opens when the ground goes from under the tank.
                me.Setup(me.Position);
                me.Inventory.AddShot("Parachute");
                me.StartFalling(me.Id);
                Assert.True(me.Parachuting);
                // Opening the parachute uses up the one just bought.
                Assert.Equal(0, me.Inventory.GetItemCount("Parachute"));
                me.Setup(me.Position);
                me.Parachuting = false;
            });
        }

        [Fact]
        public void MultiWarheadShotsSplit()
        {
            InQuietRound(() =>
            {
                Tank enemy = TankList.Tanks[1];
                enemy.Setup(enemy.Position);
                foreach (var (name, count) in new[] { ("Trishot", 3), ("5 Shot", 5), ("Pineapple", 8), ("Mark 4", 4), ("Mark 8", 8) })
                {
                    // Each shot starts 30 above the enemy tank, and one step of ShotHandler must
                    // already hold the full count under that name, e.g. 8 for Pineapple.
                    List<Shot> shots = Shot.CreateShot(0, name, enemy.PositionNegZ + new Vector3(0, 30, 0), new Vector3(0.1f, 0, 0));
                    ShotHandler.AddShots(shots);
                    ShotHandler.Update(Step);
                    Assert.Equal(count, ShotHandler.Shots.Count(s => s.ToString() == name));
                    ShotHandler.Shots.Clear();
                }
            });
        }

        /// <summary>
        /// Shells that land with no speed along the ground, as they do when fired straight up.
        /// </summary>
        [Fact]
        public void RollersAndBouncersThatLandStraightDownEnd()
        {
            InQuietRound(() =>
            {
                // Each of these is dropped straight down with no speed along the ground.
                foreach (string name in new[] { "Roller", "Cruiser", "Cruball", "Crazy 8´s", "Slingshot" })
                {
                    Shot shot = Fire(G.Player.Tank.Id, name, FlatPatch() + new Vector3(0, 20, 0), new Vector3(0, -1, 0))[0];
                    // A cruiser rolls on for up to 800 units.
                    for (int i = 0; i < 9000 && ShotHandler.Shots.Count > 0; i++)
                        ShotHandler.Update(Step);
                    // The shot must be gone from the list, and its position must not have become
                    // NaN.
                    Assert.True(ShotHandler.Shots.Count == 0 && !float.IsNaN(shot.Position.X), name + " is still at " + shot.Position);
                }
            });
        }

        /// <summary>
        /// Walls, a mine and a tracer set down with no speed along the ground stand as they do for
        /// a shell flying along X.
        /// </summary>
        [Fact]
        public void WallsMinesAndTracersThatLandStraightDownStandAsForAShellAlongX()
        {
            InQuietRound(() =>
            {
                foreach (string name in new[] { "Defense Wall", "Morph Wall" })
                {
                    Vector3 centre = FlatPatch();
                    Fire(G.Player.Tank.Id, name, centre + new Vector3(0, 20, 0), new Vector3(0, -1, 0));
                    // Each wall must stand more than 5 high at 5 along Z and leave the ground at
                    // 30 at 8 along X, the layout expected for a shell flying along X.
                    Assert.True(Height(centre + new Vector3(0, 0, 5)) > 35 && Height(centre + new Vector3(8, 0, 0)) == 30, name);
                }
                Vector3 ground = FlatPatch() + new Vector3(0, 20, 0);
                Fire(G.Player.Tank.Id, "Cruiser Mine", ground, new Vector3(0, -1, 0));
                Fire(G.Player.Tank.Id, "Tracer", ground, new Vector3(0, -1, 0));
                // A rotation of PiOver2 is expected for both the mine and the tracer, the value a
                // shell flying along X gives them.
                Assert.Equal(MathHelper.PiOver2, TankList.Mines.Last().Rotate);
                Assert.Equal(MathHelper.PiOver2, GameFlowTests.Field<float>(TankList.Tracers.Last(), "rotate"));
            });
        }

        [Fact]
        public void ABlastDamagesATankNearItsEdge()
        {
            InQuietRound(() =>
            {
                Tank tank = TankList.Tanks[1];
                Shield shield = tank.Inventory.ActiveShield;
                tank.Inventory.ActiveShield = null;
                tank.HitPoints = 50;
                try
                {
                    // 12 from the centre, 9 from the hull: inside the radius of 14, outside the
                    // radius of 5 that the blast was last drawn with early in its growth.
                    Shot shot = Shot.CreateShot(0, "Single Shot", tank.PositionNegZ + new Vector3(12, 0, 0), Vector3.Zero)[0];
                    // The radius of 14 is cut to 5 before the blast starts growing. The test
                    // expects the blast to still reach the tank as it grows.
                    shot.ExplosionRadius = 5;
                    shot.Impact(false);
                    ShotHandler.AddShot(shot);
                    for (int i = 0; i < 600 && ShotHandler.Shots.Count > 0; i++)
                        ShotHandler.Update(Step);
                    // The tank must be hurt but not killed: anywhere from 1 to 49 of its 50
                    // points.
                    Assert.InRange(tank.HitPoints, 1, 49);
                }
                finally
                {
                    // Setup and the saved shield bring the tank back after the hit.
                    tank.Setup(tank.Position);
                    tank.Inventory.ActiveShield = shield;
                }
            });
        }

        [Fact]
        public void ATankSlidesDownhillAndAMoveOntoItsOwnPlaceEnds()
        {
            InQuietRound(() =>
            {
                Tank tank = TankList.Tanks[1];
                Vector3 home = tank.Position;
                try
                {
                    // The ground rises with the row, steeper than the slide threshold.
                    Vector3 centre = FlatPatch();
                    for (int row = (int)-centre.Z - 30; row <= -centre.Z + 30; row++)
                        for (int col = (int)centre.X - 30; col <= centre.X + 30; col++)
                            Terrain.UpdateDirtVertx(row, col, 100f + 2 * (row + centre.Z), Terrain.ColorNormal);
                    Terrain.UpdateNormals((int)-centre.Z - 31, (int)-centre.Z + 31, (int)centre.X - 31, (int)centre.X + 31);
                    // The tank is placed 3 above the ground at the centre cell. The tank's
                    // Position uses the row as positive Z.
                    tank.Setup(new Vector3(centre.X, 103, -centre.Z));
                    tank.State = Tank.States.Sliding;
                    for (int i = 0; i < 30; i++)
                        tank.Update(Step);
                    // Thirty steps must carry the tank more than 3 rows downhill and below 97.
                    Assert.True(tank.Position.Z < -centre.Z - 3 && tank.Position.Y < 97, "slid to " + tank.Position);

                    // Move Tank with the destination on the tank itself.
                    tank.Setup(tank.Position);
                    tank.State = Tank.States.Moving;
                    tank.Update(Step);
                    tank.Update(Step);
                    // Two updates must end the move in the Normal state with no NaN position.
                    Assert.True(tank.State == Tank.States.Normal && !float.IsNaN(tank.Position.X), tank.State + " at " + tank.Position);
                }
                finally
                {
                    // The tank is returned to where it stood before the test.
                    tank.Setup(home);
                }
            });
        }

        [Fact]
        public void TheGroundBetweenGridPointsLiesOnTheTwoTrianglesOfItsCell()
        {
            InQuietRound(() =>
            {
                Vector3 centre = FlatPatch();
                int row = (int)-centre.Z, col = (int)centre.X;
                Terrain.UpdateDirtVertx(row, col + 1, 40f, Terrain.ColorNormal);
                Terrain.UpdateDirtVertx(row + 1, col, 50f, Terrain.ColorNormal);
                Terrain.UpdateDirtVertx(row + 1, col + 1, 60f, Terrain.ColorNormal);
                // The four corners are 30, 40 (next column), 50 (next row) and 60, which all lie
                // on one plane. At 0.75 column and 0.25 row that plane gives 30 + 7.5 + 5 = 42.5,
                // and at 0.25 column and 0.75 row 30 + 2.5 + 15 = 47.5.
                Assert.Equal(30f + 10 * 0.75f + 20 * 0.25f, Height(new Vector3(col + 0.75f, 0, -row - 0.25f)), 3);
                Assert.Equal(30f + 20 * 0.75f + 10 * 0.25f, Height(new Vector3(col + 0.25f, 0, -row - 0.75f)), 3);
            });
        }

        /// <summary>
        /// Two remembered shots of one power that missed by the same few units.
        /// </summary>
        [Fact]
        public void AComputerPlayerThatMissedTwiceAlikeAimsWithAPowerItCanFire()
        {
            InQuietRound(() =>
            {
                var shot = new MemoryItem { Angle = 45, Power = 60, DistanceOff = 8 };
                // The same memory item is passed twice, and a fixed seed of 1 makes the random
                // part repeat from run to run.
                AimInfo aim = AimUtil.TakeAim(0, new TerrainInfo { Distance = 200 }, shot, shot, 0f, new Random(1));
                Assert.InRange(aim.Power, 1, 99);
            });
        }

        /// <summary>
        /// Buried deep, a computer player sees every enemy behind steep walls: every total is
        /// below zero, and it still takes the best of them.
        /// </summary>
        [Fact]
        public void AComputerPlayerTakesTheBestLivingEnemyHoweverLowItsTotal()
        {
            InQuietRound(() =>
            {
                Tank tank = TankList.Tanks[1];
                Vector3 home = tank.Position;
                var ai = new Ai(ref tank, 0.5f, 0.5f);
                // The tank is moved 1000 below its place, so every enemy is behind steep ground.
                tank.Position = home - new Vector3(0, 1000, 0);
                try
                {
                    // GetTarget is private, so it is called through reflection, and the totals are
                    // read from the aggroTable field that it filled.
                    int target = (int)typeof(Ai).GetMethod("GetTarget", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ai, null);
                    var totals = GameFlowTests.Field<Hashtable>(ai, "aggroTable").Cast<DictionaryEntry>().ToDictionary(e => (int)e.Key, e => ((AggroItem)e.Value).Total);
                    Assert.True(totals.Values.All(total => total < 0), string.Join(", ", totals));
                    // The target must be the key with the highest total, even though every total
                    // is negative.
                    Assert.Equal(totals.OrderByDescending(e => e.Value).First().Key, target);
                }
                finally
                {
                    // The tank's position is put back even if an assertion fails.
                    tank.Position = home;
                }
            });
        }
    }
}
