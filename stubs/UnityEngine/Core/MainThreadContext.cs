// Stand-in for the engine's main-thread synchronization context: work posted from other threads runs during a frame.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Queues callbacks posted from worker threads (a BackgroundWorker's completion, for instance) and runs them on the
	/// main thread when the engine loop drains the queue each frame.
	/// </summary>
	internal sealed class MainThreadContext : SynchronizationContext
	{
		internal static readonly MainThreadContext Instance = new MainThreadContext();

		readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback d, object state)
		{
			posted.Enqueue((d, state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			d(state);
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		/// <summary>Runs what was posted before this call; an exception is logged, as the engine does.</summary>
		internal void Drain()
		{
			int count = posted.Count;
			for (int i = 0; i < count && posted.TryDequeue(out var item); i++)
			{
				try
				{
					item.Item1(item.Item2);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>Makes this the current thread's context, as the engine's main thread has it.</summary>
		internal static void Install()
		{
			while (Instance.posted.TryDequeue(out _)) { }
			SetSynchronizationContext(Instance);
		}
	}
}
