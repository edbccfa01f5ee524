/// <summary>
/// Ticks once per second and hurts an agent standing in a room that is falling apart. Below 50
/// structural integrity the room deals damage that grows as the integrity drops, up to 2% of
/// maximum health per tick at 0, scaled by the difficulty's environment damage modifier.
/// </summary>
public class AgentEnvironmentDamageActivity : Activity<AgentGameEntity>
{
	/// <summary>
	/// Integrity below which a room hurts its occupants, the same level at which the room is
	/// shown as damaged.
	/// </summary>
	private const float damagingIntegrity = 50f;

	/// <summary>
	/// A fraction of maximum health, dealt per tick in a room with no integrity left.
	/// </summary>
	private const float maximumDamageRate = 0.02f;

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

		float integrity = partition.GetGameModel<PartitionGameModel>().StructuralIntegrity;
		if (integrity >= damagingIntegrity)
		{
			return false;
		}

		// 25 integrity gives half the maximum rate: 1% of maximum health per tick.
		float damage = activityTarget.MaximumHealth * maximumDamageRate * (1f - UnityEngine.Mathf.Max(0f, integrity) / damagingIntegrity);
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
