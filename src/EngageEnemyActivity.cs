/*
 * A one-shot order to attack a given enemy. On its first update, it queues an AttackActivity in
 * lane 0 only if the enemy is visible, then finishes either way.
 */
using UnityEngine;

public class EngageEnemyActivity : Activity<AgentGameEntity>
{
	public EngageEnemyActivity(EnemyAgentGameEntity enemy)
	{
		enemyToEngage = enemy;
	}
	private EnemyAgentGameEntity enemyToEngage;
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0f;
		startDelay = 0.05f;
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (activityTarget.CanSeeGameEntity(enemyToEngage))
		{
			AttackActivity item = new AttackActivity(enemyToEngage);
			list.Add(item, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
		}
		return true;
	}
}
