/*
 * Tracks an agent being dragged by one or more attackers and decides when the drag ends. It ends
 * on a grit-based escape roll, when every dragger is gone, or when a random 2 to 4 timer set in
 * OnStart runs out. On ending or removal it queues a PreventDragActivity on the agent if it is
 * still alive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TargetOfDragActivity : Activity<AgentGameEntity>
{
	private float dragTimer;

	private HashSet<Combat.ICombatAttacker> draggers = new HashSet<Combat.ICombatAttacker>();

	public TargetOfDragActivity(Combat.ICombatAttacker draggingEntity)
	{
		draggers.Add(draggingEntity);
	}

	public void AddDragger(Combat.ICombatAttacker dragger)
	{
		// The set ignores a dragger it already holds.
		draggers.Add(dragger);
	}

	public void RemoveDragger(Combat.ICombatAttacker dragger)
	{
		draggers.Remove(dragger);
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.2f;
		startDelay = 0f;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		DeadnautAgentGameEntity deadnautAgentGameEntity = activityTarget as DeadnautAgentGameEntity;
		if (deadnautAgentGameEntity != null)
		{
			deadnautAgentGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DRAG_STARTED);
		}
		dragTimer = time + Random.Range(2f, 4f);
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Iterates over a copy because removing from a HashSet while enumerating it would throw.
		Combat.ICombatAttacker[] array = draggers.ToArray();
		foreach (Combat.ICombatAttacker combatAttacker in array)
		{
			AgentGameEntity agentGameEntity = combatAttacker as AgentGameEntity;
			if (agentGameEntity == null || agentGameEntity.IsDead)
			{
				draggers.Remove(combatAttacker);
			}
		}
		// Random.Range(1, 101) on ints returns 1 to 100, so num is a percent chance per update:
		// grit 5 with 2 draggers gives 3 percent.
		int num = Mathf.Max(0, activityTarget.GetGameModel<AgentGameModel>().GetVAWG(AgentTemplate.Attributes.GRIT) - draggers.Count);
		if (Random.Range(1, 101) <= num)
		{
			return true;
		}
		if (draggers.Count == 0)
		{
			return true;
		}
		if (time >= dragTimer)
		{
			return true;
		}
		return false;
	}

	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Ending reuses OnRemove, so both paths add the same follow-up activity.
		OnRemove(list, activityTarget);
	}

	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		if (!MonoBehaviourBase.IsNullOrDestroyed(activityTarget) && !activityTarget.IsDead)
		{
			list.Add(new PreventDragActivity(), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueDontOverwrite);
		}
	}
}
