/*
 * Derives graphs over a location's partitions. The connection graph copies each accessible
 * partition's connections. The network graph starts with no edges and gains edges only along
 * chosen paths: between the extreme rooms, then from each still-unlinked partition to a linked
 * one. The power grid groups partitions into cores, each a room plus unpowered partitions up to
 * two connections away. It then attaches leftovers and merges cores holding fewer than two rooms
 * into neighbours, and may mark partitions inaccessible on the model.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class LocationBuilder
{
    public static class GraphGenerator
    {
        /// <summary>
        /// Values copy each accessible partition's connections and may name inaccessible
        /// partitions, which are not keys.
        /// </summary>
        public static Dictionary<PartitionGameModel, List<PartitionGameModel>> GenerateConnectionGraph(LocationGameModel locModel)
        {
            return locModel.Partitions.Where(p => !p.InAccessible).Select(p => new KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>>(p, p.connections)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList());
        }

        public static Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> BuildNetworkGraph(LocationGameModel locModel)
        {
            var graph = new Dictionary<PartitionGameModel, HashSet<PartitionGameModel>>();

            graph = locModel.Partitions.Where(p => !p.InAccessible).Select(p => new KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>>(p, new HashSet<PartitionGameModel>())).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Sorted by centre x, then y, both descending: startRoom is the rightmost room
            // (highest y among ties) and endRoom the leftmost.
            var keyByX = graph.Keys.OrderByDescending(p => p.centrePoint.x).ThenByDescending(p => p.centrePoint.y);
            var startRoom = keyByX.First();
            var endRoom = keyByX.Last();
            // The paths are sorted longest first before Random picks one.
            var initialRoute = locModel.GetPathsBetweenPartitions(startRoom, endRoom, false).OrderByDescending(path => path.Count).Random();
            AddPathToGraph(graph, initialRoute);

            //and from the opposite end - if terminal nodes
            var keyByXOtherWay = graph.Keys.OrderBy(p => p.centrePoint.x).ThenBy(p => p.centrePoint.y);
            // This ascending sort is the exact reverse of keyByX, so these are the same two rooms
            // as above. The call draws a second random path between them, searched from the other
            // end.
            var endRoom2 = keyByXOtherWay.First();
            var startRoom2 = keyByXOtherWay.Last();
            var secondaryRoute = locModel.GetPathsBetweenPartitions(endRoom2, startRoom2, false).OrderByDescending(path => path.Count).Random();
            AddPathToGraph(graph, secondaryRoute);

            //assumes only single terminus nodes, since if a node intersects with both end-nodes (left and right) there wouldn't be something to connect to
            HashSet<PartitionGameModel> terminuses = new HashSet<PartitionGameModel>();
            HashSet<PartitionGameModel> restroom = new HashSet<PartitionGameModel>();

            // Nodes still edgeless after both routes are terminuses; every other node, collected
            // in restroom, already lies on a route.
            foreach (var graphnode in graph)
            {
                if (graphnode.Value.Count == 0)
                {
                    terminuses.Add(graphnode.Key);
                }
                else
                {
                    restroom.Add(graphnode.Key);
                }
            }

            // Each terminus gets one random path to a random routed node. If no such path exists,
            // it stays edgeless.
            foreach (var t in terminuses)
            {
                var random = restroom.Random();
                var path = locModel.GetPathsBetweenPartitions(t, random, false);

                if (path.Count() > 0)
                {
                    AddPathToGraph(graph, path.Random());
                }
            }

            return graph;
        }

        /// <summary>
        /// Rooms are processed fewest connections first. Each room not yet powered becomes a core
        /// that owns itself and its unpowered neighbours. Through each neighbour it claims, the
        /// core also owns that neighbour's unpowered neighbours. Every powered partition sits in
        /// exactly one core's set, which the membership lookups below rely on. Example: room A,
        /// corridor C and room B in a line give core A = {A, C, B}, and B is skipped as a core when
        /// dequeued.
        /// </summary>
        public static Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> BuildPowerGrid(LocationGameModel locModel)
        {
            var powerMap = new Dictionary<PartitionGameModel, HashSet<PartitionGameModel>>();
            var powered = new HashSet<PartitionGameModel>();

            var allPartitions = locModel.Partitions;

            Queue<PartitionGameModel> roomQueue = new Queue<PartitionGameModel>(allPartitions.Where(p => !p.partitionForm.IsJoiningPartition && !p.InAccessible).OrderBy(p => p.connections.Count).ToList());
            while (roomQueue.Count > 0)
            {
                var room = roomQueue.Dequeue();

                // Write room and adjacent subNodes into graph. Unpowered adjacencies are assigned to current node.
                if (!ConnectToPowerGrid(room, room, powerMap, powered)) { continue; }

                // Write subNodes in adjacent rooms into graph and flag as powered
                foreach (var adjacentRoom in room.connections)
                {
                    if (ConnectToPowerGrid(room, adjacentRoom, powerMap, powered))
                    {
                        foreach (var subNode in adjacentRoom.connections)
                        {
                            ConnectToPowerGrid(room, subNode, powerMap, powered);
                        }
                    }
                }
            }

            // Write orphaned nodes into active core where possible; passes repeat, as an orphan may reach a core only through another orphan
            for (int pass = 0; pass < allPartitions.Count; pass++)
            foreach (var orphanedNode in allPartitions.Where(p => !powered.Contains(p) && !p.InAccessible))
            {
                // An orphan joins the core that owns its first powered neighbour. An orphan with
                // no powered neighbour, whose connections are all inaccessible or who has none, is
                // marked inaccessible on the model and drops out of later passes.
                var poweredConnector = orphanedNode.connections.Where(c => powered.Contains(c)).FirstOrDefault();
                if (poweredConnector == null)
                {
                    if (orphanedNode.connections.Count == orphanedNode.connections.Where(c => c.InAccessible).Count())
                    {
                        orphanedNode.InAccessible = true;
                    }

                    continue;
                }

                var adjacentCore = powerMap.Where(kvp => kvp.Value.Contains(poweredConnector)).First().Key;

                powerMap[adjacentCore].Add(orphanedNode);
                powered.Add(orphanedNode);
                continue;
            }

            // Tidy up floating room -> room cores from initial algo logic
            foreach (var core in powerMap.Keys.ToList())
            {
                // Keys are snapshotted with ToList, and a merge removes the absorbed core's key,
                // so cores already merged away are skipped here. The < 2 test counts rooms only
                // and ignores corridors.
                if (powerMap.ContainsKey(core))
                {
                    if (powerMap[core].Where(partition => !partition.partitionForm.IsJoiningPartition).Count() < 2)
                    {
                        DiscoverAndMergeCore(core, powerMap);
                    }
                }
            }

            return powerMap;
        }

        /// <summary>
        /// Succeeds in two cases. A partition becomes a new core when core and subNode are the same
        /// and it is neither a core nor powered yet. Otherwise, subNode joins an existing core if
        /// it is still unpowered. Every other case returns false, which is how already-powered
        /// rooms are refused as cores.
        /// </summary>
        static bool ConnectToPowerGrid(PartitionGameModel core, PartitionGameModel subNode, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph, HashSet<PartitionGameModel> powered)
        {
            if (core == subNode && !graph.ContainsKey(core) && !powered.Contains(subNode))
            {
                graph.Add(core, new HashSet<PartitionGameModel> { subNode });
                powered.Add(subNode);
                return true;
            }

            if (graph.ContainsKey(core) && !powered.Contains(subNode))
            {
                graph[core].Add(subNode);
                powered.Add(subNode);
                return true;
            }

            return false;
        }

        /// <summary>
        /// core1 absorbs all of core2's members, and core2's key is removed.
        /// </summary>
        static void MergeCores(PartitionGameModel core1, PartitionGameModel core2, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
        {
            graph[core1] = graph[core1].Concat(graph[core2]).ToHashSet();
            graph.Remove(core2);
        }

        static void MergeCoresFromSubNodes(PartitionGameModel fromNode, PartitionGameModel toNode, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
        {
            var fromCore = graph.Where(kvp => kvp.Value.Contains(fromNode)).First().Key;
            var toCore = graph.Where(kvp => kvp.Value.Contains(toNode)).First().Key;
            MergeCores(fromCore, toCore, graph);
        }

        /// <summary>
        /// fromCore absorbs the first other core with a member connected to one of fromCore's
        /// members. The method returns right after merging, so the lazy others query over graph is
        /// not read again once graph has changed. False means no adjacent core was found.
        /// </summary>
        static bool DiscoverAndMergeCore(PartitionGameModel fromCore, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph)
        {
            var others = graph.Where(kvp => kvp.Key != fromCore).SelectMany(kvp => kvp.Value);

            foreach (var potential in others)
            {
                if (graph[fromCore].Any(p => p.connections.Contains(potential)))
                {
                    var toCore = graph.Where(kvp => kvp.Value.Contains(potential)).First().Key;
                    // Merges 2 adjacent cores together
                    MergeCores(fromCore, toCore, graph);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds each consecutive pair in the path as an edge in both directions. A path of 0 or 1
        /// nodes adds nothing, and the sets ignore repeated edges.
        /// </summary>
        static void AddPathToGraph(Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graph, List<PartitionGameModel> path)
        {
            for (int i = 0; i < path.Count - 1; i++)
            {
                var subNode = path[i];
                var targetNode = path[i + 1];

                graph[subNode].Add(targetNode);
                graph[targetNode].Add(subNode);
            }
        }
    }
}
