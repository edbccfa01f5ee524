/// <summary>
/// Ticks once per second and hurts an agent standing in a room that is falling apart: the
/// room's health impact (PartitionGameEntity.GetHealthImpact, none above 10 integrity) as a
/// percentage of maximum health per tick, scaled by the difficulty's environment damage modifier.
/// </summary>
public class AgentEnvironmentDamageActivity : Activity<AgentGameEntity>
{
	private bool tookDamage;

	/// <summary>
	/// True when the last tick hurt the agent.
	/// </summary>
	public bool TookDamage => tookDamage;

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 1.0f;
		startDelay = 1.0f;
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		tookDamage = false;

		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
		{
			return true;
		}

		PartitionGameEntity partition = activityTarget.OccupiedPartition;
		if (MonoBehaviourBase.IsNullOrDestroyed(partition))
		{
			return false;
		}

		float damage = activityTarget.MaximumHealth * partition.GetHealthImpact() / 100f;
		CampaignConfigurationUI.ApplyEnvironmentDamageModifer(ref damage);
		if (damage <= 0f)
		{
			return false;
		}

		activityTarget.SetHealth(activityTarget.Health - damage);
		tookDamage = true;
		return false;
	}
}
