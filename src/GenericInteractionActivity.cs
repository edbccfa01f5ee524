/*
 * Runs a callback once the agent stands on a required cell. It waits while the list reports a
 * MoveActivity, then invokes the action only if the agent's grid cell matches, and finishes either
 * way.
 */
using System;
using UnityEngine;

public class GenericInteractionActivity : Activity<AgentGameEntity>
{
	private IGameEntityInteractable targetEntity;
	private Point targetPoint;
	private System.Action targetInteraction;
	public GenericInteractionActivity(IGameEntityInteractable target, Vector3 requiredPosition, System.Action interaction)
	{
		targetEntity = target;
		// The world position is converted to a grid cell once, using the location that is current
		// at construction.
		targetPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(requiredPosition);
		targetInteraction = interaction;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = 0f;
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (list.IsPerformingActivity<MoveActivity>(-1))
		{
			return false;
		}
		if (activityTarget.ModelPosition == targetPoint)
		{
			targetInteraction.Invoke();
		}
		return true;
	}
}
