/*
 * Connects to Steam and applies achievement changes on a background worker. Initialise must
 * succeed first; until then the other calls return at once. DoAchievementAction queues a name, an
 * action and optional data into three lists kept aligned by index. The worker pumps Steam
 * callbacks, requests current stats, applies every queued entry, clears the lists and stores the
 * stats. ClearAchievements sets a flag that the worker handles on its next pass, and CleanUp
 * cancels the worker and shuts Steam down.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Steamworks;

public static class Steam
{
	public enum AchievementActions
	{
		Complete,
		Clear,
		Increase
	}

	/// <summary>
	/// Reported through SteamState, with the reason in LastError when the state is not OK.
	/// </summary>
	public enum SteamStates
	{
		NOT_RUNNING,
		NOT_CONNECTED,
		UNKNOWN_ERROR,
		OK
	}

	public static SteamStates SteamState
	{
		get
		{
			return Steam.currentSteamState;
		}
	}

	public static string LastError
	{
		get
		{
			return Steam.lastError;
		}
	}

	public static bool Initialised
	{
		get
		{
			return Steam.initialised;
		}
	}

	/// <summary>
	/// After a success, further calls return true without redoing anything. If Steam is not
	/// running, cannot be reached or throws, initialised stays false and the state and message are
	/// recorded. The queues and the worker are created only on success.
	/// </summary>
	public static bool Initialise(uint steamAppID)
	{
		if (Steam.initialised)
		{
			return true;
		}
		Steam.appID = steamAppID;
		Steam.currentSteamState = SteamStates.NOT_RUNNING;
		try
		{
			if (SteamAPI.IsSteamRunning())
			{
				Steam.initialised = SteamAPI.Init();
				if (!Steam.initialised)
				{
					Steam.currentSteamState = SteamStates.NOT_CONNECTED;
					Steam.lastError = "Could not connect to Steam.";
				}
			}
			else
			{
				Steam.initialised = false;
				Steam.currentSteamState = SteamStates.NOT_RUNNING;
				Steam.lastError = "Steam is not running.";
			}
		}
		catch (Exception ex)
		{
			Steam.currentSteamState = SteamStates.UNKNOWN_ERROR;
			Steam.lastError = ex.Message;
			Steam.initialised = false;
		}
		if (Steam.initialised)
		{
			try
			{
				// The app ID reported by Steam, not the argument, is what stats callbacks are
				// matched against.
				Steam.gameID = new CGameID(SteamUtils.GetAppID());
				Steam.queuedAchievements = new List<string>(16);
				Steam.queuedAchievementActions = new List<Steam.AchievementActions>(16);
				Steam.queuedAchievementData = new List<string>(16);
				// The handle is kept in a static field so the callback registration stays
				// referenced.
				Steam.userStatsReceived = Callback<UserStatsReceived_t>.Create(new Callback<UserStatsReceived_t>.DispatchDelegate(Steam.OnUserStatsReceived));
				Steam.steamWorker = new BackgroundWorker();
				Steam.steamWorker.WorkerSupportsCancellation = true;
				Steam.steamWorker.DoWork += Steam.steamWorker_DoWork;
				Steam.steamWorker.RunWorkerAsync();
				Steam.currentSteamState = SteamStates.OK;
			}
			catch (Exception ex2)
			{
				Steam.currentSteamState = SteamStates.UNKNOWN_ERROR;
				Steam.lastError = ex2.Message;
				Steam.initialised = false;
			}
		}
		return Steam.initialised;
	}

	/// <summary>
	/// Loops every 10 milliseconds until cancelled or no longer initialised. Both RunCallbacks
	/// calls happen on this thread, so OnUserStatsReceived runs here too.
	/// </summary>
	private static void steamWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		while (Steam.initialised && !Steam.steamWorker.CancellationPending)
		{
			SteamAPI.RunCallbacks();
			int count = 0;
			// The count is read under the lock, and the lock is released again while stats are
			// fetched.
			Monitor.Enter(Steam.queuedAchievements);
			try
			{
				count = Steam.queuedAchievements.Count;
			}
			finally
			{
				Monitor.Exit(Steam.queuedAchievements);
			}
			// A pending reset takes this pass, and queued actions wait for the next one.
			// ResetAllStats(true) resets achievements as well as stats.
			if (Steam.doReset)
			{
				Steam.doReset = false;
				SteamUserStats.ResetAllStats(true);
				SteamUserStats.StoreStats();
			}
			else if (count > 0)
			{
				// Stats must be freshly received before Get/Set, so the worker blocks until
				// OnUserStatsReceived reports a reply, and tries again on the next pass if it failed.
				SteamUserStats.RequestCurrentStats();
				Steam.WaitForCallback();
				if (!Steam.statsReceived)
				{
					Thread.Sleep(10);
					continue;
				}
				// The lists are locked in the same order that DoAchievementAction uses them, so no
				// deadlock arises.
				Monitor.Enter(Steam.queuedAchievements);
				try
				{
					Monitor.Enter(Steam.queuedAchievementActions);
					try
					{
						Monitor.Enter(Steam.queuedAchievementData);
						try
						{
							for (int i = 0; i < Steam.queuedAchievements.Count; i++)
							{
								string achievementName = Steam.queuedAchievements[i];
								Steam.AchievementActions achievementActions = Steam.queuedAchievementActions[i];
								string achievementData = Steam.queuedAchievementData[i];
								if (achievementActions != Steam.AchievementActions.Clear)
								{
									if (achievementActions != Steam.AchievementActions.Complete)
									{
										if (achievementActions == Steam.AchievementActions.Increase)
										{
											// Increase only advances an unearned achievement,
											// adding one to the stat named after it with a _STAT
											// suffix. When data holds a target count, the
											// achievement is set on reaching that count, and
											// progress is shown at a quarter, half and three
											// quarters, truncated. Example: a target of 8 shows
											// progress at 2, 4 and 6 and sets the achievement at
											// 8.
											bool achieved = false;
											SteamUserStats.GetAchievement(achievementName, out achieved);
											if (!achieved)
											{
												string statName = string.Format("{0}_STAT", achievementName);
												int progress = 0;
												SteamUserStats.GetStat(statName, out progress);
												progress++;
												SteamUserStats.SetStat(statName, progress);
												if (!string.IsNullOrEmpty(achievementData))
												{
													int targetCount = Convert.ToInt32(achievementData);
													if (progress >= targetCount)
													{
														SteamUserStats.SetAchievement(achievementName);
													}
													else if (progress == (int)(targetCount * 0.25f) || progress == (int)(targetCount * 0.5f) || progress == (int)(targetCount * 0.75f))
													{
														SteamUserStats.IndicateAchievementProgress(achievementName, (uint)progress, (uint)targetCount);
													}
												}
											}
										}
									}
									else
									{
										// Complete sets the achievement only if it is not already
										// earned.
										bool achieved = false;
										SteamUserStats.GetAchievement(achievementName, out achieved);
										if (!achieved)
										{
											SteamUserStats.SetAchievement(achievementName);
										}
									}
								}
								else
								{
									// Clear removes the achievement and also zeroes its _STAT
									// counter.
									SteamUserStats.ClearAchievement(achievementName);
									string pchStatName = string.Format("{0}_STAT", achievementName);
									SteamUserStats.SetStat(pchStatName, 0);
								}
							}
							// DoAchievementAction cannot add entries while the outer lock is held,
							// so each clear drops only the entries just applied.
							Steam.queuedAchievementData.Clear();
						}
						finally
						{
							Monitor.Exit(Steam.queuedAchievementData);
						}
						Steam.queuedAchievementActions.Clear();
					}
					finally
					{
						Monitor.Exit(Steam.queuedAchievementActions);
					}
					Steam.queuedAchievements.Clear();
				}
				finally
				{
					Monitor.Exit(Steam.queuedAchievements);
				}
				// A single StoreStats call commits every change made in this pass.
				SteamUserStats.StoreStats();
			}
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Resets both flags, then pumps callbacks every 10 milliseconds until OnUserStatsReceived sets
	/// callbackReceived or the worker is cancelled. Afterwards, statsReceived tells whether the
	/// request succeeded.
	/// </summary>
	private static void WaitForCallback()
	{
		if (!Steam.initialised)
		{
			return;
		}
		Steam.callbackReceived = false;
		Steam.statsReceived = false;
		// This waits with no timeout: if no stats reply arrives, the worker stays here until cancelled.
		while (!Steam.callbackReceived && !Steam.steamWorker.CancellationPending)
		{
			SteamAPI.RunCallbacks();
			Thread.Sleep(10);
		}
	}

	private static void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		// Replies for other games are ignored, which leaves the wait running.
		if ((ulong)Steam.gameID == pCallback.m_nGameID)
		{
			Steam.statsReceived = EResult.k_EResultOK == pCallback.m_eResult;
			Steam.callbackReceived = true;
		}
	}

	public static void ClearAchievements()
	{
		if (!Steam.initialised)
		{
			return;
		}
		Steam.doReset = true;
	}

	/// <summary>
	/// May be called from any thread. The outer lock is held across all three adds, so the worker
	/// never sees one list longer than the others. Data is read only for Increase, as a target
	/// count parsed by Convert.ToInt32.
	/// </summary>
	public static void DoAchievementAction(string achievementName, Steam.AchievementActions action, string data = null)
	{
		if (!Steam.initialised)
		{
			return;
		}
		Monitor.Enter(Steam.queuedAchievements);
		try
		{
			Steam.queuedAchievements.Add(achievementName);
			Monitor.Enter(Steam.queuedAchievementActions);
			try
			{
				Steam.queuedAchievementActions.Add(action);
			}
			finally
			{
				Monitor.Exit(Steam.queuedAchievementActions);
			}
			Monitor.Enter(Steam.queuedAchievementData);
			try
			{
				Steam.queuedAchievementData.Add(data);
			}
			finally
			{
				Monitor.Exit(Steam.queuedAchievementData);
			}
		}
		finally
		{
			Monitor.Exit(Steam.queuedAchievements);
		}
	}

	/// <summary>
	/// CancelAsync only sets CancellationPending, which the worker loop and the wait each check on
	/// their next pass.
	/// </summary>
	public static void CleanUp()
	{
		if (!Steam.initialised)
		{
			return;
		}
		Steam.steamWorker.CancelAsync();
		Steam.steamWorker.Dispose();
		SteamAPI.Shutdown();
	}

	private static uint appID;

	private static CGameID gameID;

	private static Callback<UserStatsReceived_t> userStatsReceived;

	private static bool initialised;

	private static bool shuttingDown;

	private static bool doReset;

	private static BackgroundWorker steamWorker;

	private static List<string> queuedAchievements;
	
	private static List<Steam.AchievementActions> queuedAchievementActions;
	
	private static List<string> queuedAchievementData;

	private static Steam.SteamStates currentSteamState;

	private static string lastError;

	private static bool callbackReceived;

	private static bool statsReceived;
}
