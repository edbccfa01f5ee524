/*
 * Builds navigation graphs for each NodeGameEntity subtype and keeps them in static maps keyed by
 * System.Type. GenerateNodeGraphNew<T> first builds a partition-level graph with
 * GenerateLimitedNodeSet. It then turns that into a point graph: room centres, node pairs at
 * corridor ends, straight edges split through corridor points, and dead ends pruned. The result is
 * stored as Node<Point> objects in nodesCollection and nodesByPartition. GetPathBetweenNodes<T>
 * needs that graph first, because GetNodesNew throws without it, and it caches one DijkstraSolver
 * per type. Generating the same type twice without ClearAllNodeData throws, since Dictionary.Add
 * rejects a duplicate key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public abstract class NodeGameEntity : GameEntity
{
    /// <summary>
    /// One anchor GameObject per node type, created lazily by GetNodeAnchor and used to show or
    /// hide that type's graph.
    /// </summary>
    private static readonly Dictionary<System.Type, GameObject> nodeGraphAnchors = new Dictionary<System.Type, GameObject>(ReflectionUtilities.TypeComparer.Comparer);
    /* ----------------- NODE TRAVERSAL STUFF -----------------------*/
    private static readonly Dictionary<System.Type, Dictionary<Point, Node<Point>>> nodesCollection = new Dictionary<System.Type, Dictionary<Point, Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// Per type, the node standing for each non-corridor partition, filled while converting the
    /// point graph.
    /// </summary>
    private static readonly Dictionary<System.Type, Dictionary<PartitionGameEntity, Node<Point>>> nodesByPartition = new Dictionary<System.Type, Dictionary<PartitionGameEntity, Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);
	/// <summary>
	/// Built on the first path query for a type and reused until ClearAllNodeData, so it keeps the
	/// node array it was built from.
	/// </summary>
	private static readonly Dictionary<System.Type, DijkstraSolver<Node<Point>>> cachedSolvers = new Dictionary<System.Type, DijkstraSolver<Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);

    private NodeGameEntity.Node<Point> linkedNode;

	/// <summary>
	/// Creates the anchor on first use under the current location's NodeAnchor, named after the
	/// type minus "GameEntity" (DoorNodeGameEntity gives "DoorNode"). It starts inactive, so the
	/// graph stays hidden until SetNodeGraphVisibility turns it on.
	/// </summary>
	public static GameObject GetNodeAnchor<T>() {
		System.Type type = typeof(T);
		GameObject nodeGraphAnchor = null;
		if (!nodeGraphAnchors.TryGetValue(type, out nodeGraphAnchor)) {
            nodeGraphAnchor = new GameObject();
            nodeGraphAnchor.name = type.Name.Replace("GameEntity", "");
			// Needs LocationGameEntity.CurrentLocation to be set; the cached anchor stays tied to
			// that location until ClearAllNodeData.
			nodeGraphAnchor.transform.parent = LocationGameEntity.CurrentLocation.NodeAnchor.transform;
			nodeGraphAnchor.transform.localPosition = Vector3.zero;
			nodeGraphAnchors.Add(type, nodeGraphAnchor);
			nodeGraphAnchor.SetActive(false);
		}
		return nodeGraphAnchor;
	}

    /// <summary>
    /// Reports None while no node has been linked.
    /// </summary>
    public NodeGameEntity.Node<Point>.NodeTypes NodeType
    {
        get
        {
            if (LinkedNode == null)
            {
                return NodeGameEntity.Node<Point>.NodeTypes.None;
            }
            return LinkedNode.NodeType;
        }
    }

    /// <summary>
    /// Returns false if the anchor was never created, was destroyed, or sits under an inactive
    /// parent, since activeInHierarchy also checks the parents.
    /// </summary>
    public static bool GetNodeGraphVisibility<T>() where T : NodeGameEntity {
        GameObject nodeGraphAnchor = null;
        if (!nodeGraphAnchors.TryGetValue(typeof(T), out nodeGraphAnchor)) {
            return false;
        }
		// Unity's overloaded == treats a destroyed GameObject as null, so an anchor that is still
		// in the map but destroyed ends up here.
		if (nodeGraphAnchor == null) {
			return false;
		}
        return nodeGraphAnchor.activeInHierarchy;
    }

    public static void SetNodeGraphVisibility<T>(bool visible) where T : NodeGameEntity {
        SetNodeGraphVisibility(typeof(T), visible);
    }

    /// <summary>
    /// Does nothing for a type whose anchor has not been created yet; it never creates one.
    /// </summary>
    public static void SetNodeGraphVisibility(System.Type nodeType, bool visible)
    {
        if(nodeGraphAnchors.ContainsKey(nodeType))
        {
            nodeGraphAnchors[nodeType].SetActive(visible);
        }
    }

    /// <summary>
    /// The solvers must be cleared along with the nodes, because each was built from the previous
    /// node array.
    /// </summary>
    public static void ClearAllNodeData() {
        nodesCollection.Clear();
        nodesByPartition.Clear();
        nodeGraphAnchors.Clear();
        cachedSolvers.Clear();
    }

	public static NodeGameEntity.Node<Point>[] GetNodesNew<T>() where T : NodeGameEntity {
		return GetNodesNew(typeof(T));
	}
	
	/// <summary>
	/// Throws when GenerateNodeGraphNew has not run for this type; each call returns a new array.
	/// </summary>
	public static NodeGameEntity.Node<Point>[] GetNodesNew(System.Type nodeType) {
		Dictionary<Point, NodeGameEntity.Node<Point>> nodes;
		if (!nodesCollection.TryGetValue(nodeType, out nodes)) {
			throw new System.Exception("Nodes of type"+nodeType.Name+" not found!");
		}
		return nodes.Values.ToArray();
	}
	
	/// <summary>
	/// Returns null when the type has no graph or the partition got no node during conversion.
	/// </summary>
	public static NodeGameEntity.Node<Point> GetNodeByPartition<T>(PartitionGameEntity partition) where T : NodeGameEntity {
		System.Type type = typeof(T);
		Dictionary<PartitionGameEntity, NodeGameEntity.Node<Point>> nodesByPartitionByEntityType;
		if (!nodesByPartition.TryGetValue(type, out nodesByPartitionByEntityType)) {
			return null;
		}
		NodeGameEntity.Node<Point> node;
		if (!nodesByPartitionByEntityType.TryGetValue(partition, out node)) {
			return null;
		}
		return node;
	}

    public NodeGameEntity.Node<Point> LinkedNode
    {
        get
        {
            return this.linkedNode;
        }
    }

    public void SetLinkedNode(NodeGameEntity.Node<Point> node)
    {
        this.linkedNode = node;
    }
	
	/// <summary>
	/// Edge cost is the world distance times 100, truncated to int, so 1.234 units gives 123. The
	/// solver is cached from the node array present at the first call for T, so later regeneration
	/// needs ClearAllNodeData first.
	/// </summary>
	public static NodeGameEntity.Node<Point>[] GetPathBetweenNodes<T>(NodeGameEntity.Node<Point> startNode, NodeGameEntity.Node<Point> endNode, NodeGameEntity.Node<Point>[] exludedNodes = null) where T : NodeGameEntity {
		System.Type type = typeof(T);
		DijkstraSolver<NodeGameEntity.Node<Point>> solver;
		if (!cachedSolvers.TryGetValue(type, out solver)) {
			solver = new DijkstraSolver<NodeGameEntity.Node<Point>>(
				GetNodesNew<T>(),
				x=>x.ChildNodes,
				(x,y) => (int)(Vector3.Distance(x.Position, y.Position)*100)
			);
			cachedSolvers.Add(type, solver);
		}
		return solver.GetShortestPath(startNode, endNode, exludedNodes);
	}

	/// <summary>
	/// graphData keys are the partitions later typed Major; the reduced set supplies corridor
	/// partitions and the partitions each one connects to.
	/// </summary>
	public static void GenerateNodeGraphNew<T>(LocationGameEntity location, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graphData, bool dropEndCorridors = false, bool drawDebugLines = false) where T : NodeGameEntity {
		var reducedSet = GenerateLimitedNodeSet(location, graphData, dropEndCorridors, drawDebugLines);
		
		// A partition counts as a corridor here when its model width or height is 1.
		System.Func<PartitionGameModel, bool> isCorridor = x=>(x.w == 1 || x.h == 1);

		// The node set I'll be using
		// Keys are positions
		var nodes = new Dictionary<Point, HashSet<Point>>();
		
		// So we know which partitions are major
		var majorPartitions = new HashSet<PartitionGameEntity>(graphData.Select(x=>location.PartitionsByModel[x.Key]));
		
		// Splits a corridor's centre into two points one step apart along its axis. The axis is
		// vertical when the first connection shares the centre's x. For centre (5,3) with a
		// connection at x 5, this yields (5,4) and (5,2). It needs at least one connection, since
		// First throws on an empty sequence.
		System.Func<PartitionGameModel, Point[]> GetNodeToPoint = x=> {
			Point[] pair = new Point[]{x.centrePoint.ToPoint(), x.centrePoint.ToPoint()};
			
			// This is super ugly!!!
			if (x.connections.First().centrePoint.x==x.centrePoint.x) {
				if (pair[0].Y < pair[1].Y) {
					pair[0].Y--; pair[1].Y++;
				} else {
					pair[0].Y++; pair[1].Y--;
				}
			} else {
				if (pair[0].X < pair[1].X) {
					pair[0].X--; pair[1].X++;
				} else {
					pair[0].X++; pair[1].X--;
				}
			}
			return pair;
		};

		// Snaps the pair point nearer to the connection's centre onto that centre along the
		// corridor axis. With pair (5,4),(5,2) and a centre at (5,8.5), the distances are 4.5 and
		// 6.5, so a becomes (5,8). The move is kept only if (5,8) lies in the connection's own
		// partition; otherwise the pair comes back unchanged.
		System.Func<Point[], PartitionGameModel, Point[]> MoveNodeToEnterCorridor = (points, connection) => {
			// Try to move the relevant node just inside of the corridor
			Point a = points[0], b = points[1];
			float distToA = Vector2.Distance(a.ToVector(), connection.centrePoint);
			float distToB = Vector3.Distance(b.ToVector(), connection.centrePoint);
			Point corridorEnd = a;
			// On equal distances a is moved.
			if (distToA > distToB) {
				corridorEnd = b;
			}
			// And you thought this would be easy!
			// Move the points onto the corridor axis
			if (a.X == b.X) {
				corridorEnd.Y = (int)connection.centrePoint.y;
			} else if (a.Y == b.Y) {
				corridorEnd.X = (int)connection.centrePoint.x;
			}
			// Move the point inside this connection's partition
			PartitionGameEntity correctPartition = location.GetPartitionByModelPosition(corridorEnd);
			if (correctPartition.GetGameModel<PartitionGameModel>() != connection) {
				return points;
			}
			// Assign to the point that was closer to this centre point, since it will differ
			if (distToA > distToB) {
				b = corridorEnd;
			} else {
				a = corridorEnd;
			}
			return new Point[]{a,b};
		};

		// Despite the name, this returns true only when c lies strictly between a and b on one
		// horizontal or vertical line. For a(2,5), b(8,5), c(4,5) the unit vectors are (-1,0) and
		// (1,0), so the result is true. If c equals a or b, normalizing the zero vector gives
		// (0,0), so the result is false.
		System.Func<Point, Point, Point, bool> ArePerpendicular = (a, b, c) => {
			Vector2 ab = (a.ToVector()-c.ToVector()).normalized;
			Vector2 cb = (b.ToVector()-c.ToVector()).normalized;
			if ((ab.x==1&&cb.x==-1&&ab.y==0&&cb.y==0) ||
				(ab.x==-1&&cb.x==1&&ab.y==0&&cb.y==0) ||
				(ab.y==1&&cb.y==-1&&ab.x==0&&cb.x==0) ||
				(ab.y==-1&&cb.y==1&&ab.x==0&&cb.x==0)) {
				return true;
			}
			return false;
		};
		// ---------------------
		
		// Start by generating nodes for each partition, linked on the graph edges
		var partitionsToNodes = new Dictionary<Point, PartitionGameEntity>();
		// Every partition gets a centre entry, but only non-corridor partitions are recorded as
		// major points in partitionsToNodes.
		foreach (PartitionGameEntity partition in location.Partitions.Values) {
		    
			PartitionGameModel centerModel = partition.GetGameModel<PartitionGameModel>();
			
			Point centerPoint = centerModel.centrePoint.ToPoint();
			// Add throws if two partitions share the same centre point.
			nodes.Add(centerPoint, new HashSet<Point>());
			
			// Skip corridors since they are only used for connections
			if (isCorridor(centerModel)) {
				continue;
			}
			partitionsToNodes.Add(centerPoint, location.PartitionsByModel[centerModel]);
		}
		
		// Move any on-graph nodes to their correct connection pads
		foreach (NodeGameEntity.Node<PartitionGameEntity> node in reducedSet.Values) {
            // The immediate model partitions will be corridors (or nothing)
			PartitionGameModel model = node.Key.GetGameModel<PartitionGameModel>();
			// Only corridor partitions from the reduced set become node pairs; rooms keep their
			// centre entries.
			if (!isCorridor(model)) {
				continue;
			}
			Point[] nodePair = GetNodeToPoint(model);
			// Point model to connection node
			foreach (NodeGameEntity.Node<PartitionGameEntity> connection in node.ChildNodes) {
				PartitionGameModel connectorModel = connection.Key.GetGameModel<PartitionGameModel>();
				// Each connection may move one end of the pair, and a later connection can move
				// the same end again.
				nodePair = MoveNodeToEnterCorridor(nodePair, connectorModel);
			}
			
			// Assign to the graph
			for (int i = 0; i < nodePair.Length; i++) {
				Point point = nodePair[i];
				HashSet<Point> children;
				if (!nodes.TryGetValue(point, out children)) {
					children = new HashSet<Point>();
					nodes.Add(point, children);
				}
				// Links the two pair points to each other, for i 0 to nodePair[1] and for i 1 to
				// nodePair[0]. A point that equals an existing entry merges into it.
				children.Add(i==1?nodePair[0]:nodePair[1]);
			}
		}
		
		// Now, link/drop extra nodes
		// We're not guaranteed that connections only exist on one side of a corridor, so we'll use what we have already
		// to seal up other bits of the corridor
		HashSet<Point> majorNodes = new HashSet<Point>(
			partitionsToNodes.Keys
		);
		// Iterates a snapshot because PruneNode removes keys during the loop, which is why already
		// removed entries are skipped next.
		foreach (KeyValuePair<Point, HashSet<Point>> node in nodes.ToArray()) {
			if (!nodes.ContainsKey(node.Key)) {
				continue;
			}
			
			Vector3 worldPoint = location.ModelToWorldPosition(node.Key);
			PartitionGameEntity part = location.GetPartitionByModelPosition(node.Key);
			
			// Room centres are left as they are; only corridor-end and corridor-centre points are
			// processed.
			if (partitionsToNodes.ContainsKey(node.Key)) {
				continue;
			}
			// We're starting with non-major (corridor) partitions
			if (node.Value.Count <= 2) {
				// A sequential corridor... start here
				if (!part.IsCorridor && node.Value.Count == 1) {
					// Add the center node
                    PartitionGameModel centerModel = part.GetGameModel<PartitionGameModel>();
					// A corridor end inside a room, linked only to its partner, is tied to that
					// room's centre in both directions.
					Point centralPoint = centerModel.centrePoint.ToPoint();
					if (nodes.ContainsKey(centralPoint)) {
						node.Value.Add(centralPoint);
						nodes[centralPoint].Add(node.Key);
					}
				}
				else if(part.IsCorridor && node.Value.Count<=2) {
					// Look through all of the other points in the node
					foreach(KeyValuePair<Point, HashSet<Point>> node2 in nodes.ToArray()) {
						Point otherPoint = node2.Key;
						if (otherPoint == node.Key) {
							continue;
						}
						foreach (Point neighbor in node2.Value) {
							// Check for perpendicular points (this is not the most efficient algorithm here...)
							if (ArePerpendicular(otherPoint, neighbor, node.Key)) {
								if (drawDebugLines) {
									Debug.DrawLine(location.ModelToWorldPosition(otherPoint)+Vector3.up*0.1f, location.ModelToWorldPosition(neighbor)+Vector3.up*0.1f, new Color(0.5f,0.75f,0.5f), 100);
								}
								nodes[otherPoint].Remove(neighbor);
								nodes[neighbor].Remove(otherPoint);
								nodes[otherPoint].Add(node.Key);
								nodes[neighbor].Add(node.Key);
								node.Value.Add(otherPoint);
								node.Value.Add(neighbor);
								break;
							}
						}
					}
					// Now if we're still unpermeable on one side...
					if (node.Value.Count == 1) {
						// A corridor point still linked to just one neighbour is a dead end and is
						// pruned along with any chain it leaves behind.
						PruneNode(nodes, node.Key, majorNodes);
					}
					if (drawDebugLines) {
					    Debug.DrawLine(worldPoint, worldPoint+Vector3.up*2, Color.yellow, 100);
					}
				}
			}
		}
		// Remove nodes that we pruned
		IEnumerableExtensions.ForEach<KeyValuePair<Point, HashSet<Point>>>(nodes.ToArray(), x=> {
			// Drops points that ended up with no links, such as corridor centres that were never
			// joined to anything.
			if (x.Value.Count == 0) {
				nodes.Remove(x.Key);
			}
		});
		
		// Now convert nodes and full graph
		var finalNodeSet = new Dictionary<Point, NodeGameEntity.Node<Point>>();
		var entityToNode = new Dictionary<PartitionGameEntity, NodeGameEntity.Node<Point>>();
		foreach (KeyValuePair<Point, HashSet<Point>> nodePair in nodes) {
			// Try to get the node or make a new one
			NodeGameEntity.Node<Point> parentNode;
			PartitionGameEntity parentPart;
			// parentPart is non-null only for room centres recorded earlier.
			partitionsToNodes.TryGetValue(nodePair.Key, out parentPart);
			if (!finalNodeSet.TryGetValue(nodePair.Key, out parentNode)) {
				// A new node starts as Minor and is upgraded to Major if it stands for a
				// partition.
				parentNode = new NodeGameEntity.Node<Point>(location.ModelToWorldPosition(nodePair.Key), nodePair.Key);
				parentNode.NodeType = NodeGameEntity.Node<Point>.NodeTypes.Minor;
				finalNodeSet.Add(nodePair.Key, parentNode);
				if (parentPart != null) {
					parentNode.NodeType = NodeGameEntity.Node<Point>.NodeTypes.Major;
					if (!entityToNode.ContainsKey(parentPart)) {
						entityToNode.Add(parentPart, parentNode);
					}
				}
			}
			// The final type is Major only for a non-corridor partition that is a graphData key.
			// Other room centres become Minor, and every other point becomes Connection.
			if (parentPart != null && !parentPart.IsCorridor && majorPartitions.Contains(parentPart)) {
				parentNode.NodeType = NodeGameEntity.Node<Point>.NodeTypes.Major;
			} else if (parentPart != null) {
				parentNode.NodeType = NodeGameEntity.Node<Point>.NodeTypes.Minor;
			} else {
				parentNode.NodeType = NodeGameEntity.Node<Point>.NodeTypes.Connection;
			}
			
			// Then create children
			foreach (Point child in nodePair.Value) {
				NodeGameEntity.Node<Point> childNode;
				if (!finalNodeSet.TryGetValue(child, out childNode)) {
					PartitionGameEntity part;
					// A node created here as a child keeps its default type until its own entry is
					// processed as a parent.
					partitionsToNodes.TryGetValue(child, out part);
					childNode = new NodeGameEntity.Node<Point>(location.ModelToWorldPosition(child), child);
					finalNodeSet.Add(child, childNode);
					if (part != null && !entityToNode.ContainsKey(part)) {
						entityToNode.Add(part, childNode);
					}
				}
				// Links are added in one direction only; two-way links come from the symmetric
				// neighbour sets built above.
				parentNode.AddChild(childNode);
			}
		}
		
		System.Type type = typeof(T);
		// Both Adds throw if this type was already generated and not cleared.
		nodesCollection.Add(type, finalNodeSet);
		nodesByPartition.Add(type, entityToNode);
		
		// Debug markers are set by height and colour: magenta down for None, red for Connection,
		// green for Minor, blue for Major.
		if (drawDebugLines) {
			foreach (KeyValuePair<Point, NodeGameEntity.Node<Point>> i in finalNodeSet) {
				Vector3 cPoint = i.Value.Position;
				if (i.Value.NodeType == NodeGameEntity.Node<Point>.NodeTypes.None) {
					Debug.DrawLine(cPoint, cPoint+Vector3.down*0.5f, Color.magenta, 100);
				} else if (i.Value.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Connection) {
					Debug.DrawLine(cPoint, cPoint+Vector3.up*0.5f, Color.red, 100);
				} else if (i.Value.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Minor) {
					Debug.DrawLine(cPoint, cPoint+Vector3.up*1, Color.green, 100);
				} else {
					Debug.DrawLine(cPoint, cPoint+Vector3.up*1.5f, Color.blue, 100);
				}
				foreach (NodeGameEntity.Node<Point> child in i.Value.ChildNodes) {
					if (i.Value.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Connection) {
						Debug.DrawLine(cPoint+Vector3.down*0.2f, child.Position+Vector3.down*0.2f, new Color(0.25f,0.25f,0.65f), 100);
					} else {
						Debug.DrawLine(cPoint, child.Position, new Color(0.5f, 1, 0), 100);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes a point, removes it from each neighbour's set, and recurses into any neighbour left
	/// with at most one link that is not a major point. For a chain A-B-C with C pruned, B is left
	/// with only A, so B is pruned too, then A loses B.
	/// </summary>
	private static void PruneNode(Dictionary<Point, HashSet<Point>> nodes, Point node, HashSet<Point> majorNodes) {
		HashSet<Point> children = nodes[node];
		nodes.Remove(node);
		Vector3 worldPos = LocationGameEntity.CurrentLocation.ModelToWorldPosition(node);
		Vector3 offsetWorldPos = worldPos + Vector3.up*1.25f;
		Debug.DrawLine(worldPos, offsetWorldPos, Color.magenta, 100);
		foreach (Point child in children) {
			HashSet<Point> grandChildren = nodes[child];
			grandChildren.Remove(node);
			if(grandChildren.Count <=1 && !majorNodes.Contains(child)) {
				PruneNode(nodes, child, majorNodes);
			}
		}
	}

	/// <summary>
	/// Builds a partition-level graph for each graphData edge. It expands the edge into the
	/// partitions between its ends, with element 0 taken as the start, and links consecutive
	/// partitions both ways. Paths with fewer than two entries are skipped. A partition's type can
	/// change on later visits: a graph key reached inside another path becomes Minor, then Major
	/// again when its own entry comes up.
	/// </summary>
	private static Dictionary<PartitionGameEntity, NodeGameEntity.Node<PartitionGameEntity>> GenerateLimitedNodeSet(LocationGameEntity location, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graphData, bool dropEndCorridors = false, bool drawDebugLines = false) {
		var nodeSet = new Dictionary<PartitionGameEntity, NodeGameEntity.Node<PartitionGameEntity>>();
		foreach (KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> i in graphData) {
			PartitionGameEntity partition = location.PartitionsByModel[i.Key];
			
			NodeGameEntity.Node<PartitionGameEntity> cNode;
			if (!nodeSet.TryGetValue(partition, out cNode)) {
				cNode = new NodeGameEntity.Node<PartitionGameEntity>(partition.transform.position, partition);
				nodeSet.Add(cNode.Key, cNode);
			}
			if (partition.IsCorridor) {
				cNode.NodeType = NodeGameEntity.Node<PartitionGameEntity>.NodeTypes.Connection;
			} else {
				cNode.NodeType = NodeGameEntity.Node<PartitionGameEntity>.NodeTypes.Major;
			}
			
			foreach (PartitionGameModel connection in i.Value) {
				PartitionGameEntity connectionPartition = location.PartitionsByModel[connection];
				List<PartitionGameEntity> pathBetweenNodes = location.GetPartitionsBetweenPartitions(partition, connectionPartition, dropEndCorridors);
				if (pathBetweenNodes.Count<2) {
					continue;
				}
				NodeGameEntity.Node<PartitionGameEntity> parent = cNode;
				for (int j = 1; j < pathBetweenNodes.Count; j++) {
					var cPart = pathBetweenNodes[j];
					NodeGameEntity.Node<PartitionGameEntity> node;
					Vector3 cPoint = cPart.transform.position;
					if (!nodeSet.TryGetValue(cPart, out node)) {
						node = new NodeGameEntity.Node<PartitionGameEntity>(cPoint, cPart);
						nodeSet.Add(cPart, node);
					}
					if (cPart.IsCorridor) {
						node.NodeType = NodeGameEntity.Node<PartitionGameEntity>.NodeTypes.Connection;
					} else {
						node.NodeType = NodeGameEntity.Node<PartitionGameEntity>.NodeTypes.Minor;
					}
					NodeGameEntity.Node<PartitionGameEntity>.ConnectNodes(parent, node);
					parent = node;
				}
			}
		}
		return nodeSet;
	}

    /// <summary>
    /// A graph vertex keyed by T; children are stored by their Key, so a node holds at most one
    /// child per key.
    /// </summary>
    public class Node<T>
    {

        public enum NodeTypes
        {
            None,
            Connection,
            /*	This one can be reached through connection nodes, but is not a room */
            Minor,
            Major /* This is a named room (that isn't a corridor) */

        }

        private readonly T key;
        private Vector3 position;
        private NodeGameEntity nodeEntity;
        private NodeGameEntity.Node<T>.NodeTypes nodeType;
        private Dictionary<T, NodeGameEntity.Node<T>> childNodes;
        /// <summary>
        /// Cached result of ChildNodes, shared by all callers and reset by AddChild and
        /// RemoveChild.
        /// </summary>
        private NodeGameEntity.Node<T>[] childNodesCopy;

        public T Key
        {
            get
            {
                return key;
            }
        }

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Can be set only while unassigned; once set, any further assignment throws, including
        /// null.
        /// </summary>
        public NodeGameEntity Entity
        {
            get
            {
                return nodeEntity;
            }
            set
            {
                if (nodeEntity != null)
                {
                    throw new System.Exception("Cannot assign entity to node, already assigned!");
                }
                nodeEntity = value;
            }
        }

        public NodeGameEntity.Node<T>.NodeTypes NodeType
        {
            get
            {
                return nodeType;
            }
            set
            {
                nodeType = value;
            }
        }
		
		public NodeGameEntity.Node<T>[] ChildNodes
		{
			get
			{
				if (childNodes == null)
				{
					return new Node<T>[0];
				}
				if (childNodesCopy == null)
				{
					childNodesCopy = childNodes.Values.ToArray();
				}
				return childNodesCopy;
			}
		}
		
        public bool Contains(T key)
        {
            if (childNodes == null)
            {
                return false;
            }
            return childNodes.ContainsKey(key);
        }
		
		public NodeGameEntity.Node<T> GetChildNode(T key)
		{
			Node<T> node;
			if (TryGetValue(key, out node))
			{
				return node;
			}
			return null;
		}

        public bool TryGetValue(T key, out NodeGameEntity.Node<T> value)
        {
            if (childNodes == null)
            {
                value = null;
                return false;
            }
            return childNodes.TryGetValue(key, out value);
        }

        public Node(Vector3 nodePosition, T nodeKey)
        {
            this.position = nodePosition;
            this.key = nodeKey;
            this.childNodes = new Dictionary<T, NodeGameEntity.Node<T>>(8);
        }

        public Node(Vector3 nodePosition, T nodeKey, IEnumerable<NodeGameEntity.Node<T>> children)
        {
            this.position = nodePosition;
            this.key = nodeKey;
            // ToDictionary throws if two children share a key.
            this.childNodes = children.ToDictionary(x=>x.Key, x=>x);
        }

        public void AddChild(NodeGameEntity.Node<T> child)
        {
            // A child whose key is already present is ignored, and the existing child is kept.
            if (!this.childNodes.ContainsKey(child.Key))
            {
                this.childNodes.Add(child.Key, child);
            }
            this.childNodesCopy = null;
        }

        public void RemoveChild(NodeGameEntity.Node<T> child)
        {
            this.childNodes.Remove(child.key);
            this.childNodesCopy = null;
        }

        /// <summary>
        /// Makes the link two-way by adding each node as the other's child.
        /// </summary>
        public static void ConnectNodes(NodeGameEntity.Node<T> n1, NodeGameEntity.Node<T> n2)
        {
            n1.AddChild(n2);
            n2.AddChild(n1);
        }
    }
}
