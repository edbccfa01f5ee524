// Stand-in for Steamworks.Callback<T>: a registration that receives every callback of type T delivered by
// SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// Holds a handler for payloads of type T. The handler is called on the thread that runs SteamAPI.RunCallbacks.
	/// </summary>
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private static readonly List<Callback<T>> registered = new List<Callback<T>>();

		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			lock (registered)
			{
				registered.Add(callback);
			}
			return callback;
		}

		internal static void Dispatch(T payload)
		{
			Callback<T>[] targets;
			lock (registered)
			{
				targets = registered.ToArray();
			}
			for (int i = 0; i < targets.Length; i++)
			{
				if (targets[i].func != null)
				{
					targets[i].func(payload);
				}
			}
		}

		internal static void UnregisterAll()
		{
			lock (registered)
			{
				registered.Clear();
			}
		}
	}
}
