/*
 * Finds the cheapest route between two nodes of a caller-supplied graph with Dijkstra's algorithm,
 * where getNeighbours lists a node's edges and getDistance prices each one. Distance and
 * predecessor tables are built once for a fixed node set and are reset at the start of every
 * GetShortestPath call, so all queries share this state. Nodes leave the priority queue in order
 * of accumulated cost, and the route is then built by walking predecessor links back from the end
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DijkstraSolver<T> where T : class
{
    private readonly T[] nodes;
    private readonly Func<T, T, int> distanceFunction;
    private readonly Func<T, IList<T>> neighbourFunction;
    private readonly Dictionary<T, int> distancesCache;
    private readonly Dictionary<T, T> previousCache;
    private readonly PriorityQueue<T> queue;
    private readonly HashSet<T> closed;
    private readonly List<T> path;
    private readonly T @null;

    public DijkstraSolver(IList<T> nodeCollection, Func<T, IList<T>> getNeighbours, Func<T, T, int> getDistance)
    {
        nodes = nodeCollection.ToArray();
        distanceFunction = getDistance;
        neighbourFunction = getNeighbours;

        distancesCache = new Dictionary<T, int>(nodes.Length);
        previousCache = new Dictionary<T, T>(nodes.Length);
        for (int i = 0; i < nodes.Length; i++)
        {
            // Every neighbour returned by getNeighbours must be in nodeCollection, because the
            // dictionary indexers used during the search throw on unknown keys.
            distancesCache.Add(nodes[i], int.MaxValue);
            previousCache.Add(nodes[i], default(T));
        }

        queue = new PriorityQueue<T>(nodes.Length);
        path = new List<T>(nodes.Length);

        closed = new HashSet<T>(nodes);
        @null = default(T);
    }

    private void ResetCaches()
    {
        for (int i = 0; i < nodes.Length; i++)
        {
            T key = nodes[i];
            distancesCache[key] = int.MaxValue;
            previousCache[key] = @null;
        }
        queue.Clear(false);
        closed.Clear();
        path.Clear();
    }

    public T[] GetShortestPath(T startNode, T endNode, IList<T> closedNodes = null)
    {
        ResetCaches();

        // Extra closed nodes are never relaxed, so routes avoid them. They last only for this call
        // because ResetCaches empties the set.
        if (closedNodes != null)
            closed.UnionWith(closedNodes);

        T current = startNode;

        closed.Add(current);
        distancesCache[current] = 0;
        queue.Enqueue(current, 0);

        bool routeFound = false;

        while (queue.Count > 0)
        {
            current = queue.Dequeue();
            closed.Add(current);

            if (current == endNode)
            {
                routeFound = true;
                break;
            }

            IList<T> neighbours = neighbourFunction(current);
            for (int i = 0; i < neighbours.Count; i++)
            {
                T neighbour = neighbours[i];
                if (!closed.Contains(neighbour))
                {
                    // Priority is the accumulated route cost from the start node through the
                    // current node, using getDistance for each edge.
                    int distance = distancesCache[current] + distanceFunction(current, neighbour);
                    // Example: if A→B costs 3, A→C costs 1 and C→B costs 1, B is first queued at
                    // 3, then queued again at 2 with C as its predecessor.
                    if (distance < distancesCache[neighbour])
                    {
                        queue.Enqueue(neighbour, distance);
                        distancesCache[neighbour] = distance;
                        previousCache[neighbour] = current;
                    }
                }
            }
        }

        if (!routeFound)
            return new T[0];

        current = endNode;
        // The start node has no predecessor, so it is left out of the result: the A, C, B route
        // above returns [C, B]. When the start node equals the end node, the result is empty.
        while (previousCache[current] != @null)
        {
            path.Add(current);
            current = previousCache[current];
        }
        path.SlimReverse();

        return path.ToArray();
    }
}
