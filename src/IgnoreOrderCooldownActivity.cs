/// <summary>
/// Holds an ignoring-orders flag that is true from construction until the first update clears it.
/// That update returns false and the next one returns true. The constructor's duration and cooldown
/// become the delay and start delay.
/// </summary>
public class IgnoreOrderCooldownActivity : Activity<AgentGameEntity>
{
	bool ignoringOrders = true;
	float ignoreDuration = 5f;
	float ignoreCooldown = 3f;

	public bool IsIgnoringOrders {
		get {
			return ignoringOrders;
		}
	}

	public IgnoreOrderCooldownActivity (float duration, float cooldown)
	{
		ignoreDuration = duration;
		ignoreCooldown = cooldown;
	}

	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = ignoreDuration;
		startDelay = ignoreCooldown;
	}

	#region Updating
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (!ignoringOrders)
			return true;

		ignoringOrders = false;

		return false;
	}
	#endregion
}
