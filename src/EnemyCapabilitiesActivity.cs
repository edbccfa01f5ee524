/// <summary>
/// Holds the capabilities an enemy was created with as flags in an EnumHelper, and answers queries
/// through HasCapability or the indexer. OnUpdate always returns false, so the activity never
/// finishes on its own and acts as a data carrier in the list.
/// </summary>
public class EnemyCapabilitiesActivity : Activity<AgentGameEntity>
{
	public enum EnemyCapabilities
	{
		HidesOnSpawn,
		Patrols,
		CanOpenDoors,
		CanLeap,
		CallsForHelp,
		Flanks,
		InvestigatesDoors,
		Regenerates,
		DragsAway,
		Resurrects,
		IgnoresCollision,
		IgnoreEnvironmentDamage
	}
	private EnumExtensions.EnumHelper<EnemyCapabilitiesActivity.EnemyCapabilities> enemyCaps = new EnumExtensions.EnumHelper<EnemyCapabilitiesActivity.EnemyCapabilities>();
	/// <summary>
	/// params lets callers list capabilities inline, for example new
	/// EnemyCapabilitiesActivity(EnemyCapabilities.Patrols, EnemyCapabilities.CanLeap).
	/// </summary>
	public EnemyCapabilitiesActivity(params EnemyCapabilitiesActivity.EnemyCapabilities[] capabilites)
	{
		enemyCaps.SetFlags(capabilites, true);
	}
	public bool HasCapability(EnemyCapabilitiesActivity.EnemyCapabilities capability)
	{
		return enemyCaps.HasFlag(capability);
	}
	public bool this[EnemyCapabilitiesActivity.EnemyCapabilities capability]
	{
		get
		{
			return enemyCaps[capability];
		}
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.5f;
		startDelay = 0f;
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return false;
	}
}
