/*
 * Places straight interior walls inside a location's partitions and registers their cells as
 * static collision. For each partition that is neither a corridor nor small, it builds a grid of
 * open cells and closes the cells holding artifacts, sentinels, portals, mysterious artifacts or
 * power controllers. It then collects open border cells as start points, each paired with the
 * direction pointing inward. Candidates are grown in shuffled order into runs of open cells,
 * trimmed, and placed longest first until a random quota is met or none fit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class WallGameEntity : GameEntity
{
    public static void AddWallsToLocation(LocationGameEntity location)
    {
        var allNewPlacedWalls = new List<Point>(512);

        foreach (var partition in location.Partitions.Values)
        {
            if (partition.IsCorridor || partition.PartitionSize == PartitionGameEntity.PartitionSizes.Small) continue;

            var gameModel = partition.GetGameModel<PartitionGameModel>();
            var width = (int)gameModel.w;
            var height = (int)gameModel.h;
            // This is a partition-relative grid where true marks a free cell. Indices run from 0
            // to width-1 and from 0 to height-1.
            var map = new bool[width, height];

            var openCells = location.GetAvailableCellsInPartition(partition.PartitionIdentifier, true).Select(x => location.ModelToModelPositionRelativeToPartition(x, partition));
            var opengridCount = openCells.Count();

            foreach (var cell in openCells) { map[cell.X, cell.Y] = true; }
            var partitionEntities = partition.GetEntitiesInPartition(typeof(ArtifactGameEntity));
            var partitionSentinels = partition.GetEntitiesInPartition(typeof(SentinelGameEntity));
            var partitionPortals = partition.GetEntitiesInPartition(typeof(PortalGameEntity));
            var partitionMysteries = partition.GetEntitiesInPartition(typeof(MysteriousArtifactGameEntity));
            var partitionPowerController = partition.GetEntitiesInPartition(typeof(PowerControllerGameEntity));

            // The set merges the five entity queries, so an entity returned twice is handled once.
            // The map check then lowers opengridCount only for cells that were still open.
            var partitionGameEntities = new HashSet<GameEntity>();
            partitionGameEntities.UnionWith(partitionEntities);
            partitionGameEntities.UnionWith(partitionSentinels);
            partitionGameEntities.UnionWith(partitionPortals);
            partitionGameEntities.UnionWith(partitionMysteries);
            partitionGameEntities.UnionWith(partitionPowerController);

            foreach (var entity in partitionGameEntities)
            {
                var point = location.WorldToModelPositionRelativeToPartition(entity.transform.position, partition);
                if (map[point.X, point.Y])
                {
                    map[point.X, point.Y] = false;
                    opengridCount--;
                }
            }

            if (opengridCount <= 0) continue;

            // The two arrays pair by index. Each walkthrough entry picks one border line to scan,
            // and the offset at the same index is the inward direction for the starts found there.
            var offsets = new Point[] { new Point(-1, 0), new Point(0, -1), new Point(1, 0), new Point(0, 1) };
            var walkthroughtOffsets = new Point[] { new Point(width - 1, 1), new Point(1, height - 1), new Point(0, 1), new Point(1, 0) };

            var potentialStarts = new List<Point>();
            var startDirections = new List<Point>();
            for (int i = 0; i < walkthroughtOffsets.Length; i++)
            {
                var w = walkthroughtOffsets[i];
                var o = offsets[i];

                int sx = 0, sy = 0, ex = 0, ey = 0;

                // Traced for a 10x6 grid: entry 0 scans column x=9 heading (-1,0), entry 1 scans
                // row y=5 heading (0,-1), entry 2 scans column x=0 heading (1,0), and entry 3
                // scans row y=0 heading (0,1). The step ex or ey equals the full width or height,
                // so each pair of loops visits one line.
                if (w.X == 1) { sx = 0; sy = w.Y; ex = w.X; ey = height; }
                if (w.Y == 1) { sx = w.X; sy = 0; ex = width; ey = w.Y; }

                for (int x = sx; x < width; x += ex)
                {
                    for (int y = sy; y < height; y += ey)
                    {
                        // Corners lie on two scanned lines, so skipping them keeps each start tied
                        // to a single inward direction.
                        if (x == 0 && y == 0) continue;
                        if (x == 0 && y == height - 1) continue;
                        if (x == width - 1 && y == 0) continue;
                        if (x == width - 1 && y == height - 1) continue;

                        if (!map[x, y]) continue;
                        var point = new Point(x, y);
                        potentialStarts.Add(point);
                        startDirections.Add(o);
                    }
                }
            }

            if (potentialStarts.Count == 0) continue;

            // A stack of shuffled indices visits the candidates in random order while
            // potentialStarts and startDirections stay aligned.
            var wallBacklog = new Stack<int>(Enumerable.Range(0, potentialStarts.Count).Shuffle());
            // wallLength is both the distance to the probe cell checked before growing and the
            // minimum wall list count, which includes the direction entry.
            var wallLength = 3;
            // This is half the longer side minus one: a 12x8 partition allows at most 5 cells of
            // growth past the start.
            var maxLength = (height > width ? height / 2 : width / 2) - 1;

            var wallCoordinates = new List<List<Point>>();
            while (wallBacklog.Count > 0)
            {
                var wallIndex = wallBacklog.Pop();
                var wallStart = potentialStarts[wallIndex];
                var wallDirection = startDirections[wallIndex];

                var wallTestPosition = wallStart + (wallDirection * wallLength);
                //try test start of wall testPosition
                if (!map[wallTestPosition.X, wallTestPosition.Y]) continue;

                var wall = new List<Point>();
                // Element 0 holds the direction, not a cell, and is removed before placement.
                wall.Add(wallDirection);
                wall.Add(wallStart);

                // Growth stops at the first cell that is off the grid, closed, or next to a closed
                // orthogonal neighbour. Neighbours are clamped to the grid, so at the border the
                // cell itself is tested in place of the missing one.
                for (int i = 1; i <= maxLength; i++)
                {
                    var extensionPosition = wallStart + (wallDirection * i);
                    var extensionSides = new Point[]
                    {
                        //test one side
                        extensionPosition + new Point(1, 0),
                        //test other side
                        extensionPosition + new Point(-1, 0),
                        //test 90 degree side
                        extensionPosition + new Point(0, 1),
                        //other 90 degree side
                        extensionPosition + new Point(0, -1),
                    };
                    var canExtend = false;
                    foreach (var extensionSide in extensionSides)
                    {
                        var ps = new Point(Mathf.Clamp(extensionSide.X, 0, width - 1), Mathf.Clamp(extensionSide.Y, 0, height - 1));
                        if (!map[ps.X, ps.Y]) { canExtend = true; break; }

                    }
                    if (canExtend || extensionPosition.X < 0 || extensionPosition.X > width - 1 || extensionPosition.Y > height - 1 || extensionPosition.Y < 0 || !map[extensionPosition.X, extensionPosition.Y]) break;

                    wall.Add(extensionPosition);
                }

                // A count below 3 means the start got no extension cell.
                if (wall.Count < wallLength) continue;

                //test bounds

                var end = wall[wall.Count - 1];

                // If any diagonal neighbour of the last cell is off the grid or closed, that cell
                // is dropped and the list is checked against the minimum again.
                var extensionEndSides = new Point[]
                {
                    //extension corner 1 (+,+)
                    end + new Point(1, 1),
                    //extension corner 2  (-,+)
                    end + new Point(-1, 1),
                    //extension corner 3  (+,-)
                    end + new Point(1, -1),
                    //extension corner 4  (-,-)
                    end + new Point(-1, -1),
                };

                bool outOfBounds = false;

                foreach (var x in extensionEndSides)
                {
                    if (x.X < 0 || x.X > width - 1 || x.Y < 0 || x.Y > height - 1 || !map[x.X, x.Y])
                    {
                        outOfBounds = true; break;
                    }
                }
                if (outOfBounds)
                    wall.RemoveAt(wall.Count - 1);

                //if wall was scaled down below the minimum length then discard it
                if (wall.Count < wallLength) continue;

                wallCoordinates.Add(wall);
            }
            if (wallCoordinates.Count == 0) continue;
            //decide how many actaul walls we are going to place

            var sorted = wallCoordinates.OrderByDescending(x => x.Count);

            // Walls are tried longest first. This quota is counted down after each placement and
            // ends the partition's loop at zero.
            var amountOfWalls = NumericUtilities.Random(1,3);
            if (partition.PartitionSize == PartitionGameEntity.PartitionSizes.Large)
                amountOfWalls = NumericUtilities.Random(2, 4);


            // Both sets belong to the current partition and hold partition-relative cells: every
            // placed wall cell, and the end cell of each wall.
            var placedWalls = new HashSet<Point>();
            var placedWallEnding = new HashSet<Point>();

            //sort all of the walls by their length
            foreach (var wall in sorted)
            {
                var wallDirection = wall[0];
                //cut off direction vector as we don't need it
                wall.RemoveAt(0);

                //check that none of the walls crosspaths with another 
                //in the fatcast if it does then attempt another wall

                bool disregard = false;
                // A wall is skipped if any of its cells, or an orthogonal neighbour of one,
                // already belongs to a placed wall. This keeps walls in a partition from sharing
                // or bordering cells orthogonally.
                foreach (var wallPart in wall)
                {
                    //get all the surrounding 4 positions and check
                    //that none of them have been taken by another wall
                    var surroundingPart =
                        new Point[]
                        {
                        (wallPart),
                        (wallPart + new Point(1,0)),
                        (wallPart + new Point(-1,0)),
                        (wallPart + new Point(0,1)),
                        (wallPart + new Point(0,-1)),
                        };

                    if (surroundingPart.Any(x => placedWalls.Contains(x))) { disregard = true; break; }
                }

                //if this wall conflicted with an already placed wall then move on to another wall
                if (disregard) continue;

                var wallPosition = wall[wall.Count - 1];

                var absoluteWallModelPosition = location.ModelToModelPositionRelativeToLocation(wallPosition, partition);

                var endingsPoints = location.GetAllPointsAroundPoint(wallPosition);

                // Near another wall's end, a wall with more than 2 cells loses its last cell and
                // the check goes on. A shorter wall is dropped.
                foreach (var ending in endingsPoints)
                {
                    if (!placedWallEnding.Contains(ending)) continue;
                    //theres a wall already near to our wall ending we can either scale the wall back or discard it
                    if (wall.Count > 2)
                    {
                        //just slot it back a bit
                        wall.RemoveAt(wall.Count - 1);
                        wallPosition = wall[wall.Count - 1];
                        continue;
                    }
                    else disregard = true;
                    break;
                }

                if (disregard) continue;

                // The entity sits at the innermost cell, the far end from the border start.
                var worldWallPosition = location.ModelToWorldPositionRelativeToLocation(wallPosition, partition);

                var wallEntity = EntityManager.GetNewGameEntityForWorld<WallGameEntity>(location.PartitionAnchor.transform, worldWallPosition);
                var wallObject = wallEntity.GetUserInterfaceObject<WallUserInterfaceObject>();
                // Length counts the cells past the first: a start plus 3 extension cells gives 4
                // cells and Length 3.
                wallObject.Length = wall.Count - 1;

                // Starts on the top row turn 90 degrees, the bottom row -90, the right column 0
                // and the left column 180.
                if (wallDirection.Y == -1)
                {
                    wallEntity.transform.rotation = Quaternion.Euler(0, 90, 0);
                }
                else if (wallDirection.Y == 1)
                {
                    wallEntity.transform.rotation = Quaternion.Euler(0, -90, 0);
                }
                else if (wallDirection.X == -1)
                {
                    wallEntity.transform.rotation = Quaternion.Euler(0, 0, 0);
                }
                else if (wallDirection.X == 1)
                {
                    wallEntity.transform.rotation = Quaternion.Euler(0, 180, 0);
                }

                placedWallEnding.Add(wallPosition);

                placedWalls.UnionWith(wall);
                // Cells are converted to location model coordinates through a world-position round
                // trip before being collected for UpdateStaticCollision.
                allNewPlacedWalls.AddRange(wall.Select(x => location.WorldToModelPosition(location.ModelToWorldPositionRelativeToLocation(x, partition))));

                if ((--amountOfWalls) == 0) break;
            }
        }

        // One update covers the walls of every partition, and it runs even when the list is empty.
        location.UpdateStaticCollision(allNewPlacedWalls, true);
    }
}
