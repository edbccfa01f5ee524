/// <summary>
/// A timed <see cref="Activity"/> that will handle the decay of a lure entity.
/// </summary>
public class LureDecayActivity : Activity<AgentGameEntity>
{
	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.3f;
		startDelay = 0.1f;
	}

	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// A dead or destroyed lure ends its decay.
		if (activityTarget.IsNullOrDestroyed () || activityTarget.IsDead)
			return true;
		
		//make sure the location is actually loaded
		if (!LocationGameEntity.IsLocationLoaded)
			return true;
		
		(activityTarget as LureAgentGameEntity).DecayLure ();
		
		return false;
	}
}
