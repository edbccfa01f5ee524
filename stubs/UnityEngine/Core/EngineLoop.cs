// Stand-in for the engine's player loop: runs frames (Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destroys).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Drives the scene a frame at a time, for the host program and tests. Each frame: advance Time by FrameStep;
	/// Start for scripts not yet started; FixedUpdate as many times as the fixed clock is behind; Update; resume
	/// coroutines waiting on a frame, on time or on another coroutine; due Invoke timers; LateUpdate; resume
	/// coroutines waiting for the end of the frame; destroy what Destroy marked. After Application.Quit the loop
	/// sends OnApplicationQuit, saves PlayerPrefs and runs no more frames. Scripts get each message in the project's
	/// script order (ScriptOrder), in creation order where it does not rank them.
	/// </summary>
	public static class EngineLoop
	{
		/// <summary>Seconds of unscaled time per frame.</summary>
		public static float FrameStep { get; set; } = 1f / 30f;

		/// <summary>True once Application.Quit has been called.</summary>
		public static bool QuitRequested { get { return Application.quitRequested; } }

		/// <summary>Frames run since the start or the last Reset.</summary>
		public static int FrameCount { get { return Time.frameCount; } }

		/// <summary>The project's script execution order: a listed script type runs before (negative) or after (positive) the unlisted ones, at 0.</summary>
		public static readonly Dictionary<Type, int> ScriptOrder = new Dictionary<Type, int>();

		static bool shutDown;
		static MonoBehaviour[] orderedFrom, ordered;
		const int MaxFixedStepsPerFrame = 10;

		/// <summary>Runs one frame (nothing once the application has quit).</summary>
		public static void RunFrame()
		{
			if (shutDown)
				return;
			Time.BeginFrame(FrameStep);

			RunStarts();

			int fixedSteps = 0;
			while (fixedSteps < MaxFixedStepsPerFrame && Time.NextFixedStep())
			{
				fixedSteps++;
				Time.inFixedStep = true;
				try
				{
					ForEachRunning(b => b.fixedUpdateCall);
				}
				finally
				{
					Time.inFixedStep = false;
				}
			}
			Time.CatchUpFixed();

			ForEachRunning(b => b.updateCall);
			MainThreadContext.Instance.Drain();
			CoroutineScheduler.RunUpdatePhase();
			Invoker.RunDue();
			ForEachRunning(b => b.lateUpdateCall);
			SceneRegistry.ProcessPendingDestroys();
			CoroutineScheduler.RunEndOfFramePhase();
			SceneRegistry.ProcessPendingDestroys();
			Input.EndFrame();

			if (Application.quitRequested)
				Shutdown();
		}

		/// <summary>Runs up to the given number of frames, stopping early once the application quits. Returns the frames run.</summary>
		public static int Run(int frames)
		{
			int run = 0;
			while (run < frames && !Application.quitRequested)
			{
				RunFrame();
				run++;
			}
			return run;
		}

		/// <summary>Ends the run as quitting does: OnApplicationQuit to every script, then PlayerPrefs saved. Runs once.</summary>
		public static void Shutdown()
		{
			if (shutDown)
				return;
			shutDown = true;
			foreach (MonoBehaviour b in InScriptOrder())
				if (!b.isDestroyed && b.awoken)
					MessageDispatcher.Send(b, "OnApplicationQuit");
			try
			{
				PlayerPrefs.Save();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Destroys every scene object (prefab assets stay) and forgets all engine state (registered resources, timers, coroutines, time, the quit
		/// flag, log counters), so a fresh scene can be built. PlayerPrefs are reloaded from the file on next use.
		/// </summary>
		public static void Reset()
		{
			SceneRegistry.Clear();
			CoroutineScheduler.Clear();
			Invoker.Clear();
			Resources.Clear();
			Input.Reset();
			Physics.ResetState();
			MainThreadContext.Install();
			Time.Reset();
			PlayerPrefs.Unload();
			Application.quitRequested = false;
			shutDown = false;
			Debug.ResetCounters();
		}

		/// <summary>Start for every enabled script on an active object that has not started yet (repeated while Starts create more).</summary>
		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour b in InScriptOrder())
				{
					if (b.started || !b.enableSent || b.isDestroyed)
						continue;
					b.started = true;
					any = true;
					MessageDispatcher.Send(b, "Start");
				}
				if (!any)
					return;
			}
		}

		/// <summary>The live scripts in script order (a stable sort of the creation order), kept until the scripts change.</summary>
		static MonoBehaviour[] InScriptOrder()
		{
			MonoBehaviour[] all = SceneRegistry.AllBehaviours();
			if (all != orderedFrom)
			{
				orderedFrom = all;
				ordered = all.OrderBy(b => ScriptOrder.TryGetValue(b.GetType(), out int order) ? order : 0).ToArray();
			}
			return ordered;
		}

		static void ForEachRunning(Func<MonoBehaviour, Action> pick)
		{
			foreach (MonoBehaviour b in InScriptOrder())
			{
				if (!b.started || !b.enableSent || b.isDestroyed)
					continue;
				if (!b.callsResolved)
				{
					b.callsResolved = true;
					b.updateCall = MessageDispatcher.MakeCall(b, "Update");
					b.lateUpdateCall = MessageDispatcher.MakeCall(b, "LateUpdate");
					b.fixedUpdateCall = MessageDispatcher.MakeCall(b, "FixedUpdate");
				}
				Action call = pick(b);
				if (call != null)
					MessageDispatcher.Call(call);
			}
		}
	}
}
