/*
 * Keeps up to four AI controllers in a shared static array, indexed by tank slot. TakeOver turns
 * an existing tank into an AI under the first of three fixed names still free. SpawnAi installs a
 * controller directly, EquipShields forwards to every present controller, and GiveControl hands
 * the tank back while emptying its slot.
 */
#region

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Scorched.Conf;

#endregion

namespace Scorched.Actors.Ai
{
    using static global::Scorched.Scorched;
    public static class AiList
    {
        #region Fields and Datamembers
        public static bool WaitingForPlayerToAct = true;

        /// <summary>
        /// Index is the tank slot and a null entry means no AI drives that slot; with four entries,
        /// slots outside 0–3 throw IndexOutOfRangeException.
        /// </summary>
        public static Ai[] Ais = new Ai[4];
        
        #endregion
        
        public static void Clear()
        {
            Ais = new Ai[4];
        }

        public static void TakeOver(int slot)
        {
            Tank tank = TankList.Tanks[slot];
            string name = "";
            Color color = Color.Red;
            // A name already present in TankList marks that AI as in use, so the first unused name
            // is picked, each with its own colour; with all three taken the method returns before
            // changing anything.
            if(TankList.Tanks.Where(t => t.Name == "Bernard Montgomery (AI)").Count() == 0)
            {
              name = "Bernard Montgomery (AI)";
              color = Color.Blue;
            }else
            if (TankList.Tanks.Where(t => t.Name == "George Patton (AI)").Count() == 0)
            {
                name = "George Patton (AI)";
                color = Color.Yellow;
            }else
            if (TankList.Tanks.Where(t => t.Name == "Georgij Zjukov (AI)").Count() == 0)
            {
                name = "Georgij Zjukov (AI)";
                color = Color.Green;
            }else
            {
                return;
            }

            tank.Name = name;
            GameInfo.TankInfos[slot].IsAi = true;
            GameInfo.TankInfos[slot].IsHost = false;
            GameInfo.TankInfos[slot].Color = color;
            GameInfo.TankInfos[slot].Name = name;

            TankList.Tanks[slot].Color = color.ToVector3();

            Ais[slot] = new Ai(ref tank, GameInfo.AiAmountStupid, GameInfo.AiAmountDefensive);
        }

        public static Tank GiveControl(int slot)
        {
            if (Ais[slot] == null) return null;

            Ais[slot].EquipWeapons();
            // The tank leaves AI control with, as its money, whatever the AI did not spend from
            // either its defensive or offensive budget.
            Ais[slot].Tank.Money = Ais[slot].MoneyLeftDefensive + Ais[slot].MoneyLeftOffensive;
            Tank retVal = Ais[slot].Tank;
            Ais[slot] = null;
            return retVal;
        }

        public static void EquipShields()
        {
            for(int i = 0; i < Ais.Length; i++)
            {
                if(Ais[i] != null)
                    Ais[i].EquipShields();
            }
        }

        public static void SpawnAi(int slot, Tank tank, float amountStupid, float amountDefensive)
        {
            Ais[slot] = new Ai(ref tank, amountStupid, amountDefensive);
        }
    }
}
