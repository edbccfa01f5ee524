/*
 * Dresses a laid-out location with artifacts. Doors go on the corridor cell at each corridor–room
 * edge, with the room cell beyond it optionally vacated. Furniture fills each partition's zone map
 * in two passes, first large special-zone pieces and then wall and general pieces, limited by
 * per-template caps and budgets. Power control replaces every BOOST_POWER artifact with one
 * power-control artifact per power-graph room, preferring points beside doors. Loot attaches a
 * clue to random downloadable furniture in qualifying rooms. Doors and power control index the
 * partitions' ZoneToLocationCoord maps, so those maps must already be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class LocationBuilder
{
    public static class FurnitureGenerator
    {

        #region Doors

        /// <summary>
        /// Every door uses the first door template. Only corridor-to-room connections are visited,
        /// so corridor–corridor and room–room links get no door.
        /// </summary>
        public static void PlaceDoors(LocationGameModel locModel, bool assignZoneVacancyOpposite = true)
        {
            var template = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithDoorProperties().First();

            foreach (var corridor in locModel.Partitions.Where(c => c.partitionForm.IsJoiningPartition))
            {
                foreach (var roomConnection in corridor.connections.Where(p => !p.partitionForm.IsJoiningPartition))
                {
                    Point roomPoint = new Point();
                    Point corridorPoint = new Point();

                    // Edge tests, in order: the room starts one column past the corridor's x2; it
                    // ends one column before the corridor's x1; it starts one row past y2; it ends
                    // one row before y1. Example: a corridor at x 5..7, y 3, and a room with x1 8
                    // give 7 - 8 = -1. The door then goes at (7, 3) and the room cell (8, 3) is
                    // vacated.
                    if (corridor.x2 - roomConnection.x1 == -1)
                    {
                        roomPoint.X = (int)corridor.x2;
                        roomPoint.Y = (int)corridor.y2;

                        corridorPoint.X = roomPoint.X + 1;
                        corridorPoint.Y = roomPoint.Y;
                    }
                    else if (corridor.x1 - roomConnection.x2 == 1)
                    {
                        roomPoint.X = (int)corridor.x1;
                        roomPoint.Y = (int)corridor.y1;

                        corridorPoint.X = roomPoint.X - 1;
                        corridorPoint.Y = roomPoint.Y;
                    }
                    else if (corridor.y2 - roomConnection.y1 == -1)
                    {
                        roomPoint.X = (int)corridor.x2;
                        roomPoint.Y = (int)corridor.y2;

                        corridorPoint.X = roomPoint.X;
                        corridorPoint.Y = roomPoint.Y + 1;
                    }
                    else if (corridor.y1 - roomConnection.y2 == 1)
                    {
                        roomPoint.X = (int)corridor.x1;
                        roomPoint.Y = (int)corridor.y1;

                        corridorPoint.X = roomPoint.X;
                        corridorPoint.Y = roomPoint.Y - 1;
                    }
                    else
                    {
                        // Reached when the two connected partitions do not sit directly side by
                        // side along x or y.
                        throw new System.Exception("Can't find edge between " + corridor.FullName + " and " + roomConnection.FullName);
                    }

                    ArtifactGameModel door = new ArtifactGameModel();
                    door.FromTemplate(template);
                    door.SetHackState(door.GetDefaultHackState(), false);
                    // The door sits on the corridor's end cell, not inside the room.
                    locModel.PlaceArtifact(roomPoint, door, true);

                    if (assignZoneVacancyOpposite)
                    {
                        // Despite its name, corridorPoint is the room cell just across the edge.
                        // Marking it VACANT in the room's zone map keeps PlaceFurniture, which
                        // only fills SPECIAL, WALL and GENERAL cells, out of the doorway.
                        roomConnection.ZoneToLocationCoord[corridorPoint] = PlacesTemplateManager.PartitionZones.VACANT;
                    }
                }

            }
        }

        /// <summary>
        /// Applies the same doorway rule to doors already in ArtifactPositions. Each of a door's
        /// four orthogonal neighbours that belongs to a partition is marked VACANT in that
        /// partition's map, on whichever side of the door it lies.
        /// </summary>
        public static void VacateCorrespondingDoorPoints(LocationGameModel locModel)
        {
            // Vacate the zone points directly next to every door
            foreach (var doorPoint in locModel.ArtifactPositions)
            {
                if (doorPoint.Value.Profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
                {
                    List<Point> expectedPoints = new List<Point>();
                    expectedPoints.Add(new Point(doorPoint.Key.X + 1, doorPoint.Key.Y));
                    expectedPoints.Add(new Point(doorPoint.Key.X - 1, doorPoint.Key.Y));
                    expectedPoints.Add(new Point(doorPoint.Key.X, doorPoint.Key.Y + 1));
                    expectedPoints.Add(new Point(doorPoint.Key.X, doorPoint.Key.Y - 1));

                    foreach (var expectedPoint in expectedPoints)
                    {
                        // Neighbours outside every partition are skipped, so doors on the map's
                        // outer edge need no special case.
                        if (locModel.PointsToPartitions.ContainsKey(expectedPoint))
                        {
                            locModel.PointsToPartitions[expectedPoint].ZoneToLocationCoord[expectedPoint] = PlacesTemplateManager.PartitionZones.VACANT;
                        }
                    }
                }
            }
        }

        #endregion

        #region Furniture

        /// <summary>
        /// Each partition starts with fresh counts. templateCache records how many of each template
        /// were placed in that partition. A template stays eligible only while its count is below
        /// the second entry (Value[1]) of its artifactsMinMax array. Combat templates are excluded
        /// only when nonCombatOnly is set; otherwise the exclusion set stays empty.
        /// </summary>
        public static void PlaceFurniture(LocationGameModel locModel, int maxWallFurniture, int maxFreeFurniture, bool nonCombatOnly = true)
        {
            var combatArtifacts = new HashSet<ArtifactTemplate>();

            if (nonCombatOnly)
            {
                combatArtifacts = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties();
            }

            // A partition with no stored zone map gets one computed from its ZoneLayout. The
            // computed map is used for this call only and is not written back to the partition.
            foreach (var partition in locModel.Partitions)
            {
                // Calc positioning relative to partition
                var zones = partition.ZoneToLocationCoord ?? ConvertZoneLayoutToLocationPoints(partition, locModel);
                var templateCache = new Dictionary<ArtifactTemplate, int>();

                // Filter available artifacts to those specific to this partition
                var wallArtifactZones = partition.partitionTemplate.artifactsMinMax.SelectMany(artifact => artifact.Key.zones, (artifact, zoneType) => new
                {
                    artifact,
                    zoneType
                }).Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.WALL && !combatArtifacts.Contains(a.artifact.Key)).Select(a => new Tuple<ArtifactTemplate, int>(a.artifact.Key, a.artifact.Value[1])).ToHashSet();
                // Each set pairs a template with its cap for one zone type. A template that lists
                // several zones of the same type produces equal tuples, and ToHashSet collapses
                // them into one entry.
                var roomArtifactZones = partition.partitionTemplate.artifactsMinMax.SelectMany(artifact => artifact.Key.zones, (artifact, zoneType) => new
                {
                    artifact,
                    zoneType
                }).Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.GENERAL && !combatArtifacts.Contains(a.artifact.Key)).Select(a => new Tuple<ArtifactTemplate, int>(a.artifact.Key, a.artifact.Value[1])).ToHashSet();
                var specialArtifactZones = partition.partitionTemplate.artifactsMinMax.SelectMany(artifact => artifact.Key.zones, (artifact, zoneType) => new
                {
                    artifact,
                    zoneType
                }).Where(a => a.zoneType.zoneType == PlacesTemplateManager.PartitionZones.SPECIAL && !combatArtifacts.Contains(a.artifact.Key)).Select(a => new Tuple<ArtifactTemplate, int>(a.artifact.Key, a.artifact.Value[1])).ToHashSet();


                int currFreeFurnitureMax = maxFreeFurniture;
                int currWallFurnitureMax = maxWallFurniture;
                // The first pass spends its own copy of maxFreeFurniture, so large pieces do not
                // reduce the second pass's general budget.
                int maxFurnitureCount = maxFreeFurniture;

                // Rotate large furniture in same direction so they don't block doorways more than necessary
                int startOrientation = UnityEngine.Random.Range(0, 4);

                // Reused list of the cells one artifact will cover: one cell, or two for width-2
                // templates.
                List<Point> largeArtifactPoints = new List<Point>();

                // First pass. Assign large furniture only
                foreach (var point in zones.Keys.Shuffle())
                {
                    // A zero budget places no large pieces at all.
                    if (maxFurnitureCount == 0) { break; }

                    if (zones[point] != PlacesTemplateManager.PartitionZones.SPECIAL) { continue; }
                    if (locModel.ArtifactPositions.ContainsKey(point)) { continue; }
                    if (locModel.GetFreeNeighboursAroundPoint(point).Count < 8) { continue; }

                    var template = specialArtifactZones.Where(p => !templateCache.ContainsKey(p.Item1) || (templateCache.ContainsKey(p.Item1) && templateCache[p.Item1] < p.Item2)).Select(p => p.Item1).Random();
                    // A null pick means no special template is still under its cap, so no later
                    // point could take one and the pass ends. The second pass, by contrast, only
                    // skips the point.
                    if (template == null) { break; }

                    largeArtifactPoints.Clear();
                    largeArtifactPoints.Add(point);

                    // Width is read from the first component with a positive furnitureWidth; only
                    // width 2 needs a second cell.
                    if (template.components.First(c => c.furnitureWidth > 0).furnitureWidth == 2)
                    {
                        var expansionPoint = GetExpansionPoint(locModel, zones, point, PlacesTemplateManager.PartitionZones.SPECIAL, startOrientation);
                        // With no free SPECIAL neighbour the point is skipped before any budget or
                        // cap is spent, so the same template may still be drawn at a later point.
                        if (expansionPoint == null) { continue; }
                        largeArtifactPoints.Add(expansionPoint.Value);
                    }

                    maxFurnitureCount--;
                    ArtifactGameModel artifactModel = new ArtifactGameModel();
                    artifactModel.FromTemplate(template);

                    if (!templateCache.ContainsKey(template))
                    {
                        templateCache.Add(template, 0);
                    }

                    // Counted once per artifact, not per cell, so a width-2 piece uses one unit of
                    // its template's cap.
                    templateCache[template] += 1;

                    foreach (var largePoint in largeArtifactPoints)
                    {
                        // The same model instance is passed for every covered cell.
                        locModel.PlaceArtifact(largePoint, artifactModel, false);
                    }
                }

                // Second pass. Assign small furniture only.
                foreach (var point in zones.Keys.Shuffle())
                {
                    // Second pass. WALL points draw from wall templates while the wall budget is
                    // positive, and GENERAL points draw from general templates while the free
                    // budget is positive. Every other zone is skipped, as is any point already
                    // holding an artifact, including first-pass pieces.
                    var zone = zones[point];

                    if (locModel.ArtifactPositions.ContainsKey(point)) { continue; }

                    ArtifactTemplate template = null;

                    if (zone == PlacesTemplateManager.PartitionZones.WALL)
                    {
                        if (currWallFurnitureMax > 0) { template = wallArtifactZones.Where(p => !templateCache.ContainsKey(p.Item1) || (templateCache.ContainsKey(p.Item1) && templateCache[p.Item1] < p.Item2)).Select(p => p.Item1).Random(); }
                    }
                    else
                    {
                        if (zone == PlacesTemplateManager.PartitionZones.GENERAL && currFreeFurnitureMax > 0) { template = roomArtifactZones.Where(p => !templateCache.ContainsKey(p.Item1) || (templateCache.ContainsKey(p.Item1) && templateCache[p.Item1] < p.Item2)).Select(p => p.Item1).Random(); }
                        else { continue; }
                    }

                    // No eligible template: only this point is skipped, since the other zone type
                    // may still have candidates.
                    if (template == null) { continue; }

                    largeArtifactPoints.Clear();
                    largeArtifactPoints.Add(point);

                    // A width-2 piece needs a neighbour in the same zone type as its first cell.
                    if (template.components.First(c => c.furnitureWidth > 0).furnitureWidth == 2)
                    {
                        var expansionPoint = GetExpansionPoint(locModel, zones, point, zone, startOrientation);
                        if (expansionPoint == null) { continue; }
                        largeArtifactPoints.Add(expansionPoint.Value);

                        // Only width-2 pieces draw down the wall and free budgets; single-cell
                        // pieces are limited by the per-template caps alone. Example: with
                        // maxWallFurniture 1, one width-2 wall piece stops further wall picks, but
                        // any number of single-cell wall pieces may come before it.
                        if (zone == PlacesTemplateManager.PartitionZones.GENERAL)
                        {
                            currFreeFurnitureMax--;
                        }
                        else if (zone == PlacesTemplateManager.PartitionZones.WALL)
                        {
                            currWallFurnitureMax--;
                        }
                    }

                    ArtifactGameModel artifactModel = new ArtifactGameModel();
                    artifactModel.FromTemplate(template);

                    if (!templateCache.ContainsKey(template))
                    {
                        templateCache.Add(template, 0);
                    }

                    templateCache[template] += 1;

                    foreach (var largePoint in largeArtifactPoints)
                    {
                        locModel.PlaceArtifact(largePoint, artifactModel, false);
                    }

                    // Can only trigger after a width-2 placement, because no template is picked
                    // unless a budget is still positive.
                    if (currWallFurnitureMax <= 0 && currFreeFurnitureMax <= 0) { break; }

                    
                }
            }
        }

        /// <summary>
        /// Finds a free partner cell for a width-2 piece among the four neighbours in the order +X,
        /// -X, +Y, -Y. The search starts at index startOrientation and wraps, so startOrientation 2
        /// checks +Y, -Y, +X, -X. A neighbour qualifies when zonePoints has it with targetZone and
        /// it holds no artifact. Returns the first match, or null if none qualifies. Passing one
        /// startOrientation for a whole partition makes its width-2 pieces extend the same way
        /// where they can.
        /// </summary>
        public static Point? GetExpansionPoint(LocationGameModel locModel, Dictionary<Point, PlacesTemplateManager.PartitionZones> zonePoints, Point point, PlacesTemplateManager.PartitionZones targetZone, int startOrientation = 1)
        {
            var neighbours = new[] { new Point(point.X + 1, point.Y), new Point(point.X - 1, point.Y), new Point(point.X, point.Y + 1), new Point(point.X, point.Y - 1) };

            for (int i = startOrientation; i < startOrientation + 4; i++)
            {
                var neighbour = neighbours[i % neighbours.Length];

                if (zonePoints.ContainsKey(neighbour) && zonePoints[neighbour] == targetZone && !locModel.ArtifactPositions.ContainsKey(neighbour))
                {
                    return neighbour;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a partition's ZoneLayout grid onto location coordinates by offsetting each cell (x,
        /// y) by the partition's (x1, y1). A null layout yields an empty map. Every mapped point
        /// must already be registered to this same partition in PointsToPartitions, or the method
        /// throws, so the partition's points must be configured first.
        /// </summary>
        public static Dictionary<Point, PlacesTemplateManager.PartitionZones> ConvertZoneLayoutToLocationPoints(PartitionGameModel partition, LocationGameModel locModel, bool filterCorners = true)
        {
            var zoneLayout = partition.ZoneLayout;
            var locationPoints = new Dictionary<Point, PlacesTemplateManager.PartitionZones>();

            if (zoneLayout == null) { return locationPoints; }

            // GetUpperBound returns the last index, hence the + 1 in the loop limits. Example: a 4
            // by 3 layout gives bounds (3, 2). With filtering, cells (0, 0), (3, 0), (0, 2) and
            // (3, 2) become NONE.
            var upperBounds = new Point(partition.ZoneLayout.GetUpperBound(0), partition.ZoneLayout.GetUpperBound(1));
            var origin = new Point((int)partition.x1, (int)partition.y1);

            for (int x = 0; x < upperBounds.X + 1; x++)
            {
                for (int y = 0; y < upperBounds.Y + 1; y++)
                {
                    var zone = zoneLayout[x, y];

                    // Corners are never usable
                    if (filterCorners)
                    {
                        if ((x == 0 && y == 0) || (x == upperBounds.X && y == 0) || (x == 0 && y == upperBounds.Y) || (x == upperBounds.X && y == upperBounds.Y))
                        {
                            zone = PlacesTemplateManager.PartitionZones.NONE;
                        }
                    }

                    var locationPoint = new Point(origin.X + x, origin.Y + y);
                    if (locModel.PointsToPartitions[locationPoint] == partition)
                    {
                        locationPoints.Add(locationPoint, zone);
                    }
                    else
                    {
                        throw new Exception("Could not associate zone point with location partition point");
                    }
                }
            }

            return locationPoints;
        }

        #endregion

        #region Power Control

        /// <summary>
        /// Clears every artifact offering BOOST_POWER, then places one power-control artifact per
        /// room key of the location's PowerGraph. In each room, unoccupied points are tried first,
        /// in random order. The first point with a door in its 3 by 3 neighbourhood, and a
        /// candidate template whose zones include that point's zone, is chosen. Failing that, the
        /// first candidate template goes on a random wall point, else a random door-adjacent point,
        /// else any room point.
        /// </summary>
        public static void PlacePowerControl(LocationGameModel locModel)
        {
            // Find all artifacts with power control hackable and remove
            var powerControls = new List<Point>();
            foreach (var artifact in locModel.ArtifactPositions)
            {
                if (artifact.Value.GetHackableStates().Contains(HackableStates.BOOST_POWER)) { powerControls.Add(artifact.Key); }
            }

            // Positions are gathered first and removed afterwards because ArtifactPositions cannot
            // change while the loop above enumerates it.
            foreach (var generator in powerControls.ToList())
            {
                locModel.ArtifactPositions.Remove(generator);
            }

            // Find all the subnodes in the power grid.
            var powerGrid = locModel.PowerGraph;
            if (powerGrid.Count == 0) { throw new System.Exception("Could not power graph"); }

            var candidateArtifacts = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithPowerControlProperties();
            if (candidateArtifacts.Count == 0) { throw new System.Exception("Could not find an artifact templates with power control properties"); }

            foreach (var room in powerGrid.Keys)
            {
                // Need to make sure to get match the same zone we used in ConfigurePartitionPoints
                //  otherwise there's no guarantee that the zone will match ArtifactPositions

                var roomPoints = locModel.PointsToPartitions
                    .Where(pointAtRoom => pointAtRoom.Value == room)
                    .OrderBy(pointAtRoom => locModel.ArtifactPositions.ContainsKey(pointAtRoom.Key))
                    .ThenBy(pointAtRoom => Guid.NewGuid())
                    .Select(pointAtRoom => pointAtRoom.Key);

                // roomPoints is a deferred query with a fresh Guid per element. Each use (Any, the
                // loop, and Random in the fallback) re-runs it and reshuffles, but unoccupied
                // points always come first.
                if (!roomPoints.Any()) { throw new Exception("Could not find room points"); }

                // Find all the appropriate artifacts that could go in these spaces.
                ArtifactTemplate selectedArtifact = null;
                Point selectedPoint = new Point();

                HashSet<Point> wallPoints = new HashSet<Point>();
                HashSet<Point> doorPoints = new HashSet<Point>();

                foreach (var point in roomPoints)
                {
                    var zoneType = room.ZoneToLocationCoord[point];

                    // Wall points are collected whether or not a door is near, for the fallback
                    // below.
                    if (zoneType == PlacesTemplateManager.PartitionZones.WALL) { wallPoints.Add(point); }

                    bool doorFound = false;
                    // dX and dY both run from -1 to 1, so the scan covers the 3 by 3 block centred
                    // on the point, the point itself included.
                    for (int dX = -1; dX < 2; dX++)
                    {
                        if (doorFound) { break; }
                        for (int dY = -1; dY < 2; dY++)
                        {
                            var hotNeighbour = new Point(point.X + dX, point.Y + dY);
                            if (locModel.ArtifactPositions.ContainsKey(hotNeighbour) && locModel.ArtifactPositions[hotNeighbour].Profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
                            {
                                doorFound = true;
                                break;
                            }
                        }
                    }

                    if (doorFound)
                    {
                        // Select an artifact that fits this zone
                        selectedArtifact = candidateArtifacts
                            .SelectMany(t => t.zones, (t, z) => new { t, z })
                            .Where(a => a.z.zoneType == zoneType)
                            .Select(a => a.t)
                            .Random();

                        if (selectedArtifact != null)
                        {
                            selectedPoint = point;
                            break;
                        }
                        else
                        {
                            // A door-adjacent point whose zone no candidate template lists becomes
                            // the second fallback choice.
                            doorPoints.Add(point);
                        }
                    }

                }

                // If we can't find an artifact to suit this zone, use a fallback that ignores zone and type
                if (selectedArtifact == null)
                {
                    // The fallback ignores zones and uses a wall point when one was seen in the
                    // room.
                    selectedArtifact = candidateArtifacts.FirstOrDefault();
                    if (selectedArtifact == null) { continue; }

                    // Use a wall point if poss, else use a door point

                    if (wallPoints.Count > 0)
                    {
                        selectedPoint = wallPoints.Random();
                    }
                    else if (doorPoints.Count > 0)
                    {
                        selectedPoint = doorPoints.Random();
                    }
                    else
                    {
                        selectedPoint = roomPoints.Random();
                    }
                }

                ArtifactGameModel artifact = new ArtifactGameModel();
                artifact.FromTemplate(selectedArtifact);

                locModel.PlaceArtifact(selectedPoint, artifact, true);
            }
        }

        #endregion

        #region Loot

        /// <summary>
        /// Partition types that can receive a loot clue, each with a list of attachment types;
        /// PlaceLoot consults only the keys.
        /// </summary>
        public static Dictionary<PlacesTemplateManager.PartitionTypes, List<ArtifactTemplateManager.AttachmentTypes>> LootRooms = new Dictionary<PlacesTemplateManager.PartitionTypes, List<ArtifactTemplateManager.AttachmentTypes>>
            {
                { PlacesTemplateManager.PartitionTypes.ARCHIVES, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.WEAPONS } },
                { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.DEFENSE } },
                { PlacesTemplateManager.PartitionTypes.WEAPON_LAB, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.WEAPONS } },
                { PlacesTemplateManager.PartitionTypes.TECH_LAB, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.TECH }},
                { PlacesTemplateManager.PartitionTypes.STOREROOM, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.WEAPONS }},
                { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, new List<ArtifactTemplateManager.AttachmentTypes> { ArtifactTemplateManager.AttachmentTypes.DEFENSE, ArtifactTemplateManager.AttachmentTypes.SENSORS, ArtifactTemplateManager.AttachmentTypes.WEAPONS, ArtifactTemplateManager.AttachmentTypes.TECH  }}
            };

        /// <summary>
        /// Spreads loot clues over knowable, accessible rooms whose partition type is a LootRooms
        /// key. Each such room gets at most one clue, on a random eligible furniture piece, until
        /// the allowance runs out. A room with no eligible piece is skipped without using up the
        /// allowance.
        /// </summary>
        public static void PlaceLoot(LocationGameModel locModel, KnowledgeManager km = null)
        {
            //at tier 4, no lore artifacts
            if (locModel.CampaignMission.Level == 4)
            {
                return;
            }

            //not so important that it needs to be exact, several for first level, scaling out for t3 loc
            var maxLootPerLevel = UnityEngine.Random.Range(locModel.CampaignMission.Level, locModel.CampaignMission.Level + 2);

            // Random.Range with ints excludes the top, so the allowance is Level or Level + 1. For
            // example, level 1 allows 1 or 2 clues and level 3 allows 3 or 4.
            foreach (var p in locModel.PartitionsKnowableAccessibleRoomsOnly)
            {
                if (maxLootPerLevel == 0)
                {
                    return;
                }

                if (!LootRooms.ContainsKey(p.partitionTemplate.partitionType))
                {
                    continue;
                }

                ArtifactGameModel r = GetRandomFurnitureForClue(locModel, p);

                if (r == null)
                {
                    continue;
                }

                // The knowledge manager is looked up only once a clue is actually needed, then
                // reused for later rooms. If none is found, the method throws rather than placing
                // a clue without one.
                if (km == null) { km = DomainGameEntity.CurrentDomain.KnowledgeManager; }
                if (km == null) { throw new Exception("Can't place loot clue, no knowledge manager found"); }

                var lootClue = new LootClue(km);
                r.AttachClue(lootClue);

                maxLootPerLevel--;
            }
        }

        /// <summary>
        /// Picks a random artifact in this partition that is not a door and carries no clue yet. It
        /// must also offer the DOWNLOAD action and pass HasComponentProperty, with
        /// FurnitureProperty as the inclusion and the corpse, offensive, spawn, start-marker and
        /// controller properties as exclusions. PlaceLoot skips the room when this comes back null.
        /// </summary>
        private static ArtifactGameModel GetRandomFurnitureForClue(LocationGameModel locModel, PartitionGameModel partition)
        {
            var inclusions = new HashSet<Type>() { typeof(FurnitureProperty) };
            var exclusions = new HashSet<Type>() { typeof(CorpseProperty), typeof(OffensiveProperty), typeof(SpawnProperty), typeof(StartMarkerProperty), typeof(ControllerProperty) };

            return locModel.ArtifactPositions
                .Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
                .Select(a => new { a, partitionAtPoint = locModel.PointsToPartitions[a.pointArtifact.Key] }) //have to add the point themselves as you can't access other data once it's a model
                .Where(a => a.partitionAtPoint == partition && a.a.artifact.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR && a.a.artifact.HasComponentProperty(inclusions, exclusions) && !a.a.artifact.GetClues().Any() && a.a.artifact.GetManipulations().ContainsKey(ActionManager.ACTIONS.DOWNLOAD))
                .Select(a => a.a.artifact)
                .Random();
        }
        #endregion
    }
}
