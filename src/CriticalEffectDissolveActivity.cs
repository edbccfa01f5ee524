/// <summary>
/// Keeps a dissolve critical effect on an agent for its duration and exposes a damage multiplier
/// for other code to read. It applies no damage itself. The DISSOLVE marker is set in OnStart and
/// cleared on end or removal. OnUpdate finishes on its first call, leaving the lifetime to
/// startDelay, which is set to the duration.
/// </summary>
public class CriticalEffectDissolveActivity : Activity<AgentGameEntity>
{
	public float Duration { get { return duration; } }
	public float DamageMultiplier { get { return damageMultiplier; } }

	/// <summary>
	/// The defaults of 4 and 2 are always replaced by the constructor arguments.
	/// </summary>
	private float duration = 4.0f;
	private float damageMultiplier = 2.0f;

	public CriticalEffectDissolveActivity(float dissolveDuration, float dissolveDamageMultiplier)
	{
		duration = dissolveDuration;
		damageMultiplier = dissolveDamageMultiplier;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.0f;
		startDelay = duration;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, true);
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, true);
		}
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return true;
	}

	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Ending reuses OnRemove, so the marker is cleared on both paths.
		OnRemove(list, activityTarget);
	}

	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		if (activityTarget is DeadnautAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, false);
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, false);
		}
	}
}
