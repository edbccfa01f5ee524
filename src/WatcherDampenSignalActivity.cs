/*
 * At a 0.1 interval, dampens the signal of every deadnaut within watcherDampenRadius of the
 * watcher. The effect weakens with distance and is split among those in range.
 */
using UnityEngine;

public class WatcherDampenSignalActivity : Activity<WatcherGameEntity>
{
	private float watcherDampenRadius = 2f;

	public float WatcherDampenRadius => watcherDampenRadius;

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = 0f;
	}

	public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		PooledList<GameEntity> freeCollection = PooledList<GameEntity>.GetFreeCollection(EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)));
		float signalDampeningStrength = activityTarget.SignalDampeningStrength;
		Vector3 position = activityTarget.transform.position;
		PooledList<DeadnautAgentGameEntity> freeCollection2 = PooledList<DeadnautAgentGameEntity>.GetFreeCollection(5);
		for (int i = 0; i < freeCollection.Count; i++)
		{
			DeadnautAgentGameEntity deadnautAgentGameEntity = freeCollection[i] as DeadnautAgentGameEntity;
			if (Vector3.Distance(deadnautAgentGameEntity.transform.position, position) <= watcherDampenRadius)
			{
				freeCollection2.Add(deadnautAgentGameEntity);
			}
		}
		for (int j = 0; j < freeCollection2.Count; j++)
		{
			DeadnautAgentGameEntity deadnautAgentGameEntity2 = freeCollection2[j];
			float t = Vector3.Distance(deadnautAgentGameEntity2.transform.position, position) / watcherDampenRadius;
			// Strength falls from full at the watcher to a tenth at the edge and is divided by the
			// count. Example: strength 1, distance 1, radius 2, deltaTime 0.1 and two in range
			// give 0.55 * 0.1 / 2 = 0.0275.
			float signalAmount = Mathf.Lerp(signalDampeningStrength, signalDampeningStrength * 0.1f, t) * deltaTime / freeCollection2.Count;
			GlitchManager.DampenSignalFromDeadnaut(deadnautAgentGameEntity2, signalAmount);
		}
		// Both pooled lists are disposed once used.
		freeCollection2.Dispose();
		freeCollection.Dispose();
		return false;
	}
}
