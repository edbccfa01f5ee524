using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;

/// <summary>
/// Tracks actual and real time, allowing the user to alter the rendered time, or start and stop time enteriely.
/// </summary>
public class TimeManager : Singleton<TimeManager>, ITimeProvider
{
	// A fixed per-update increment
	const float timeStep = 0.0001f;

	// Delagate set and delay for coroutine timings that requie to be used in place of Invoke reflection for cross platform issues
	private List<Func<bool>> invokeActions = new List<Func<bool>>();
	private List<float> invokeDelays = new List<float>();
	private List<float> invokeTimings = new List<float>();

	[SerializeField]
	private bool timePaused = false;

	[SerializeField]
	private float timeRate = 1f;

	private float timeSinceStart = 0f;
	private float realTimeSinceStart = 0f;

	private int invokeCount = 0;

	/// <summary>
	/// Time since the game root object began initialization (initalization time comes before "<see cref="Start"/>" invocation).
	/// </summary>
	public static float Time => Instance.timeSinceStart;
	/// <summary>
	/// Miliseconds since the game root object began initialization (initalization time comes before "<see cref="Start"/>" invocation).
	/// </summary>
	public static float TimeInMilliseconds => Instance.timeSinceStart * 1000f;
	/// <summary>
	/// Real time since the game root object began initialization (initalization time comes before "<see cref="Start"/>" invocation).
	/// </summary>
	public static float RealTime => Instance.realTimeSinceStart;

	/// <summary>
	/// Negative values are clamped to 0, so game time can never run backwards.
	/// </summary>
	public static float TimeRate { get { return Instance.timeRate; } set { Instance.timeRate = Mathf.Max ( 0f, value ); } }

	/// <summary>
	/// <c>true</c> if the game time tracker is paused, <c>false</c> if the game time is currently running.
	/// </summary>
	public bool TimePaused => timePaused;
	public static bool IsTimePaused => Instance.timePaused;

	/// <summary>
	/// Pauses the current time being tracked and rendered.
	/// </summary>
	public static void PauseTime ()
	{
		Instance.timePaused = true;
	}
	/// <summary>
	/// Starts or unpauses the time currently being tracked and rendered.
	/// </summary>
	public static void StartTime ()
	{
		Instance.timePaused = false;
	}

	/// <summary>
	/// Returns the <see cref="TimeSpan"/> machine-readable miliseconds timestamp for a given in-game render time.
	/// </summary>
	/// <param name="timestamp">The in-game time to return the miliseconds timestamp for.</param>
	/// <returns>The machine-readable miliseconds timestamp for the <paramref name="timestamp"/> in-game time.</returns>
	public static TimeSpan GetTimeSpanForTimestamp ( float timestamp )
	{
		float timeMS = ( Time - timestamp ) * 1000f;
		// The value is truncated to whole milliseconds. A timestamp later than the current Time
		// gives a negative span. For example, Time 2.5 with timestamp 1.2 gives 1300 ms.
		return new TimeSpan ( 0, 0, 0, 0, (int)timeMS );
	}

	/// <summary>
	/// Instantiates the start overriden function.
	/// </summary>
	void Start ()
	{
		
	}
	/// <summary>
	/// Instantiates the update overriden function.
	/// </summary>
	void Update ()
	{
		TrackTime ();
	}

	/// <summary>
	/// Tracks the time since start up and renders the real time since start-up.
	/// </summary>
	private void TrackTime ()
	{
		var realTime = UnityEngine.Time.unscaledTime;
		// The real-time clock still moves forward while paused. That way the first delta after
		// unpausing is one frame long, not the whole paused span.
		var deltaTime = realTime - realTimeSinceStart;
		realTimeSinceStart = realTime;
		if ( !timePaused )
		{
			// Game time advances by real elapsed time scaled by timeRate, so a rate of 0 freezes
			// it without pausing.
			timeSinceStart += ( deltaTime * timeRate );

			if ( invokeCount > 0 )
			{
				// Entries are only marked during the loop, because removing them here would shift
				// the indices while i is still counting through them.
				var markedForDelete = new bool [ invokeCount ];
				for ( int i = 0; i < invokeCount; i++ )
				{
					Func<bool> action = invokeActions [ i ];
					float delay = invokeDelays [ i ];
					// The game time elapsed this update, scaled by timeRate, is added, so the wait
					// is counted in game seconds.
					float timing = invokeTimings [ i ] + ( deltaTime * timeRate );
					if ( timing >= delay )
					{
						// A method that returns true is removed after this pass. One that returns
						// false keeps repeating.
						if ( action () )
						{
							markedForDelete [ i ] = true;
						}
						// The overshoot is kept and the result is clamped at 0. This line does not
						// depend on a negative delay.
						timing = Math.Max ( 0, timing - delay );
					}
					invokeTimings [ i ] = timing;
				}

				// Entries are removed from the end backwards so the lower indices stay valid, and
				// all three lists stay aligned by index.
				for ( int i = markedForDelete.Length - 1; i >= 0; i-- )
				{
					if ( markedForDelete [ i ] )
					{
						invokeActions.RemoveAt ( i );
						invokeTimings.RemoveAt ( i );
						invokeDelays.RemoveAt ( i );
						invokeCount--;
					}
				}
			}
		}
	}

	/// <summary>
	/// The time since the last game update call.
	/// </summary>
	private float deltaTime => timePaused ? 0f : ( UnityEngine.Time.deltaTime * timeRate );
	/// <summary>
	/// The time since the last game update call.
	/// </summary>
	public static float DeltaTime => Instance.deltaTime;

	/// <summary>
	/// Invokes a coroutine repeatedly based off of the game time being tracked (coroutine sub for reflection based invokes to help with cross platform issues)
	/// </summary>
	public static void InvokeRepeating(object target, string methodName, float delay)
	{
		if (target != null)
		{
			MethodInfo method = ReflectionUtilities.FindMethod(target.GetType(), methodName);
			if (method != null)
			{
				// Passing true makes CreateDelegate throw if the method signature does not match
				// Func<bool>. Only methods that return bool and take no parameters can be
				// registered.
				Func<bool> converted = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), target, method, true);
				Instance.invokeActions.Add(converted);
				Instance.invokeDelays.Add(delay);
				Instance.invokeTimings.Add(0);
				Instance.invokeCount++;
			}
		}
	}

	float ITimeProvider.GetTime ()
	{
		return timeSinceStart;
	}

	float ITimeProvider.GetDeltaTime ()
	{
		return deltaTime;
	}

	bool ITimeProvider.Paused
	{
		get { return timePaused; }
	}
}

