/*
 * Applies short, decaying bursts of signal dampening queued by AddDampenBurst. It also raises the
 * screen's passive noise while any deadnaut is within 2 of the watcher. The three burst lists are
 * parallel and share each index.
 */
using System.Collections.Generic;
using UnityEngine;

public class WatcherBurstDampenSignalActivity : Activity<WatcherGameEntity>
{
	private WatcherGameEntity watcher;

	private float maximumBurstDuration = 0.1f;

	private List<GlitchManager.SignalTypes> burstSignals = new List<GlitchManager.SignalTypes>(16);

	private List<float> burstPower = new List<float>(16);

	private List<float> burstDurations = new List<float>(16);

	/// <summary>
	/// Uses watcher, which OnStart sets, so this must be called only after the activity has
	/// started.
	/// </summary>
	public void AddDampenBurst(GlitchManager.SignalTypes signal, float magnitude)
	{
		burstSignals.Add(signal);
		burstPower.Add(magnitude * watcher.SignalDampeningStrength);
		burstDurations.Add(maximumBurstDuration);
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = 0f;
	}

	public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		watcher = activityTarget;
	}

	public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		// Walks backwards so that RemoveAt does not shift entries not yet visited.
		for (int num = burstSignals.Count - 1; num >= 0; num--)
		{
			GlitchManager.SignalTypes signalType = burstSignals[num];
			float num2 = burstPower[num];
			float num3 = burstDurations[num];
			// The amount falls linearly with the remaining time: power 1.5, 0.1 remaining and
			// deltaTime 0.05 give 0.075; with 0.05 left it is 0.0375.
			float num4 = num2 * (num3 / maximumBurstDuration) * deltaTime;
			GlitchManager.DampenSignal(signalType, num4);
			burstDurations[num] = num3 - deltaTime;
			if (burstDurations[num] <= 0f)
			{
				burstSignals.RemoveAt(num);
				burstPower.RemoveAt(num);
				burstDurations.RemoveAt(num);
			}
		}
		Vector3 position = activityTarget.transform.position;
		IEnumerable<GameEntity> entitiesOfType = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
		foreach (GameEntity item in entitiesOfType)
		{
			if (Vector3.Distance(position, item.transform.position) <= 2f)
			{
				float passiveNoiseLevel = VirtualScreenManager.PassiveNoiseLevel;
				// Min also pulls a level above 0.055 down to it. The break limits the rise to once
				// per update.
				VirtualScreenManager.PassiveNoiseLevel = Mathf.Min(0.055f, passiveNoiseLevel + 0.3f * deltaTime);
				break;
			}
		}
		return false;
	}
}
