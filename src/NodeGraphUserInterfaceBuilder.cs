/*
 * Builds a hidden visual graph for node type T. Each node gets one visual entity placed on the
 * anchor's height plane. Each parent-child edge gets one connector entity of type X, stretched
 * from parent to child. Visual entities are cached per node, so a node listed twice reuses its
 * entity. An undirected adjacency map stops an edge listed from both ends from producing two
 * connectors. Every renderer created here starts disabled, and a builder instance generates only
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeGraphUserInterfaceBuilder<T, X> where T : NodeGameEntity where X : NodeConnectorGameEntity
{
    bool isGenerated;
    Dictionary<NodeGameEntity.Node<Point>, HashSet<NodeGameEntity.Node<Point>>> connectedNodePairs = new Dictionary<NodeGameEntity.Node<Point>, HashSet<NodeGameEntity.Node<Point>>>();
    Dictionary<NodeGameEntity.Node<Point>, T> processedNodes = new Dictionary<NodeGameEntity.Node<Point>, T> ();

    public void GenerateVisualNodeGraph(Vector3 nodeAnchorOffset = default, int renderQueueModifier = 0)
    {
        if(isGenerated)
        {
            Debug.LogWarning("Generation has already been run!");
            return;
        }

        var nodes = NodeGameEntity.GetNodesNew<T>();
        if(nodes == null || nodes.Length == 0)
        {
            // Returning here leaves isGenerated false, so a later call can try again once nodes
            // exist.
            return;
        }

        var anchor = NodeGameEntity.GetNodeAnchor<T>();
        // The anchor moves before any entity is created, so all generated entities sit under the
        // shifted anchor. Its Y then becomes the flat plane that every node and child position is
        // projected onto.
        anchor.transform.position += nodeAnchorOffset;
        
        // With no modifier this flag starts true, which skips the render-queue override. With a
        // modifier it starts false and flips after the first connector, so the shared material's
        // queue is written once; for example, modifier 5 gives queue 3005.
        var requireMaterialRenderQueue = renderQueueModifier == 0;

        foreach(var node in nodes)
        {
            T visualEntity;

            var nodePosition = node.Position;
            nodePosition.y = anchor.transform.position.y;

            if(!processedNodes.TryGetValue(node, out visualEntity))
            {
                visualEntity = EntityManager.GetNewGameEntityForWorld<T>(anchor.transform, nodePosition);
                visualEntity.SetLinkedNode(node);
                node.Entity = visualEntity;

                visualEntity.GetUserInterfaceObject().Renderer.enabled = false;

                processedNodes.Add(node, visualEntity);
            }

            // Generate connectors to child nodes
            for(int i = 0; i < node.ChildNodes.Length; i++)
            {
                var childNode = node.ChildNodes[i];
                if (AlreadyConnected(node, childNode))
                {
                    continue;
                }

                var childPosition = childNode.Position;
                childPosition.y = anchor.transform.position.y;
                // Distance is measured between the flattened positions, so height differences
                // between nodes don't lengthen the connector.
                var distance = Vector3.Distance(nodePosition, childPosition);

                var connectorEntity = EntityManager.GetNewGameEntityForWorld<X>(anchor.transform, nodePosition);
                // LookAt aims the forward Z axis at the child, and turning -90 degrees about Y
                // swings the local X axis onto that direction, which is the axis that Length
                // extends along.
                connectorEntity.transform.LookAt(childPosition);
                connectorEntity.transform.Rotate(0, -90, 0);
                var ui = connectorEntity.GetUserInterfaceObject<NodeConnectorUserInterfaceObject>();
                // The length is padded 0.025 past the child; for example, nodes 2 units apart give
                // an end-anchor X of 2.025.
                ui.Length = distance + 0.025f;
                // Every connector after a node's first child has its start pushed 0.025 along its
                // own axis, away from the parent's centre.
                if (i > 0)
                    ui.AdjustStart(0.025f);

                if (!requireMaterialRenderQueue)
                {
                    requireMaterialRenderQueue = true; 
                    ui.Renderer.sharedMaterial.renderQueue = 3000 + renderQueueModifier;
                }
                ui.Renderer.enabled = false;
                // The edge is recorded only after the connector exists, so AlreadyConnected skips
                // the reverse listing of this same pair.
                Connect(node, childNode);

                // The connector is registered with the partition of each endpoint, looked up by
                // node key. When both ends share a partition, it is assigned to that partition
                // twice.
                var partitionOne = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(node.Key);
                var partitionTwo = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(childNode.Key);

                connectorEntity.AssignConnectorToPartition(partitionOne);
                connectorEntity.AssignConnectorToPartition(partitionTwo);
            }
        }

        isGenerated = true;
    }

    /// <summary>
    /// Looks up n1's neighbour set and falls back to n2's set only when n1 has no entry. Because
    /// Connect always writes both directions, either set contains the other node whenever the edge
    /// exists.
    /// </summary>
    bool AlreadyConnected(NodeGameEntity.Node<Point> n1, NodeGameEntity.Node<Point> n2)
    {
        HashSet<NodeGameEntity.Node<Point>> hashSet;
        if(!connectedNodePairs.TryGetValue(n1, out hashSet))
        {
            connectedNodePairs.TryGetValue(n2, out hashSet);
        }
        
        if(hashSet == null)
        {
            return false;
        }

        if (hashSet.Contains(n2) || hashSet.Contains(n1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Records the edge symmetrically, creating an empty neighbour set for either node the first
    /// time it appears.
    /// </summary>
    void Connect(NodeGameEntity.Node<Point> n1, NodeGameEntity.Node<Point> n2)
    {
        HashSet<NodeGameEntity.Node<Point>> hashSetOne;
        if (!connectedNodePairs.TryGetValue(n1, out hashSetOne))
        {
            hashSetOne = new HashSet<NodeGameEntity.Node<Point>>();
            connectedNodePairs.Add(n1, hashSetOne);
        }

        HashSet<NodeGameEntity.Node<Point>> hashSetTwo;
        if (!connectedNodePairs.TryGetValue(n2, out hashSetTwo))
        {
            hashSetTwo = new HashSet<NodeGameEntity.Node<Point>>();
            connectedNodePairs.Add(n2, hashSetTwo);
        }

        hashSetOne.Add(n2);
        hashSetTwo.Add(n1);
    }
}
