/*
 * Marks an agent as slowed for a set time. OnStart shows the SLOW critical marker on a deadnaut or
 * enemy UI object, and OnRemove hides it again. OnEnd is routed through OnRemove, so both ways out
 * clear the marker. The class changes no speed itself: it only stores slowMagnitude and exposes it
 * through Magnitude.
 */
using UnityEngine;

public class CriticalEffectSlowActivity : Activity<AgentGameEntity>
{
	public float Duration => slowDuration;
	public float Magnitude => slowMagnitude;
	/// <summary>
	/// These defaults never take effect, because the only constructor overwrites both fields.
	/// </summary>
	private float slowDuration = 1f;
	private float slowMagnitude = 0.5f;
	public CriticalEffectSlowActivity(float duration, float magnitude)
	{
		slowDuration = duration;
		slowMagnitude = magnitude;
	}
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0f;
		// The length goes out as startDelay with no update delay, and OnUpdate ends the activity
		// on its first call, so the slow lasts about slowDuration.
		startDelay = slowDuration;
	}
	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, true);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, true);
		}
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		return true;
	}
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		OnRemove(list, activityTarget);
	}
	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		if (activityTarget as DeadnautAgentGameEntity != null)
		{
			(activityTarget as DeadnautAgentGameEntity).GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, false);
		}
		else if (activityTarget as EnemyAgentGameEntity != null)
		{
			(activityTarget as EnemyAgentGameEntity).GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, false);
		}
	}
}
