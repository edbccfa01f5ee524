/// <summary>
/// Adds a fixed fraction of maximum health to the agent on each update, capped at the maximum, but
/// only while its occupied partition reports power damage and health is below full. It ends only
/// once the target is null or destroyed.
/// </summary>
public class AgentRegenerateHealthActivity : Activity<AgentGameEntity>
{
	private float regenRate = 0.02f; // 2% regenerated every second

	public AgentRegenerateHealthActivity(float regenAsPercentageOfMaximum)
	{
		regenRate = regenAsPercentageOfMaximum;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 1.0f;
		startDelay = 0.0f;
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget))
		{
			return true;
		}

		if (LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(activityTarget.OccupiedPartition) &&
			activityTarget.HealthAsPercentage < 1.0f)
		{
			float currentHealth = activityTarget.Health;
			float healthToAdd = activityTarget.MaximumHealth * regenRate;
			// For example, a rate of 0.02 with maximum 150 adds 3 per update, and at health 149
			// the Min caps the result at 150.
			currentHealth = UnityEngine.Mathf.Min(currentHealth + healthToAdd, activityTarget.MaximumHealth);
			activityTarget.SetHealth(currentHealth);
		}

		return false;
	}
}
