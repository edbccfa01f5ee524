	/*
	 * Sends an agent through open doors it can reach, one door at a time, nearest first. OnStart
	 * adds the doors from a running MemoryActivity to the searched set and, if the agent is idle,
	 * heads for the door nearest the last sighting. Each later update with no move running picks
	 * the next door from the agent's own position. A door counts as searched once it is chosen,
	 * and at most four doors are chosen in total; after that, updates with no move running return
	 * true.
	 */
	using System.Collections.Generic;
	using System.Linq;
	using System;
	using UnityEngine;

/// <summary>
/// The enemy will attempt to find other enemies by searching for them via open doors.
/// </summary>
public class HuntForEnemiesActivity : Activity<AgentGameEntity>
{
	Vector3 lastSeenEnemyPosition;
	Vector3 moveToPosition;
	AgentGameEntity hunter;
	HashSet<Type> enemyTypes = new HashSet<Type> ();
	HashSet<DoorGameEntity> searchedOpenDoors = new HashSet<DoorGameEntity> ();

	bool validHunt = false;
	int maximumDoorsToSearch = 4;

	public HuntForEnemiesActivity (Vector3 lastSeenPosition, Type enemyType)
		: base ()
	{
		lastSeenEnemyPosition = lastSeenPosition;
		enemyTypes.Add (enemyType);
	}

	public void AddEnemyType<T> ()
	{
		enemyTypes.Add (typeof(T));
	}

	public void RemoveEnemyType<T> ()
	{
		enemyTypes.Remove (typeof(T));
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.01f;
		startDelay = 0f;
	}

	public override void OnStart (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// OnUpdate reads the hunter's position, so OnStart must have run before it.
		hunter = activityTarget;
		MemoryActivity memory = list.GetPerformingActivity<MemoryActivity> ();
		if (memory != null)
			searchedOpenDoors.UnionWith (memory.GetPassedDoors ());

		if (!list.IsPerformingActivity<AttackActivity>() && !list.IsPerformingActivity<MoveActivity>())
			MoveToClosestUnsearchedOpenDoor (list, lastSeenEnemyPosition);
	}

	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// An attack takes over: queued moves are dropped and true is returned.
		if (list.IsPerformingActivity<AttackActivity>()) {
			list.RemoveAllActivitiesOfType<MoveActivity> ();
			return true;
		}

		if (!list.IsPerformingActivity<MoveActivity>()) {
			MoveToClosestUnsearchedOpenDoor (list, hunter.transform.position);
			// validHunt is false when no door was chosen, either because the limit is spent or
			// because no open, unsearched, reachable door exists.
			if (!validHunt)
				return true;
		}

		return false;
	}

	private void MoveToClosestUnsearchedOpenDoor (ActivityList<AgentGameEntity> list, Vector3 searchStartPosition)
	{
		validHunt = false;
		if (maximumDoorsToSearch <= 0)
			return;

		var doors = EntityManager.GetUncastEntitiesOfType<DoorGameEntity> ();
		if (doors.Count == 0)
			return;

		using (var doorList = PooledList<DoorGameEntity>.GetFreeCollection ()) {
			var location = LocationGameEntity.CurrentLocation;
			foreach (DoorGameEntity door in doors) {
				if (door.DoorState == DoorGameEntity.DoorStates.Open && !searchedOpenDoors.Contains (door)) {
					if (location.CanReachPositionFromPosition (searchStartPosition, door.transform.position)) {
						doorList.Add (door);
					}
				}
			}

			// Distance is a straight line from the search start, not path length; reachability was
			// already checked above.
			var openDoorsByDistance = doorList.OrderBy (x => Vector3.Distance (x.transform.position, searchStartPosition));

			if (openDoorsByDistance.Count () > 0) {
				var selectedDoor = openDoorsByDistance.First ();
				searchedOpenDoors.Add (selectedDoor);
				moveToPosition = selectedDoor.transform.position;
				validHunt = true;

				MoveActivity moveActivity = new MoveActivity (moveToPosition, false);

				list.Add (moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
				maximumDoorsToSearch--;
			}
		}
	}
}
