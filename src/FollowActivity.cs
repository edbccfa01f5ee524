/*
 * Keeps one agent walking after another. Each update re-queues a lane 0 MoveActivity to the
 * target's current position while more than 0.25 away, and removes move activities once within
 * range. A duration of -1 means follow until the target or follower is gone; any other value
 * becomes an end time at start.
 */
using UnityEngine;

public class FollowActivity : Activity<AgentGameEntity>
{
	private AgentGameEntity follower;
	private AgentGameEntity target;
	private float duration = -1f;
	public FollowActivity(AgentGameEntity agentToFollow, float followDuration = -1f)
	{
		target = agentToFollow;
		duration = followDuration;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.2f;
		startDelay = 0f;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (duration != -1f)
		{
			// The relative length becomes an absolute end time. For example, 3 s started at time
			// 10 ends on the first update at or after 13.
			duration += time;
		}
		follower = activityTarget;
		MoveActivity activity = new MoveActivity(target.transform.position, false, 1f, false);
		list.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (duration != -1f && time >= duration)
		{
			return true;
		}
		if (target == null || follower == null)
		{
			return true;
		}
		Vector3 to = target.transform.position;
		if (Vector3.Distance(follower.transform.position, to) > 0.25f)
		{
			MoveActivity activity = new MoveActivity(to, false, 1f, false);
			list.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
		}
		else
		{
			list.RemoveAllActivitiesOfType<MoveActivity>(-1);
		}
		return false;
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		list.RemoveAllActivitiesOfType<MoveActivity>(-1);
	}
}
