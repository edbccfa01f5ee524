/*
 * Puts an agent into a timed panic flee. OnStart switches lane 0 off, queues a MoveActivity to the
 * stored point in lane 1, and shows the PANIC marker on a deadnaut or enemy UI object. The second
 * OnUpdate call clears lane 0, removes move activities and switches lane 0 back on. OnEnd and
 * OnRemove share a cleanup that re-enables lane 0 and hides the marker.
 */
using UnityEngine;

public class CriticalEffectFleeActivity : Activity<AgentGameEntity>
{
	public float Duration => duration;
	public CriticalEffectFleeActivity(Vector3 target, float fleeDuration)
	{
		moveTarget = target;
		duration = fleeDuration;
	}
	private Vector3 moveTarget;
	private float duration;
	private bool ticked;
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		// Duration goes out as delay. OnUpdate finishes only on its second call, so this spacing
		// sets how long the flee runs.
		delay = duration;
		startDelay = 0f;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		list.SetLaneState(0, false);
		MoveActivity activity = new MoveActivity(moveTarget, false, 1.2f, false);
		list.Add(activity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, true);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, true);
		}
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// The first call only sets ticked, so the move queued in OnStart is not cancelled straight
		// away.
		if (!ticked)
		{
			ticked = true;
			return false;
		}
		list.ClearLane(0);
		list.RemoveAllActivitiesOfType<MoveActivity>(-1);
		list.SetLaneState(0, true);
		return true;
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		// This also re-enables lane 0 when the activity is removed before its second update, which
		// would otherwise leave the lane switched off.
		list.SetLaneState(0, true);
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, false);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, false);
		}
	}
}
