using System.Collections.Generic;
using System.Linq;

public class NodeConnectorGameEntity : GameEntity
{
	/// <summary>
	/// Maps partitions to connectors linked to them.
	/// NOTE: This is NOT an exhaustive set, only partitions in which node connectors exist are mapped.
	/// </summary>
	private static Dictionary<PartitionGameEntity, HashSet<NodeConnectorGameEntity>> partitionsToNodeConnectors = new Dictionary<PartitionGameEntity, HashSet<NodeConnectorGameEntity>>();
	
	/// <summary>
	/// Returns a fresh array, so callers may modify it without affecting the registry; a partition
	/// with no connectors yields an empty array rather than null.
	/// </summary>
	public static NodeConnectorGameEntity[] GetConnectorsForPartition(PartitionGameEntity partition)
	{
		HashSet<NodeConnectorGameEntity> connectorSet;
		if (!partitionsToNodeConnectors.TryGetValue(partition, out connectorSet))
		{
			return new NodeConnectorGameEntity[0];
		}
		return connectorSet.ToArray();
	}
	
	/// <summary>
	/// The registry is static and shared by every connector type, so connectors of different
	/// subclasses assigned to one partition land in the same set. Assigning twice is harmless
	/// because the set ignores duplicates.
	/// </summary>
	public void AssignConnectorToPartition(PartitionGameEntity partition)
	{
		HashSet<NodeConnectorGameEntity> connectorSet;
		if (!partitionsToNodeConnectors.TryGetValue(partition, out connectorSet))
		{
			connectorSet = new HashSet<NodeConnectorGameEntity>();
			partitionsToNodeConnectors.Add(partition, connectorSet);
		}
		connectorSet.Add(this);
	}
}
