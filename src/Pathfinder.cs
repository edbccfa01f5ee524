using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid search over a bool collision grid where true means walkable, with an optional dynamic
/// blocking layer and a cache of the last 32 static routes.
/// </summary>
public class PathFinder
{
	#region Collision Grid Property
	
	private int maximumLineDistance = 64;
	private int cachedXBound = -1;
	private int cachedYBound = -1;

	public bool[,] CollisionGrid
	{
		get { return collisionGrid; }
		set
		{
			collisionGrid = value;

			// Calculate maximum line of sight distance
			maximumLineDistance = Math.Max(collisionGrid.GetUpperBound(0), collisionGrid.GetUpperBound(1));

			cachedXBound = collisionGrid.GetUpperBound(0);
			cachedYBound = collisionGrid.GetUpperBound(1);
			recentPaths.Clear();
			oldestPaths.Clear();
		    // Dynamic layer starts all walkable; it is only consulted while usingDynamicPoints is
		    // set.
		    dynamicCollisionGrid = new bool[cachedXBound + 1, cachedYBound + 1];
            for (int x = 0; x <= cachedXBound; x++)
		    {
		        for (int y = 0; y <= cachedYBound; y++)
		        {
		            dynamicCollisionGrid[x, y] = true;
		        }
		    }

			// Node graph and neighbour lists are rebuilt for every new grid, so assigning this
			// property costs one pass over all cells.
			PathNode.Initialise(cachedXBound + 1, cachedYBound + 1, this);
		}
	}
    #endregion

    public int GridDivider;
    private const int pathsToKeep = 32;
    /// <summary>
    /// Keyed by start and end point; holds at most pathsToKeep routes, evicting in insertion order
    /// through oldestPaths.
    /// </summary>
    private Dictionary<PointPair, List<Point>> recentPaths = new Dictionary<PointPair, List<Point>>(pathsToKeep);
    private Queue<PointPair> oldestPaths = new Queue<PointPair>(pathsToKeep);

    #region Path

    #region Variables
    private List<Point> nodeList;
    private PriorityQueue<PathNode> openNodes = new PriorityQueue<PathNode>(pathsToKeep);
    #endregion

    #region Constants
    /// <summary>
    /// 10 and 14 approximate 1 and the square root of 2 in integer steps.
    /// </summary>
    const int movementCost = 10;
    const int diagonalMovementCost = 14;
    #endregion

    private bool usingDynamicPoints;
    private HashSet<Point> dynamicPoints;
    private HashSet<Point> previousDynamicPoints;
    private bool dynamicCollisionCaching = false;

    private bool[,] collisionGrid;
    private bool[,] dynamicCollisionGrid;

    /// <summary>
    /// While enabled, every path and visibility query treats these points as blocked and the route
    /// cache is bypassed.
    /// </summary>
    public void EnableDynamicCollisionCaching(HashSet<Point> collidablePoints)
    {
        dynamicCollisionCaching = true;
        previousDynamicPoints = dynamicPoints;
        dynamicPoints = collidablePoints;
        UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
    }

    public void DisableDynamicCollisionCaching()
    {
        dynamicCollisionCaching = false;
    }

	/// <summary>
	/// Creates a list of points between a start and end point, optionally optimised to join multiple adjacent points in a line into single points.
	/// Note: result list is reused for new calls and modification of existing points is not advised.
	/// </summary>
	/// <param name="startPoint">Start of path</param>
	/// <param name="endPoint">End of path</param>
	/// <param name="optimisePath">Use path optimisation</param>
	public PooledList<Point> CreatePath(Point startPoint, Point endPoint, bool optimisePath = true, HashSet<Point> collidablePoints = null)
	{
	    PointPair visibleEndPair = new PointPair(startPoint, endPoint);

        // Cached routes ignore dynamic points, so the cache is neither read nor written while any
        // dynamic layer is in use.
        if(dynamicCollisionCaching)
        {
            usingDynamicPoints = true;
        }
        else
        {
            usingDynamicPoints = collidablePoints != null;

            if (!usingDynamicPoints)
            {
                List<Point> cachedPath;
                if (recentPaths.TryGetValue(visibleEndPair, out cachedPath))
                {
                    // A pooled copy is handed out so callers cannot alter the stored cached route.
                    return PooledList<Point>.GetFreeCollection(cachedPath);
                }
            }
            else
            {
                // Passing collidablePoints rebuilds the dynamic layer for this call and it stays
                // in effect until replaced.
                previousDynamicPoints = dynamicPoints;
                dynamicPoints = collidablePoints;
                UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
            }
        }

		// Create or clear cached node list
		if (nodeList == null)
		{
			nodeList = new List<Point>(maximumLineDistance);
		}
		else
		{
			nodeList.Clear();
		}
        openNodes.Clear(false);

		// Reset nodes
		PathNode.ResetNodes();

		#region Pathfinding Algorithm
		// Get current and end nodes
		var currentNode = PathNode.GetPathNode(startPoint);
		var endNode = PathNode.GetPathNode(endPoint);
        
		currentNode.g = 0;
		currentNode.h = CalculateHeuristicScore(currentNode, endNode);
		currentNode.f = currentNode.h;
		// Enqueue start node and mark as visited
		openNodes.Enqueue(currentNode, currentNode.f);
		currentNode.InOpen = true;

		// While there are unvisited nodes in open set
		while (openNodes.Count > 0)
		{
			// Set new current node
			currentNode = openNodes.Dequeue();
			// Mark current node as visited
			currentNode.InOpen = false;

			// Mark current node as processed
			currentNode.Closed = true;

			// If the current node is the end node
			if (currentNode.GridLocation == endNode.GridLocation)
			{
				// Reconstruct and optimise node list
				nodeList = ReconstructPath(currentNode, nodeList);
				// ReconstructPath gathers end to start; reversing yields start first.
				nodeList.SlimReverse();

				PooledList<Point> pointList;
			    if (optimisePath)
			    {
			        pointList = OptimisePath(nodeList);
			    }
			    else
			    {
			        pointList = PooledList<Point>.GetFreeCollection(nodeList);
			    }

                if(!usingDynamicPoints)
			    {
			        List<Point> pathList;
			        // Once full, the oldest entry's list is reused for the new route, avoiding a
			        // fresh allocation.
			        if (recentPaths.Count == pathsToKeep)
			        {
			            var pair = oldestPaths.Dequeue();
			            pathList = recentPaths[pair];
			            pathList.Clear();
			            pathList.AddRange(pointList);
			            recentPaths.Remove(pair);
			        }
			        else
                    {
                        pathList = new List<Point>(pointList);
                    }

			        oldestPaths.Enqueue(visibleEndPair);
			        recentPaths.Add(visibleEndPair, pathList);
			    }
				return pointList;
			}

			foreach (PathNode childNode in currentNode.Neighbours)
			{
				// If node is null or visited, skip.
				if (childNode == null || childNode.Closed) continue;

                // Neighbour lists only reflect the static grid, so dynamic blocks are filtered
                // here at search time.
                if (usingDynamicPoints && !dynamicCollisionGrid[childNode.GridLocation.X, childNode.GridLocation.Y])
                {
                    continue;
                }

				// If diagonal and an adjacent node is blocked, skip
                if (usingDynamicPoints && !CheckDiagonals(currentNode.GridLocation.X, currentNode.GridLocation.Y, childNode.GridLocation.X, childNode.GridLocation.Y)) continue;

				int tempGScore = currentNode.g + CalculateGScore(currentNode, childNode);
				
				if (!childNode.InOpen)
				{
					childNode.g = tempGScore;
					childNode.Parent = currentNode;
					childNode.h = CalculateHeuristicScore(childNode, endNode);
					childNode.f = childNode.h + childNode.g;
					// Add node to open set for future consideration
					openNodes.Enqueue(childNode, childNode.f);
					childNode.InOpen = true;
				}
				else if (tempGScore < childNode.g)
				{
					childNode.Parent = currentNode;
					childNode.g = currentNode.g + CalculateGScore(currentNode, childNode);
					childNode.f = childNode.h + childNode.g;
				}
			}
		}
		// End algorithm
		#endregion
		// If algorithm finishes without reaching destination, return an empty list
	    nodeList.Clear();
		// No route: an empty pooled list, with pathsToKeep used only as initial capacity.
		return PooledList<Point>.GetFreeCollection(pathsToKeep);
	}

	/// <summary>
	/// Updates collision grid with a set of points
	/// </summary>
	/// <param name="points">Points to update</param>
	/// <param name="previousPoints">Points that were used to build collision grid previously</param>
	private void UpdateDynamicCollisionGrid(HashSet<Point> points, HashSet<Point> previousPoints)
	{
        // Every cell is reset before marking, so points from the previous set are dropped;
        // previousPoints is not read.
        for (int x = 0; x <= cachedXBound; x++)
	    {
	        for (int y = 0; y <= cachedYBound; y++)
	        {
	            dynamicCollisionGrid[x, y] = true;
	        }
	    }

        foreach (var point in points)
        {
            dynamicCollisionGrid[point.X, point.Y] = false;
        }
	}

	private PathNode DoesNotHave(HashSet<PathNode> nodes, PathNode node)
	{
		return nodes.Contains(node) ? node : null;
	}

	// Estimate how close current node is from endpoint - the lower, the closer we are.
	private int CalculateHeuristicScore(PathNode StartNode, PathNode EndNode)
	{
		int x = Math.Abs(StartNode.GridLocation.X - EndNode.GridLocation.X);
		int y = Math.Abs(StartNode.GridLocation.Y - EndNode.GridLocation.Y);
		// Octile-style estimate: for dx=3, dy=1 it gives 10*4 - 6*1 = 34, which is three straight
		// steps plus one diagonal step, 20 + 14.
		return movementCost * (x + y) + (-6 * Mathf.Min(x, y));
	}

	// Checks whether a point is outside the grid, blocked by static collision or by dynamic points in use
	private bool IsCollision(int x, int y)
	{
		// Off-grid cells count as blocked so line and corner checks can probe past the edges.
		if (x < 0 || x > cachedXBound || y < 0 || y > cachedYBound)
		{
			return true;
		}

		if (!collisionGrid[x, y] || (usingDynamicPoints && !dynamicCollisionGrid[x, y]))
		{
			return true;
		}

		return false;
	}

	// Calculate t he movement cost from start to current node.
	private int CalculateGScore(PathNode ParentNode, PathNode ChildNode)
	{
		int deltaX = 0, deltaY = 0;
		deltaX = ParentNode.GridLocation.X - ChildNode.GridLocation.X;
		deltaY = ParentNode.GridLocation.Y - ChildNode.GridLocation.Y;

		if (IsDiagonal(deltaX, deltaY))
		{
			return diagonalMovementCost;
		}
		else
		{
			return movementCost;
		}
	}

	// Recursionally reconstruct joined nodes from end node to start node.
	public List<Point> ReconstructPath(PathNode currentNode, List<Point> nodeList)
	{
		if (currentNode != null)
		{
			nodeList.Add(currentNode.GridLocation);
			nodeList = ReconstructPath(currentNode.Parent, nodeList);
		}
		return nodeList;
	}

	// Checks whether there are blocking nodes around diagonal - to stop cutting corners
	private bool CheckDiagonals(int x1, int y1, int x2, int y2)
	{
		// A missing side off the grid stays false, so diagonals along an edge are always refused.
		bool cornerTopNotBlocked = false, cornerRightNotBlocked = false, cornerBottomNotBlocked = false, cornerLeftNotBlocked = false;

		if (y1 - 1 >= 0)
		{
			cornerTopNotBlocked = !IsCollision(x1, y1 - 1);
		}

		if (x1 + 1 <= cachedXBound)
		{
			cornerRightNotBlocked = !IsCollision(x1 + 1, y1);
		}

		if (y1 + 1 <= cachedYBound)
		{
			cornerBottomNotBlocked = !IsCollision(x1, y1 + 1);
		}

		if (x1 - 1 >= 0)
		{
			cornerLeftNotBlocked = !IsCollision(x1 - 1, y1);
		}

		// Diagonal moves need both orthogonal cells beside the corner open; straight moves always
		// pass.
		if (x2 == x1 + 1 && y2 == y1 - 1)    // Top right
		{
			if (!(cornerTopNotBlocked && cornerRightNotBlocked))    // Accept if both not blocked by collision
			{
				return false;
			}
		}
		if (x2 == x1 + 1 && y2 == y1 + 1)    // Bottom right
		{
			if (!(cornerBottomNotBlocked && cornerRightNotBlocked)) // Accept if both not blocked by collision
			{
				return false;
			}
		}
		if (x2 == x1 - 1 && y2 == y1 + 1)    // Bottom left
		{
			if (!(cornerBottomNotBlocked && cornerLeftNotBlocked))  // Accept if both not blocked by collision
			{
				return false;
			}
		}
		if (x2 == x1 - 1 && y2 == y1 - 1)    // Top left
		{
			if (!(cornerTopNotBlocked && cornerLeftNotBlocked))     // Accept if both not blocked by collision
			{
				return false;
			}
		}

		return true;
	}

	public bool IsDiagonal(Point p1, Point p2)
	{
		return IsDiagonal(p1.X - p2.X, p1.Y - p2.Y);
	}

	public bool IsDiagonal(int x, int y)
	{
		// True only for the four unit diagonal offsets; longer offsets are never diagonal.
		return (x == -1 & y == -1) | (x == 1 & y == -1) | (x == 1 & y == 1) | (x == -1 & y == 1) ? true : false;
	}


	// Remove any nodes that form straight lines.
	private PooledList<Point> OptimisePath(List<Point> nodes)
	{
		int nodeCount = nodes.Count;

		// Skip optimisation if
		if (nodeCount == 0)
		{
			return PooledList<Point>.GetFreeCollection(pathsToKeep);
		}

	    PooledList<Point> joinedNodes = PooledList<Point>.GetFreeCollection(nodeCount);

		Point nodeGrip = nodes[0]; // GRip first node.
		Point previousGrip = nodeGrip;

		for (int i = 0; i < nodeCount; i++)
		{

			// Safety limit: the result should never exceed the input size.
			if (joinedNodes.Count > nodes.Count)
			{
				Debug.LogError("Path optimisation failed, optimised path node count exceeded starting node count.");
				break;
			}

			nodeGrip = nodes[i]; // Center of your hand off your current node.

			// If there aren't any more nodes left in the list, return.
			if (i + 1 >= nodeCount)
			{
                joinedNodes.Add(nodeGrip);
                return joinedNodes;
			}

			for (int j = i + 1; j < nodeCount; j++)
			{
				// 1. First we get the next node along the path and grip hold of it.
				Point secondNodeGrip = nodes[j];

				// 2. We then work our way along this path until we find a position in space that is unreachable from our gripped node.
				bool isWalkable, throughDiagonal;
				PointsBetween(nodeGrip, secondNodeGrip, out isWalkable, out throughDiagonal);

				// 3. We add the node gripped in the previous iteration to our optimized nodes as this is the point between the two paths
				//    that we need to travel along to get from the first path to the second.
				if (!isWalkable | throughDiagonal)
				{
					joinedNodes.Add(previousGrip);

					// 4. Finally, we restart our iterations. We'll grip from our new starting point this time. To do this
					//    we're going to skip to this point in the path. (Give everyone in your hand the two thumbs up or
					//    something and we'll get back to this part of the path at the next iteration.)
					i = j - 2;
					j = nodeCount;
				}
				else if (j == nodeCount - 1)
				{
                    joinedNodes.Add(secondNodeGrip);

					return joinedNodes;
				}

				previousGrip = secondNodeGrip;
			}
		}
		return joinedNodes;
	}

    /// <summary>
    /// Returns all eight surrounding points, including ones off the grid; no collision check.
    /// </summary>
    public IEnumerable<Point> GetPointsAroundPoint(Point modelPoint, bool skipDiagonals = false)
    {
        var neighbours = new HashSet<Point>();
        int xLocation = modelPoint.X;
        int yLocation = modelPoint.Y;
        int xBoundsMin = xLocation - 1;
        int yBoundsMin = yLocation - 1;
        int xBoundsMax = xLocation + 1;
        int yBoundsMax = yLocation + 1;
        for (int x = xBoundsMin; x <= xBoundsMax; x++)
        {
            for (int y = yBoundsMin; y <= yBoundsMax; y++)
            {
                if(x == xLocation && y == yLocation) continue;
                var nextPoint = new Point(x, y);
                if(skipDiagonals && IsDiagonal(modelPoint, nextPoint)) continue;
                neighbours.Add(nextPoint);
            }
        }

        return neighbours;
    }

    public IEnumerable<Point> GetAccessiblePointsAroundPoint(Point modelPoint, HashSet<Point> blockedPoints = null, bool skipDiagonals = false)
    {
        var neighbours = new HashSet<Point>();
        int xLocation = modelPoint.X;
        int yLocation = modelPoint.Y;
        int xBoundsMin = Mathf.Max(xLocation - 1, 0);
        int yBoundsMin = Mathf.Max(yLocation - 1, 0);
        int xBoundsMax = Mathf.Min(xLocation + 1, cachedXBound);
        int yBoundsMax = Mathf.Min(yLocation + 1, cachedYBound);
        for (int x = xBoundsMin; x <= xBoundsMax; x++)
        {
            for (int y = yBoundsMin; y <= yBoundsMax; y++)
            {
                // Filters both static walls and corner-cutting diagonals against the current
                // collision state.
                if (!collisionGrid[x, y] || !CheckDiagonals(xLocation, yLocation, x, y))
                {
                    continue;
                }

                if (x == xLocation && y == yLocation) continue;

                var nextPoint = new Point(x, y);
                if (blockedPoints != null && blockedPoints.Contains(nextPoint)) continue;

                if (skipDiagonals && IsDiagonal(modelPoint, nextPoint)) continue;

                neighbours.Add(nextPoint);

            }
        }

        return neighbours;
    }

    /// <summary>
    /// Tests only the static grid and the given set, never the dynamic layer.
    /// </summary>
    public bool IsBlocked(Point point, HashSet<Point> blockedPoints)
    {
        if (point.X < 0 || point.X > cachedXBound || point.Y < 0 || point.Y > cachedYBound)
        {
            return true;
        }

        if (!collisionGrid[point.X, point.Y])
        {
            return true;
        }

        if (blockedPoints != null && blockedPoints.Contains(point))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With occluded points this replaces the dynamic layer, which also affects following
    /// CreatePath calls while caching is on.
    /// </summary>
    public bool IsVisible(Point from, Point to, out bool throughDiagonal, HashSet<Point> occludedPoints = null)
    {
        // Disable cache and overwrite points
        if (dynamicCollisionCaching)
        {
            usingDynamicPoints = true;
        }
        else
        {
            usingDynamicPoints = occludedPoints != null;

            if (usingDynamicPoints)
            {
                previousDynamicPoints = dynamicPoints;
                dynamicPoints = occludedPoints;
                UpdateDynamicCollisionGrid(dynamicPoints, previousDynamicPoints);
            }
        }

        bool walkable;
        PointsBetween(from, to, out walkable, out throughDiagonal);
        return walkable;
    }

    private void PointsBetween(Point p1, Point p2, out bool isWalkable, out bool throughDiagonal)
    {
        // A single shared result object, so this method is not reentrant.
        visResults.IsWalkable = true;
        visResults.ThroughDiagonal = false;
        PointsBetween(null, p1, p2, visResults);

        isWalkable = visResults.IsWalkable;
        throughDiagonal = visResults.ThroughDiagonal;
    }

    private VisResults visResults = new VisResults();

    public class VisResults
    {
        public bool IsWalkable = true, ThroughDiagonal = false;
    }

    /// <summary>
    /// Bresenham-style line walk; when superCover is set, cells touched at diagonal steps are also
    /// listed or tested.
    /// </summary>
    public void PointsBetween(IList<Point> points, Point p1, Point p2, VisResults results = null, bool abortOnDiagonal = false, bool superCover = false, bool ignoreCollision = false)
    {
        bool getResults = results != null;
        bool getPoints = points != null;

        if (getPoints)
        {
            points.Clear();
        }

        int error = 0;
        int error2 = 0;

        if (getPoints)
        {
            points.Add(p1);
        }

        Point point = default(Point);

        int minimumX = p1.X;
        int maximumY = p1.Y;
        int deltaX = p2.X - p1.X;
        int deltaY = p2.Y - p1.Y;
        int directionY = 1;
        int directionX = 1;

        // Determine direction
        if (deltaY < 0)
        {
            directionY = -1;
            deltaY = -deltaY;
        }

        if (deltaX < 0)
        {
            directionX = -1;
            deltaX = -deltaX;
        }

        int deltaY2 = 2 * deltaY;
        int deltaX2 = 2 * deltaX;

        Point lastPoint = p1;

        if (deltaX2 >= deltaY2)
        {
            // The error term is scaled by 2 so the midpoint test needs only integers.
            error2 = error = deltaX;

            // If the gradient is more horizontal
            for (int i = 0; i < deltaX; i++)
            {
                // Move minimum X/horizontal point one more tile along *particularly* important
                minimumX += directionX;

                // Adjust error
                error += deltaY2;

                // If error has overflowed from previous x to next x by comparing errors
                if (error > deltaX2)
                {
                    // Move next Y direction tiles up/down (and make actual y direction) and calculate error
                    maximumY += directionY;
                    error -= deltaX2;

                    // Super cover option cares about missed points, this will check for intersected tiles
                    // that were left out between a diagonal
                    if (superCover)
                    {
                        Point left = new Point(minimumX, maximumY - directionY);
                        Point right = new Point(minimumX - directionX, maximumY);
                        bool blocked = false, blocked2 = false;

                        // Comparing the sum of this and the previous error with the doubled delta
                        // decides which side cell the line crossed; equality means it passed
                        // exactly through a corner, so both are included.
                        if (error + error2 < deltaX2)
                        {
                            blocked = !ignoreCollision && IsCollision(left.X, left.Y);
                            if (getPoints && !blocked) points.Add(left);
                        }
                        else if (error + error2 > deltaX2)
                        {
                            blocked2 = !ignoreCollision && IsCollision(right.X, right.Y);
                            if (getPoints && !blocked2) points.Add(right);
                        }
                        else
                        {
                            if (getPoints)
                            {
                                blocked = !ignoreCollision && IsCollision(left.X, left.Y);
                                if (!blocked) points.Add(left);
                                blocked2 = !ignoreCollision && IsCollision(right.X, right.Y);
                                if (!blocked2) points.Add(right);
                            }
                        }
                    }
                }

                //Assign and check point
                point = new Point(minimumX, maximumY);

                // Stops at the first blocked cell; the start cell itself is never tested.
                if (!ignoreCollision && getResults && IsCollision(point.X, point.Y))
                {
                    results.IsWalkable = false;
                    return;
                }

                // If diagonalling, stop straight away
                if (!ignoreCollision && getResults && !CheckDiagonals(lastPoint.X, lastPoint.Y, point.X, point.Y))
                {
                    results.ThroughDiagonal = true;
                    // Without abortOnDiagonal the walk continues and only flags the corner cut.
                    if (abortOnDiagonal) return;
                }

                if (getPoints) points.Add(point);

                // Stop playing if passed reached end point
                if (point == p2) break;

                error2 = error;
                lastPoint = point;
            }
        }
        else
        {
            // If gradient is more vertical
            error2 = error = deltaY;

            // Move one more Y tile along
            for (int i = 0; i < deltaY; i++)
            {
                maximumY += directionY;

                // Add to error
                error += deltaX2;

                // If error has overflowed from the Y point
                if (error > deltaY2)
                {
                    minimumX += directionX;
                    error -= deltaY2;

                    if (superCover)
                    {
                        Point left = new Point(minimumX - directionX, maximumY);
                        Point right = new Point(minimumX, maximumY - directionY);
                        bool blocked = false, blocked2 = false;

                        if (error + error2 < deltaY2)
                        {
                            blocked = !ignoreCollision && IsCollision(left.X, left.Y);
                            if (getPoints && !blocked) points.Add(left);
                        }
                        else if (error + error2 > deltaY2)
                        {
                            blocked2 = !ignoreCollision && IsCollision(right.X, right.Y);
                            if (getPoints && !blocked2) points.Add(right);
                        }
                        else
                        {
                            if (getPoints)
                            {
                                blocked = !ignoreCollision && IsCollision(left.X, left.Y);
                                if (!blocked) points.Add(left);
                                blocked2 = !ignoreCollision && IsCollision(right.X, right.Y);
                                if (!blocked2) points.Add(right);
                            }
                        }

                    }
                }

                // Assign and check point
                point = new Point(minimumX, maximumY);

                if (!ignoreCollision && getResults && IsCollision(point.X, point.Y))
                {
                    results.IsWalkable = false;
                    return;
                }

                // If diagonalling, stop straight away
                if (!ignoreCollision && getResults && !CheckDiagonals(lastPoint.X, lastPoint.Y, point.X, point.Y))
                {
                    results.ThroughDiagonal = true;
                    if (abortOnDiagonal) return;
                }

                if (getPoints) points.Add(new Point(minimumX, maximumY));

                // Stop playing if passed reached end point
                if (point == p2) break;

                error2 = error;
                lastPoint = point;
            }
        }
        // Reached only when no blocked cell was met.
        if (getResults) results.IsWalkable = true;
    }

    private Dictionary<Point, bool> cachedCollisionChanges = new Dictionary<Point, bool>();
    private bool updatingCollision;

    /// <summary>
    /// Changes are buffered and applied together in EndCollisionUpdate, so neighbour lists are
    /// rebuilt once per batch.
    /// </summary>
    public void BeginCollisionUpdate()
    {
        if (updatingCollision)
        {
            throw new Exception("Collision is already being updated!");
        }

        cachedCollisionChanges.Clear();

        updatingCollision = true;
    }

    public void EndCollisionUpdate()
    {
        if (!updatingCollision)
        {
            throw new Exception("A collision update was not initiated!");
        }

        // Cached routes in recentPaths are cleared, so routes found before the change are not
        // returned.
        foreach (var p in cachedCollisionChanges.Keys)
        {
            bool unblocked = cachedCollisionChanges[p];
            collisionGrid[p.X, p.Y] = unblocked;
        }
        recentPaths.Clear();
        oldestPaths.Clear();

        bool wasUsingDynamicPoints = usingDynamicPoints;
        usingDynamicPoints = false;
        PathNode.RebuildNeighbourCaches(this);
        usingDynamicPoints = wasUsingDynamicPoints;

        updatingCollision = false;
    }

    public void QueueCollisionUpdate(int x, int y, bool unblocked)
    {
        QueueCollisionUpdate(new Point(x, y), unblocked);
    }

    public void QueueCollisionUpdate(Point point, bool unblocked)
    {
        if (!updatingCollision)
        {
            throw new Exception("A collision update must be started before collision can be updated!");
        }

        int x = point.X;
        int y = point.Y;

        // Removing first lets a later update of the same point replace an earlier one instead of
        // throwing on a duplicate key.
        cachedCollisionChanges.Remove(point);
        
        if (x >= 0 && x <= cachedXBound && y >= 0 && y <= cachedYBound)
        {
            cachedCollisionChanges.Add(point, unblocked);
            return;
        }

        // Any previous queued value for this point has already been dropped before this throw.
        throw new Exception("Collision update is outside of collision grid bounds!");
    }

    public struct PointPair : IEquatable<PointPair>
    {
        public readonly Point FirstPoint;
        public readonly Point SecondPoint;

        public PointPair(Point p1, Point p2)
        {
            FirstPoint = p1;
            SecondPoint = p2;
        }

        public override bool Equals(object o)
        {
            if (!(o is PointPair))
            {
                return false;
            }

            PointPair other = (PointPair)o;

            return FirstPoint == other.FirstPoint && SecondPoint == other.SecondPoint;
        }

        public bool Equals(PointPair other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            // Hash combines both points in order, so reversed pairs hash and compare differently.
            return (23 * 37 + FirstPoint.GetHashCode()) * 37 + SecondPoint.GetHashCode();
        }

        public static bool operator ==(PointPair p1, PointPair p2)
        {
            return p1.FirstPoint == p2.FirstPoint && p1.SecondPoint == p2.SecondPoint;
        }

        public static bool operator !=(PointPair p1, PointPair p2)
        {
            return !(p1 == p2);
        }
    }

    /// <summary>
    /// One node per cell held in static arrays, so only one grid's node graph exists at a time,
    /// even across PathFinder instances.
    /// </summary>
    public class PathNode
	{
		private static PathNode[,] pathNodeCache;
		private static PathNode[] allNodes;
		private static int nodeCount;

		public Point GridLocation;
		public PathNode Parent;
		public PathNode[] Neighbours;

		public bool Blocked;

		public int h;
		public int f;
		public int g;

		public bool Closed;
		public bool InOpen;

		public static void Initialise(int maxX, int maxY, PathFinder pathFinder)
		{
			pathNodeCache = new PathNode[maxX, maxY];
			allNodes = new PathNode[maxX * maxY];

			int c = 0;
			for (int x = 0; x < maxX; x++)
			{
				for (int y = 0; y < maxY; y++)
				{
					pathNodeCache[x, y] = new PathNode(x, y);
                    allNodes[c] = pathNodeCache[x, y];
				    c++;
				}
			}

			nodeCount = allNodes.Length;

            BuildNeighbourCaches(pathNodeCache.GetUpperBound(0), pathNodeCache.GetUpperBound(1), pathFinder);
		}

	    public static void RebuildNeighbourCaches(PathFinder pathFinder)
	    {
	        if (pathNodeCache == null) return;

	        BuildNeighbourCaches(pathNodeCache.GetUpperBound(0), pathNodeCache.GetUpperBound(1), pathFinder);
	    }

	    private static void BuildNeighbourCaches(int boundsX, int boundsY, PathFinder pathFinder)
	    {
            for (int i = 0; i < nodeCount; i++)
            {
                PathNode pathNode = allNodes[i];

                // We must do this to prevent live updating neighbourlists accidentally changing eachothers values!!
                if (pathNode.Neighbours != null)
                {
                    for (int j = 0; j < pathNode.Neighbours.Length; j++)
                    {
                        pathNode.Neighbours[j] = null;
                    }
                }
                else
                {
                    // At most eight neighbours; unused slots stay null and searches skip them.
                    pathNode.Neighbours = new PathNode[8];
                }

                int c = 0;
                int xLocation = pathNode.GridLocation.X;
                int yLocation = pathNode.GridLocation.Y;
                int xBoundsMin = Math.Max(xLocation - 1, 0);
                int yBoundsMin = Math.Max(yLocation - 1, 0);
                int xBoundsMax = Math.Min(xLocation + 1, boundsX);
                int yBoundsMax = Math.Min(yLocation + 1, boundsY);
                for (int x = xBoundsMin; x <= xBoundsMax; x++)
                {
                    for (int y = yBoundsMin; y <= yBoundsMax; y++)
                    {
                        // Reads the grid through the property, so this must run after
                        // collisionGrid is assigned.
                        if(!pathFinder.CollisionGrid[x, y] || !pathFinder.CheckDiagonals(xLocation, yLocation, x, y))
                        {
                            continue;
                        }

                        if (x == xLocation && y == yLocation) continue;

                        pathNode.Neighbours[c] = GetPathNode(x, y);
                        c++;
                    }
                }
            }
	    }

	    public static PathNode GetPathNode(Point point)
		{
			return GetPathNode(point.X, point.Y);
		}

		public static PathNode GetPathNode(int x, int y)
		{
			// No bounds check; points outside the grid throw.
			return pathNodeCache[x, y];
		}

		public static void ResetNodes()
		{
			for (int i = 0; i < nodeCount; i++)
			{
				var node = allNodes[i];
				node.Closed = false;
				node.InOpen = false;
				node.Parent = null;
			}
		}

		public PathNode(Point gridLocation)
		{
			GridLocation = gridLocation;
		}

		public PathNode(int x, int y)
		{
			GridLocation = new Point(x, y);
		}

		public override bool Equals(object obj)
		{
			var n = obj as PathNode;
			if (n == null)
			{
				return false;
			}

			if (n.GridLocation == GridLocation)
			{
				return true;
			}

			return false;
		}

		public bool Equals(PathNode node)
		{
			return node.GridLocation == GridLocation ? true : false;
		}

		public override int GetHashCode()
		{
			return GridLocation.GetHashCode();
		}

		public static bool operator ==(PathNode a, PathNode b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}

			return a.GridLocation == b.GridLocation;
		}

		public static bool operator !=(PathNode a, PathNode b)
		{
			return !(a == b);
		}
	}
	#endregion
}
