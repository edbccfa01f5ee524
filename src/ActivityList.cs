/*
 * Runs activities for one target in numbered lanes, and each UpdateActivities call visits the
 * lanes in order and each lane's activities in list order. An activity is started on its first
 * visit and updated when it reports that an update is due. Once OnUpdate returns true, the
 * activity is ended, flagged finished, reported through OnActivityEnd and dropped. A blocking
 * activity stops the rest of its lane from being visited that tick, whether or not it finished.
 * Removal other than by completion calls OnRemove and marks the item disabled and finished, and
 * the time provider supplies the time values passed to every hook.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



public class ActivityList<T> : IList<Activity<T>>
{
	public delegate void OnActivityEndDelegate(Activity<T> activity);
	public event OnActivityEndDelegate OnActivityEnd;



	public enum AddActivityRules
	{
		None = 0,
		UniqueDontOverwrite = 1,
		UniqueAndOverwrite = 2
	}



	List<Activity<T>> activities = new List<Activity<T>>();
	/// <summary>
	/// Static, so this scratch list is shared by every ActivityList with the same T. It is cleared
	/// once per update rather than per lane, so later lanes remove earlier lanes' finished items
	/// again; List.Remove just returns false for those.
	/// </summary>
	static List<Activity<T>> activitiesToRemove = new List<Activity<T>>(32);
	static List<Activity<T>> addList = new List<Activity<T>>(16);

	public int Lanes
	{
		get
		{
			return maximumLanes;
		}
	}

	int maximumLanes = 1;
	T activityObject;
	HashSet<Type> checkTypes = new HashSet<Type>();
	bool[] disabledLanes;
	ITimeProvider timeProvider;



	public ActivityList(T activityTarget, ITimeProvider time, int lanes)
	{
		activityObject = activityTarget;
		timeProvider = time;
		// A lane count of 0 or less is clamped to a single lane 0.
		maximumLanes = Mathf.Max(1, lanes);
		disabledLanes = new bool[maximumLanes];
	}

	public void UpdateActivities()
	{
		if (activities.Count > 0)
		{
			float time = timeProvider.GetTime();
			float deltaTime = timeProvider.GetDeltaTime();

			activitiesToRemove.Clear();

			for (int i = 0; i < maximumLanes; ++i)
			{
				if (disabledLanes[i])
				{
					continue;
				}

				for (int j = 0; j < activities.Count; ++j)
				{
					Activity<T> activity = activities[j];

					// Disabled activities keep their place in the list, but they are neither run
					// nor able to block their lane.
					if (activity.Enabled && activity.Lane == i)
					{					
						if (!activity.HasStarted)
						{
							activity.Initialise(time);
							activity.OnStart(this, activityObject, time, deltaTime);
						}

						if (activity.IsUpdateRequired(time))
						{
							if (activity.OnUpdate(this, activityObject, time, deltaTime))
							{
								activity.OnEnd(this, activityObject, time, deltaTime);
								activity.HasFinished = true;
								activitiesToRemove.Add(activity);

								if (OnActivityEnd != null)
								{
									OnActivityEnd.Invoke(activity);
								}
							}
						}

						if (activity.IsBlocking)
						{
							break;
						}
					}
				}
			
				for (int j = 0; j < activitiesToRemove.Count; ++j)
				{
					activities.Remove(activitiesToRemove[j]);
				}
			}
		}
	}

	public void SetLaneState(int lane, bool enabled)
	{
		// Lane numbers outside 0 to Lanes-1 are ignored without error.
		if (lane >= 0 && lane < maximumLanes)
		{
			disabledLanes[lane] = !enabled;
		}
	}

	public void RemoveAllActivitiesOfType<X>(int lane = -1) where X : Activity<T>
	{
		for (int i = activities.Count - 1; i >= 0; --i)
		{
			Activity<T> activity = activities[i];

			if (activity is X)
			{
				if (lane == -1 || activity.Lane == lane)
				{
					activity.OnRemove(this, activityObject);
					activity.Enabled = false;
					activity.HasFinished = true;
					activities.RemoveAt(i);
				}
			}
		}
	}

	public void ClearLane(int lane = -1)
	{
		for (int i = activities.Count - 1; i >= 0; --i)
		{
			Activity<T> activity = activities[i];

			if (lane == -1 || activity.Lane == lane)
			{
				activity.OnRemove(this, activityObject);
				activity.Enabled = false;
				activity.HasFinished = true;
				activities.RemoveAt(i);
			}
		}
	}

	public List<Activity<T>> GetActivitiesInLane(int lane)
	{
		List<Activity<T>> returnList = new List<Activity<T>>(8);

		for (int i = 0; i < activities.Count; ++i)
		{
			Activity<T> activity = activities[i];

			if (activity.Lane == lane)
			{
				returnList.Add(activity);
			}
		}

		return returnList;
	}

	/// <summary>
	/// Under a Unique rule, an existing activity of exactly the same runtime type in the same lane
	/// either cancels the add or is replaced. When it is replaced, an index of -1 or one past the
	/// end puts the new item in the old one's slot: for [A lane0, B lane1, C lane0], replacing C
	/// gives addIndex 2, so the item lands at 2. Without a match, an index of 0 or more inserts
	/// there, and otherwise the item is appended.
	/// </summary>
	public void Add(Activity<T> item, int lane, AddActivityRules addRule, int index = -1)
	{
		item.SetLane(lane);

		if (addRule == AddActivityRules.UniqueAndOverwrite || addRule == AddActivityRules.UniqueDontOverwrite)
		{
			int addIndex = 0;
			addList.Clear();
			addList.AddRange(activities);

			for (int i = 0; i < addList.Count; ++i)
			{
				Activity<T> activity = addList[i];

				if (activity.Lane == lane && item.GetType() == activity.GetType())
				{
					if (addRule == AddActivityRules.UniqueDontOverwrite)
					{
						return;
					}
					else if (addRule == AddActivityRules.UniqueAndOverwrite)
					{
						activity.OnRemove(this, activityObject);
						activity.Enabled = false;
						activity.HasFinished = true;
						activities.Remove(activity);

						if (index < 0 || index > activities.Count)
						{
							index = addIndex;
						}

						activities.Insert(index, item);
						return;
					}
				}

				addIndex++;
			}
		}

		if (index >= 0)
		{
			activities.Insert(index, item);
		}
		else
		{
			activities.Add(item);
		}
	}

	public bool IsPerformingActivity<X>(int lane = -1) where X : Activity<T>
	{
		for (int i = 0; i < activities.Count; ++i)
		{
			Activity<T> activity = activities[i];

			if (activity.Enabled)
			{
				if (activity.Lane == lane || lane == -1)
				{
					if (activity is X)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Matches exact runtime types across all lanes, so subclasses of a listed type don't count,
	/// unlike the is-check in IsPerformingActivity.
	/// </summary>
	public bool IsPerformingOneOfActivity(params Type[] activityTypes)
	{
		checkTypes.Clear();
		checkTypes.UnionWith(activityTypes);

		for (int i = 0; i < activities.Count; ++i)
		{
			Activity<T> activity = activities[i];

			if (activity.Enabled)
			{
				if (checkTypes.Contains(activity.GetType()))
				{
					return true;
				}
			}
		}

		return false;
	}

	public X GetPerformingActivity<X>(int lane = -1) where X : Activity<T>
	{
		for (int i = 0; i < activities.Count; ++i)
		{
			Activity<T> activity = activities[i];

			if (activity.Enabled)
			{
				if (activity.Lane == lane || lane == -1)
				{
					if (activity is X)
					{
						return (X)activity;
					}
				}
			}
		}

		// Returns null when no enabled activity matches.
		return default(X);
	}

	public int IndexOf(Activity<T> item)
	{
		return activities.IndexOf(item);
	}

	/// <summary>
	/// Positional insert, removal and indexing all throw NotSupportedException, so items can only
	/// be placed through Add.
	/// </summary>
	public void Insert(int index, Activity<T> item)
	{
		throw new NotSupportedException();
	}

	public void RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	public Activity<T> this[int index]
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Puts the item at the front in lane -1, which UpdateActivities never visits because its loop
	/// covers only lanes 0 to Lanes-1.
	/// </summary>
	public void Add(Activity<T> item)
	{
		Add(item, -1, AddActivityRules.None, 0);
	}

	public void Clear()
	{
		ClearLane(-1);
	}

	public bool Contains(Activity<T> item)
	{
		return activities.Contains(item);
	}

	public void CopyTo(Activity<T>[] array, int arrayIndex)
	{
		activities.CopyTo(array, arrayIndex);
	}

	public int Count
	{
		get {
			return activities.Count;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// OnRemove runs and the flags are set even if the item is not in this list; the return value
	/// reports only the list removal.
	/// </summary>
	public bool Remove(Activity<T> item)
	{
		item.OnRemove(this, activityObject);
		item.Enabled = false;
		item.HasFinished = true;
		return activities.Remove(item);
	}

	IEnumerator<Activity<T>> IEnumerable<Activity<T>>.GetEnumerator()
	{
		return activities.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return activities.GetEnumerator();
	}
}
