/*
 * Tracks one tank's shots and shields as ordered name-and-count pairs, together with the selected
 * entry on each of two pages and the shield currently switched on. The add and remove methods
 * change counts, and when a count runs out they move the selection off that entry. Browsing and
 * Select only move the selection. EquipNextShield also builds a new active shield and announces it
 * over the network. Selections are stored by name, so the index properties rescan the lists on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorched.Shields.Common;
using Scorched.Shields;
using Scorched.Shots.Common;

namespace Scorched.Actors
{
    public class Inventory
    {
        /// <summary>
        /// A named item and its count; for shields the count is also used as the hit points of a
        /// newly created shield.
        /// </summary>
        public class Pair
        {
            public string Name;
            public int Value;

            public Pair(string name, int value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// Passed to Shield.CreateShield and used as the sender id in ShieldActivated messages.
        /// </summary>
        Tank owner;

        public List<Pair> Shields;
        public List<Pair> Shots;
        public int Parachutes;
        
        public string SelectedShot { get; set; }
        public string SelectedShield { get; set; }
        public Shield ActiveShield { get; set; }

        public bool ShotsPageShowing { get; set; }

        /// <summary>
        /// Linear search by name on each read; returns -1 when the selection is empty or names no
        /// listed shot.
        /// </summary>
        public int SelectedShotIndex
        {
            get
            {
                for (var i = 0; i < Shots.Count; i++)
                {
                    if (Shots[i].Name == SelectedShot)
                    {
                        return i;
                    }
                }
                return -1;                
            }
        }

        public int SelectedShieldIndex
        {
            get
            {
                for (var i = 0; i < Shields.Count; i ++)
                {
                    if (Shields[i].Name == SelectedShield)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Owner must be set before LoadDefault, because LoadDefault creates the first shield for
        /// it.
        /// </summary>
        public Inventory(Tank owner)
        {
            this.owner = owner;
            LoadDefault();
            ShotsPageShowing = true;
        }

        public void LoadDefault()
        {
            Shots = new List<Pair>();
            Shields = new List<Pair>();
            Parachutes = 0;

            // Single Shot is listed first with 99, and the add and remove methods never change its
            // count.
            Shots.Add(new Pair("Single Shot", 99));
            Shots.Add(new Pair("Big Shot", 3));

            Shields.Add(new Pair("Absorb 1", 50));

            SelectedShot = "Big Shot";
            SelectedShield = "Absorb 1";
            // The starting shield is switched on at once, with the 50 hit points taken from its
            // count.
            ActiveShield = Shield.CreateShield(Shields[0].Name, Shields[0].Value, owner);
        }
        
        public void AddShot(string shotName)
        {
            if (shotName == "Single Shot")
            {
                return;
            }

            // An owned shot gains one. A new one is appended with count 1, so list order is the
            // order in which shots were first acquired. Unlike shields, shots have no cap.
            foreach (var pair in Shots)
            {
                if (pair.Name == shotName)
                {                    
                    pair.Value ++;                    
                    return;
                }
            }

            Shots.Add(new Pair(shotName, 1));
        }

        /// <summary>
        /// Repeats the single add, so a quantity of zero or less adds nothing.
        /// </summary>
        public void AddShot(string shotName, int quantity)
        {
            for (var i = 0; i < quantity; i++)
            {
                AddShot(shotName);
            }
        }

        public void RemoveShot(string shotName)
        {
            if (shotName == "Single Shot")
            {
                return;
            }

            // When a count reaches zero, the selection moves to the entry just before it and, if
            // that is Parachute, one further back. Shots[i - 2] is read after RemoveAt but still
            // names the entry two before the removed one. Example: in [Single Shot, Parachute, Big
            // Shot], using the last Big Shot selects Parachute and then Single Shot. An unknown
            // name changes nothing.
            for (var i = 0; i < Shots.Count; i++)
                if (Shots[i].Name == shotName)
                {
                    if (--Shots[i].Value == 0)
                    {
                        SelectedShot = Shots[i - 1].Name;
                        Shots.RemoveAt(i);
                        if (SelectedShot == "Parachute")
                        {
                            SelectedShot = Shots[i - 2].Name;
                        }
                    }

                    return;
                }
        }

        /// <summary>
        /// Adds to an existing entry and caps it at 99, so 80 plus 30 gives 99; a new shield is
        /// appended with the value as given.
        /// </summary>
        public void AddShield(string shieldName, int value)
        {            
            foreach (var pair in Shields)
            {
                if (pair.Name == shieldName)
                {
                    pair.Value += value;
                    if (pair.Value > 99)
                    {
                        pair.Value = 99;
                    }
                    return;
                }
            }

            Shields.Add(new Pair(shieldName, value));
        }

        public void RemoveShield(string shieldName, int value)
        {
            // The active shield is matched by its display name and loses hit points first; at zero
            // or below it is switched off.
            if (ActiveShield != null && shieldName == ActiveShield.ToString())
            {
                ActiveShield.HitPoints -= value;
                if (ActiveShield.HitPoints <= 0)
                {
                    ActiveShield = null;
                }
            }

            for (var i = 0; i < Shields.Count; i++)
            {
                // The stored count is reduced separately. Once it reaches zero, the selection
                // moves to the previous shield, else to the next, else to empty, and the entry is
                // removed.
                if (Shields[i].Name == shieldName)
                {
                    Shields[i].Value -= value;
                    if (Shields[i].Value <= 0)
                    {
                        if (i > 0)
                        {
                            SelectedShield = Shields[i - 1].Name;
                        }
                        else if (Shields.Count - 1 > i)
                        {
                            SelectedShield = Shields[i + 1].Name;
                        }
                        else
                        {
                            SelectedShield = "";
                        }

                        Shields.RemoveAt(i);
                    }

                    return;
                }
            }            
        }

        /// <summary>
        /// Shots are searched before shields, so a name in both lists returns the shot count.
        /// Unknown names give 0, and the Parachutes field is not read here.
        /// </summary>
        public int GetItemCount(string itemName)
        {
            for (var i = 0; i < Shots.Count; i++)
            {
                if (Shots[i].Name == itemName)
                {
                    return Shots[i].Value;
                }
            }

            for (var i = 0; i < Shields.Count; i++)
            {
                if (Shields[i].Name == itemName)
                {
                    return Shields[i].Value;
                }
            }

            return 0;
        }

        public void BrowseUp()
        {
            if (ShotsPageShowing)
            {
                // Moving up from the first shot leaves the shots page and selects the first
                // shield, if there is one.
                if (SelectedShotIndex == 0)
                {
                    SelectedShot = "";
                    if (Shields.Count > 0)
                    {
                        SelectedShield = Shields[0].Name;
                    }
                    ShotsPageShowing = false;
                }
                else
                {
                    // SelectedShotIndex is recomputed after the assignment, so landing on
                    // Parachute steps up one more entry.
                    SelectedShot = Shots[SelectedShotIndex - 1].Name;
                    if (SelectedShot == "Parachute")
                    {
                        SelectedShot = Shots[SelectedShotIndex - 1].Name;
                    }
                }
            }
            else
            {
                // Also taken when nothing is selected (index -1): it returns to the shots page on
                // the first shot.
                if (SelectedShieldIndex <= 0)
                {
                    SelectedShield = "";
                    SelectedShot = Shots[0].Name;
                    ShotsPageShowing = true;
                }
                else
                {
                    SelectedShield = Shields[SelectedShieldIndex - 1].Name;
                }
            }
        }

        public void BrowseDown()
        {
            if (ShotsPageShowing)
            {
                // No wrap-around: at the last shot or shield the selection stays put.
                if (SelectedShotIndex + 1 < Shots.Count)
                {
                    SelectedShot = Shots[SelectedShotIndex + 1].Name;
                    // Landing on Parachute steps one further down when there is a next entry.
                    if (SelectedShot == "Parachute")
                    {
                        if (SelectedShotIndex + 1 < Shots.Count)
                        {
                            SelectedShot = Shots[SelectedShotIndex + 1].Name;
                        }
                        else
                        {
                            SelectedShot = Shots[SelectedShotIndex].Name; ;
                        }
                    }
                }
            }
            else
            {
                if (SelectedShieldIndex + 1 < Shields.Count)
                {
                    SelectedShield = Shields[SelectedShieldIndex + 1].Name;
                }
            }
        }

        public void Select(string item)
        {
            // The two marker strings switch pages, clear both selections and select the first
            // entry of the new page. When that list is empty, the marker string itself is stored
            // as the selection.
            if (item == "<Show shields>")
            {
                ShotsPageShowing = false;
                SelectedShot = "";
                SelectedShield = "";
                if (Shields.Count > 0)
                {
                    item = Shields[0].Name;
                }
            }
            else if (item == "<Show weapons>")
            {
                ShotsPageShowing = true;
                SelectedShot = "";
                SelectedShield = "";
                if (Shots.Count > 0)
                {
                    item = Shots[0].Name;
                }
            }

            if (ShotsPageShowing)
            {
                SelectedShot = item;
            }
            else
            {
                SelectedShield = item;
            }
        }

        public void EquipNextShield()
        {
            if (Shields.Count == 0)
            {
                return;
            }

            // With nothing selected, the first shield is equipped; otherwise the next one,
            // wrapping from the last back to the first. The new shield takes its hit points from
            // the inventory count, and a ShieldActivated message carries the owner id and those
            // hit points cast to short.
            if (SelectedShield == "")
            {
                SelectedShield = Shields[0].Name;
                ActiveShield = Shield.CreateShield(SelectedShield, Shields[0].Value, owner);
                global::Scorched.Network.NetworkHandler.SendMessage(new ScorchedNetworkMessages.ShieldActivated
                {
                    From = (short)owner.Id,
                    Shield = ActiveShield.ToString(),
                    HitPoints = (short)ActiveShield.HitPoints
                });
            }
            else
            {
                // If the selected name is not in the list, nothing is equipped or sent.
                for (var i = 0; i < Shields.Count; i++)
                {
                    if (Shields[i].Name == SelectedShield)
                    {
                        int hp;
                        if (i + 1 < Shields.Count)
                        {
                            SelectedShield = Shields[i + 1].Name;
                            hp = Shields[i + 1].Value;
                        }
                        else
                        {
                            // Example: in [Absorb 1, Reflect 1] with Reflect 1 selected, Absorb 1
                            // is equipped next; a lone shield re-equips itself.
                            SelectedShield = Shields[0].Name;
                            hp = Shields[0].Value;
                        }
                        ActiveShield = Shield.CreateShield(SelectedShield, hp, owner);
                        global::Scorched.Network.NetworkHandler.SendMessage(new ScorchedNetworkMessages.ShieldActivated
                        {
                            From = (short)owner.Id,
                            Shield = ActiveShield.ToString(),
                            HitPoints = (short)ActiveShield.HitPoints
                        });

                        return;
                    }
                }
            }
        }

        public int GetShotsValue()
        {
            var result = 0;
            foreach (var shot in Shots)
            {
                // Adds shop price times owned count for each shot, so 3 Big Shots at a price of 10
                // add 30. SingleOrDefault throws if the shop lists a name more than once.
                result += Scorched.ShopState.ShotItems.Where(t => t.Key == shot.Name).SingleOrDefault().Value * shot.Value;
            }

            return result;
        }
    }
}
