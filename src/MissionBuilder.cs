/*
 * Static helpers that fill a location model with mission content and produce the flavour text that
 * goes with it. Most placement methods follow the same steps: collect the free points of the
 * wanted zone, return false if there are none, build an ArtifactGameModel from a template taken
 * from the RootTemplateManager singleton, and place it at a random one of those points.
 * Location-wide overloads try shuffled partitions one at a time and stop at the first partition
 * overload that succeeds. Crew and room rankings shuffle first and then stable-sort, so tied
 * entries come out in random order. Text helpers draw words from the root manager's themed word
 * generators by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

static public class MissionBuilder
{

    /// <summary>
    /// Attaches a new BridgeClue to the bridge computer. The bridge is the first partition whose
    /// lower-cased name contains "bridge", and the computer is the first artifact in that partition
    /// whose name also contains "bridge". The clue is built before either lookup, so it is
    /// discarded when a lookup throws.
    /// </summary>
    public static void AddShipLogToBridge(LocationGameModel locModel, KnowledgeManager km = null)
    {
        // When no knowledge manager is passed, the clue is bound to the current domain's manager.
        if(km == null) km = DomainGameEntity.CurrentDomain.KnowledgeManager;
        BridgeClue bc = new BridgeClue(km);

        PartitionGameModel bridge = locModel.Partitions.FirstOrDefault(
            p => p.name.ToLower().Contains("bridge"));

        // Missing layout pieces throw rather than return false, so callers cannot test for success
        // with a return value.
        if (bridge == null) throw new System.Exception("Could not find bridge");

        ArtifactGameModel computer = locModel.GetArtifactsInPartition(bridge).FirstOrDefault(
            a => a.name.ToLower().Contains("bridge"));

        if (computer == null) throw new System.Exception("Could not find bridge computer in bridge");
        computer.AttachClue(bc);
    }


    #region Corpses
    /// <summary>
    /// Tries the partition overload on each partition in shuffled order and stops at the first one
    /// that accepts the corpse. It returns false only when every partition refuses, and false also
    /// when the location has no partitions.
    /// </summary>
    public static bool PlaceCorpse(LocationGameModel locModel, AlienAgentGameModel crewMember, bool includeLog, bool checkExisting = false, bool replaceExisting = false)
    {
        bool success = false;
        foreach (var p in locModel.Partitions.Shuffle())
        {
            success = PlaceCorpse(locModel, p, crewMember, includeLog, checkExisting, replaceExisting);
            if (success)
                break;
        }
        return success;
    }

    /// <summary>
    /// Checks run in this order: inaccessible partition, no vacant point, then the existing-corpse
    /// check. Any failure returns false before the crew member is touched. Only after every check
    /// passes are the corpse built and the crew member flagged dead, so a refused placement leaves
    /// IsDead unchanged.
    /// </summary>
    public static bool PlaceCorpse(LocationGameModel locModel, PartitionGameModel partitionModel, AlienAgentGameModel crewMember, bool includeLog = true, bool checkExisting = false, bool replaceExisting = false)
    {
        if (partitionModel.InAccessible) return false;

        // Only VACANT-zone points of this partition are candidates. The corpse goes on one of them
        // chosen at random.
        var points = locModel.FindAvailablePoints(partitionModel, PlacesTemplateManager.PartitionZones.VACANT);
        if (!points.Any())
        {
            return false;
        }

        // With checkExisting, an existing corpse of the same crew member either blocks placement
        // or is removed first when replaceExisting is set. Removal happens while a snapshot of
        // ArtifactPositions is being enumerated.
        if (checkExisting)
        {
            foreach (var pow in locModel.ArtifactPositions.ToList())
            {
                // An artifact counts as a corpse by its CorpseProperty component.
                // GetCorpseReference then ties it to one crew member, so corpses of other crew are
                // never affected.
                if (pow.Value.HasComponentProperty(typeof(CorpseProperty)))
                {
                    if (pow.Value.GetCorpseReference() == crewMember)
                    {
                        if (replaceExisting)
                        {
                            // Every matching corpse is removed, not just the first, because the
                            // loop goes on after a removal.
                            locModel.RemoveArtifact(pow.Value);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        // The first corpse template is always used, so every corpse is built from the same
        // template.
        var corpseTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();
        ArtifactGameModel corpseArtifact = new ArtifactGameModel();
        corpseArtifact.FromTemplate(corpseTemplate);

        // The crew clue uses the current domain's knowledge manager and is attached together with
        // the crew member it describes.
        CrewClue crewClue = new CrewClue(DomainGameEntity.CurrentDomain.KnowledgeManager);
        corpseArtifact.AttachClue(crewClue, crewMember);

        // A crew log is attached only when the caller asks for it and the crew member has one. A
        // null CrewLog is skipped without error.
        if (includeLog && crewMember.CrewLog != null) crewMember.CrewLog.AttachToArtifact(corpseArtifact);

        crewMember.IsDead = true;

        locModel.PlaceArtifact(points.Random(), corpseArtifact);
        return true;
    }
    #endregion

    #region Sentinels
    /// <summary>
    /// Tries partitions in shuffled order until one takes a sentinel. With excludeStartRoom, the
    /// MissionOrigin partition is skipped, so a location whose only open partition is the origin
    /// returns false.
    /// </summary>
    public static bool PlaceSentinel(LocationGameModel locModel, int strengthAdjustment = 0, int maxSentinelsPerPartition = 2, bool excludeStartRoom = true)
    {
        bool success = false;
        foreach (var p in locModel.Partitions.Shuffle())
        {
            if (excludeStartRoom && p == locModel.MissionOrigin) continue;
            success = PlaceSentinel(locModel, p, strengthAdjustment, maxSentinelsPerPartition);
            if (success)
                break;
        }
        return success;
    }

    /// <summary>
    /// A sentinel is any artifact with both FurnitureProperty and OffensiveProperty. The partition
    /// refuses a new one when it has no suitable vacant point, or when it already holds
    /// maxSentinels of them. For example, with the default 2 and two sentinels present, the count 2
    /// &gt;= 2 blocks placement.
    /// </summary>
    public static bool PlaceSentinel(LocationGameModel locModel, PartitionGameModel partitionModel, int strengthAdjustment = 0, int maxSentinels = 2)
    {
        var points = locModel.FindAvailablePoints(partitionModel, PlacesTemplateManager.PartitionZones.VACANT, true);
        if (!points.Any())
        {
            return false;
        }
        if (locModel.GetArtifactsInPartition(partitionModel).GetArtifactsWithProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)).Count() >= maxSentinels)
        {
            return false;
        }
        // The template is picked at random among those with furniture and combat properties, so
        // successive sentinels can differ.
        var sentinelTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithFurnitureAndCombatProperties().Random();
        ArtifactGameModel sentinelModel = new ArtifactGameModel();
        sentinelModel.FromTemplate(sentinelTemplate);
        locModel.PlaceArtifact(points.Random(), sentinelModel);
        return true;
    }

    /// <summary>
    /// Lists the partitions that can still take a sentinel, with the roomiest first. A partition
    /// qualifies when it has at least minSentinelsRequiredToPlace vacant points and fewer than
    /// maxSentinels sentinels.
    /// </summary>
    public static List<PartitionGameModel> GetAvailableRoomsForSentinels(LocationGameModel locModel, int minSentinelsRequiredToPlace = 1, int maxSentinels = 3)
    {
        // The shuffle comes before the stable descending sort, so partitions with equal free space
        // come out in random order. For example, rooms with 6, 3 and 3 free points give the 6
        // first, then the two 3s in either order. A room already holding 3 sentinels is dropped
        // under the default limit of 3.
        return locModel.Partitions
            .Shuffle()
            .Select(
                p=> new{
                p = p, 
                availableSpots = locModel.FindAvailablePoints(p, PlacesTemplateManager.PartitionZones.VACANT, true).Count()})
            .Where(a=>
                a.availableSpots >= minSentinelsRequiredToPlace &&
                locModel.GetArtifactsInPartition(a.p).GetArtifactsWithProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)).Count() 
                < maxSentinels)
            .OrderByDescending(a=>a.availableSpots)
            .Select(a=>a.p)
            .ToList();
    }

    /// <summary>
    /// Adds the component to one sentinel. The callers below pass the same component object to
    /// every sentinel they visit.
    /// </summary>
    public static void UpgradeSentinel(ArtifactGameModel sentinel, ComponentGameModel component)
    {
        sentinel.AddComponent(component);
    }

    /// <summary>
    /// Covers every sentinel anywhere in the location, found by the same furniture-plus-offensive
    /// test used when placing them.
    /// </summary>
    public static void UpgradeSentinels(LocationGameModel locModel, ComponentGameModel component)
    {
        foreach (var sentinel in locModel.ArtifactPositions.Values.GetArtifactsWithProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
        {
            UpgradeSentinel(sentinel, component);
        }
    }

    /// <summary>
    /// Same as the location-wide overload, but limited to artifacts inside the given partition.
    /// </summary>
    public static void UpgradeSentinels(LocationGameModel locModel, PartitionGameModel partitionModel, ComponentGameModel component)
    {
        foreach (var sentinel in locModel.GetArtifactsInPartition(partitionModel).GetArtifactsWithProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
        {
            UpgradeSentinel(sentinel, component);
        }
    }

    public static void AdjustSentinel(ArtifactGameModel sentinel, ArtifactTemplateManager.DamageMethods method, int strength)
    {
        sentinel.SetOffensiveDamageMethodBonus(method, strength);
    }
    #endregion

    /// <summary>
    /// Returns the partition's own doors plus, for each connected partition, the single door in
    /// that partition closest to this partition's centre. The HashSet keeps a door that is found
    /// twice from being returned twice.
    /// </summary>
    public static HashSet<ArtifactGameModel> GetDoorsInAndAroundPartition(LocationGameModel locModel, PartitionGameModel partition)
    {
        var doorsInPartition = new HashSet<ArtifactGameModel>(GetDoorsInPartition(locModel, partition));
        // Each connection adds at most one door. A neighbour with no qualifying door adds nothing.
        foreach (var connectedPartition in partition.connections)
        {
            // A point qualifies when it holds a non-null artifact with a FurnitureProperty and
            // OPEN among its hackable states. The artifact is kept once for each FurnitureProperty
            // whose profile is DOOR, and the results are ordered by distance from this partition's
            // centre point to the door's point.
            var doorDist = locModel.PartitionPoints[connectedPartition]
                .Where(p => locModel.ArtifactPositions.ContainsKey(p))
                .Select(p => new { p = p, artifact = locModel.ArtifactPositions[p] })
                .Where(a => a.artifact != null &&
                    a.artifact.ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty)) &&
                    a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
                .SelectMany(a => a.artifact.ComponentsWithProperty[(typeof(FurnitureProperty))].SelectMany(comp => comp.PropertiesOfType[typeof(FurnitureProperty)]),
                    (a, prop) => new { a, prop })
                .Where(a => ((FurnitureProperty)a.prop).profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
                .OrderBy(a => Point.Distance(partition.centrePoint.ToPoint(), a.a.p))
                .Select(a => a.a.artifact);
            // FirstOrDefault takes the nearest door, or null when the neighbour has none.
            var door = doorDist.FirstOrDefault();

            if (door != null)
            {
                doorsInPartition.Add(door);
            }
        }

        return doorsInPartition;
    }

    /// <summary>
    /// Collects every door artifact on this partition's points with the same filter used for
    /// neighbours, but without a distance ordering. ToHashSet collapses an artifact that has
    /// several door properties into one entry.
    /// </summary>
    private static HashSet<ArtifactGameModel> GetDoorsInPartition(LocationGameModel locModel, PartitionGameModel partition)
    {
        var doorArtifacts = locModel.PartitionPoints[partition]
            .Where(p => locModel.ArtifactPositions.ContainsKey(p))
            .Select(p => new { p = p, artifact = locModel.ArtifactPositions[p] })
            .Where(a => a.artifact != null &&
                a.artifact.ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty)) &&
                a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
            .SelectMany(a => a.artifact.ComponentsWithProperty[(typeof(FurnitureProperty))].SelectMany(comp => comp.PropertiesOfType[typeof(FurnitureProperty)]),
                (a, prop) => new { a, prop })
            .Where(a => ((FurnitureProperty)a.prop).profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
            .Select(a => a.a.artifact)
            .ToHashSet();
        return doorArtifacts;
    }

    /// <summary>
    /// Sets the HACK manipulation challenge to the given strength on every door in and next to the
    /// partition, so entering or leaving it through those doors faces the same challenge.
    /// </summary>
    public static void AdjustDoorsAroundPartition(LocationGameModel locModel, PartitionGameModel partition, int strength)
    {
        foreach (var adjDoor in GetDoorsInAndAroundPartition(locModel, partition))
        {
            adjDoor.SetManipulationChallenge(ActionManager.ACTIONS.HACK, strength);
        }
    }

    /// <summary>
    /// Puts every door in and next to the partition into the given hack state.
    /// </summary>
    public static void AdjustDoorsAroundPartition(LocationGameModel locModel, PartitionGameModel partition, HackableStates newHackState)
    {
        foreach (var adjDoor in GetDoorsInAndAroundPartition(locModel, partition))
        {
            adjDoor.SetHackState(newHackState, false);
        }
    }

    /// <summary>
    /// Creates a start marker for the enemy and places it at the point. If the enemy already has a
    /// marker, the old one is removed from the location when moveEnemyIfExists is set; otherwise
    /// the call returns false and nothing changes.
    /// </summary>
    private static bool AddEnemyToPoint(Point point, LocationGameModel locModel, EnemyAgentGameModel enemyModel, bool moveEnemyIfExists = true)
    {
        if (enemyModel.StartMarker != null)
        {
            if (moveEnemyIfExists)
            {
                locModel.RemoveArtifact(enemyModel.StartMarker);
            }
            else
            {
                return false;
            }
        }
        // First() throws when no start-marker template exists. The marker name holds the enemy's
        // template so markers can be told apart.
        var startTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithStartMarkerProperties().First();
        ArtifactGameModel startArtifact = new ArtifactGameModel();
        startArtifact.FromTemplate(startTemplate);
        startArtifact.name = "Enemy start marker: " + enemyModel.template;
        // The link runs both ways: the marker holds the agent, and the agent's StartMarker points
        // to the marker. The removal above relies on that back-reference.
        startArtifact.AttachAgentToStartMarker(enemyModel);
        enemyModel.StartMarker = startArtifact;

        // The point's zone is looked up through the partition that owns it. A WALL point throws
        // instead of returning false.
        if (locModel.PointsToPartitions[point].ZoneToLocationCoord[point] == PlacesTemplateManager.PartitionZones.WALL)
            throw new Exception("Tried to place a startmarker on a wall");
        locModel.PlaceArtifact(point, startArtifact);
        return true;
    }

    /// <summary>
    /// Places the enemy's marker at a random VACANT point anywhere in the location. It returns
    /// false only when no such point exists.
    /// </summary>
    public static bool AddEnemy(EnemyAgentGameModel enemyModel, LocationGameModel locModel)
    {
        var points = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.VACANT);
        if (!points.Any())
        {
            return false;
        }
        return AddEnemyToPoint(points.Random(), locModel, enemyModel);
    }

    /// <summary>
    /// Builds a new enemy from the template and places it location-wide. The enemy model is not
    /// returned, so the caller only learns whether placement succeeded.
    /// </summary>
    public static bool AddGeneratedEnemy(AgentTemplate enemyTemplate, LocationGameModel locModel)
    {
        var enemyModel = new EnemyAgentGameModel(enemyTemplate);
        return AddEnemy(enemyModel, locModel);
    }

    /// <summary>
    /// Needs at least vacantPointsRequired free points in the partition, not just one. For example,
    /// with the default 5 a partition with 4 vacant points returns false. This keeps enemies out of
    /// cramped rooms.
    /// </summary>
    public static bool AddEnemy(EnemyAgentGameModel enemyModel, LocationGameModel locModel, PartitionGameModel partition, int vacantPointsRequired = 5)
    {
        var points = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.VACANT);
        if (!points.Any() || points.Count() < vacantPointsRequired)
        {
            return false;
        }
        return AddEnemyToPoint(points.Random(), locModel, enemyModel);
    }

    /// <summary>
    /// Partition version of AddGeneratedEnemy, using the default requirement of 5 vacant points.
    /// </summary>
    public static bool AddGeneratedEnemy(AgentTemplate enemyTemplate, LocationGameModel locModel, PartitionGameModel partition)
    {
        var enemyModel = new EnemyAgentGameModel(enemyTemplate);
        return AddEnemy(enemyModel, locModel, partition);
    }

    /// <summary>
    /// Spawners may sit on GENERAL or SPECIAL points, so both zone lists are joined before
    /// choosing. A null agentToSpawn leaves the spawner with only what its random template
    /// provides.
    /// </summary>
    public static bool AddSpawner(LocationGameModel locModel, AgentTemplate agentToSpawn)
    {
        var points = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.GENERAL);
        points = points.Concat(locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.SPECIAL)).ToArray();
        if (!points.Any())
        {
            return false;
        }
        var spawnerTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithSpawnerProperties().Random();
        ArtifactGameModel spawnerModel = new ArtifactGameModel();
        spawnerModel.FromTemplate(spawnerTemplate);
        if (agentToSpawn != null)
        {
            // Adds the agent template with weight 100.
            spawnerModel.AddSpawnedAgentTemplate(agentToSpawn, 100);
        }

        locModel.PlaceArtifact(points.Random(), spawnerModel);
        return true;
    }

    /// <summary>
    /// Partition version of AddSpawner. An inaccessible partition is refused even when it has free
    /// points, and the agent template is added without a null check.
    /// </summary>
    public static bool AddSpawner(LocationGameModel locModel, PartitionGameModel partition, AgentTemplate agentToSpawn)
    {
        var points = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.GENERAL);
        points = points.Concat(locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.SPECIAL)).ToArray();
        if (!points.Any() || partition.InAccessible)
        {
            return false;
        }
        var spawnerTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithSpawnerProperties().Random();
        ArtifactGameModel spawnerModel = new ArtifactGameModel();
        spawnerModel.FromTemplate(spawnerTemplate);

        spawnerModel.AddSpawnedAgentTemplate(agentToSpawn, 100);

        locModel.PlaceArtifact(points.Random(), spawnerModel);
        return true;
    }

    /// <summary>
    /// Places one controller artifact linked to the given enemies on a GENERAL or SPECIAL point.
    /// Points in the mission origin or in inaccessible partitions are removed first.
    /// </summary>
    public static bool AddControllerArtifact(LocationGameModel locModel, IEnumerable<EnemyAgentGameModel> enemies)
    {
        var points = locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.GENERAL);
        points = points.Concat(locModel.FindAvailablePoints(PlacesTemplateManager.PartitionZones.SPECIAL)).ToArray();
        // The filter maps each point back to its partition. For example, if all free points lie in
        // the start room, the list ends up empty and the call returns false.
        points = points.Where(p => locModel.PointsToPartitions[p] != locModel.MissionOrigin && !locModel.PointsToPartitions[p].InAccessible).ToArray();
        if (!points.Any())
        {
            return false;
        }

        PlaceControllerArtifactAtPoint(points.Random(), locModel, enemies);
        return true;
    }

    /// <summary>
    /// Partition version. The same origin and accessibility filter means targeting the start room
    /// or an inaccessible room always returns false.
    /// </summary>
    public static bool AddControllerArtifact(LocationGameModel locModel, PartitionGameModel partition, IEnumerable<EnemyAgentGameModel> enemies)
    {
        var points = locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.GENERAL);
        points = points.Concat(locModel.FindAvailablePoints(partition, PlacesTemplateManager.PartitionZones.SPECIAL)).ToArray();
        points = points.Where(p => locModel.PointsToPartitions[p] != locModel.MissionOrigin && !locModel.PointsToPartitions[p].InAccessible).ToArray();
        if (!points.Any())
        {
            return false;
        }

        PlaceControllerArtifactAtPoint(points.Random(), locModel, enemies);
        return true;
    }

    /// <summary>
    /// Builds the controller from a random controller template and attaches every enemy in the
    /// sequence before placing it. An empty sequence still places a controller with nothing
    /// attached.
    /// </summary>
    private static void PlaceControllerArtifactAtPoint(Point point, LocationGameModel locModel, IEnumerable<EnemyAgentGameModel> enemies)
    {
        var controllerTemplate = Singleton<RootTemplateManager>.Instance.artifacts.templatesWithControllerProperties().Random();
        ArtifactGameModel controllerModel = new ArtifactGameModel();
        controllerModel.FromTemplate(controllerTemplate);
        foreach (var enemy in enemies)
        {
            controllerModel.AttachEnemyForControl(enemy);
        }

        locModel.PlaceArtifact(point, controllerModel);
    }

    #region partition dictionaries

    /// <summary>
    /// Ranks accessible rooms, with corridors included when asked, by ascending hostility and then
    /// ascending criticality on the origin-to-destination route. The four ranking methods below
    /// differ only in the direction of these two sorts.
    /// </summary>
    public static List<PartitionGameModel> GetLowThreatLowCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        var rooms = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;
        var threatDict = locModel.GetPartitionHostilities();
        var critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination);
        return rooms
            .OrderBy(p => threatDict[p])
            .ThenBy(p => critDict[p])
            .ToList();
    }

    /// <summary>
    /// Least hostile first. Among equally hostile rooms, the most critical comes first.
    /// </summary>
    public static List<PartitionGameModel> GetLowThreatHighCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        var rooms = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;
        var threatDict = locModel.GetPartitionHostilities();
        var critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination);
        return rooms
            .OrderBy(p => threatDict[p])
            .ThenByDescending(p => critDict[p])
            .ToList();
    }

    /// <summary>
    /// Most hostile first. Among equally hostile rooms, the least critical comes first.
    /// </summary>
    public static List<PartitionGameModel> GetHighThreatLowCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        var rooms = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;
        var threatDict = locModel.GetPartitionHostilities();
        var critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination);
        return rooms
            .OrderByDescending(p => threatDict[p])
            .ThenBy(p => critDict[p])
            .ToList();
    }

    /// <summary>
    /// Most hostile first, then most critical. Both dictionaries are rebuilt on every call.
    /// </summary>
    public static List<PartitionGameModel> GetHighThreatHighCriticalPartitions(LocationGameModel locModel, bool includeCorridors = false)
    {
        var rooms = includeCorridors ? locModel.PartitionsAccessibleRoomsAndCorridors : locModel.PartitionsAccessibleRoomsOnly;
        var threatDict = locModel.GetPartitionHostilities();
        var critDict = locModel.GetPartitionCriticality(locModel.MissionOrigin, locModel.MissionDestination);
        return rooms
            .OrderByDescending(p => threatDict[p])
            .ThenByDescending(p => critDict[p])
            .ToList();
    }
    #endregion


    /// <summary>
    /// Passes the increment straight to AdjustValuesProportionally for the chosen power factor.
    /// </summary>
    public static void AdjustPower(LocationGameModel locModel, PlacesTemplateManager.PowerFactors factor, int increment)
    {
        var originalValue = locModel.PowerFactors[factor];
        locModel.PowerFactors.AdjustValuesProportionally(factor, increment);
    }

    /// <summary>
    /// Passes the increment straight to AdjustValuesProportionally for the chosen security factor.
    /// </summary>
    public static void AdjustSecurity(LocationGameModel locModel, PlacesTemplateManager.SecurityFactors factor, int increment)
    {
        var originalValue = locModel.SecurityFactors[factor];
        locModel.SecurityFactors.AdjustValuesProportionally(factor, increment);
    }

    /// <summary>
    /// Turns the multiplier into the change from the current value and rounds it up. For example, a
    /// value of 50 with multiplier 0.5 passes ceil(25 - 50) = -25. The extra arguments are 5 and
    /// 95, where the security overload passes 20 and 80.
    /// </summary>
    public static void AdjustPower(LocationGameModel locModel, PlacesTemplateManager.PowerFactors factor, float multiplier)
    {
        var originalValue = locModel.PowerFactors[factor];
        locModel.PowerFactors.AdjustValuesProportionally(factor, Mathf.CeilToInt(originalValue * multiplier - originalValue), 5, 95);
    }

    public static void AdjustSecurity(LocationGameModel locModel, PlacesTemplateManager.SecurityFactors factor, float multiplier)
    {
        var originalValue = locModel.SecurityFactors[factor];
        // As in the power overload, the delta passed here is the change from the original value.
        // A value of 40 with multiplier 1.5 passes 20.
        // Results are bounded by 20 and 80.
        locModel.SecurityFactors.AdjustValuesProportionally(factor, Mathf.CeilToInt(originalValue * multiplier - originalValue), 20, 80);
    }

    /// <summary>
    /// Hands a per-room adjustment to the location model instead of changing the location-wide
    /// factors.
    /// </summary>
    public static void AdjustPower(LocationGameModel locModel, PartitionGameModel partition, int adjustment)
    {
        locModel.AdjustPowerToRoom(partition, adjustment);
    }

    /// <summary>
    /// Lists rooms on the route from the room with the smallest x1 to the first room whose name
    /// contains "bridge", ordered by ascending criticality. First() throws when no bridge room
    /// exists.
    /// </summary>
    public static List<PartitionGameModel> GetCriticalRooms(LocationGameModel loc, float minCriticalityPercent = 0f)
    {
        PartitionGameModel firstRoom = loc.Partitions.OrderBy(room => room.x1).First();
        PartitionGameModel mainRoom = loc.Partitions.First(room => room.name.ToLower().Contains("bridge"));
        var critRooms = loc.GetPartitionCriticality(firstRoom, mainRoom);
        // Max() throws on an empty criticality dictionary.
        float maxCrit = critRooms.Values.Max();
        float minCrit = minCriticalityPercent * maxCrit;
        // The cut-off is strict. For example, with a maximum of 10 and minCriticalityPercent 0.5,
        // only rooms above 5 are kept. With the default 0, rooms of criticality 0 are dropped.
        return critRooms.Where(kvp => kvp.Value > minCrit)
            .OrderBy(kvp => kvp.Value)
            .Select(kvp => kvp.Key)
            .ToList();
    }

    /// <summary>
    /// Every relationship key is cast to AlienAgentGameModel, so a key of another type throws.
    /// OrderBy is a stable sort, so after the random Guid ordering the descending sort on
    /// relationship value keeps tied crew in shuffled order. The living filter drops crew flagged
    /// dead; with living false, everyone is kept.
    /// </summary>
    public static List<AlienAgentGameModel> GetKnownCrewMembers(AlienAgentGameModel crewMember, bool living = true)
    {
        //must order the relationships first, in case there are ties, so that firstOrDefault/least returns a random value
        return crewMember.Relationships
            .Select(c =>new {c = c, otherC = (AlienAgentGameModel)c.Key})
            .Where(a=> living ? a.otherC.IsDead == false : true)
            .OrderBy(a=>Guid.NewGuid())
            .OrderByDescending(a=>a.c.Value)
            .Select(a=>a.otherC)
            .ToList();
    }

    /// <summary>
    /// Same ordering as the overload above, plus dropping anyone in exclusions. A null exclusions
    /// list excludes no one.
    /// </summary>
    public static List<AlienAgentGameModel> GetKnownCrewMembers(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> exclusions = null, bool living = true)
    {
        //must order the relationships first, in case there are ties, so that firstOrDefault/least returns a random value
        return crewMember.Relationships
            .Select(c =>new {c = c, otherC = (AlienAgentGameModel)c.Key})
            .Where(a=>{
                // The living test comes first. Exclusions are checked only for crew that pass it.
                if(living ? a.otherC.IsDead == false : true)return exclusions != null ? !exclusions.Contains(a.otherC) : true;
                return false;
            })
            .OrderBy(a=>Guid.NewGuid())
            .OrderByDescending(a=>a.c.Value)
            .Select(a=>a.otherC)
            .ToList();
    }

    /// <summary>
    /// Returns known crew first, in relationship order, then the rest of the crew in random order.
    /// The rest goes through the same living and exclusion filters and skips anyone already listed
    /// as known, so no one appears twice.
    /// </summary>
    public static List<AlienAgentGameModel> GetKnownOrAnyCrewMembers(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> crew, IEnumerable<AlienAgentGameModel> exclusions = null, bool living = true)
    {
        var known = GetKnownCrewMembers(crewMember, exclusions,living);
        var unknown = crew
            .Where(c=>!known.Contains(c) && (exclusions != null ? !exclusions.Contains(c): true) && (living ? !c.IsDead: true))
            .OrderBy(c=>Guid.NewGuid())
            .ToList();
        return known.Concat(unknown).ToList();
    }

    /// <summary>
    /// Keeps known crew whose rank reports directly to this member's rank. The final sort is by
    /// ascending relationship value, which reverses the descending order from GetKnownCrewMembers
    /// while keeping ties shuffled.
    /// </summary>
    public static List<AlienAgentGameModel> GetKnownSubordinates(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> exclusions = null,bool alive = true)
    {
        return GetKnownCrewMembers(crewMember, exclusions, alive)
            .Where(c=>c.Rank.reportsTo == crewMember.Rank)
            .OrderBy(c=>crewMember.Relationships[c])
            .ToList();
    }

    /// <summary>
    /// Subordinates come first. They are followed by the rest of the known-or-any list with the
    /// subordinates removed, so each crew member appears once.
    /// </summary>
    public static List<AlienAgentGameModel> GetKnownSubordinatesOrAny(AlienAgentGameModel crewMember, IEnumerable<AlienAgentGameModel> crew, IEnumerable<AlienAgentGameModel> exclusions = null, bool alive = true)
    {
        var subords = GetKnownSubordinates(crewMember, exclusions, alive);
        var others = GetKnownOrAnyCrewMembers(crewMember,crew,exclusions,alive)
            .Where(c=>!subords.Contains(c))
            .ToList();

        return subords.Concat(others).ToList();
    }

    /// <summary>
    /// Splits the others into those the focus agent has a relationship with and those it has not,
    /// leaving the focus agent out. Known crew are sorted by relationship value; unknown crew
    /// follow unsorted.
    /// </summary>
    public static List<AlienAgentGameModel> SortByRelationship(this AlienAgentGameModel focusAgent, IEnumerable<AlienAgentGameModel> others, bool desc = true)
    {
        var knownCrew = new List<AlienAgentGameModel>();
        var unknownCrew = new List<AlienAgentGameModel>();
        // The shuffle happens before the stable sort, so equal relationship values and the whole
        // unknown group come out in random order.
        foreach (var c in others.Shuffle())
        {
            if (c != focusAgent)
            {
                if (focusAgent.Relationships.ContainsKey(c))
                {
                    knownCrew.Add(c);
                }
                else
                {
                    unknownCrew.Add(c);
                }
            }
        }

        // desc picks the strongest relationships first. In both branches the unknown crew stay at
        // the end.
        if (desc)
        {
            return knownCrew.OrderByDescending(c => focusAgent.Relationships[c]).ToList().Concat(unknownCrew).ToList();
        }
        else
        {
            return knownCrew.OrderBy(c => focusAgent.Relationships[c]).ToList().Concat(unknownCrew).ToList();
        }
    }

    /// <summary>
    /// Builds the log's introduction from the author's rank name and full name, followed by the
    /// location's template name and its own name.
    /// </summary>
    public static string GetOpeningLine(AlienAgentGameModel author, LocationGameModel loc)
    {
        return string.Format("This is {0} {1} of the {2} {3}.", author.Rank.name, author.FullName, loc.template.name, loc.Name);
    }

    /// <summary>
    /// Cargo pickup and drop missions get a sentence naming the destination's sector coordinate,
    /// the destination ship, and a random species-plus-commodity cargo. A null type or any other
    /// type falls back to the general purpose for the destination's sector with no campaign
    /// category.
    /// </summary>
    public static string GetPeripheralMissionPurpose(PeripheralMissionTypes? pType,LocationGameModel destination)
    {
        var sb = new StringBuilder();
        if(pType == PeripheralMissionTypes.CARGO_PICKUP)
        {
            sb.AppendFormat("We're enroute to {0}. We're scheduled to rendezvous with the {1} to pick up some special {2}. ",
                destination.sector.Coord,
                destination.template.name + " " + destination.Name,
                GetRandomSpeciesName() + " " + GetRandomCommodity());
        }
        else if(pType == PeripheralMissionTypes.CARGO_DROP)
        {
            sb.AppendFormat("We're enroute to {0}. We're scheduled to rendezvous with the {1} to deliver some special {2}. ",
                destination.sector.Coord,
                destination.template.name + " " + destination.Name,
                GetRandomSpeciesName() + " " + GetRandomCommodity());
        }
        else
        {
            sb.Append(GetGeneralMissionPurpose(destination.sector,destination, null));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Starts with the sector name, then adds one random line chosen by location type. A campaign
    /// category can replace the whole choice of lines. Location types with no case here get only
    /// the sector sentence.
    /// </summary>
    public static string GetGeneralMissionPurpose(SectorGameModel sector, LocationGameModel location, CampaignTemplateManager.CampaignCategories? assignedCategory)
    {
        var sb = new StringBuilder();
        sb.Append("We're enroute to " + sector.Name + ". ");
        switch (location.template.locationType)
        {
            case PlacesTemplateManager.LocationTypes.FREIGHTER:
                {
                    string[] lines = new string[]{
                                string.Format("The cargo holds are full of {0} for one of the outer colonies. ", GetRandomSpeciesName() + " " + GetRandomCommodity()),
                                string.Format("One of the new starbases is in need of some {0}. ", GetRandomSpeciesName() + " " + GetRandomCommodity())
                            };

                    // MANHATTAN replaces the choice of lines for freighters, research, medical,
                    // cruisers and battleships, but not for mining. PORTAL only matters for
                    // research and medical. A category holds one value, so the PORTAL and
                    // MANHATTAN replacements never both apply.
                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    {
                        lines = new[] { "We're carrying some specialised cargo. Its purpose is highly confidential. "};
                    }
                    sb.Append(lines.Random());
                } break;
            case PlacesTemplateManager.LocationTypes.RESEARCH:
                {
                    string[] lines = new string[] {
                                "Just a routine exploration mission. ",
                                "There have been reports of odd things in the sector. Probably nothing, as always. ",
                                "Apparently several ships have gone missing around here. Might be nothing, and it usually is. ",
                            };

                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.PORTAL)
                    {
                        lines = new string[]{
                                    "The technicians are itching to get started on their new propulsion experiment. ",
                                    "Our researchers are investigating a new transportation system. Last time they did that, the ship disappeared. They tell me they've worked out the kinks. ",
                                };
                    }
                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    {
                        lines = new string[]{
                            "We're about to engage in some highly classified research. ",
                            "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. ",
                        };
                    }
                    sb.Append(lines.Random());
                } break;
            case PlacesTemplateManager.LocationTypes.MEDICAL:
                {
                    string[] lines = new string[] {
                                "Just a routine exploration mission. ",
                                "There have been reports of odd things in the sector. Probably nothing, as always. ",
                                "Apparently several ships have gone missing around here. Might be nothing, and it usually is. ",
                            };

                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.PORTAL)
                    {
                        lines = new string[]{
                                    "The technicians are itching to get started on their new propulsion experiment. ",
                                    "Our researchers are investigating a new transportation system. Last time they did that, the ship disappeared. They tell me they've worked out the kinks. ",
                                };
                    }
                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    {
                        lines = new string[]{
                            "We're about to engage in some highly classified research. ",
                            "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. ",
                        };
                    }
                    sb.Append(lines.Random());
                } break;
            // Mining has no category override, so its lines always mix a generated species name
            // and a generated mineral name.
            case PlacesTemplateManager.LocationTypes.MINING:
                {
                    string[] lines = new string[]
                    {
                        string.Format("Prospectors have discovered a new mineral resource near {0} territory. We'll need to be careful. ",GetRandomSpeciesName()),
                        string.Format("Apparently, the {0} are expanding. They'll be looking for {1}. We could make a tidy profit out of this. ",GetRandomSpeciesName(), GetRandomMineral().ToLower()),
                        string.Format("Command seems to be interested in {0}. Nobody likes being all the way out here, but we can't turn down this kind of work. ", GetRandomMineral().ToLower())
                    };
                    sb.Append(lines.Random());
                } break;
            case PlacesTemplateManager.LocationTypes.CRUISER:
                {
                    string[] lines = new string[]{
                            string.Format("I can't say I'm happy about being so close to the {0} border. ", GetRandomSpeciesName()),
                            string.Format("It's quiet around here. A good thing, too. Our last run in with {0} rattled the crew. Took weeeks to repair the {1}. ", GetRandomSpeciesName(), GetRandomTechJargon()),
                            string.Format("The crew seems eager to see some action. No doubt it's related to our recent victory against the {0}. ", GetRandomSpeciesName())
                        };

                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    {
                        lines = new string[]{
                            "We're about to engage in some highly classified research. ",
                            "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. ",
                        };
                    }
                    sb.Append(lines.Random());
                } break;
            case PlacesTemplateManager.LocationTypes.BATTLESHIP:
                {
                    string[] lines = new string[]{
                            string.Format("I can't say I'm happy about being so close to the {0} border. ", GetRandomSpeciesName()),
                            string.Format("It's quiet around here. A good thing, too. Our last run in with {0} rattled the crew. Took weeeks to repair the {1}. ", GetRandomSpeciesName(), GetRandomTechJargon()),
                            string.Format("The crew seems eager to see some action. No doubt it's related to our recent victory against the {0}. ", GetRandomSpeciesName())
                        };

                    if (assignedCategory == CampaignTemplateManager.CampaignCategories.MANHATTAN)
                    {
                        lines = new string[]{
                            "We're about to engage in some highly classified research. ",
                            "We'll be performing some controversial experiments. Not even the crew knows the full extent of it. ",
                        };
                    }
                    sb.Append(lines.Random());
                } break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so the generator index is one of 1 to
    /// 13. The word is generated with bounds 4 and 10 and then title-cased.
    /// </summary>
    public static string GetRandomSpeciesName()
    {
        var speciesIndex = UnityEngine.Random.Range(1, 14);
        return Singleton<RootTemplateManager>.Instance.themedWordGenerators[speciesIndex]
            .GenerateWord(4, 10, true).StringToTitleCase();
    }

    public static string GetRandomCommodity()
    {
        return new[] { "wine", "weapons", "computer modules", "livestock", "medicine", "reactors", "machinery" }.Random();
    }

    /// <summary>
    /// Always uses the generator at index 14, with bounds 4 and 16, and title-cases the result.
    /// </summary>
    public static string GetRandomMineral()
    {
        var speciesIndex = 14;
        return Singleton<RootTemplateManager>.Instance.themedWordGenerators[speciesIndex].GenerateWord(4, 16, true).StringToTitleCase();
    }

    /// <summary>
    /// Joins source words from generators 16 and 17. With threeWordPhrase, a word from generator 15
    /// goes in front. Words are separated by single spaces, with no trailing space.
    /// </summary>
    public static string GetRandomTechJargon(bool threeWordPhrase = true)
    {
        var techJargonIndexes = new[]{15,16,17};

        string name = "";
        if(threeWordPhrase)
        {
            name += Singleton<RootTemplateManager>.Instance.themedWordGenerators[techJargonIndexes[0]].RandomSourceWord() + " ";
        }

        name += Singleton<RootTemplateManager>.Instance.themedWordGenerators[techJargonIndexes[1]].RandomSourceWord();
        name += " " + Singleton<RootTemplateManager>.Instance.themedWordGenerators[techJargonIndexes[2]].RandomSourceWord();
        return name;
    }

    /// <summary>
    /// Builds the chant from the generator at index 1. A leading word is followed by wordCount
    /// lower-cased words, so part one has wordCount + 1 words.
    /// </summary>
    public static string GenerateCultistChant()
    {
        var culturalWordGen = Singleton<RootTemplateManager>.Instance.themedWordGenerators[1];
        var chant = new List<string>{culturalWordGen.GenerateWord()};
        // The integer range excludes 12, so wordCount is 7 to 11.
        int wordCount = UnityEngine.Random.Range(7, 12);
        // The comma goes after the loop word whose index equals commaPos. For wordCount 7 the
        // range is 4 to 5 exclusive, so commaPos is always 4. For 11 it is 6, 7 or 8.
        int commaPos = UnityEngine.Random.Range(Mathf.CeilToInt(wordCount / 2f), wordCount - 2);
        for (int i = 0; i < wordCount; i++)
        {
            var iWord = culturalWordGen.GenerateWord().ToLower();
            // Only a roll above 5 title-cases the word, so most words stay lower-case.
            if(Dice.RollD6() > 5) iWord = iWord.StringToTitleCase();
            if(i == commaPos) iWord = iWord + ",";
            chant.Add(iWord);
        }
        var chantPart1 = chant.JoinAsString(" ");

        var chantPart2 = culturalWordGen.GenerateWord().StringToTitleCase();
        chantPart2 = chantPart2 + " " + culturalWordGen.GenerateWord().StringToTitleCase() + "! ";

        // The second part, two title-cased words and "! ", is appended twice, so the chant ends on
        // a repeated exclamation with a trailing space.
        return chantPart1 + ". " + chantPart2 + chantPart2;
    }

    public static string GenerateEnemyDescriptionForClue(EnemyAgentGameModel enemy, IClue enemyClue, bool shortDescription, int index = -1)
    {
        var maxIndex = 3;
        if(index < 0)
        {
            index = UnityEngine.Random.Range(0,maxIndex + 1);
        }
        else
        {
            index = index % maxIndex;
        }

        var sb = new StringBuilder();

        return sb.ToString();
    }
}
