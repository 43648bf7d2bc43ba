/*
 * Holds the match settings and per-slot player info shared by the game states, and copies the
 * persistent subset to and from Configuration. The constructor creates four empty slots and then
 * loads settings, so a new instance starts from the saved preferences. SaveToConfigurationFile
 * writes back exactly the fields LoadFromConfigurationFile reads: turn mode, round count, starting
 * money, AI mix and terraformer ranges; slots, round progress and flags are not stored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scorched.GameStates;
using Scorched.GameStates.Common;
using Scorched.Actors;
using Scorched.GameStates.Common;
using static Scorched.World.Weather;
using Scorched.Network;
using Scorched.World;
using Scorched.Conf;
using Scorched.Cam;
using Scorched.Utils;

namespace Scorched.Network
{
	public class GameInfo
	{
		public GameState CurrentState;
		public bool IsPaused;
		public short MySlot;
        public bool IsOfflineMode;

        public bool IsHost;
		public TankInfo[] TankInfos;

		public TimesOfDay TimeOfDay;

		public TerraformerSettings TerraformerSettings;

		public bool SimultaneousTurns;
		public int TotalRounds;
		/// <summary>
		/// Zero-based; EndOfRound compares it with TotalRounds to detect the last round and the end
		/// of the match.
		/// </summary>
		public int CurrentRound;

		public int StartingMoney;

		public float AiAmountStupid;
		public float AiAmountDefensive;

		/// <summary>
		/// Scans the slots of the global Scorched.GameInfo, not necessarily this instance, and
		/// returns the first one flagged IsHost, or -1 when none is.
		/// </summary>
		public short HostSlot { get 
		{
			for (short i=0; i < Scorched.GameInfo.TankInfos.Length; i++)
			{
				if (Scorched.GameInfo.TankInfos[i].IsHost)
					return i;
			}
			return -1; }
		}

		public GameInfo()
		{
            IsOfflineMode = false;
			// Four slots, each filled with an empty TankInfo before settings load.
			TankInfos = new TankInfo[4];
			for (int i = 0; i < 4; i++)
			{
				TankInfos[i] = new TankInfo();
			}
			LoadFromConfigurationFile();
		}

		public void SaveToConfigurationFile()
		{
			Configuration.SimultaneousTurns = this.SimultaneousTurns;
			Configuration.TotalRounds = this.TotalRounds;
			Configuration.StartingMoney = this.StartingMoney;
			Configuration.AiAmountDefensive = this.AiAmountDefensive;
			Configuration.AiAmountStupid = this.AiAmountStupid;

			Configuration.TerraformerPreferedMaxHeight = this.TerraformerSettings.MaxHeight;
			Configuration.TerraformerPreferedMaxPointyness = this.TerraformerSettings.MaxPointyness;
			Configuration.TerraformerPreferedMaxRadius = this.TerraformerSettings.MaxRadius;
			Configuration.TerraformerPreferedMaxSteepness = this.TerraformerSettings.MaxSteepness;
			Configuration.TerraformerPreferedMinHeight = this.TerraformerSettings.MinHeight;
			Configuration.TerraformerPreferedMinPointyness = this.TerraformerSettings.MinPointyness;
			Configuration.TerraformerPreferedMinRadius = this.TerraformerSettings.MinRadius;
			Configuration.TerraformerPreferedMinSteepness = this.TerraformerSettings.MinSteepness;
			Configuration.TerraformerPreferedNumberOfHills = this.TerraformerSettings.NumberOfHills;

			// Configuration fields are set first so Save writes the updated values.
			Configuration.Save();
		}

		public void LoadFromConfigurationFile()
		{
			this.SimultaneousTurns = Configuration.SimultaneousTurns;
			this.TotalRounds = Configuration.TotalRounds;
			this.StartingMoney = Configuration.StartingMoney;
			this.AiAmountDefensive = Configuration.AiAmountDefensive;
			this.AiAmountStupid = Configuration.AiAmountStupid;

			// A new settings object replaces the old one, so any reference kept to the previous
			// TerraformerSettings does not see the reloaded values.
			this.TerraformerSettings = new TerraformerSettings();
			this.TerraformerSettings.MaxHeight = Configuration.TerraformerPreferedMaxHeight;
			this.TerraformerSettings.MaxPointyness = Configuration.TerraformerPreferedMaxPointyness;
			this.TerraformerSettings.MaxRadius = Configuration.TerraformerPreferedMaxRadius;
			this.TerraformerSettings.MaxSteepness = Configuration.TerraformerPreferedMaxSteepness;
			this.TerraformerSettings.MinHeight = Configuration.TerraformerPreferedMinHeight;
			this.TerraformerSettings.MinPointyness = Configuration.TerraformerPreferedMinPointyness;
			this.TerraformerSettings.MinRadius = Configuration.TerraformerPreferedMinRadius;
			this.TerraformerSettings.MinSteepness = Configuration.TerraformerPreferedMinSteepness;
			this.TerraformerSettings.NumberOfHills = Configuration.TerraformerPreferedNumberOfHills;
		}

		/// <summary>
		/// Per-slot lobby data: display name, color, and AI, host and ready flags.
		/// </summary>
		public class TankInfo
		{
			public string Name;
			public Color Color;
			public bool IsAi;
			public bool IsHost;
			public bool IsReady;
		}
	}
}
