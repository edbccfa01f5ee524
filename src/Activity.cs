/*
 * Base for a timed behaviour run against a target of type T. Initialise fixes the timing once from
 * OnInitialisation. IsUpdateRequired then gates calls to OnUpdate by that start time and a
 * repeating interval. A named parameter store carries values into the activity.
 */
using System.Collections.Generic;

public abstract class Activity<T>
{
	private bool isBlocking;

	private bool enabled = true;

	private float interval;

	private float startDelay;

	private bool hasFinished;

	private Dictionary<string, GenericValueWrapper> parameters = new Dictionary<string, GenericValueWrapper>();

	private int lane;

	private float nextInterval;

	private bool started;

	public bool Enabled
	{
		get
		{
			return enabled;
		}
		set
		{
			enabled = value;
		}
	}

	public bool HasFinished
	{
		get
		{
			return hasFinished;
		}
		set
		{
			hasFinished = value;
		}
	}

	public bool IsBlocking => isBlocking;

	public int Lane => lane;

	public abstract void OnInitialisation(out bool blocking, out float delay, out float startDelay);

	private void SetInterval(float delay)
	{
		interval = delay;
	}

	private void SetBlocking(bool blocking)
	{
		isBlocking = blocking;
	}

	public void SetLane(int laneID)
	{
		lane = laneID;
	}

	/// <summary>
	/// Fires once the start time is reached, then at most once per interval. nextInterval starts at
	/// 0, so the first eligible call fires. Example: start 10.1 with interval 0.25 gives true at
	/// 10.1, then not before 10.35; an interval of 0 fires on every call.
	/// </summary>
	public bool IsUpdateRequired(float time)
	{
		if (time < startDelay)
		{
			return false;
		}
		if (time >= nextInterval)
		{
			nextInterval = time + interval;
			return true;
		}
		return false;
	}

	public abstract bool OnUpdate(ActivityList<T> list, T activityTarget, float time, float deltaTime);

	public bool HasStarted => started;

	/// <summary>
	/// Turns the relative start delay into an absolute time, e.g. 10 + 0.1 = 10.1. The guard keeps
	/// a repeat call from resetting it.
	/// </summary>
	public void Initialise(float startTime)
	{
		if (!started && !hasFinished)
		{
			OnInitialisation(out isBlocking, out interval, out startDelay);
			startDelay = startTime + startDelay;
			started = true;
		}
	}

	public void PassParameter<X>(string name, X param)
	{
		if (parameters.ContainsKey(name))
		{
			parameters[name] = new GenericValueWrapper<X>(param);
		}
		else
		{
			parameters.Add(name, new GenericValueWrapper<X>(param));
		}
	}

	/// <summary>
	/// A missing name gives default(X). X must match the type that was stored, or the cast throws.
	/// </summary>
	public X GetParameter<X>(string name)
	{
		if (parameters.ContainsKey(name))
		{
			return ((GenericValueWrapper<X>)parameters[name]).Value;
		}
		return default(X);
	}

	public virtual void OnStart(ActivityList<T> list, T activityTarget, float time, float deltaTime)
	{
	}

	public virtual void OnEnd(ActivityList<T> list, T activityTarget, float time, float deltaTime)
	{
	}

	public virtual void OnRemove(ActivityList<T> list, T activityTarget)
	{
	}
}
