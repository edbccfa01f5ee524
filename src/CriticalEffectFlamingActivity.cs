/// <summary>
/// Burns an agent by dealing a fixed damage amount on each OnUpdate, with the FLAMING UI marker
/// shown meanwhile. It stops once flameDuration has passed since the first update or the agent is
/// dead. The list's delay is set to the damage interval, and OnEnd and OnRemove both clear the
/// marker.
/// </summary>
public class CriticalEffectFlamingActivity : Activity<AgentGameEntity>
{
	public float Duration { get { return flameDuration; } }
	public float DamagePerTick { get { return flameDamagePerTick; } }

	private float flameDuration = 1.0f;
	private float flameDamagePerTick = 0.5f;
	private float damageInterval = 0.5f;
	/// <summary>
	/// A value of -1 means the end time is not fixed yet. It is taken from the first OnUpdate's
	/// time, not from construction.
	/// </summary>
	private float effectEndTime = -1;

	public CriticalEffectFlamingActivity(float duration, float damagePerTick, float damageIntervalInSeconds)
	{
		flameDuration = duration;
		flameDamagePerTick = damagePerTick;
		damageInterval = damageIntervalInSeconds;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = damageInterval;
		startDelay = 0;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, true);
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, true);
		}
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// A dead agent ends the effect before any further damage.
		if (activityTarget.IsDead)
		{
			return true;
		}

		// For example, a first update at time 10 with duration 1 sets the end to 11. Updates at 10
		// and 10.5 each deal damage, and one at 11 ends the effect without damage.
		if (effectEndTime == -1)
		{
			effectEndTime = time + flameDuration;
		}
		else if (time >= effectEndTime)
		{
			return true;
		}

		(activityTarget as Combat.ICombatTarget).TakeDamage(flameDamagePerTick);

		return false;
	}

	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}

	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, false);
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, false);
		}
	}
}
