/// <summary>
/// Marks an agent as confused for a set time. OnStart turns on the CONFUSION marker in the squad or
/// enemy UI object, and both OnEnd and OnRemove turn it off. OnUpdate finishes on its first call,
/// so the effect's length comes from startDelay, which is set to the duration. IsNowEnemy defers to
/// the supplied predicate to decide whether a combat target now counts as hostile.
/// </summary>
public class CriticalEffectConfusionActivity : Activity<AgentGameEntity>
{
	public float Duration { get { return duration; } }

	private System.Func<Combat.ICombatTarget, bool> enemyCheckFunction;
	private float duration;

	public CriticalEffectConfusionActivity(float confusionDuration, System.Func<Combat.ICombatTarget, bool> isEnemyCheck)
	{
		enemyCheckFunction = isEnemyCheck;
		duration = confusionDuration;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, true);
		}
		else if(activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, true);
		}
	}

	public bool IsNowEnemy(Combat.ICombatTarget enemy)
	{
		return enemyCheckFunction(enemy);
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.0f;
		startDelay = duration;
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return true;
	}

	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Routing through OnRemove clears the marker whether the effect runs out or is removed
		// early.
		OnRemove(list, activityTarget);
	}

	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		// Agents that are neither squad nor enemy types get no UI change.
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, false);
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, false);
		}
	}
}
