/*
 * Lets an agent drag a combat target to a distant cell. OnStart picks the destination, or clears
 * target if none is found. Each update registers the agent with the victim's TargetOfDragActivity
 * and holds it with a PreventMovementActivity. While the two are close, it walks both toward the
 * next path waypoint; when the victim lags, it pulls the victim in with a ramping, decaying
 * strength. OnRemove restores ShootFirst, drops the hold and unregisters the dragger.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DragTargetActivity : Activity<AgentGameEntity>
{
	public Combat.ICombatTarget Target => target;
	private Combat.ICombatTarget target;
	private Vector3 targetPoint;
	private bool haveMovePoint;
	private Vector3 movePoint;
	private PreventMovementActivity preventMoveActivity;
	private float lastDistance = -1f;
	private float pullStrength;
	private float initialPullStrength;
	private float pullVelocity;
	private bool rampingPull;
	private float pullCooldown;
	private bool isPulling;
	public DragTargetActivity(Combat.ICombatTarget dragTarget)
	{
		target = dragTarget;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0f;
		startDelay = 0f;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Any failed check here leaves target null, so the first OnUpdate ends the activity.
		if (MonoBehaviourBase.IsNullOrDestroyed(target))
		{
			target = null;
			return;
		}
		LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
		if (currentLocation.IsPositionBlocked(activityTarget.transform.position))
		{
			target = null;
			return;
		}
		PartitionGameEntity occupiedPartition = activityTarget.OccupiedPartition;
		if (occupiedPartition == null)
		{
			target = null;
			return;
		}
		initialPullStrength = UnityEngine.Random.Range(1.1f, 1.2f);
		// The candidates are partitions two hops away, meaning neighbours of each neighbour other
		// than the occupied partition, shuffled so the choice varies.
		IEnumerable<PartitionGameEntity> source = occupiedPartition.ConnectedPartitions.SelectMany((PartitionGameEntity x) => x.ConnectedPartitions.Where((PartitionGameEntity y) => y != occupiedPartition)).Shuffle();
		if (source.Any())
		{
			foreach (PartitionGameEntity item in source)
			{
				// Within a candidate partition, the cells the agent can reach are ordered farthest
				// first. The first partition with any such cell supplies targetPoint. If none
				// does, the farthest free cell of the agent's own partition is used instead.
				IOrderedEnumerable<Point> source2 = currentLocation.GetAvailableCellsInPartition(item).Where((Point x) => currentLocation.CanReachPositionFromPosition(activityTarget.ModelPosition, x)).OrderByDescending((Point x) => Point.Distance(activityTarget.ModelPosition, x));
				if (source2.Any())
				{
					targetPoint = currentLocation.ModelToWorldPosition(source2.First());
					targetPoint.y = activityTarget.transform.position.y;
					return;
				}
			}
		}
		IOrderedEnumerable<Point> source3 = currentLocation.GetAvailableCellsInPartition(occupiedPartition).OrderByDescending((Point x) => Point.Distance(x, activityTarget.ModelPosition));
		if (source3.Any())
		{
			targetPoint = currentLocation.ModelToWorldPosition(source3.First());
			targetPoint.y = activityTarget.transform.position.y;
		}
		else
		{
			target = null;
		}
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (target == null || !target.IsValidTarget)
		{
			return true;
		}
		AgentGameEntity agentGameEntity = target as AgentGameEntity;
		if (agentGameEntity != null)
		{
			if (CastFieldsActivity.IsEntityFielded(agentGameEntity))
			{
				return true;
			}
			if (agentGameEntity.Activities.IsPerformingActivity<PreventDragActivity>(-1))
			{
				return true;
			}
			TargetOfDragActivity targetOfDragActivity = agentGameEntity.Activities.GetPerformingActivity<TargetOfDragActivity>(-1);
			if (targetOfDragActivity == null)
			{
				// The first dragger creates the victim's TargetOfDragActivity, and later draggers
				// are added to the existing one.
				agentGameEntity.Activities.Add(new TargetOfDragActivity(activityTarget as Combat.ICombatAttacker), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
			}
			else
			{
				targetOfDragActivity.AddDragger(activityTarget as Combat.ICombatAttacker);
			}
		}
		list.RemoveAllActivitiesOfType<CloseOnEnemyActivity>(-1);
		(activityTarget as Combat.ICombatAttacker).CurrentAttackReactionRule = Combat.AttackerReactionRules.Ignore;
		PreventMovementActivity performingActivity = list.GetPerformingActivity<PreventMovementActivity>(-1);
		// A PreventMovementActivity other than the one this drag added means something else holds
		// the agent, so the drag ends.
		if (performingActivity != null && performingActivity != preventMoveActivity)
		{
			return true;
		}
		// A fresh 20 s hold is added on every update under UniqueAndOverwrite.
		preventMoveActivity = new PreventMovementActivity(20f);
		list.Add(preventMoveActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
		LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
		if (!haveMovePoint)
		{
			using PooledList<Vector3> pooledList = currentLocation.GetPathToWorldPositionFromPosition(activityTarget.transform.position, targetPoint, true);
			if (pooledList == null || pooledList.Count < 2)
			{
				return true;
			}
			// Only the waypoint at index 1 is used, and a path with fewer than two points ends the
			// drag.
			movePoint = pooledList[1];
			movePoint.y = activityTarget.transform.position.y;
			haveMovePoint = true;
		}
		// Drag speed is 75% of movement speed, scaled by any slow, then capped at 0.45. For
		// example, a speed of 1 gives 0.75, which is capped to 0.45.
		float num = activityTarget.MovementSpeed * 0.75f;
		MoveSpeedDebuffActivity performingActivity2 = list.GetPerformingActivity<MoveSpeedDebuffActivity>(-1);
		if (performingActivity2 != null)
		{
			num *= performingActivity2.SpeedReduction;
		}
		float num2 = 0.45f;
		float num3 = Vector3.Distance(activityTarget.transform.position, agentGameEntity.transform.position);
		if (isPulling)
		{
			// Pull speed is the capped drag speed, floored at 0.15, times pullStrength. At
			// strength 1.15 and speed 0.45, the victim closes at about 0.52 per second.
			agentGameEntity.transform.position = Vector3.MoveTowards(agentGameEntity.transform.position, activityTarget.transform.position, deltaTime * Mathf.Max(0.15f, Mathf.Min(num2, num)) * pullStrength);
			if (rampingPull)
			{
				// The ramp rises at 12 per second, so reaching 1.1–1.2 from 0 takes about 0.1 s.
				// After that, SmoothDamp eases the strength back toward 0.
				pullStrength = Mathf.MoveTowards(pullStrength, initialPullStrength, 12f * deltaTime);
				if (pullStrength == initialPullStrength)
				{
					rampingPull = false;
				}
			}
			else
			{
				pullStrength = Mathf.SmoothDamp(pullStrength, 0f, ref pullVelocity, 0.25f);
			}
		}
		// A gap above 0.25 ends the drag.
		if (num3 > 0.25f)
		{
			return true;
		}
		// A gap of 0.15–0.25 starts a pull once the cooldown has passed. A gap below 0.15 stops
		// any pull and moves both agents toward movePoint at the same speed.
		if (!isPulling && num3 >= 0.15f && num3 <= 0.25f && time >= pullCooldown)
		{
			isPulling = true;
			rampingPull = true;
			pullStrength = 0f;
		}
		else if (num3 < 0.15f)
		{
			isPulling = false;
			activityTarget.transform.position = Vector3.MoveTowards(activityTarget.transform.position, movePoint, deltaTime * Mathf.Min(num2, num));
			agentGameEntity.transform.position = Vector3.MoveTowards(agentGameEntity.transform.position, movePoint, deltaTime * Mathf.Min(num2, num));
		}
		if (isPulling && !rampingPull && pullStrength <= 0.01f)
		{
			// Once the decayed pull is negligible, pulling stops, and a 0.025 s cooldown must pass
			// before the next pull starts.
			pullCooldown = time + 0.025f;
			isPulling = false;
		}
		// Reaching the waypoint forces a new path on the next update, and reaching targetPoint
		// itself finishes the drag.
		if (activityTarget.transform.position == movePoint)
		{
			haveMovePoint = false;
			if (movePoint == targetPoint)
			{
				return true;
			}
		}
		return false;
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		(activityTarget as Combat.ICombatAttacker).CurrentAttackReactionRule = Combat.AttackerReactionRules.ShootFirst;
		// PreventMovementActivity entries are removed only while this drag's own hold is
		// unfinished.
		if (preventMoveActivity != null && !preventMoveActivity.HasFinished)
		{
			list.RemoveAllActivitiesOfType<PreventMovementActivity>(-1);
		}
		AgentGameEntity agentGameEntity = target as AgentGameEntity;
		if (agentGameEntity != null)
		{
			TargetOfDragActivity performingActivity = agentGameEntity.Activities.GetPerformingActivity<TargetOfDragActivity>(-1);
			if (performingActivity != null)
			{
				performingActivity.RemoveDragger(activityTarget as Combat.ICombatAttacker);
			}
		}
	}
}
