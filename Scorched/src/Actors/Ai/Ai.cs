/*
 * Drives one computer-controlled tank: each frame it may pick a target, aim, choose and pay for a
 * shot, fire it and send the result over the network. Three Hashtables keyed by enemy tank Id hold
 * its view of each opponent: the terrain between the tanks, an aggro score, and a memory of its
 * own past shots. GetTarget refreshes terrain and aggro, then picks the highest-scoring living
 * enemy. Aim reads that enemy's memory to choose an AimUtil overload. RegisterImpact is called
 * with each landed shot and writes back threat, zeroed-in scores and new memory entries. Between
 * rounds ResetMoneyLeft, EquipShields and EquipWeapons set the budgets and inventory that shot
 * selection spends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Scorched.Actors;
using Scorched.Conf;
using Scorched.GameStates.Common;
using Scorched.Hud;
using Scorched.Shots.Common;
using Scorched.World;
namespace Scorched.Actors.Ai
{
	public class Ai
	{
		Random random;
		public Tank Tank;
		/// <summary>
		/// Per-enemy TerrainInfo, rebuilt by UpdateTerrainInfo each time a target is chosen and
		/// read by UpdateAggro and Aim.
		/// </summary>
		Hashtable terrainInfoTable;
		/// <summary>
		/// Per-enemy AggroItem. Threat and ZeroedIn are raised by RegisterImpact and decay in
		/// UpdateAggro, while Terrain is recomputed from scratch on every update.
		/// </summary>
		Hashtable aggroTable;
		/// <summary>
		/// Per-enemy list of MemoryItem for this tank's own shots at that enemy, newest last; Aim
		/// uses the last one or two entries.
		/// </summary>
		Hashtable memoryTable;
		/// <summary>
		/// Countdown that, with simultaneous turns, must reach zero before the next shot. It starts
		/// at 0 to 5999 ms because Next's upper bound is exclusive, and is reset to 0 to 2999 ms
		/// after each shot.
		/// </summary>
		TimeSpan thinkTimeLeft;
		int currentTarget;
		/// <summary>
		/// Target and aim of the most recent shot, kept so RegisterImpact can score where that shot
		/// landed; currentAimInfo stays null until the first shot.
		/// </summary>
		AimInfo currentAimInfo;
		/// <summary>
		/// Wall-clock time of the last aggro decay, so Threat and ZeroedIn fall per real minute
		/// rather than per frame.
		/// </summary>
		DateTime lastAggroUpdate = DateTime.Now;
		int initialMaxThinkTime = 6000;
		int maxThinkTime = 3000;
		/// <summary>
		/// Own impacts whose range is within this many units of the target's range count as zeroed
		/// in.
		/// </summary>
		float zerodInDistanceThreshold = 50.0f;
		/// <summary>
		/// Enemy impacts within this distance of this tank raise that enemy's Threat.
		/// </summary>
		float threatDistanceThreshold = 50.0f;
		public float AmountStupid;
		public float AmountDefensive;
		public int MoneyLeftOffensive;
		public int MoneyLeftDefensive;
		/// <summary>
		/// Ceilings for the three aggro parts: one close enemy hit adds at most aggroThreatMax, and
		/// one own shot sets ZeroedIn to at most aggroZeroedInMax.
		/// </summary>
		float aggroThreatMax = 100.0f;
		float aggroZeroedInMax = 225f;
		float aggroTerrainMax = 150f;
		/// <summary>
		/// Amount that Threat and ZeroedIn lose per real minute, applied in UpdateAggro.
		/// </summary>
		float threatDecline = 200f;
		float zeroedInDecline = 150f;
		/// <summary>
		/// Height gap at which the height factor of the terrain score reaches zero; larger gaps
		/// make it negative.
		/// </summary>
		float highestImaginableHeightDifference = 250.0f;
		/// <summary>
		/// Weights of steepness, distance and height in the terrain score; their sum, 190,
		/// normalises the score before it is scaled to aggroTerrainMax.
		/// </summary>
		float maxSteepnessAggro = 100f;
		float maxDistanceAggro = 60f;
		float maxHeightDifferenceAggro = 30f;
		/// <summary>
		/// Steepness sampling starts this far from each tank and steps by steepnessSampleDist
		/// toward the other tank.
		/// </summary>
		float steepnessInitialSampleDist = 3.0f;
		float steepnessSampleDist = 1.0f;
		/// <summary>
		/// Both factors must lie in 0..1, or an Exception is thrown. The tables get one entry for
		/// each other tank in TankList.Tanks at this moment, so that list must be filled before any
		/// Ai is created; a tank added later has no entries.
		/// </summary>
		public Ai (ref Tank Tank, float amountStupid, float amountDefensive)
		{
			if (amountStupid < 0.0f || amountStupid > 1.0f) {
				throw new Exception ("amountStupid must be between 0.0f and 1.0f");
			}
			if (amountDefensive < 0.0f || amountDefensive > 1.0f) {
				throw new Exception ("amountDefensive must be between 0.0f and 1.0f");
			}
			random = new Random ();
			this.Tank = Tank;
			this.AmountStupid = amountStupid;
			this.AmountDefensive = amountDefensive;
			thinkTimeLeft = TimeSpan.FromMilliseconds (random.Next (0, initialMaxThinkTime));
			terrainInfoTable = new Hashtable ();
			aggroTable = new Hashtable ();
			memoryTable = new Hashtable ();
			foreach (Tank t in TankList.Tanks) {
				if (t != Tank) {
					terrainInfoTable.Add (t.Id, new TerrainInfo ());
					aggroTable.Add (t.Id, new AggroItem ());
					memoryTable.Add (t.Id, new List<MemoryItem>());
				}
			}
			ResetMoneyLeft ();
		}
		/// <summary>
		/// Runs once per frame and does nothing unless the tank can fire. With sequential turns it
		/// fires on the first such frame. With simultaneous turns it first waits for the human
		/// player and then for thinkTimeLeft to run out.
		/// </summary>
		public void Update(GameTime gameTime)
		{
            if (Scorched.GameInfo.SimultaneousTurns && AiList.WaitingForPlayerToAct)
                return;

			if (Tank.CanFire) {
				thinkTimeLeft = thinkTimeLeft.Subtract (gameTime.ElapsedGameTime);

				if (!Scorched.GameInfo.SimultaneousTurns || thinkTimeLeft <= TimeSpan.Zero) {
					// A missing or used-up shield is swapped for the next one in stock before
					// aiming.
					if (Tank.Inventory.ActiveShield == null || Tank.Inventory.ActiveShield.HitPoints <= 0) {
						Tank.Inventory.EquipNextShield ();
					}
					
					int target = GetTarget ();
					
					// -1 means no enemy is alive. Nothing is fired and the timer keeps running
					// down.
					if (target != -1) {
						thinkTimeLeft = TimeSpan.FromMilliseconds (random.Next (0, maxThinkTime));
						AimInfo aimInfo = Aim (target);
						// Aim supplies power and angle; the rotation comes from AimUtil
						// separately.
						this.Tank.Rotate = AimUtil.GetRotation (this.Tank, target);
						this.Tank.Power = aimInfo.Power;
						this.Tank.Angle = aimInfo.Angle;
						// ShotUtil picks a shot from the aim's certainty and the offensive budget.
						// CheckShotSpecialCases may then replace it and overwrite angle, rotation
						// or power.
						this.Tank.Inventory.SelectedShot = ShotUtil.GetShot (aimInfo.Certainty, MoneyLeftOffensive, random);
						CheckShotSpecialCases ();
						// Utility and defensive shots are charged to the defensive budget and all
						// others to the offensive one, using the shop price of the shot finally
						// selected.
						if (Tank.Inventory.SelectedShot == "Dirt Mover"
							|| Tank.Inventory.SelectedShot == "Self-Destruct"
							|| Tank.Inventory.SelectedShot == "Morph Wall"
							|| Tank.Inventory.SelectedShot == "Defense Wall"
							|| Tank.Inventory.SelectedShot == "Cruiser Mine"
							|| Tank.Inventory.SelectedShot == "PlasConverter"
							|| Tank.Inventory.SelectedShot == "Teleport"
							|| Tank.Inventory.SelectedShot == "Field Medic") {
							MoneyLeftDefensive -= Scorched.ShopState.GetPrice (Tank.Inventory.SelectedShot);
						} else {
							MoneyLeftOffensive -= Scorched.ShopState.GetPrice (Tank.Inventory.SelectedShot);
						}
						// Firing comes after all overrides, so the shot uses the final settings.
						ShotHandler.AddShots (Tank.Fire ());
						
						if(Tank.Inventory.SelectedShot == "Tracer")
						{
							// Computer needs extra time for the shot to fly up high, comes down and hits his mark, then explodes
							thinkTimeLeft = thinkTimeLeft.Add(new System.TimeSpan(0,0,0,0,4000));
						}

						// Recorded after firing so a later RegisterImpact for this shot can
						// compare its landing point with this target and store this aim in memory.
						currentTarget = target;
						currentAimInfo = aimInfo;
						// The message carries the tank's final rotation, angle, power and shot,
						// including any special-case overrides, so peers receive the values
						// actually fired.
						ScorchedNetworkMessages.ShotFired networkShotFired = new ScorchedNetworkMessages.ShotFired () {
							From = (short)this.Tank.Id, 
							Rotate = this.Tank.Rotate, 
							Angle = this.Tank.Angle, 
							Power = this.Tank.Power, 
							Shot = this.Tank.Inventory.SelectedShot
						};

						Network.NetworkHandler.SendMessage (networkShotFired);
					}
				}
			}
		}
		/// <summary>
		/// Splits the base budgets by AmountDefensive. At 0 the defensive budget is 1.0x its base
		/// and the offensive 1.5x; at 1 they are 1.5x and 1.0x; at 0.5 both are 1.25x. Results are
		/// truncated to int.
		/// </summary>
		public void ResetMoneyLeft()
		{
			MoneyLeftDefensive = (int)(Configuration.AiBaseMoneyDefensive * (1.0f + AmountDefensive / 2));
			MoneyLeftOffensive = (int)(Configuration.AiBaseMoneyOffensive * (1.5f - AmountDefensive / 2));
		}
		/// <summary>
		/// Sets aside 80% of the defensive budget, empties the shield inventory and clears the
		/// selection, then makes two BuyAShield calls that may choose different shields. Unspent
		/// money returns to the budget: from 1000, 200 stays aside, and if 300 of the 800 is
		/// unspent the budget ends at 500. The next shield is equipped last.
		/// </summary>
		public void EquipShields()
		{
			int moneySpentOnShields = (int)(MoneyLeftDefensive * 0.8f);
			MoneyLeftDefensive = MoneyLeftDefensive - moneySpentOnShields;	
			Tank.Inventory.Shields.Clear();
			Tank.Inventory.SelectedShield = "";
			BuyAShield (ref moneySpentOnShields);
			BuyAShield (ref moneySpentOnShields);
			MoneyLeftDefensive = MoneyLeftDefensive + moneySpentOnShields;
			Tank.Inventory.EquipNextShield ();
		}
		/// <summary>
		/// Matches the human players. It checks the four TankInfos slots for non-AI tanks other
		/// than this one and sets the offensive budget to their average money. It then zeroes the
		/// defensive budget and buys random shop shots worth about their average shot inventory
		/// value.
		/// </summary>
		public void EquipWeapons()
		{
			int totalPlayerInventoryValue = 0;
			int numPlayers = 0;
			int playerMoney = 0;
			for (int i = 0; i < 4; i++) {
				if (!Scorched.GameInfo.TankInfos [i].IsAi && i != Tank.Id) {
					numPlayers ++;
					totalPlayerInventoryValue += TankList.Tanks [i].Inventory.GetShotsValue ();
					playerMoney += TankList.Tanks [i].Money;
				}
			}			
			MoneyLeftOffensive = playerMoney / numPlayers;
			MoneyLeftDefensive = 0;
			// The 2000 offset is the stop line of the loop below. An average inventory value of
			// 1500 gives 3500, so buying continues until at most 2000 remains, roughly 1500 spent.
			int value = 2000 + (totalPlayerInventoryValue / numPlayers);
			Tank.Inventory.Parachutes = 10; // Add a ton of parachutes so that we don't buy any each time we land.
			Tank.Inventory.AddShot ("Dirt Mover", 5);
			Random random = new Random ();
			while (value > 2000) {
				// Next's upper bound is exclusive, so indices 2 through Count-2 are drawn. An item
				// dearer than what remains is skipped and another is drawn.
				KeyValuePair<string, int> p = Scorched.ShopState.ShotItems[random.Next (2, Scorched.ShopState.ShotItems.Count - 1)];
				if (p.Value <= value) {
					Tank.Inventory.AddShot (p.Key);
					value = value - p.Value;		
				}
			}
		}
		/// <summary>
		/// Lists shields, dearest first, whose price times eight fits the budget, so only shields
		/// affordable at least eight times qualify. It picks one at random and buys it up to ten
		/// times while money lasts, each purchase calling AddShield with 10. With a budget of 800
		/// and a price of 50 (400 ≤ 800), ten purchases cost 500 and 300 is handed back through
		/// ref. If no shield qualifies, nothing is spent.
		/// </summary>
		private void BuyAShield(ref int moneyToSpend)
		{
			List<KeyValuePair<string, int>> someShields = new List<KeyValuePair<string, int>>();
			List<KeyValuePair<string, int>> shields = Scorched.ShopState.ShieldItems.OrderByDescending(t => t.Value).ToList();
			for (int i = 0; i < shields.Count() - 1; i++) {
				if (shields[i].Value * 8 <= moneyToSpend && someShields.Count <= 6) {// Sorting out to cheap shields. no one uses them anymore!
					someShields.Add (shields [i]);
				}
			}
			if (someShields.Count == 0) {
				return;
			}
			KeyValuePair<string, int> chosenShield = someShields [random.Next (0, someShields.Count - 1)];
			for (int j = 0; j < 10; j++) {
				if (moneyToSpend >= chosenShield.Value) {
					moneyToSpend = moneyToSpend - chosenShield.Value;
					Tank.Inventory.AddShield (chosenShield.Key, 10);
				}
			}
		}
		/// <summary>
		/// Overrides the chosen shot in four situations: a muzzle at or under the ground, a nearby
		/// enemy at or above this tank's height, low health, or an enemy with high accumulated
		/// threat. Random draws make each override occasional rather than certain.
		/// </summary>
		public void CheckShotSpecialCases()
		{
			Vector3 muzzlePosition = Tank.GetMuzzlePosition();
			if (muzzlePosition.Y <= Terrain.GetHeight (muzzlePosition.Z, muzzlePosition.X)) { // When Muzzle is under terrain. Do a dirt mover!
				// A Dirt Mover is picked half the time if the defensive budget covers it;
				// otherwise a Single Shot.
				if (MoneyLeftDefensive >= Scorched.ShopState.GetPrice ("Dirt Mover") && random.Next (2) == 0) {
					Tank.Inventory.SelectedShot = "Dirt Mover";
				} else {
					Tank.Inventory.SelectedShot = "Single Shot";
				}
			} else {
				// The tank stored here must be alive, stand at or above this tank's height and be
				// within 100 units; the closest such tank wins.
				float distanceToBelowNearestEnemyTank = 100.0f;
				Tank nearestTankBelowThis = null;
				// An enemy counts as attacking only with Threat of at least 200, twice the most
				// one close hit adds, so several recent near hits are needed. Ties go to the later
				// tank in the list.
				float highestEnemyThreat = aggroThreatMax * 2;
				Tank nearestEnemyAttackingUs = null;
				foreach (Tank t in TankList.Tanks) {
					if (t != Tank) {
						if (t.State != Actors.Tank.States.Dead && t.State != Actors.Tank.States.Dying) {
							float dist = Vector3.Distance (t.Position, Tank.Position);
							if (t.Position.Y >= Tank.Position.Y && dist < distanceToBelowNearestEnemyTank) {
								distanceToBelowNearestEnemyTank = dist;
								nearestTankBelowThis = t;
							}
							AggroItem a = (AggroItem)aggroTable[t.Id];
							if (a.Threat >= highestEnemyThreat && a.ZeroedIn < aggroZeroedInMax * 0.8f) { //Dont trigger aggro shot when nearly hit.
								highestEnemyThreat = a.Threat;
								nearestEnemyAttackingUs = t;
							}
						}
					}
				}
				// Laser Beam, one chance in 15. The angle is the atan of the height gap over the
				// straight-line distance, in degrees; a gap of 10 at a distance of 20 gives about
				// 26.6°.
				if (nearestTankBelowThis != null && MoneyLeftOffensive >= Scorched.ShopState.GetPrice ("Laser Beam") && random.Next(15) == 0) {
					float sideDistance = Vector3.Distance (nearestTankBelowThis.Position, Tank.Position);
					float heightDistance = (nearestTankBelowThis.Position.Y - Tank.Position.Y);
					Tank.Angle = MathHelper.ToDegrees ((float)Math.Atan (heightDistance / sideDistance));
					Tank.Rotate = AimUtil.GetRotation (Tank, nearestTankBelowThis.Id);
					Tank.Inventory.SelectedShot = "Laser Beam";
				} else if (distanceToBelowNearestEnemyTank < 20f && Tank.HitPoints <= 10 &&
				           Tank.Inventory.SelectedShield == "" && MoneyLeftDefensive >= Scorched.ShopState.GetPrice ("Self-Destruct") && random.Next(3) == 0) {
					Tank.Inventory.SelectedShot = "Self-Destruct";
				} else if (nearestEnemyAttackingUs != null && MoneyLeftDefensive >= 1000 && random.Next(5) == 0) {
					int index = random.Next(21);
					switch (index) {
					case 0:
					case 1:
					case 2:
					case 4:
					case 5:
						Tank.Inventory.SelectedShot = "Morph Wall";
						// Walls and mine are turned toward the attacker with a fixed low power;
						// PlasConverter keeps the aimed power, and Teleport keeps the aimed
						// rotation.
						Tank.Rotate = AimUtil.GetRotation (Tank, nearestEnemyAttackingUs.Id);
						Tank.Power = 15.0f;
						break;
					case 6:
					case 7:
					case 8:
					case 9:
					case 10:
						Tank.Inventory.SelectedShot = "Defense Wall";
						Tank.Rotate = AimUtil.GetRotation (Tank, nearestEnemyAttackingUs.Id);
						Tank.Power = 10.0f;
						break;
					case 11:
					case 12:
					case 13:
					case 14:
						Tank.Inventory.SelectedShot = "Cruiser Mine";
						Tank.Rotate = AimUtil.GetRotation (Tank, nearestEnemyAttackingUs.Id);
						Tank.Power = 15.0f;
						break;
					case 15:
					case 16:
					case 17:
						Tank.Inventory.SelectedShot = "PlasConverter";
						Tank.Rotate = AimUtil.GetRotation (Tank, nearestEnemyAttackingUs.Id);
						break;
					case 20:
						Tank.Inventory.SelectedShot = "Teleport";
						break;
					} // No Tracer shot because a) takes to long to fly up high above and get back down; b) not useful because of height issues (tank higher than other tank)
				}
			}
		}
		/**
		 * Update aggro and memory tables with the impact of a shot
		 *      - Impact result to detect who hit us or attacked us
		 */
		public void RegisterImpact(Shot shot)
		{
			RegisterImpact(shot, shot.Position);
		}
		/// <summary>
		/// Distances to the impact are measured from this tank's position with its Z negated.
		/// </summary>
		public void RegisterImpact(Shot shot, Vector3 impactPosition)
		{
			// For own shots: a self-move resets aggro and memory, directed shots and Dirt Mover
			// are skipped, and any other shot, once an aim exists, is scored against
			// currentTarget. When another tank moves itself, its ZeroedIn is cleared and its
			// Threat halved.
			if (shot.Shooter == Tank.Id) {
				if (shot.ToString() == "Teleport"
				    || shot.ToString() == "Move Tank"
				    || shot.ToString() == "Mega Move Tank") {
					// Every other tank gets fresh empty aggro and memory entries; terrainInfoTable
					// is kept because GetTarget rebuilds it before use.
					aggroTable = new Hashtable ();
					memoryTable = new Hashtable ();
					foreach (Tank t in TankList.Tanks) {
						if (t != Tank) {
							aggroTable.Add (t.Id, new AggroItem ());
							memoryTable.Add (t.Id, new List<MemoryItem>());
						}
					}
				} else if(shot.ToString() == "Laser Beam"
				          || shot.ToString() == "Morph Wall"
				          || shot.ToString() == "Defense Wall"
				          || shot.ToString() == "Cruiser Mine"
				          || shot.ToString() == "PlasConverter") {
					// No use in memorizing these because they are always focused on the user.
				} else if(shot.ToString() == "Dirt Mover") {
					return;
				}else if (currentAimInfo != null) {
				// This is our shot and it hit someone
					float hitPositionDistance = Vector3.Distance (new Vector3 (Tank.Position.X, Tank.Position.Y, -1.0f * Tank.Position.Z), impactPosition);
				
				// Did we hit our target?
					float currentTargetDistance = Vector3.Distance (Tank.Position, TankList.Tanks [currentTarget].Position);
					// Signed gap between the impact's range and the target's range: positive means
					// beyond the target's range, negative means short of it. Only range is
					// compared, not direction.
					float distanceOff = hitPositionDistance - currentTargetDistance;
					if (Math.Abs (distanceOff) < zerodInDistanceThreshold) {
						// A miss of 10 units gives 225 × (1 − 10/50) = 180, and an exact hit gives
						// 225. The new value replaces any earlier one rather than adding to it.
						float zeroedIn = aggroZeroedInMax * (1.0f - (Math.Abs (distanceOff) / zerodInDistanceThreshold));
					
						((AggroItem)aggroTable [currentTarget]).ZeroedIn = zeroedIn;
					}
				
				// Remember this hit
					MemoryItem shotResult = new MemoryItem () {
						Angle = currentAimInfo.Angle,
						Power = currentAimInfo.Power,
						DistanceOff = distanceOff
					};
					// Every own aimed shot is stored, whether or not it came within
					// zerodInDistanceThreshold.
					List<MemoryItem> list = (List<MemoryItem>)memoryTable[currentTarget];
					if (list != null && list.Count > 0
					    && list[list.Count-1].Angle == shotResult.Angle
					    && list[list.Count-1].Power == shotResult.Power
					    && list[list.Count-1].DistanceOff == shotResult.DistanceOff)
					{
						// Weird case where the shot is off the map and counts as two shots with the same result
						list[list.Count-1].TimeStamp = DateTime.Now;
					}
					else
					{
						list.Add (shotResult);
					}
				}
			} else {
				// It's not our shot so it might have hit us by accident or a player might be attacking us
				if (shot.ToString() == "Teleport" || shot.ToString() == "Move Tank" || shot.ToString() == "Mega Move Tank") {
					((AggroItem)aggroTable[shot.Shooter]).ZeroedIn = 0;
					((AggroItem)aggroTable[shot.Shooter]).Threat /= 2.0f;
				} else {
					// Impacts within 50 units add up to 100 Threat, falling off linearly: 20 units
					// away adds 100 × (1 − 20/50) = 60. Hits accumulate until UpdateAggro decays
					// them.
					float distance = Vector3.Distance (new Vector3 (Tank.Position.X, Tank.Position.Y, -1.0f * Tank.Position.Z), impactPosition);

					if (distance < threatDistanceThreshold) {
						float addedAggro = aggroThreatMax * (1 - (distance / threatDistanceThreshold));

						((AggroItem)aggroTable [shot.Shooter]).Threat += addedAggro;
					}
				}
			}
		}
		/// <summary>
		/// Refreshes terrain and aggro first, then picks the living enemy with the highest total,
		/// however low. Ties keep the first key the Hashtable enumerates.
		/// </summary>
		private int GetTarget()
		{
			// Terrain must be refreshed first because UpdateAggro derives each Terrain part from
			// it.
			UpdateTerrainInfo ();
			UpdateAggro ();

			int target = -1;
			float highestValue = float.MinValue;
			foreach (int id in aggroTable.Keys) {
				AggroItem v = (AggroItem)aggroTable [id];
				Tank tank = TankList.Tanks [id];
				if (v.Total > highestValue && tank.State != Actors.Tank.States.Dying && tank.State != Actors.Tank.States.Dead) {
					target = id;
					highestValue = v.Total;
				}
			}

			return target;
		}
		/// <summary>
		/// Recomputes each enemy's Terrain score from terrainInfoTable. It decays Threat and
		/// ZeroedIn by the real time since the last call and clamps both at zero.
		/// </summary>
		private void UpdateAggro()
		{
			TimeSpan timeSinceLastUpdate = DateTime.Now.Subtract (lastAggroUpdate);
			foreach (int id in aggroTable.Keys) {
				TerrainInfo info = (TerrainInfo)terrainInfoTable [id];

				// Each factor is 1 at its best and falls linearly: 0° of steepness gives 1 and 45°
				// gives 0, a distance of WorldSize gives 0, and a height gap of 250 gives 0. Past
				// those points the factors turn negative.
				float steep = 1.0f - (info.Steepness / 45.0f);
				float dist = 1.0f - (info.Distance / Configuration.WorldSize);
				float height = 1.0f - (Math.Abs (info.HeightDifference) / highestImaginableHeightDifference);

				// A flat path (1), half the world away (0.5), at the same height (1) gives 100 +
				// 30 + 30 = 160, so Terrain = 150 × 160/190 ≈ 126.3.
				float actualAggroTerrain = maxSteepnessAggro * steep + maxDistanceAggro * dist + maxHeightDifferenceAggro * height;			
				float maxPossibleAggroTerrain = maxSteepnessAggro + maxDistanceAggro + maxHeightDifferenceAggro;
				AggroItem item = (AggroItem)aggroTable [id];
				// For example, 30 s since the last update removes 100 Threat and 75 ZeroedIn.
				item.Threat -= (float)(timeSinceLastUpdate.TotalMinutes * threatDecline);
			
				item.ZeroedIn -= (float)(timeSinceLastUpdate.TotalMinutes * zeroedInDecline);
			
				item.Terrain = aggroTerrainMax * (actualAggroTerrain / maxPossibleAggroTerrain);

				if (item.Threat < 0) {
					item.Threat = 0;
				}
				if (item.ZeroedIn < 0) {
					item.ZeroedIn = 0;
				}
			}
			lastAggroUpdate = DateTime.Now;
		}
		/// <summary>
		/// For each enemy, stores the straight-line distance, the height gap (positive when the
		/// enemy is higher) and the steepest upward slope found along the line between the two
		/// tanks.
		/// </summary>
		private void UpdateTerrainInfo()
		{		
			// Keys are copied to an array first because the loop assigns terrainInfoTable[id],
			// which would invalidate a live enumeration of Keys.
			int[] keys = new int[terrainInfoTable.Keys.Count];
			terrainInfoTable.Keys.CopyTo (keys, 0);
			for (int i = 0; i < keys.Length; i++) {
				int id = keys [i];
				Tank t = TankList.Tanks [id];
				float distance = Vector3.Distance (Tank.PositionNegZ, t.PositionNegZ);
				float heightDifference = t.Position.Y - Tank.Position.Y;
				float steepnessRadiansMax = 0.0f;
				Vector3 vectorAiToTarget = t.Position - Tank.Position;
				// Y is zeroed so the sampling direction is horizontal.
				vectorAiToTarget.Y = 0.0f;
				vectorAiToTarget.Normalize();

			float sampleDistance = steepnessInitialSampleDist;
			// Samples start 3 units out and step by 1 unit up to the full distance, walking from
			// each tank toward the other. Slope is measured against that tank's own height, so
			// ground 6 higher at 6 units gives atan(1) = 45°. Downward slopes never count because
			// the maximum starts at 0, and tanks closer than 3 units get no samples and a
			// steepness of 0.
			while (sampleDistance <= distance) {
					Vector3 sample = Tank.Position + (vectorAiToTarget * sampleDistance);
					float height = Terrain.GetHeight (-1.0f * sample.Z, sample.X);
					float steepness = (float)Math.Atan ((height - Tank.Position.Y) / sampleDistance);
					if (steepness > steepnessRadiansMax) {
						steepnessRadiansMax = steepness;
					}
					sample = t.Position - (vectorAiToTarget * sampleDistance);
					height = Terrain.GetHeight (-1.0f * sample.Z, sample.X);
					steepness = (float)Math.Atan ((height - t.Position.Y) / sampleDistance);
					if (steepness > steepnessRadiansMax) {
						steepnessRadiansMax = steepness;
					}
				sampleDistance += steepnessSampleDist;
				}
				terrainInfoTable [id] = new TerrainInfo() {
					Distance = distance,
					HeightDifference = heightDifference,
					Steepness = MathHelper.ToDegrees(steepnessRadiansMax)
				};
			}
		}
		/// <summary>
		/// Drops expired memory, then picks the AimUtil.TakeAim overload by how many past shots
		/// remain for this target: none, one (the newest), or two or more (the newest two).
		/// </summary>
		private AimInfo Aim(int target)
		{
			UpdateMemory(target);
			TerrainInfo info = (TerrainInfo)terrainInfoTable[target];
			List<MemoryItem> memory = (List<MemoryItem>)memoryTable[target];
			MemoryItem lastAttempt = null;
			MemoryItem secondLastAttempt = null;
			if(memory.Count >= 1)
			{
				lastAttempt = memory[memory.Count-1];
			}
			if(memory.Count >= 2)
			{
				secondLastAttempt = memory[memory.Count-2];
			}
			
			if (lastAttempt == null) {
				return AimUtil.TakeAim (target, info, AmountStupid, random);
			} else if (secondLastAttempt == null) {
				return AimUtil.TakeAim (target, info, lastAttempt, AmountStupid, random);
			}
            else {
				return AimUtil.TakeAim (target, info, lastAttempt, secondLastAttempt, AmountStupid, random);
			}
		}
		private void UpdateMemory(int target)
		{
			// Removes entries whose Freshness has gone negative. They are collected first because
			// removing from a List inside its own foreach throws.
			List<MemoryItem> memory = ((List<MemoryItem>)memoryTable [target]);
			List<MemoryItem> removeList = new List<MemoryItem> ();
			foreach (MemoryItem item in memory) {
				if(item.Freshness < 0)
				{
					removeList.Add(item);
				}
			}
			foreach(MemoryItem item in removeList)
			{
				memory.Remove(item);
			}
		}
	}
}
