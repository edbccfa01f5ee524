// Stand-in for Steamworks.SteamUserStats: the user's stats and achievements, kept in memory by the in-process
// client. Changes are made to the current values and become stored values on StoreStats.
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// Integer stats and achievements of the current user. Reads and writes need the client initialised and the
	/// stats received through RequestCurrentStats.
	/// </summary>
	public static class SteamUserStats
	{
		private static readonly Dictionary<string, int> storedStats = new Dictionary<string, int>();
		private static readonly Dictionary<string, int> currentStats = new Dictionary<string, int>();
		private static readonly HashSet<string> storedAchievements = new HashSet<string>();
		private static readonly HashSet<string> currentAchievements = new HashSet<string>();
		private static readonly Dictionary<string, uint[]> achievementProgress = new Dictionary<string, uint[]>();
		private static bool statsReceived;

		/// <summary>
		/// Loads the stored values as the current ones and queues a UserStatsReceived_t for this game, delivered by
		/// the next SteamAPI.RunCallbacks.
		/// </summary>
		public static bool RequestCurrentStats()
		{
			lock (SteamAPI.Sync)
			{
				if (!SteamAPI.Initialised)
				{
					return false;
				}
				currentStats.Clear();
				foreach (KeyValuePair<string, int> pair in storedStats)
				{
					currentStats.Add(pair.Key, pair.Value);
				}
				currentAchievements.Clear();
				currentAchievements.UnionWith(storedAchievements);
				statsReceived = true;
			}

			UserStatsReceived_t received = new UserStatsReceived_t();
			received.m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID());
			received.m_eResult = EResult.k_EResultOK;
			SteamAPI.QueueCallback(received);
			return true;
		}

		/// <summary>
		/// Makes the current stats and achievements the stored ones.
		/// </summary>
		public static bool StoreStats()
		{
			lock (SteamAPI.Sync)
			{
				if (!CanUseStats())
				{
					return false;
				}
				storedStats.Clear();
				foreach (KeyValuePair<string, int> pair in currentStats)
				{
					storedStats.Add(pair.Key, pair.Value);
				}
				storedAchievements.Clear();
				storedAchievements.UnionWith(currentAchievements);
				return true;
			}
		}

		/// <summary>
		/// Clears all stats, stored and current, and the achievements too when achievementsToo is set.
		/// </summary>
		public static bool ResetAllStats(bool achievementsToo)
		{
			lock (SteamAPI.Sync)
			{
				if (!SteamAPI.Initialised)
				{
					return false;
				}
				storedStats.Clear();
				currentStats.Clear();
				if (achievementsToo)
				{
					storedAchievements.Clear();
					currentAchievements.Clear();
					achievementProgress.Clear();
				}
				return true;
			}
		}

		/// <summary>
		/// A stat never set reads as 0.
		/// </summary>
		public static bool GetStat(string pchName, out int pData)
		{
			lock (SteamAPI.Sync)
			{
				pData = 0;
				if (!CanUseStats() || string.IsNullOrEmpty(pchName))
				{
					return false;
				}
				currentStats.TryGetValue(pchName, out pData);
				return true;
			}
		}

		public static bool SetStat(string pchName, int nData)
		{
			lock (SteamAPI.Sync)
			{
				if (!CanUseStats() || string.IsNullOrEmpty(pchName))
				{
					return false;
				}
				currentStats[pchName] = nData;
				return true;
			}
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			lock (SteamAPI.Sync)
			{
				pbAchieved = false;
				if (!CanUseStats() || string.IsNullOrEmpty(pchName))
				{
					return false;
				}
				pbAchieved = currentAchievements.Contains(pchName);
				return true;
			}
		}

		public static bool SetAchievement(string pchName)
		{
			lock (SteamAPI.Sync)
			{
				if (!CanUseStats() || string.IsNullOrEmpty(pchName))
				{
					return false;
				}
				currentAchievements.Add(pchName);
				return true;
			}
		}

		public static bool ClearAchievement(string pchName)
		{
			lock (SteamAPI.Sync)
			{
				if (!CanUseStats() || string.IsNullOrEmpty(pchName))
				{
					return false;
				}
				currentAchievements.Remove(pchName);
				achievementProgress.Remove(pchName);
				return true;
			}
		}

		/// <summary>
		/// Records the progress shown to the user; refused for an achievement already unlocked.
		/// </summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			lock (SteamAPI.Sync)
			{
				if (!CanUseStats() || string.IsNullOrEmpty(pchName) || currentAchievements.Contains(pchName))
				{
					return false;
				}
				achievementProgress[pchName] = new uint[] { nCurProgress, nMaxProgress };
				return true;
			}
		}

		/// <summary>
		/// A fresh start of the client needs the stats requested again.
		/// </summary>
		internal static void ForgetReceivedStats()
		{
			lock (SteamAPI.Sync)
			{
				statsReceived = false;
			}
		}

		private static bool CanUseStats()
		{
			return SteamAPI.Initialised && statsReceived;
		}
	}
}
