/// <summary>
/// Calls a deadnaut's HeartBeat with a delay near 0.5 s until it dies or is destroyed, staggering
/// when instances first run.
/// </summary>
public class DeadnautPassiveResponseActivity : Activity<AgentGameEntity>
{
	private static System.Collections.Generic.List<float> startTimeBag = new System.Collections.Generic.List<float>(5);
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.5f + UnityEngine.Random.Range(-0.05f, 0.05f);
		startDelay = UnityEngine.Random.Range(0f, 0.5f);
		// The static bag spreads start offsets. An empty bag is refilled with 0, 0.1 … 0.4, and
		// that instance keeps its random offset; the following instances each draw and remove one
		// stored offset.
		if (startTimeBag.Count == 0)
		{
			startTimeBag = new System.Collections.Generic.List<float>(5);
			for (int i = 0; i < 5; i++)
			{
				startTimeBag.Add(i * 0.1f);
			}
		}
		else if (startTimeBag.Count > 0)
		{
			int j = NumericUtilities.Random(0, startTimeBag.Count - 1);
			startDelay = startTimeBag[j];
			startTimeBag.RemoveAt(j);
		}
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
		{
			return true;
		}
		(activityTarget as DeadnautAgentGameEntity).HeartBeat();
		return false;
	}
}
