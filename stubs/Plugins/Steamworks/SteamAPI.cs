// Stand-in for Steamworks.SteamAPI: start-up, shutdown and callback pumping of the Steam client, run in-process. The
// client is always present; the app id comes from a steam_appid.txt beside the program or in the working folder,
// or is 0 when there is none.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	/// <summary>
	/// Owns the in-process client state: whether it is initialised, the app id, and the queue of callbacks waiting
	/// for RunCallbacks.
	/// </summary>
	public static class SteamAPI
	{
		internal static readonly object Sync = new object();

		private static readonly Queue<Action> pendingCallbacks = new Queue<Action>();
		private static bool initialised;
		private static uint appId;

		internal static bool Initialised
		{
			get
			{
				lock (Sync)
				{
					return initialised;
				}
			}
		}

		internal static uint AppId
		{
			get
			{
				lock (Sync)
				{
					return appId;
				}
			}
		}

		public static bool IsSteamRunning()
		{
			return true;
		}

		public static bool Init()
		{
			lock (Sync)
			{
				appId = ReadAppId();
				initialised = true;
				SteamUserStats.ForgetReceivedStats();
				return true;
			}
		}

		/// <summary>
		/// Delivers every queued callback, in the order queued, to the handlers registered for its type.
		/// </summary>
		public static void RunCallbacks()
		{
			while (true)
			{
				Action next;
				lock (Sync)
				{
					if (!initialised || pendingCallbacks.Count == 0)
					{
						return;
					}
					next = pendingCallbacks.Dequeue();
				}
				next();
			}
		}

		public static void Shutdown()
		{
			lock (Sync)
			{
				initialised = false;
				pendingCallbacks.Clear();
			}
			Callback<UserStatsReceived_t>.UnregisterAll();
		}

		internal static void QueueCallback<T>(T payload) where T : struct
		{
			lock (Sync)
			{
				pendingCallbacks.Enqueue(() => Callback<T>.Dispatch(payload));
			}
		}

		private static uint ReadAppId()
		{
			string[] folders = { AppContext.BaseDirectory, Directory.GetCurrentDirectory() };
			for (int i = 0; i < folders.Length; i++)
			{
				string path = Path.Combine(folders[i], "steam_appid.txt");
				if (File.Exists(path))
				{
					uint value;
					if (uint.TryParse(File.ReadAllText(path).Trim(), out value))
					{
						return value;
					}
				}
			}
			return 0;
		}
	}
}
