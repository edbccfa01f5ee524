// Stand-in for UnityEngine.Time: simulated time advanced by a fixed step each frame by the engine loop.
namespace UnityEngine
{
	/// <summary>
	/// Frame timing. Each frame advances the unscaled clock by EngineLoop.FrameStep and the scaled clock by that
	/// times timeScale. Inside FixedUpdate, time and deltaTime report the fixed-step clock.
	/// </summary>
	public static class Time
	{
		static float scaledTime, scaledDelta, unscaledClock, unscaledDelta, fixedClock;
		internal static bool inFixedStep;

		public static float time { get { return inFixedStep ? fixedClock : scaledTime; } }

		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }

		public static float unscaledTime { get { return unscaledClock; } }

		internal static float unscaledDeltaTime { get { return unscaledDelta; } }

		public static float timeScale { get; set; } = 1f;

		internal static float fixedDeltaTime { get; set; } = 0.02f;

		internal static float fixedTime { get { return fixedClock; } }

		internal static int frameCount { get; private set; }

		internal static void BeginFrame(float step)
		{
			frameCount++;
			unscaledDelta = step;
			unscaledClock += step;
			scaledDelta = step * timeScale;
			scaledTime += scaledDelta;
		}

		/// <summary>Advances the fixed clock one step if it is behind the frame clock.</summary>
		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || fixedClock + fixedDeltaTime > scaledTime + 1e-5f)
				return false;
			fixedClock += fixedDeltaTime;
			return true;
		}

		internal static void CatchUpFixed()
		{
			if (fixedClock < scaledTime - fixedDeltaTime)
				fixedClock = scaledTime;
		}

		internal static void Reset()
		{
			scaledTime = scaledDelta = unscaledClock = unscaledDelta = fixedClock = 0f;
			inFixedStep = false;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
