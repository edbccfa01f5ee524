/*
 * Stuns an agent for a set time. OnStart switches lane 0 off and shows the STUN marker on a
 * deadnaut or enemy UI object. OnUpdate lets its first call pass, then clears lane 0, switches it
 * back on and finishes. OnEnd goes through OnRemove, which re-enables lane 0 and hides the marker,
 * so removing the activity part-way also restores the agent.
 */
using UnityEngine;

public class CriticalEffectStunActivity : Activity<AgentGameEntity>
{
	public float Duration => duration;
	private float duration = 2f;
	private bool ticked;
	public CriticalEffectStunActivity(float stunDuration)
	{
		duration = stunDuration;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		// Duration is passed as delay. Because OnUpdate finishes on its second call, this spacing
		// is the stun's length.
		delay = duration;
		startDelay = 0f;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		list.SetLaneState(0, false);
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, true);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, true);
		}
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Skipping the first call keeps the stun from ending on the update straight after OnStart.
		if (!ticked)
		{
			ticked = true;
			return false;
		}
		list.ClearLane(0);
		list.SetLaneState(0, true);
		return true;
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		list.SetLaneState(0, true);
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, false);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, false);
		}
	}
}
