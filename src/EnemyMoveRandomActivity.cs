/*
 * Keeps an enemy in a repeating wait. The activity ends once lane 0 has no MoveActivity, and OnEnd
 * adds a fresh instance to lane 0, so the cycle restarts each time. It never starts a move itself.
 */
using UnityEngine;

public class EnemyMoveRandomActivity : Activity<AgentGameEntity>
{
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 2.5f;
		startDelay = 0f;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return !list.IsPerformingActivity<MoveActivity>(0);
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		list.Add(new EnemyMoveRandomActivity(), 0, ActivityList<AgentGameEntity>.AddActivityRules.None, -1);
	}
}
