/*
 * Recharges a deadnaut's suit from its partition's reserve power and records the resulting
 * effective rate. Agents of any other kind end the activity at once.
 */
using UnityEngine;

public class SuitRechargeActivity : Activity<AgentGameEntity>
{
	private const float partitionPowerModifier = 0.1f;

	private const float rechargeRateModifier = 0.45f;

	private float realRechargeRate;

	public float RealRechargeRate => realRechargeRate;

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.05f;
		startDelay = 0f;
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (!(activityTarget is DeadnautAgentGameEntity))
		{
			return true;
		}
		PartitionGameEntity occupiedPartition = activityTarget.OccupiedPartition;
		// Outside any partition the tick is skipped, and RealRechargeRate keeps its last value.
		if (occupiedPartition == null)
		{
			return false;
		}
		float value = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(occupiedPartition)[PlacesTemplateManager.PowerFactors.RESERVE] * partitionPowerModifier;
		float num = 1f * deltaTime;
		activityTarget.RechargePowerIncrement(value, num);
		// Example: a reserve of 20 gives value 2; with RechargeRate 8, (2 + 8) / 100 * 0.45 =
		// 0.045.
		realRechargeRate = (value + activityTarget.RechargeRate) / 100f * rechargeRateModifier;
		return false;
	}
}
