	/*
	 * Each update, unless a move or attack is already running, picks a random corner tile of the
	 * agent's current partition that no enemy stands on and queues a move there. It returns true
	 * on every path, including the one that queues the move.
	 */
	using System.Linq;
	using System;
	using UnityEngine;

/// <summary>
/// The enemy will attempt to hide in a corner of its current partition, away from other enemies.
/// </summary>
public class HideInCornerActivity : Activity<AgentGameEntity>
{
	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0f;
		startDelay = 1f;
	}

	#region Updating
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (list.IsPerformingActivity<MoveActivity>())
			return true;
		
		if (list.IsPerformingActivity<AttackActivity>())
			return true;
		
		PartitionGameEntity targetPartition = activityTarget.OccupiedPartition;
		if (targetPartition == null)
			return true;
		
		var cornerPositions = LocationGameEntity.CurrentLocation.GetCornersInPartition (targetPartition.PartitionIdentifier);
		if (cornerPositions.Count () == 0)
			return true;
		
		var enemyPoints = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity> ().Select (x => x.ModelPosition);
		// Matches exact tiles. enemyPoints is a deferred query, so the entity list is read again
		// for every corner tested. availablePoints is also evaluated twice, once by Count and
		// again by Random.
		var availablePoints = cornerPositions.Where (x => !enemyPoints.Contains (x));
		
		if (availablePoints.Count () == 0)
			return true;
		
		var moveToPosition = LocationGameEntity.CurrentLocation.ModelToWorldPosition (availablePoints.Random<Point> ());
		MoveActivity moveActivity = new MoveActivity (moveToPosition, false);
		
		list.Add (moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
		
		return true;
	}

	#endregion
}
