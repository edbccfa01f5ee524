/*
 * Moves a watcher node by node along a network path to a destination, as a blocking activity that
 * updates on every call. Each arrival sets the watcher's current node. A firewall that does not
 * give way sends the watcher back. Major nodes queue a signal-dampening burst, and hacked entities
 * in the node's partition get reset pulses. The activity ends when the path is used up.
 */
using System.Collections.Generic;
using UnityEngine;

public class WatcherMoveActivity : Activity<WatcherGameEntity>
{
	private NodeGameEntity.Node<Point> originNode;

	private NodeGameEntity.Node<Point> previousNode;

	private NodeGameEntity.Node<Point> targetNode;

	private NodeGameEntity.Node<Point> movingToNode;

	private Vector3 movePosition;

	private List<NodeGameEntity.Node<Point>> path = new List<NodeGameEntity.Node<Point>>(16);

	public NodeGameEntity.Node<Point> CurrentMovingToNode => movingToNode;

	public WatcherMoveActivity(NodeGameEntity.Node<Point> destinationNode)
	{
		targetNode = destinationNode;
	}

	public WatcherMoveActivity(PartitionGameEntity destinationPartition)
	{
		// Resolves the partition to its network node. The path itself is found later, in OnStart,
		// from wherever the watcher stands then.
		targetNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(destinationPartition);
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0f;
		startDelay = 0f;
	}

	public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		originNode = activityTarget.CurrentNode;
		NodeGameEntity.Node<Point> from = originNode;
		path.Clear();
		// The first node of the path becomes the current step and is removed, so path holds only
		// the steps after it. An empty result sets path to null, which makes the first OnUpdate
		// end the activity.
		path.AddRange(NodeGameEntity.GetPathBetweenNodes<NetworkNodeGameEntity>(from, targetNode));
		if (path.Count > 0)
		{
			previousNode = originNode;
			movingToNode = path[0];
			movePosition = movingToNode.Position;
			// Holding y at the watcher's own height keeps the movement horizontal.
			movePosition.y = activityTarget.transform.position.y;
			path.RemoveAt(0);
		}
		else
		{
			path = null;
		}
	}

	public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
	{
		if (path == null)
		{
			return true;
		}
		float speed = activityTarget.Speed;
		activityTarget.transform.position = Vector3.MoveTowards(activityTarget.transform.position, movePosition, speed * deltaTime);
		// MoveTowards returns the target itself once it is within one step, so this equality
		// catches arrival.
		if (activityTarget.transform.position == movePosition)
		{
			activityTarget.SetCurrentNode(movingToNode);
			NetworkNodeGameEntity networkNodeForNode = NetworkNodeGameEntity.GetNetworkNodeForNode(movingToNode);
			if (networkNodeForNode.IsFirewalled)
			{
				// Power 0 weakens the firewall by 5 and power 1 by 30; power 0.5 gives 17.5.
				float amount = Mathf.Lerp(5f, 30f, activityTarget.WatcherPower);
				activityTarget.AggravateWatcher(0.01f);
				// When the firewall holds, the patrol pauses for 1, a new move back to the
				// previous node is queued, and this move ends.
				if (!networkNodeForNode.WeakenFirewall(amount))
				{
					WatcherPatrolActivity performingActivity = list.GetPerformingActivity<WatcherPatrolActivity>();
					if (performingActivity != null)
					{
						performingActivity.SuspendForSeconds(1f);
					}
					WatcherMoveActivity activity = new WatcherMoveActivity(previousNode);
					list.Add(activity, 0, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
					return true;
				}
			}
			if (movingToNode.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Major)
			{
				WatcherBurstDampenSignalActivity performingActivity2 = list.GetPerformingActivity<WatcherBurstDampenSignalActivity>();
				if (performingActivity2 != null)
				{
					PartitionGameEntity partitionForWorldPosition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(movingToNode.Position);
					if (partitionForWorldPosition != null && !partitionForWorldPosition.IsCorridor)
					{
						HashSet<GameEntity> entitiesInPartition = partitionForWorldPosition.GetEntitiesInPartition(typeof(DeadnautAgentGameEntity));
						GlitchManager.SignalTypes signal = GlitchManager.SignalTypes.Video;
						if (partitionForWorldPosition.PrimarySignal == PlacesTemplateManager.SignalFactors.AUDIO)
						{
							signal = GlitchManager.SignalTypes.Audio;
						}
						else if (partitionForWorldPosition.PrimarySignal == PlacesTemplateManager.SignalFactors.DATA)
						{
							signal = GlitchManager.SignalTypes.Data;
						}
						else if (partitionForWorldPosition.PrimarySignal == PlacesTemplateManager.SignalFactors.VIDEO)
						{
							signal = GlitchManager.SignalTypes.Video;
						}
						// The burst uses the partition's primary signal, falling back to video.
						// Its magnitude is the number of deadnauts in the partition.
						performingActivity2.AddDampenBurst(signal, entitiesInPartition.Count);
					}
				}
			}
			PartitionGameEntity partitionByModelPosition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(movingToNode.Key);
			foreach (GameEntity item in EntityManager.GetEntitiesOfType(typeof(GameEntity)))
			{
				if (MonoBehaviourBase.IsNullOrDestroyed(item))
				{
					continue;
				}
				IGameEntityHackable gameEntityHackable = item as IGameEntityHackable;
				if (gameEntityHackable == null)
				{
					continue;
				}
				PartitionGameEntity partitionGameEntity = gameEntityHackable.OccupiedPartition;
				// Only hacked entities standing in the arrived node's partition get a reset pulse.
				if (partitionGameEntity != null && partitionGameEntity == partitionByModelPosition && gameEntityHackable.IsHacked)
				{
					NetworkNodeUserInterfaceObject.StartResetPulse(gameEntityHackable);
				}
			}
			// When no steps remain the watcher has reached the destination, so the activity ends.
			// Otherwise the next step is taken the same way as in OnStart.
			if (path.Count == 0)
			{
				return true;
			}
			previousNode = movingToNode;
			movingToNode = path[0];
			movePosition = movingToNode.Position;
			movePosition.y = activityTarget.transform.position.y;
			path.RemoveAt(0);
		}
		return false;
	}
}
