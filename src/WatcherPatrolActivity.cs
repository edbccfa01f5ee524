/*
 * Chooses patrol destinations for a watcher among non-corridor network nodes and starts a
 * WatcherMoveActivity toward each. It waits while any move is running or while a suspension set by
 * SuspendForSeconds is pending. When Aggressiveness is 0 it also waits a random 1.5 to 3 between
 * moves. It avoids its own recent targets and the current targets of other watchers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WatcherPatrolActivity : Activity<WatcherGameEntity>
{
	private const int maxPreviousNodes = 2;

	private Queue<NodeGameEntity.Node<Point>> previousNodes = new Queue<NodeGameEntity.Node<Point>>(2);

	private HashSet<NodeGameEntity.Node<Point>> patrolNodes;

	private HashSet<NodeGameEntity.Node<Point>> possibleNodes = new HashSet<NodeGameEntity.Node<Point>>();

	private NodeGameEntity.Node<Point> targetNode;

	private float suspendTime;

	private float currentResumeTime;

	private float nextPatrolTime;

	private bool patrolTimeSet;

	public NodeGameEntity.Node<Point> TargetNode => targetNode;

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.5f;
		startDelay = 0.1f;
	}

	public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		IEnumerable<NodeGameEntity.Node<Point>> collection = from x in NodeGameEntity.GetNodesNew<NetworkNodeGameEntity>()
			let partition = LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(x.Key)
			where partition != null && !partition.IsCorridor
			select x;
		patrolNodes = new HashSet<NodeGameEntity.Node<Point>>(collection);
	}

	public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		if (list.IsPerformingActivity<WatcherMoveActivity>())
		{
			return false;
		}
		if (suspendTime > 0f)
		{
			// A suspension is stored as a length and turned into an absolute resume time here,
			// since SuspendForSeconds has no time to work from.
			currentResumeTime = time + suspendTime;
			suspendTime = 0f;
			return false;
		}
		if (time < currentResumeTime)
		{
			return false;
		}
		if (!patrolTimeSet && activityTarget.Aggressiveness == 0f)
		{
			nextPatrolTime = time + Random.Range(1.5f, 3f);
			patrolTimeSet = true;
		}
		else if ((patrolTimeSet && time >= nextPatrolTime) || activityTarget.Aggressiveness > 0f)
		{
			patrolTimeSet = false;
			possibleNodes.Clear();
			possibleNodes.UnionWith(patrolNodes);
			possibleNodes.ExceptWith(previousNodes);
			IEnumerable<NodeGameEntity.Node<Point>> enumerable = from x in EntityManager.GetEntitiesOfType<WatcherGameEntity>()
				where x != activityTarget
				select x.Activities.GetPerformingActivity<WatcherPatrolActivity>().TargetNode;
			possibleNodes.ExceptWith(enumerable);
			targetNode = NumericUtilities.Random(possibleNodes);
			// Dequeuing only when Count exceeds 2 lets the queue settle at three entries, so the
			// last three targets are excluded when choosing.
			if (previousNodes.Count > 2)
			{
				previousNodes.Dequeue();
			}
			previousNodes.Enqueue(targetNode);
			WatcherMoveActivity activity = new WatcherMoveActivity(targetNode);
			list.Add(activity, 0, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}
		return false;
	}

	public void SuspendForSeconds(float seconds)
	{
		// Takes effect at the next update that is not waiting on a move.
		suspendTime = seconds;
	}
}
