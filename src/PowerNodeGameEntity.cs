using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Entity representing an individual node on the Power Grid.
/// </summary>
public class PowerNodeGameEntity : NodeGameEntity
{

    /// <summary>
    /// Mapping of specific nodes to their associated entities
    /// </summary>
    private static Dictionary<NodeGameEntity.Node<Point>, PowerNodeGameEntity> nodeToEntity = null;

    /// <summary>
    /// Level of Power present at this node
    /// </summary>
    private float powerLevel = 0.1f;

    /// <summary>
    /// Clears all power node data cache
    /// </summary>
    public static void ClearAllPowerNodeData()
    {

        nodeToEntity = null;

    }

    /// <summary>
    /// Gets the level of Power present at this node
    /// </summary>
    public float PowerLevel
    {

        get
        {

            return powerLevel;

        }

    }

    /// <summary>
    /// Sets the Power level for this node
    /// </summary>
    /// <param name="level"></param>
    public void SetPowerLevel(float level)
    {

        powerLevel = Mathf.Clamp01(level);

    }

    /// <summary>
    /// Called when the entity starts
    /// </summary>
    protected override void OnStart()
    {

        StartSelfEnablingCoroutine(CheckPowerLevels());

    }

    /// <summary>
    /// Routine that updates this node's power level and updates children in a recursive manner
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckPowerLevels()
    {

        if (LinkedNode.NodeType == Node<Point>.NodeTypes.Major)
        {

            // Only major nodes need to check regularly

            WaitForSeconds wfs = new WaitForSeconds(0.1f);

            // The partition is looked up once, when the coroutine starts, so a major node keeps
            // reading the supply of the partition it sat in at that moment.
            PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);

            HashSet<Node<Point>> processedNodes = new HashSet<Node<Point>>();

            // The maximum core output is read once and used as the divisor, so power becomes a 0
            // to 1 fraction. A zero maximum gives NaN or infinity before the clamp.
            float max = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().MaxPossibleCoreOutput;

            // Every major node repeats this every 0.1 seconds for as long as the coroutine runs.
            // Minor nodes only receive values pushed down from a major node.
            while (true)
            {

                // Get current power
                float power = Mathf.Clamp01(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().GetPowerInPartition(partition.GetGameModel<PartitionGameModel>()) / max);

                // Set level of self
                SetPowerLevel(power);

                // Clear process record
                processedNodes.Clear();

                // Do recursion
                DoRecursivePowerUpdate(LinkedNode, processedNodes, power);

                yield return wfs;

            }

        }

    }

    public bool IsDamaged
    {
        get
        {
            // All of these early exits report "not damaged", so a node with no location, no
            // partition or no live entity never reads as damaged.
            if (!LocationGameEntity.IsLocationLoaded)
                return false;
            if (IsNullOrDestroyed(this))
                return false;

            PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);
            if (partition == null)
                return false;
            return LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(partition);
        }
    }

    /// <summary>
    /// Recursive method to update the power levels of this node and its connections
    /// </summary>
    /// <param name="node"></param>
    /// <param name="processed"></param>
    /// <param name="power"></param>
    private void DoRecursivePowerUpdate(Node<Point> node, HashSet<Node<Point>> processed, float power)
    {

        // Setup reverse node->entity mapping if not already done
        if (nodeToEntity == null)
            nodeToEntity = EntityManager.GetEntitiesOfType<PowerNodeGameEntity>().ToDictionary(x => x.LinkedNode, x => x);

        // The node is marked before its children are visited, so a child that links back to this
        // node does not recurse into it again.
        processed.Add(node);

        for (int i = 0; i < node.ChildNodes.Length; i++)
        {

            Node<Point> child = node.ChildNodes[i];

            // This indexer throws if a child node has no PowerNodeGameEntity. The cached map is
            // built only once and is only rebuilt after ClearAllPowerNodeData, so nodes added
            // later are missing from it until then.
            nodeToEntity[child].SetPowerLevel(power);

            if (!processed.Contains(child))
                DoRecursivePowerUpdate(child, processed, power);

        }

    }

}
