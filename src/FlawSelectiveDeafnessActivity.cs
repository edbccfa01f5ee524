/*
 * Performs no action of its own. It waits out duration as its start delay, then finishes on its
 * first update, so it sits in the list for roughly that time.
 */
using UnityEngine;

public class FlawSelectiveDeafnessActivity : Activity<AgentGameEntity>
{
	private float duration;
	public FlawSelectiveDeafnessActivity(float deafDuration)
	{
		duration = deafDuration;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = duration;
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return true;
	}
}
