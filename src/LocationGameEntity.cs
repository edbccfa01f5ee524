/*
 * Builds a playable map from a location model and then answers grid, pathing, visibility, power
 * and spawning queries against it. LoadLocation makes the location current and calls
 * GenerateLocation, which instantiates one prefab per partition and collects each partition's cell
 * centres. FinaliseWorldGrid then re-keys those cells into a zero-based model grid whose boolean
 * collision array is true for walkable cells. Most other methods depend on that grid, through the
 * ModelToWorldPosition and WorldToModelPosition pair and the path and occlusion providers that are
 * set during generation. A repeating UpdateCaches coroutine clears the visibility, pathing and
 * damaged-power caches every 0.2 seconds. UnloadLocation recycles the placed entities and resets
 * the shared static state.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class LocationGameEntity : GameEntity, ICombatWorldCollisionProvider
{
    /// <summary>
    /// Set false by the constructor; nothing else in this class changes it.
    /// </summary>
    public bool locationGenerated = false;
    private SectorGameEntity parentSector;
    /// <summary>
    /// The static location that the static properties and CurrentLocation return. LoadLocation sets
    /// it, UnloadLocation nulls it, and OnAwake fills it when it is still null.
    /// </summary>
    private static LocationGameEntity currentLocation;
    /// <summary>
    /// True only while GenerateLocation runs, from its first line to its last, and exposed through
    /// InGenerationMode.
    /// </summary>
    private bool inGenerationMode = false;

    [SerializeField]
    private GameObject partitionAnchor;
    [SerializeField]
    private GameObject entityAnchor;
    [SerializeField]
    private GameObject artifactAnchor;
    [SerializeField]
    private GameObject nodeAnchor;

    /// <summary>
    /// The partition entity built for the first hatch room of the model, assigned during
    /// GenerateLocation.
    /// </summary>
    private PartitionGameEntity startingPartition;

    /// <summary>
    /// Starts the model's campaign mission in the current domain's knowledge manager; LoadLocation
    /// calls it right after GenerateLocation.
    /// </summary>
    public void FirstEncounterSetup()
    {
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(GetGameModel<LocationGameModel>().CampaignMission, false);
    }

    /// <summary>
    /// Builds a fresh dictionary of artifact positions whose artifact has both the furniture and
    /// offensive component properties. Callers can change the result without touching the model's
    /// own map.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> GetSentinelsAtPoints()
    {
        return GetGameModel<LocationGameModel>().ArtifactPositions
                            .Where(pointArtifact => pointArtifact.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
                            .ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Selects door-profile artifacts whose hackable states include OPEN. Each call builds a new
    /// dictionary from the model's ArtifactPositions.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> GetDoorsAtPoints()
    {
        return GetGameModel<LocationGameModel>().ArtifactPositions
                            .Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
                            .Where(a => a.artifact.Profile == ArtifactTemplateManager.FurnitureProfiles.DOOR && a.artifact.GetHackableStates().Contains(HackableStates.OPEN))
                            .Select(a => a.pointArtifact)
                            .ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Furniture is any artifact that has FurnitureProperty and none of the listed exclusions, so
    /// corpses, sentinels, spawners, start markers and controllers drop out. Doors are also dropped
    /// unless includeDoors is true.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> GetFurnitureAtPoints(bool includeDoors = false)
    {
        HashSet<Type> inclusions = new HashSet<Type>() { typeof(FurnitureProperty) };
        HashSet<Type> exclusions = new HashSet<Type>() { typeof(CorpseProperty), typeof(OffensiveProperty), typeof(SpawnProperty), typeof(StartMarkerProperty), typeof(ControllerProperty) };

        return GetGameModel<LocationGameModel>().ArtifactPositions
                            .Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
                            .Where(a => (includeDoors || a.artifact.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR) && a.artifact.HasComponentProperty(inclusions, exclusions))
                            .Select(a => a.pointArtifact)
                            .ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Creates an enemy on every artifact that carries a start marker, using the agent the marker
    /// holds. The loop walks a copied key list, so placement does not enumerate the live
    /// dictionary. The shared placedPoints set stops two substituted placements from landing on the
    /// same cell.
    /// </summary>
    public void PlaceEnemiesAtStartLocations()
    {
        HashSet<Point> placedPoints = new HashSet<Point>();
        Dictionary<Point, ArtifactGameModel> artifactPositions = GetGameModel<LocationGameModel>().ArtifactPositions;

        foreach (Point point in artifactPositions.Keys.ToList())
        {
            ArtifactGameModel artifact = artifactPositions[point];
            if (artifact.HasComponentProperty(typeof(StartMarkerProperty)))
            {
                // Calls through the static CurrentLocation rather than this instance, so the
                // current location must be set before this runs. The deadnaut check stays on, so a
                // marker inside a partition that holds a deadnaut places nothing.
                CurrentLocation.CreateAndPlaceEnemy(point, (EnemyAgentGameModel)artifact.GetAgentOnStartMarker(), placedPoints);
            }
        }
    }

    /// <summary>
    /// Set by IsPartitionPowerDamaged when the model reports no damaged partitions, and reset by
    /// UpdateCaches every 0.2 seconds.
    /// </summary>
    private bool noDamagedPowerPartitions = false;

    public Dictionary<Point, ArtifactGameModel> GetPowerControllersAtPoints()
    {
        return GetGameModel<LocationGameModel>().GetPowerControllersAtPoints();
    }

    /// <summary>
    /// Scales the SECURITY share of power by the WATCHER_POWER security factor. Both are ints, so
    /// the product is taken first and then divided by 100f. For example, 60 and 50 give 3000 / 100
    /// = 30.
    /// </summary>
    public float GetTotalWatcherPower()
    {
        return GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] * GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.WATCHER_POWER] / 100f;
    }

    /// <summary>
    /// Same formula as GetTotalWatcherPower but with the SIGNAL_DAMP factor. Security power 40 and
    /// factor 25 give 1000 / 100 = 10.
    /// </summary>
    public float GetSignalDampeningStrength()
    {
        return GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] * GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP] / 100f;
    }

    /// <summary>
    /// Same formula with the SENTINEL_POWER factor. Security power 80 and factor 30 give 24.
    /// </summary>
    public float GetSentinelStrengthModifier()
    {
        return GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] * GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER] / 100f;
    }

    /// <summary>
    /// Spawners are artifacts that carry both FurnitureProperty and SpawnProperty.
    /// SpawnEnemyFromRandomPortal picks from this set.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> GetEnemySpawnersAtPoints()
    {
        return GetGameModel<LocationGameModel>().ArtifactPositions
                    .Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
                    .Where(a => a.artifact.HasComponentProperty(typeof(FurnitureProperty), typeof(SpawnProperty)))
                    .Select(a => a.pointArtifact)
                    .ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>
    /// Returns furniture artifacts that carry ControllerProperty. GetFurnitureAtPoints excludes
    /// exactly these.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> GetMysteriousArtifactsAtPoints()
    {
        return GetGameModel<LocationGameModel>().ArtifactPositions
                                    .Select(pointArtifact => new { pointArtifact, artifact = pointArtifact.Value })
                                    .Where(a => a.artifact.HasComponentProperty(typeof(FurnitureProperty), typeof(ControllerProperty)))
                                    .Select(a => a.pointArtifact)
                                    .ToDictionary(p => p.Key, p => p.Value);
    }

    public void RemoveArtifactFromModel(ArtifactGameModel artifact)
    {
        GetGameModel<LocationGameModel>().RemoveArtifact(artifact);
    }

    /// <summary>
    /// Picks a random spawner in a room that is under its enemy cap, chooses a weighted enemy
    /// template, and places the enemy on a free cell next to the spawner. It returns the spawner
    /// artifact on success and null otherwise.
    /// </summary>
    public ArtifactGameModel SpawnEnemyFromRandomPortal()
    {
        Dictionary<Point, ArtifactGameModel> spawners = GetEnemySpawnersAtPoints();
        if (!spawners.Any())
            return null;

        LocationGameModel locModel = GetGameModel<LocationGameModel>();

        int totalEnemies = locModel.Enemies.Count;
        // The global cap is knowable accessible rooms times maxSpawnRate. With 8 rooms and a rate
        // of 1 the cap is 8, and the strict test below still allows spawning at exactly 8 enemies,
        // stopping only at 9.
        int maxSpawns = locModel.PartitionsKnowableAccessibleRoomsOnly.Count * maxSpawnRate;

        if (totalEnemies > maxSpawns)
        {
            return null;
        }

        Dictionary<PartitionGameModel, int> enemiesPerRoom = GetPlacedEnemiesPerRoom();
        // The per-room cap is the room's area times 0.04, rounded up, with a floor of 2. A 10x10
        // room allows ceil(100 * 0.04) = 4 enemies, and a 5x5 room gives ceil(1) = 1, which the
        // floor raises to 2.
        float enemiesPerRoomSize = 0.04f;

        IEnumerable<KeyValuePair<Point, ArtifactGameModel>> validSpawns = spawners.Select(sp => new
        {
            sp,
            spPartition = locModel.PointsToPartitions[sp.Key],
        })
            .Select(a => new
            {
                a,
                maxPerRoom = Mathf.Max(2, Mathf.CeilToInt(a.spPartition.w * a.spPartition.h * enemiesPerRoomSize))
            })
            .Where(a =>
            {
                // Rooms with no placed enemies have no entry in enemiesPerRoom and always qualify.
                if (!enemiesPerRoom.ContainsKey(a.a.spPartition))
                    return true;

                return (enemiesPerRoom.ContainsKey(a.a.spPartition) && (enemiesPerRoom[a.a.spPartition] < a.maxPerRoom));
            })
            .Select(a => a.a.sp);

        // validSpawns is a lazy query, so Any and Random below each re-run the filter against the
        // same enemiesPerRoom snapshot.
        if (!validSpawns.Any())
        {
            return null;
        }

        KeyValuePair<Point, ArtifactGameModel> spawnPoint = validSpawns.Random();

        Point spawnModelPosition = spawnPoint.Key;
        ArtifactGameModel spawnModel = spawnPoint.Value;

        // Template weights are the dictionary values, so a template with weight 3 is three times
        // as likely as one with weight 1.
        AgentTemplate enemyTemplate = (spawnModel.GetSpawnedAgentTemplates().RandomElementByWeight(kvp => kvp.Value).Key);

        if (enemyTemplate == null)
        {
            throw new System.Exception("Cannot spawn enemy from " + spawnModel.name + "; no enemy templates associated with it. ");
        }

        EnemyAgentGameModel newEnemyModel = new EnemyAgentGameModel(enemyTemplate);

        // Only cells next to the spawner are tried. If every neighbour is blocked, or placement
        // fails, the method returns null even though a template was picked.
        IEnumerable<Point> validPoints = GetAccessiblePointsAroundPoint(spawnModelPosition);

        if (validPoints.Count() > 0)
        {
            Point finalPosition = validPoints.Random();
            // Passes skipDeadnautCheck as true, so spawners still produce enemies in rooms that
            // deadnauts occupy.
            if (CreateAndPlaceEnemy(finalPosition, newEnemyModel, null, true))
            {
                return spawnModel;
            }
        }

        return null;
    }


    /// <summary>
    /// Returns the model's own dictionary, not a copy.
    /// </summary>
    public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistribution()
    {
        return GetGameModel<LocationGameModel>().PowerFactors;
    }

    public Dictionary<PlacesTemplateManager.SecurityFactors, int> GetSecurityDistribution()
    {
        return GetGameModel<LocationGameModel>().SecurityFactors;
    }

    /// <summary>
    /// Per-partition power distribution dictionaries. They are created once and refilled in place,
    /// so callers that hold a returned dictionary see later updates.
    /// </summary>
    Dictionary<PartitionGameEntity, Dictionary<PlacesTemplateManager.PowerFactors, int>> cachedPowerDistributions = new Dictionary<PartitionGameEntity, Dictionary<PlacesTemplateManager.PowerFactors, int>>();
    /// <summary>
    /// For each partition, the TimeManager.Time until which its cached distribution stays valid.
    /// </summary>
    Dictionary<PartitionGameEntity, float> lastPowerDistributionCacheTime = new Dictionary<PartitionGameEntity, float>();

    /// <summary>
    /// Serves a partition's power distribution from the cache for one unit of game time. Computed
    /// at time 10, the entry lasts until 11: a call at 10.5 returns the cached dictionary, and a
    /// call at 11.2 recomputes into that same dictionary.
    /// </summary>
    public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistributionForPartition(PartitionGameEntity partition)
    {
        Dictionary<PlacesTemplateManager.PowerFactors, int> powerDist = null;
        float lastUsed = 0;

        bool powerDistArrived = cachedPowerDistributions.TryGetValue(partition, out powerDist);
        bool lastUsedArrived = lastPowerDistributionCacheTime.TryGetValue(partition, out lastUsed);
        // lastUsed is 0 when there is no entry, so any positive time also forces a recompute on a
        // first call.
        bool recalc = (TimeManager.Time > lastUsed);

        if (powerDistArrived && lastUsedArrived && !recalc)
        {
            return powerDist;
        }

        LocationGameModel locationModel = GetGameModel<LocationGameModel>();
        PartitionGameModel partitionModel = partition.GetGameModel<PartitionGameModel>();

        if (!powerDistArrived)
        {
            powerDist = locationModel.GetPowerDistributionInPartition(partitionModel);
            cachedPowerDistributions.Add(partition, powerDist);
        }
        else
        {
            // This overload refills the existing dictionary, so references handed out earlier stay
            // valid and current.
            locationModel.GetPowerDistributionInPartition(partitionModel, powerDist);
        }

        lastUsed = TimeManager.Time + 1.0f;

        if (!lastUsedArrived)
        {
            lastPowerDistributionCacheTime.Add(partition, lastUsed);
        }
        else
        {
            lastPowerDistributionCacheTime[partition] = lastUsed;
        }
        return powerDist;
    }

    public float GetPowerInPartitionAsProportion(PartitionGameEntity partition)
    {
        LocationGameModel locationModel = GetGameModel<LocationGameModel>();
        // Divides the partition's power by the total across all cores. If the total is 0, float
        // division gives infinity or NaN rather than throwing.
        return locationModel.GetPowerInPartition(partition.GetGameModel<PartitionGameModel>()) / (float)locationModel.PowerCoreDistribution.Values.Sum();
    }

    /// <summary>
    /// A core's share of total core power. Core values 50, 100 and 50 give 100 / 200 = 0.5 for the
    /// middle core. Partitions that are not registered cores throw.
    /// </summary>
    public float GetPowerInCoreAsProportion(PartitionGameEntity partition)
    {
        LocationGameModel locationModel = GetGameModel<LocationGameModel>();
        int core = 0;
        if (!locationModel.PowerCoreDistribution.TryGetValue(partition.GetGameModel<PartitionGameModel>(), out core))
        {
            throw new Exception("Cannot get core proportion for partition, not a registered core");
        }

        return core / (float)locationModel.PowerCoreDistribution.Values.Sum();
    }

    /// <summary>
    /// Moves a core's allocation by a fixed step of 50 either way. Limits on the result are left to
    /// the model.
    /// </summary>
    public void AdjustPowerToCore(PartitionGameEntity partition, bool increase)
    {
        LocationGameModel locationModel = GetGameModel<LocationGameModel>();

        locationModel.AdjustPowerCoreDistribution(partition.GetGameModel<PartitionGameModel>(), increase ? 50 : -50);
    }

    public int GetPowerInCore(PartitionGameEntity partition)
    {
        LocationGameModel locationModel = GetGameModel<LocationGameModel>();
        int core = 0;
        if (!locationModel.PowerCoreDistribution.TryGetValue(partition.GetGameModel<PartitionGameModel>(), out core))
        {
            throw new Exception("Cannot get core for partition, not a registered core");
        }

        return core;
    }

    /// <summary>
    /// Fills visDict with a group for each living deadnaut that is inside a partition. A group
    /// holds the other deadnauts in the same partition plus those it can see within five cells. The
    /// radius is 5 * 0.2 = 1.0 world units with the default grid size.
    /// </summary>
    public void GetDeadnautVisibilityGroups(Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> visDict, bool includeSelfInGroup = false)
    {
        float sphereCheckRadius = 5 * GetWorldGridIncrement();
        HashSet<GameEntity> deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
        // The dictionary is cleared first, so only deadnauts that pass the checks below get an
        // entry, and each entry gets a fresh set.
        visDict.Clear();
        foreach (DeadnautAgentGameEntity dn in deadnauts)
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(dn) || dn.IsDead || dn.GetGameModel<AgentGameModel>().IsDead)
            {
                visDict.Remove(dn);
                continue;
            }

            // -1 marks a deadnaut that is not in any partition; such deadnauts get no group.
            if (dn.OccupiedPartitionIdentifier == -1)
            {
                visDict.Remove(dn);
                continue;
            }

            HashSet<DeadnautAgentGameEntity> dnVis;
            if (!visDict.TryGetValue(dn, out dnVis))
            {
                dnVis = new HashSet<DeadnautAgentGameEntity>();
                visDict.Add(dn, dnVis);
            }
            dnVis.Clear();

            foreach (DeadnautAgentGameEntity dn2 in deadnauts)
            {
                bool visible = dn.CanSeeGameEntity(dn2) && (Vector3.Distance(dn.transform.position, dn2.transform.position) <= sphereCheckRadius);
                // Sharing a partition is enough to be in a group, even without line of sight.
                if (dn.OccupiedPartitionIdentifier == dn2.OccupiedPartitionIdentifier || visible)
                {
                    dnVis.Add(dn2);
                }

                // Removes dn from its own group after each inner pass, because dn always matches
                // its own partition and would otherwise be added.
                if (!includeSelfInGroup)
                {
                    dnVis.Remove(dn);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the template for a morphology in the current domain and places a new enemy at the
    /// given cell. It skips the deadnaut-in-room check, prints the enemy's status, and returns
    /// false when the morphology has no template.
    /// </summary>
    public bool PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies morphology, Point point)
    {
        AgentTemplate template = null;

        if (!DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.TryGetValue(morphology, out template))
        {
            Debug.LogWarning("Could not find template for enemy morphology");
            return false;
        }

        EnemyAgentGameModel enemyModel = new EnemyAgentGameModel(template);
        return CreateAndPlaceEnemy(point, enemyModel, null, true, true);
    }

    /// <summary>
    /// Places a random sentinel template at the cell. It first records the artifact in the location
    /// model, then spawns the SentinelGameEntity at that cell's world position under the entity
    /// anchor.
    /// </summary>
    public void PlaceSentinelAtCursor(Point point)
    {
        ArtifactTemplate sentinelTemplate = RootTemplateManager.Instance.artifacts.templatesWithFurnitureAndCombatProperties().Random();
        ArtifactGameModel artifactModel = new ArtifactGameModel();
        artifactModel.FromTemplate(sentinelTemplate);

        GetGameModel<LocationGameModel>().PlaceArtifact(point, artifactModel);

        EntityManager.GetNewGameEntityForWorld<SentinelGameEntity>(EntityAnchor.transform, ModelToWorldPosition(point), artifactModel);
    }

    /// <summary>
    /// Places an enemy at a cell, or at a substitute cell if the first is blocked. It spawns the
    /// entity, binds the model, registers knowledge and returns true; it returns false when refused
    /// or when no free cell exists.
    /// </summary>
    public bool CreateAndPlaceEnemy(Point point, EnemyAgentGameModel enemyModel, HashSet<Point> previousPlacedEnemyPoints = null, bool skipDeadnautCheck = false, bool outputStats = false)
    {
        // The partition lookup indexes partitionOwner directly, so a point outside the grid throws
        // before any other check runs.
        PartitionGameEntity partition = GetPartitionByModelPosition(point);

        if (!skipDeadnautCheck)
        {
            if (EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Any(x => x.OccupiedPartition == partition))
            {
                return false;
            }
        }

        // Overwrites point with the substitute cell, so every later step and the
        // previousPlacedEnemyPoints entry use the cell actually chosen.
        if (!CheckAndSubstitutePlacementPoint(point, out point, previousPlacedEnemyPoints))
            return false;

        if (enemyModel.template == null)
            throw new Exception("Can't place enemy, no enemy template");

        //--------- now instantiate in world, and copy over the info ---------
        Vector3 worldPos = ModelToWorldPosition(point);
        // The grid's world positions have y = 0, so the height comes from the entity anchor.
        worldPos.y = EntityAnchor.transform.position.y;
        EnemyAgentGameEntity newEnemy = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(EntityAnchor.transform, worldPos);
        // The model is assigned before FinaliseGeneration and UpdateModelPosition, which run on
        // the entity with its model already bound.
        newEnemy.AssignModel(enemyModel);
        newEnemy.FinaliseGeneration();
        newEnemy.UpdateModelPosition(point, null);

        // Enemies with no knowledge yet are registered in full. Enemies that already have
        // knowledge are only added to the individuals table, and an enemy already listed is left
        // as it is.
        if (enemyModel.Knowledge == null)
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.Register<EnemyAgentGameModel>(enemyModel);
        }
        else if (!DomainGameEntity.CurrentDomain.KnowledgeManager.EnemyAgentIndividuals.ContainsKey(enemyModel))
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.EnemyAgentIndividuals.Add(enemyModel, enemyModel.Knowledge);
        }

        if (enemyModel.template.Knowledge == null)
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.Register<AgentTemplate>(enemyModel.template);
        }

        if (previousPlacedEnemyPoints != null)
        {
            previousPlacedEnemyPoints.Add(point);
        }

        // This check runs after the entity is in the world and registered, so when it throws, the
        // enemy stays placed.
        if ((enemyModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY] != null) && (newEnemy.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK) == null))
        {
            throw new Exception("Primary equipped - " + enemyModel.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY].name + " but not for attack. ");
        }

        if (outputStats)
        {
            enemyModel.OutputStatus();
        }

        return true;
    }
    #region Properties

    public SectorGameEntity ParentSector { get { return parentSector; } }

    /// <summary>
    /// Also reparents this location's transform under the sector. UnloadLocation relies on
    /// ParentSector to put the location back there.
    /// </summary>
    public void SetParentSector(SectorGameEntity sector)
    {
        parentSector = sector;
        transform.parent = parentSector.transform;
    }

    public static LocationGameEntity CurrentLocation { get { return currentLocation; } }
    /// <summary>
    /// Model and world grids share the same size of 5, so one cell spans 1 / 5 = 0.2 units in both.
    /// </summary>
    public static int ModelGridSize { get { return modelGridSize; } }

    public bool InGenerationMode { get { return inGenerationMode; } }

    public GameObject PartitionAnchor { get { return partitionAnchor; } }
    public GameObject EntityAnchor { get { return entityAnchor; } }
    public GameObject ArtifactAnchor { get { return artifactAnchor; } }
    public GameObject NodeAnchor { get { return nodeAnchor; } }

    public Dictionary<Point, Vector3> LocationGrid { get { return locationGrid; } }
    public Dictionary<Point, int> PartitionOwners { get { return partitionOwner; } }
    public Dictionary<int, PartitionGameEntity> Partitions { get { return partitions; } }
    public PartitionGameEntity StartingPartition { get { return startingPartition; } }
    public Dictionary<PartitionGameModel, PartitionGameEntity> PartitionsByModel { get { return partitionsByModel; } }

    #endregion

    #region Location Generation

    static int worldGridSize = 5;
    static int modelGridSize = 5;

    static bool isLocationLoaded = false;
    public static bool IsLocationLoaded { get { return isLocationLoaded; } }

    /// <summary>
    /// Makes a location current and builds it. The order matters: GenerateLocation sets MapWidth
    /// and MapHeight, which the fog of war needs, and the object is activated before the UI is
    /// built and before UpdateCaches starts on it. The loaded flag is set last, so an exception
    /// midway leaves currentLocation assigned while IsLocationLoaded stays false.
    /// </summary>
    public static void LoadLocation(LocationGameEntity location)
    {
        if (isLocationLoaded)
        {
            throw new System.Exception("A location is already loaded. Unload it first!");
        }

        if (location.GameModel == null)
        {
            throw new System.Exception("Location does not have a model, so it cannot be loaded!");
        }

        currentLocation = location;
        location.GenerateLocation();

        location.FirstEncounterSetup();

        currentLocation.gameObject.SetActive(true);

        LocationUserInterfaceObject locUI = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
        locUI.CreateLocationOutlineVisualEffect();
        locUI.CreateLocationFogOfWar(location.MapWidth, location.MapHeight);

        locUI.GenerateNodeGraphVisuals();

        locUI.GenerateLocationSnapshotTextures();

        currentLocation.StartCoroutine(currentLocation.UpdateCaches());

        isLocationLoaded = true;
    }

    /// <summary>
    /// Tears down the current location. It stops all of its coroutines (cache refresh, destruction
    /// and pending zombie spawns), clears static node, tag and effect data, recycles the entities
    /// of the listed types, and parks deadnauts in the current sector.
    /// </summary>
    public static void UnloadLocation()
    {
        if (!isLocationLoaded)
        {
            throw new System.Exception("A location is not loaded!");
        }

        currentLocation.StopAllCoroutines();
        TagViewControl.ClearAllTags();
        NodeGameEntity.ClearAllNodeData();
        NetworkNodeUserInterfaceObject.ClearAllNetworkNodeUIData();
        NetworkNodeGameEntity.ClearAllNetworkNodeData();
        PowerNodeGameEntity.ClearAllPowerNodeData();
        SpecialEffectsManager.DestroyAllSpecialEffects();

        // Entity types recycled on unload. Deadnauts are not listed and are kept below.
        HashSet<Type> safeTypes = new HashSet<Type>();
        safeTypes.Add(typeof(EnemyAgentGameEntity));
        safeTypes.Add(typeof(AlienAgentGameEntity));
        safeTypes.Add(typeof(GhostAgentGameEntity));
        safeTypes.Add(typeof(LureAgentGameEntity));
        safeTypes.Add(typeof(MineGameEntity));
        safeTypes.Add(typeof(CapturedDeadnautAgentGameEntity));
        safeTypes.Add(typeof(DoorGameEntity));
        safeTypes.Add(typeof(ArtifactGameEntity));
        safeTypes.Add(typeof(PartitionGameEntity));
        safeTypes.Add(typeof(WatcherGameEntity));
        safeTypes.Add(typeof(WallGameEntity));
        safeTypes.Add(typeof(NodeGameEntity));
        safeTypes.Add(typeof(PowerNodeConnectorGameEntity));
        safeTypes.Add(typeof(NetworkNodeConnectorGameEntity));
        safeTypes.Add(typeof(SentinelGameEntity));
        safeTypes.Add(typeof(EnemySpawnerGameEntity));
        safeTypes.Add(typeof(PowerControllerGameEntity));
        safeTypes.Add(typeof(PortalGameEntity));
        safeTypes.Add(typeof(MysteriousArtifactGameEntity));

        EntityManager.ClearGameEntityProvidersCaches();

        foreach (GameEntity entity in EntityManager.GetAllEntities())
        {
            Type t = entity.GetType();
            // Matches an entity's exact type or its immediate base type, so a class two levels
            // below a listed type is not recycled.
            if (safeTypes.Contains(t) || safeTypes.Contains(t.BaseType))
            {
                entity.Recycle();
            }
        }

        LocationUserInterfaceObject locUI = currentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
        locUI.DisableLocationFogOfWar();
        locUI.ClearSubPowerLines();

        // Deadnauts are moved under the current sector and deactivated instead of recycled, so
        // they outlive the location.
        foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
        {
            Component deadnautComponent = deadnaut;
            deadnautComponent.gameObject.transform.parent = SectorGameEntity.CurrentSector.transform;
            deadnautComponent.gameObject.SetActive(false);
        }

        // With the providers nulled, GetAccessiblePointsAroundPoint returns an empty array. Calls
        // that use the providers directly, such as CanReachPositionFromPosition, throw.
        currentLocation.pathCollidersProvider = null;
        currentLocation.visionOcclusionProvider = null;
        currentLocation.gameObject.SetActive(false);
        currentLocation.transform.parent = currentLocation.ParentSector.transform;
        currentLocation = null;
        isLocationLoaded = false;
    }

    /// <summary>
    /// Computes the world-space centre of every cell in a partition. It lays a w by h grid of cell
    /// centres around the partition's local origin, then maps each one through the partition
    /// transform.
    /// </summary>
    private void GenerateGridInformation(PartitionGameEntity partition)
    {
        Vector3 zeroPoint = Vector3.zero;
        float gridIncrement = GetWorldGridIncrement();
        float gridHalfIncrement = gridIncrement / 2;

        PartitionGameModel partitionModel = partition.GetGameModel<PartitionGameModel>();
        int w = (int)partitionModel.w;
        int h = (int)partitionModel.h;

        // Reads the quaternion's y component, which is non-zero for the 90-degree turn
        // GenerateLocation applies, and then swaps width and height.
        if (partition.transform.rotation.y != 0)
        {
            GeneralUtilities.Swap(ref w, ref h);
        }

        // The first cell centre, half a cell in from the top-left corner. For w = 4, h = 2 and an
        // increment of 0.2 it sits at x = -0.4 + 0.1 = -0.3 and z = 0.2 - 0.1 = 0.1. The loops
        // then step +x and -z, so the cells run x = -0.3, -0.1, 0.1, 0.3 and z = 0.1, -0.1.
        Vector3 topLeft = new Vector3(zeroPoint.x - (w * gridIncrement / 2) + gridHalfIncrement, 0, zeroPoint.z + (h * gridIncrement / 2) - gridHalfIncrement);
        Vector3[,] partitionGridDimentions = new Vector3[w, h];

        for (int x = 0; x < w; x++)
        {
            for (int z = 0; z < h; z++)
            {
                Vector3 offset = new Vector3(x * gridIncrement, 0f, z * -gridIncrement);
                partitionGridDimentions[x, z] = partition.transform.TransformPoint(topLeft + offset);
            }
        }

        RegisterGridInformation(partitionGridDimentions, partition.PartitionIdentifier);
    }

    static Dictionary<string, GameObject> partitionPrefabs = new Dictionary<string, GameObject>();
    static GameObject corridorPrefab;

    /// <summary>
    /// Loads the corridor prefab and the partition prefabs once per run, into static fields shared
    /// by all locations.
    /// </summary>
    private static void InitialisePrefabs()
    {
        if (corridorPrefab == null)
        {
            corridorPrefab = Resources.Load<GameObject>("Prefabs/Partitions/Corridor");
        }

        if (partitionPrefabs.Count == 0)
        {
            GameObject[] allPartitions = Resources.LoadAll<GameObject>("Prefabs/Partitions");
            foreach (GameObject p in allPartitions)
            {
                if (p.name == "Corridor")
                    continue;

                // Takes the text after a prefab name's last space and splits it on 'x'. A name
                // ending in " 3x4" is registered as both "3x4" and "4x3", so rotated rooms reuse
                // one prefab. A name with no space makes Substring throw, and a size claimed by
                // two prefabs makes Add throw.
                string[] splitPartition = p.name.Substring(p.name.LastIndexOf(" ")).Trim().Split('x');
                partitionPrefabs.Add(splitPartition[0] + "x" + splitPartition[1], p);
                if (splitPartition[0] != splitPartition[1])
                {
                    partitionPrefabs.Add(splitPartition[1] + "x" + splitPartition[0], p);
                }
            }
        }
    }

    /// <summary>
    /// Builds the scene for the location model. It instantiates, positions and rotates a prefab per
    /// partition, collects each partition's cells, and then finalises the model grid. Doors,
    /// artifacts, corpses, sentinels, walls and both node graphs are added only after that, since
    /// they need the finalised grid's coordinate conversions.
    /// </summary>
    private void GenerateLocation()
    {
        inGenerationMode = true;
        InitialisePrefabs();

        LocationGameModel locModel = GetGameModel<LocationGameModel>();
        float rescaleFactor = GetModelGridIncrement();
        Vector3 dimension = Vector3.zero;

        Vector3 startingPosition = Vector3.zero;
        bool firstRoom = true;
        partitions.Clear();
        partitionsByModel.Clear();
        partitionOwner.Clear();
        locationGrid.Clear();
        cellsInPartition.Clear();
        partitions.Clear();
        // Clearing gridFinalised lets FinaliseWorldGrid run again for this rebuild.
        gridFinalised = false;

        pathFinder = new PathFinder();
        topLeftBounds = Point.Empty;

        PartitionGameModel startingRoom = locModel.HatchRooms.First();
        foreach (PartitionGameModel p in locModel.Partitions)
        {
            GameObject go;
            // Any partition one cell wide or tall uses the stretchable corridor prefab, sized to
            // its longer side. A 1x6 partition gets length 6.
            if ((p.w == 1) || (p.h == 1))
            {
                go = Instantiate(corridorPrefab);
                go.name = corridorPrefab.name;
                go.GetComponent<PartitionUserInterfaceObject>().SetCorridorLength((p.h > p.w) ? p.h : p.w);
            }
            else
            {
                string partitionType = p.w.ToString() + "x" + p.h.ToString();
                GameObject partitionPrefab;

                // The indexer's KeyNotFoundException is replaced with one that names the missing
                // size, such as "Prefab not found for partition size: 7x3".
                try
                {
                    partitionPrefab = partitionPrefabs[partitionType];
                }
                catch
                {
                    throw new KeyNotFoundException("Prefab not found for partition size: " + partitionType);
                }

                go = Instantiate(partitionPrefab);
                go.name = partitionPrefab.name;
            }

            go.transform.parent = partitionAnchor.transform;
            PartitionGameEntity partitionInstance = go.GetComponent<PartitionGameEntity>();
            partitionInstance.SetPartitionIdentifier();
            partitionInstance.AssignModel(p);

            Vector3 position = startingPosition;
            if (!firstRoom)
            {
                // Positions are each partition's centre, in model units times 0.2, measured from
                // the first partition's centre, with model y flipped onto -z. A partition at x1 =
                // 10 with w = 4 has centre x (10 + 2) * 0.2 = 2.4 before the first partition's
                // offset is subtracted.
                position = new Vector3(((p.x1 + p.w / 2) * rescaleFactor), 0, -((p.y1 + p.h / 2) * rescaleFactor)) - dimension;
            }
            else
            {
                // The first partition in the model's list sits at the origin, and its centre
                // becomes the offset for every later one. This need not be the starting room.
                dimension = new Vector3(((p.x1 + p.w / 2) * rescaleFactor), 0, -((p.y1 + p.h / 2) * rescaleFactor));
            }

            firstRoom = false;

            // A square corridor, which is a 1x1 cell, turns 90 degrees when its y1 falls inside
            // the vertical span of some connected partition, that is, when it links rooms side by
            // side.
            if (partitionInstance.IsCorridor && (p.w == p.h))
            {
                foreach (PartitionGameModel connectingP in p.connections)
                {
                    if (connectingP == null)
                        continue;

                    if ((p.y1 >= connectingP.y1) && (p.y1 <= connectingP.y2))
                    {
                        go.transform.localRotation = Quaternion.Euler(0, 90, 0);
                        break;
                    }
                }
            }
            else
            {
                // Non-corridor partitions and non-square corridors are turned 90 degrees when
                // wider than tall, matching the prefab lookup that registered both orientations.
                if (p.w > p.h)
                {
                    go.transform.localRotation = Quaternion.Euler(0, 90, 0);
                }
            }

            // The position is set after the rotation, and both must be in place before
            // GenerateGridInformation reads the transform.
            go.transform.localPosition = position;

            partitionInstance.SetParentLocation(this);
            GenerateGridInformation(partitionInstance);
            partitions.Add(partitionInstance.PartitionIdentifier, partitionInstance);
            partitionsByModel.Add(p, partitionInstance);

            if (p == startingRoom)
            {
                startingPartition = partitionInstance;
            }
        }

        // Both providers are set before FinaliseWorldGrid and the content placement below, which
        // may query blocked or occluded cells.
        pathCollidersProvider = EntityManager.Instance;
        visionOcclusionProvider = EntityManager.Instance;

        FinaliseWorldGrid();

        DoorGameEntity.AddDoorsToLocation(this);
        ArtifactGameEntity.AddArtifactsToLocation(this);
        AlienAgentGameEntity.AddCorpsesToLocation(this);
        SentinelGameEntity.AddSentinelsToLocation(this);
        WallGameEntity.AddWallsToLocation(this);

        NodeGameEntity.GenerateNodeGraphNew<NetworkNodeGameEntity>(this, locModel.NetworkGraph, false, true);
        NodeGameEntity.GenerateNodeGraphNew<PowerNodeGameEntity>(this, locModel.PowerGraph, true, false);

        inGenerationMode = false;
    }

    public LocationGameEntity()
    {
        locationGenerated = false;
    }

    /// <summary>
    /// Adds each cell centre to locationGrid and partitionOwner, keyed by its position divided by
    /// the cell size and rounded. A centre at (0.4, 0, -0.6) becomes key (2, -3). It also tracks
    /// the smallest X and largest Y seen, so FinaliseWorldGrid can shift every key to start at
    /// zero. Two partitions that share a cell make Add throw.
    /// </summary>
    private void RegisterGridInformation(Vector3[,] grid, int partitionID)
    {
        float gridIncrement = GetWorldGridIncrement();

        Vector3[,] rg = grid;

        int i1 = rg.GetUpperBound(0);
        int j1 = rg.GetUpperBound(1);

        for (int i = rg.GetLowerBound(0); i <= i1; i++)
        {
            for (int j = rg.GetLowerBound(1); j <= j1; j++)
            {
                Vector3 pos = rg[i, j];
                Point gridPos = new Point(Mathf.RoundToInt(pos.x / gridIncrement), Mathf.RoundToInt(pos.z / gridIncrement));
                locationGrid.Add(gridPos, pos);
                partitionOwner.Add(gridPos, partitionID);

                // topLeftBounds starts at Point.Empty, so its X never rises above 0 and its Y
                // never falls below 0, whatever the cells are.
                if (gridPos.X <= topLeftBounds.X)
                    topLeftBounds.X = gridPos.X;

                if (gridPos.Y >= topLeftBounds.Y)
                    topLeftBounds.Y = gridPos.Y;
            }
        }
    }

    /// <summary>
    /// Cell centres in world space keyed by cell. Keys are raw until FinaliseWorldGrid rewrites
    /// them to model coordinates.
    /// </summary>
    Dictionary<Point, Vector3> locationGrid = new Dictionary<Point, Vector3>();
    /// <summary>
    /// Maps each cell to the identifier of the partition that owns it, re-keyed alongside
    /// locationGrid.
    /// </summary>
    Dictionary<Point, int> partitionOwner = new Dictionary<Point, int>();
    /// <summary>
    /// Filled by FinaliseWorldGrid with each partition's cells in model coordinates; the cell
    /// queries below read from it.
    /// </summary>
    Dictionary<int, HashSet<Point>> cellsInPartition = new Dictionary<int, HashSet<Point>>();

    Dictionary<int, PartitionGameEntity> partitions = new Dictionary<int, PartitionGameEntity>();
    Dictionary<PartitionGameModel, PartitionGameEntity> partitionsByModel = new Dictionary<PartitionGameModel, PartitionGameEntity>();

    /* Start from corner of each grid
     * x will "constantly" increase from left to right as map is scanned until cell is found that is blocked
     * When cell blocked, move down by 1, and put x back to minimum. Then continue. 
     * 
     * Tracks highest point of X=x, Y=y
     * 
     * for each x point if we haven't found a block, we closeTopLeft[x] = y
     * 
     * */
    Point topLeftBounds = Point.Empty;

    /// <summary>
    /// Stops FinaliseWorldGrid from re-keying the already-relative grid a second time.
    /// </summary>
    bool gridFinalised = false;

    /// <summary>
    /// Returns the world x/z of model cell (0,0) and of the far corner of the collision grid. It
    /// also draws debug lines at both corners that stay visible for 100 seconds.
    /// </summary>
    public void GetLocationWorldBounds(out Vector2 minBounds, out Vector2 maxBounds)
    {
        Vector3 minP = ModelToWorldPosition(new Point(0, 0));
        minBounds = new Vector2(minP.x, minP.z);

        Debug.DrawLine(minP, minP + Vector3.up * 10, Color.cyan, 100);

        Vector3 maxP = ModelToWorldPosition(new Point(pathFinder.CollisionGrid.GetUpperBound(0), pathFinder.CollisionGrid.GetUpperBound(1)));
        maxBounds = new Vector2(maxP.x, maxP.z);

        Debug.DrawLine(maxP, maxP + Vector3.up * 10, Color.yellow, 100);
    }

    /// <summary>
    /// Moves every selected deadnaut onto one cell, but only if that cell is among the partition's
    /// unblocked cells. All of them take the first deadnaut's height.
    /// </summary>
    public void TeleportSelectedDeadnautsToCursor(Point modelPosition)
    {
        PartitionGameEntity destination = GetPartitionByModelPosition(modelPosition);

        if (destination == null)
        {
            return;
        }

        if (!GetAvailableCellsInPartition(destination, false).Contains(modelPosition))
        {
            return;
        }

        List<DeadnautAgentGameEntity> deadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
        if (deadnauts.Count > 0)
        {
            Vector3 destinationWorldPosition = ModelToWorldPosition(modelPosition);
            destinationWorldPosition.y = deadnauts.First().transform.position.y;

            deadnauts.ForEach(x => x.transform.position = destinationWorldPosition);
        }
    }

    /// <summary>
    /// Despite the name, returns a fraction clamped to 0..1. With scaleByMax, power 150 against a
    /// maximum core output of 300 gives 0.5; without it, the divisor is 100, so 150 gives 1.5,
    /// which clamps to 1.
    /// </summary>
    public float GetPowerInPartitionAsPercentage(PartitionGameEntity partition, bool scaleByMax = true)
    {
        if (partition == null)
        {
            return 0;
        }

        float power = GetGameModel<LocationGameModel>().GetPowerInPartition(partition.GetGameModel<PartitionGameModel>());
        float maxPower = 100f;

        if (scaleByMax)
        {
            maxPower = GetGameModel<LocationGameModel>().MaxPossibleCoreOutput;
        }

        return Mathf.Clamp01(power / maxPower);
    }

    public int PartitionsDestroyed { get { return partitionsDestroyed.Count; } }

    /// <summary>
    /// Partitions whose integrity fell to 10 or below from a direct hit in DamageStructure;
    /// PartitionsDestroyed reports the count.
    /// </summary>
    HashSet<PartitionGameEntity> partitionsDestroyed = new HashSet<PartitionGameEntity>();
    /// <summary>
    /// Lazily filled cache of power-damaged partitions, cleared by UpdateCaches every 0.2 seconds.
    /// </summary>
    HashSet<PartitionGameEntity> partitionsWithDamagedPower = new HashSet<PartitionGameEntity>();

    public bool IsPartitionPowerDamaged(PartitionGameEntity partition)
    {
        if (noDamagedPowerPartitions)
        {
            return false;
        }

        // An empty set means the cache has not been filled in this cycle, so the model is asked
        // once and its partitions are mapped to entities. A model partition without an entity
        // makes the PartitionsByModel lookup throw.
        if (partitionsWithDamagedPower.Count == 0)
        {
            using (PooledHashSet<PartitionGameModel> damagedPartitions = GetGameModel<LocationGameModel>().GetDamagedPowerPartitions())
            {
                partitionsWithDamagedPower.UnionWith(damagedPartitions.Select(x => PartitionsByModel[x]));
            }

            // Once no damaged partition is found, the flag makes later calls return false
            // without querying the model again, until UpdateCaches clears it.
            if (partitionsWithDamagedPower.Count == 0)
            {
                noDamagedPowerPartitions = true;
                return false;
            }
        }

        return partitionsWithDamagedPower.Contains(partition);
    }

    /// <summary>
    /// Applies structural damage where a projectile hit the world. The damage type comes from the
    /// attack, and a blast that did damage shakes the game camera.
    /// </summary>
    private void DamageStructure(Combat.Projectile projectile)
    {
        Combat.ICombatAttacker attacker = projectile.Attacker;
        if (attacker != null)
        {
            // Projectiles fired by sentinels or enemy agents never damage structure.
            if (attacker is SentinelGameEntity || attacker is EnemyAgentGameEntity)
            {
                return;
            }
        }

        ArtifactTemplateManager.DamageMethods type;
        // An attack with separate model data uses the key of its first model penetration as the
        // damage type. Otherwise the attack's class decides, and unknown classes or a missing
        // attack count as melee.
        if (projectile.SourceAttack != null && projectile.SourceAttack.HasSeparateModelAttackData && projectile.SourceAttack.ModelPenetrations.Count > 0)
        {
            type = projectile.SourceAttack.ModelPenetrations.First().Key;
        }
        else if (projectile.SourceAttack != null)
        {
            if (projectile.SourceAttack is Combat.MeleeAttack)
            {
                type = ArtifactTemplateManager.DamageMethods.MELEE;
            }
            else if (projectile.SourceAttack is Combat.BallisticAttack)
            {
                type = ArtifactTemplateManager.DamageMethods.BALLISTIC;
            }
            else if (projectile.SourceAttack is Combat.BeamAttack)
            {
                type = ArtifactTemplateManager.DamageMethods.BEAM;
            }
            else if (projectile.SourceAttack is Combat.BlastAttack)
            {
                type = ArtifactTemplateManager.DamageMethods.BLAST;
            }
            else
            {
                type = ArtifactTemplateManager.DamageMethods.MELEE;
            }
        }
        else
        {
            type = ArtifactTemplateManager.DamageMethods.MELEE;
        }

        PartitionGameEntity partition = null;

        bool doDamage = false;

        // if they're within a partition, always do damage
        partition = GetPartitionForWorldPosition(projectile.Position);
        if (partition != null)
        {
            partition.DoStructuralDamage(type, projectile.Attacker as DeadnautAgentGameEntity);
            if (partition.GetGameModel<PartitionGameModel>().StructuralIntegrity <= 10)
            {
                partitionsDestroyed.Add(partition);
            }

            doDamage = true;
        }
        else // check rooms connected. 
        {
            // A hit outside every partition damages each partition that owns an accessible cell
            // next to the impact. Several such cells in one partition damage it once per cell, and
            // this branch never adds to partitionsDestroyed.
            Point p = WorldToModelPosition(projectile.Position);
            IEnumerable<Point> pointsAroundPoint = GetAccessiblePointsAroundPoint(p);
            foreach (Point x in pointsAroundPoint)
            {
                partition = GetPartitionByModelPosition(x);
                if (partition != null)
                {
                    partition.DoStructuralDamage(type, projectile.Attacker as DeadnautAgentGameEntity);
                    doDamage = true;
                }
            }
        }

        if (doDamage && (type == ArtifactTemplateManager.DamageMethods.BLAST))
        {
            TransitionManager.DoGameCameraShake(0.5f, 0.05f);
        }
    }

    /// <summary>
    /// Decides whether a non-melee projectile has hit the world, and applies structural damage
    /// whenever it has. A hit means the projectile is outside the band from floor 0 to ceiling
    /// 0.25, off the grid, or over a non-walkable cell.
    /// </summary>
    bool ICombatWorldCollisionProvider.CollidesWithWorld(Combat.Projectile projectile)
    {
        if (projectile.SourceAttack is Combat.MeleeAttack)
            return false;

        Vector3 position = projectile.Position;

        if ((position.y > ceilingHeight) || (position.y < floorHeight))
        {
            DamageStructure(projectile);
            return true;
        }

        bool exists = true;
        // The exists check runs first, so the grid index below only sees points that are keys in
        // locationGrid and lie within the collision grid.
        Point modelPos = WorldToModelPosition(position, out exists);

        if (!exists)
        {
            DamageStructure(projectile);
            return true;
        }

        // The collision grid holds true for walkable cells, so false here means solid.
        if (!CollisionGrid[modelPos.X, modelPos.Y])
        {
            DamageStructure(projectile);
            return true;
        }

        return false;
    }

    public bool DoingShipDestruction { get { return doingShipDestruction; } }
    /// <summary>
    /// Guards DoShipDestruction against running twice, and ends the "explodeLocation" transition
    /// effect once reset.
    /// </summary>
    bool doingShipDestruction = false;
    /// <summary>
    /// Partitions the cascade has already started exploding, so one reached through several
    /// connections explodes once.
    /// </summary>
    HashSet<PartitionGameEntity> explodedPartitions = new HashSet<PartitionGameEntity>();

    /// <summary>
    /// Starts the ship's destruction sequence once: it registers a transition that runs until the
    /// cascade finishes, hides node graphs and partition overlays, clears tags, projectiles and
    /// effects, and starts the cascade coroutine.
    /// </summary>
    public void DoShipDestruction()
    {
        if (doingShipDestruction)
            return;

        doingShipDestruction = true;

        TransitionManager.AddRunningTransitionEffect("explodeLocation", new System.Func<bool>(() => !doingShipDestruction));

        NodeGameEntity.SetNodeGraphVisibility<PowerNodeGameEntity>(false);
        NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(false);

        PartitionUserInterfaceObject.ShowPartitionOverlayText = false;
        foreach (PartitionGameEntity pge in EntityManager.GetEntitiesOfType<PartitionGameEntity>())
        {
            pge.GetUserInterfaceObject<PartitionUserInterfaceObject>().UpdateOverlayTextVisibility();
        }

        TagViewControl.ClearAllTags();
        Combat.Projectile.DestroyAllProjectiles();
        SpecialEffectsManager.DestroyAllSpecialEffects();

        StartCoroutine(CascadingLocationDestructor());
    }

    /// <summary>
    /// Pauses game time, starts the explosion chain at the partition with the highest structural
    /// integrity, then fades the fog of war toward 0 at 1 per second each frame. The loop ends only
    /// once every partition reports HasExploded.
    /// </summary>
    IEnumerator CascadingLocationDestructor()
    {
        TimeManager.PauseTime();
        TransitionManager.DoWorldCameraShake(2.5f, 0.05f);

        PartitionGameEntity topPartition = Partitions.OrderByDescending(x => x.Value.GetGameModel<PartitionGameModel>().StructuralIntegrity).First().Value;

        this.GetUserInterfaceObject<LocationUserInterfaceObject>().ExplodeHull();
        StartCoroutine(ExplodePartitionAndConnectingPartitions(topPartition));

        GlitchManager.SetSpikeGlitchingState(false);
        GlitchManager.SetSignalOverride(0.8f);

        while (true)
        {
            LocationUserInterfaceObject.SetFogOfWarOpacity(Mathf.MoveTowards(LocationUserInterfaceObject.FogOfWarAlpha, 0, 1.0f * Time.deltaTime));

            bool finished = true;
            foreach (PartitionGameEntity p in Partitions.Values)
            {
                if (!p.HasExploded)
                {
                    finished = false;
                    break;
                }
            }

            if (finished)
            {
                break;
            }

            yield return null;
        }

        LocationUserInterfaceObject.SetFogOfWarOpacity(0);
        doingShipDestruction = false;
    }

    /// <summary>
    /// Explodes one partition, waits 0.25 to 0.4 seconds, then starts a separate coroutine for each
    /// connected partition not yet exploded. The blast spreads outward through the connection
    /// graph, one step per delay.
    /// </summary>
    IEnumerator ExplodePartitionAndConnectingPartitions(PartitionGameEntity partition)
    {
        // Two parents can start a coroutine for the same neighbour in one frame; the second one
        // skips the effect and the wait but still walks the connections.
        if (!explodedPartitions.Contains(partition))
        {
            explodedPartitions.Add(partition);
            partition.GetUserInterfaceObject<PartitionUserInterfaceObject>().DoPartitionExplosionEffect();
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 0.4f));
        }

        foreach (PartitionGameModel p in partition.GetGameModel<PartitionGameModel>().connections)
        {
            PartitionGameEntity connectingE = PartitionsByModel[p];
            if (!explodedPartitions.Contains(connectingE))
            {
                StartCoroutine(ExplodePartitionAndConnectingPartitions(connectingE));
            }
        }
    }

    /// <summary>
    /// Runs for as long as the location is loaded. Every 0.2 seconds it returns the visibility
    /// result arrays to the pool and clears their cache, marks each cached path invalid without
    /// removing it, and resets the damaged-power cache and its flag.
    /// </summary>
    IEnumerator UpdateCaches()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);

        while (true)
        {
            foreach (KeyValuePair<PathFinder.PointPair, bool[]> p in cachedVisibilityPoints)
            {
                availableResultBools.Push(p.Value);
            }

            cachedVisibilityPoints.Clear();

            foreach (CacheList<Point> pl in cachedPathingPoints.Values)
            {
                pl.Invalidate();
            }

            partitionsWithDamagedPower.Clear();
            noDamagedPowerPartitions = false;

            yield return wfs;
        }
    }

    /// <summary>
    /// Visibility results per from/to pair, valid until the next UpdateCaches cycle. Index 0 holds
    /// visibility and index 1 holds whether the line passed a diagonal.
    /// </summary>
    Dictionary<PathFinder.PointPair, bool[]> cachedVisibilityPoints = new Dictionary<PathFinder.PointPair, bool[]>(1024);
    /// <summary>
    /// Cached paths per from/to pair, kept across cycles but marked invalid by UpdateCaches.
    /// </summary>
    Dictionary<PathFinder.PointPair, CacheList<Point>> cachedPathingPoints = new Dictionary<PathFinder.PointPair, CacheList<Point>>(1024);
    /// <summary>
    /// Pool of two-element arrays reused by AreModelPointsVisible, refilled from the visibility
    /// cache each cycle.
    /// </summary>
    Stack<bool[]> availableResultBools = new Stack<bool[]>();

    /// <summary>
    /// World-space height band used by CollidesWithWorld: anything above 0.25 or below 0 counts as
    /// hitting the structure.
    /// </summary>
    readonly float ceilingHeight = 0.25f;
    readonly float floorHeight = 0f;

    /// <summary>
    /// Schedules a zombie enemy to rise where an agent stands now. For an enemy, its stored zombie
    /// deadnaut model is used instead of its own. The renderer's material is cloned now, so the
    /// zombie keeps the current look.
    /// </summary>
    public void QueueDeadnautToZombieSpawn(AgentGameEntity deadnaut)
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
        {
            return;
        }

        AgentGameModel deadnautModel = deadnaut.GetGameModel<AgentGameModel>();
        if (deadnaut is EnemyAgentGameEntity)
        {
            deadnautModel = (deadnaut as EnemyAgentGameEntity).ZombieDeadnautModel;
        }

        StartCoroutine(DeadnautZombieSpawner(deadnautModel, UnityEngine.Object.Instantiate(deadnaut.GetUserInterfaceObject().Renderer.sharedMaterial), deadnaut.transform.position));
    }

    /// <summary>
    /// After a random 10 to 25 seconds, places a TYPE_A enemy at the recorded cell, then gives it
    /// the deadnaut model and the cloned material. If the domain has no TYPE_A template, the
    /// template stays null and CreateAndPlaceEnemy throws.
    /// </summary>
    IEnumerator DeadnautZombieSpawner(AgentGameModel deadnaut, Material deadnautMaterial, Vector3 position)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 25f));

        if (!IsLocationLoaded)
        {
            yield break;
        }

        AgentTemplate template;
        DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.TryGetValue(AgentTemplate.Morphologies.TYPE_A, out template);

        EnemyAgentGameModel enemyModel = new EnemyAgentGameModel(template);
        CreateAndPlaceEnemy(WorldToModelPosition(position), enemyModel, null, true, true);

        // Placement can fail when no free cell is found, so the entity is looked up from the model
        // and may be null. A model that is not a DeadnautAgentGameModel is passed on as null.
        EnemyAgentGameEntity enemy = EntityManager.ModelToEntity<EnemyAgentGameEntity>(enemyModel);
        if (enemy != null)
        {
            enemy.SetZombieDeadnautModel(deadnaut as DeadnautAgentGameModel);
            enemy.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetNewEnemyMaterial(deadnautMaterial);
        }
    }

    private int deadnautCaptureCount = 0;

    /// <summary>
    /// Occasionally turns a deadnaut into a captured copy inside a closed prison room. The attempt
    /// fails when no location is loaded, a capture already happened here, a captured deadnaut
    /// exists, or the 10% roll misses. It also fails when no prison room with a reachable free cell
    /// exists.
    /// </summary>
    public bool TryCaptureDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
        if (!isLocationLoaded)
        {
            return false;
        }

        // Only this class can change the private counter, and it only ever increments it, so each
        // location instance captures at most once.
        if (deadnautCaptureCount > 0)
        {
            return false;
        }

        if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
        {
            return false;
        }

        if (EntityManager.GetSingleEntityOfType<CapturedDeadnautAgentGameEntity>() != null)
        {
            return false;
        }

        // Proceeds only when the roll is 0.1 or lower, roughly one attempt in ten.
        if (UnityEngine.Random.Range(0f, 1f) > 0.1f)
        {
            return false;
        }

        PartitionGameModel deadnautPartition = deadnaut.OccupiedPartition != null ? deadnaut.OccupiedPartition.GetGameModel<PartitionGameModel>() : null;
        List<PartitionGameModel> prisonRooms = GetPrisonRooms(deadnautPartition);
        if (!prisonRooms.Any())
        {
            return false;
        }

        PartitionGameEntity chosenPartition;
        // Takes the best-ranked room from GetPrisonRooms, which puts cell-type rooms first and,
        // given a source, ranks them next by path distance.
        if (!PartitionsByModel.TryGetValue(prisonRooms.First(), out chosenPartition))
        {
            return false;
        }

        IEnumerable<Point> possibleLocations = GetReachableAvailableCellsInPartition(chosenPartition);
        if (!possibleLocations.Any())
        {
            return false;
        }

        Vector3 spawnPosition = ModelToWorldPosition(possibleLocations.Random());
        spawnPosition.y = EntityAnchor.transform.position.y;

        CapturedDeadnautAgentGameEntity capturedDeadnaut = EntityManager.GetNewGameEntityForWorld<CapturedDeadnautAgentGameEntity>(EntityAnchor.transform, spawnPosition);
        // Only a captured copy is spawned from the deadnaut's model; nothing here removes the
        // original deadnaut.
        capturedDeadnaut.SetCapturedDeadnautModel(deadnaut.GetGameModel<DeadnautAgentGameModel>());
        deadnautCaptureCount++;
        return true;
    }

    #endregion

    #region Pathing

    /// <summary>
    /// Multiplier on the room count for SpawnEnemyFromRandomPortal's global enemy cap.
    /// </summary>
    public int maxSpawnRate = 1;

    /// <summary>
    /// Scratch set reused by GetAccessiblePointsAroundPoint. The lazy sequence it returns reads
    /// this set when enumerated, so a later call that refills it changes earlier results.
    /// </summary>
    HashSet<Point> filterPointSet = new HashSet<Point>();

    /// <summary>
    /// Static scratch set shared by every location, used to gather door cells in
    /// GetPathToWorldPositionFromPosition.
    /// </summary>
    static HashSet<Point> tempPointHashset = new HashSet<Point>();

    bool cachedVisibilityChecks = false;

    /// <summary>
    /// Shared result object that Raycast fills and LastRaycastResult exposes; each call overwrites
    /// the previous result.
    /// </summary>
    static PathFinder.VisResults raycastResult = new PathFinder.VisResults();

    /// <summary>
    /// True marks a walkable cell; cells outside every partition are false.
    /// </summary>
    public bool[,] CollisionGrid { get { return pathFinder.CollisionGrid; } }

    /// <summary>
    /// 1 / 5 = 0.2 world units per cell.
    /// </summary>
    public static float GetWorldGridIncrement()
    {
        return 1.0f / worldGridSize;
    }

    public static float GetModelGridIncrement()
    {
        return 1.0f / modelGridSize;
    }

    public int MapWidth { get { return mapWidth; } }
    public int MapHeight { get { return mapHeight; } }

    int mapWidth = 0;
    int mapHeight = 0;

    /// <summary>
    /// Returns the pathfinder's accessible neighbours of a cell, avoiding the current dynamic
    /// obstacles. Without a path provider, before generation or after unload, it returns an empty
    /// array.
    /// </summary>
    public IEnumerable<Point> GetAccessiblePointsAroundPoint(Point point, bool removeDiagonals = false, bool removeAgents = false)
    {
        if (pathCollidersProvider == null)
            return new Point[0];

        HashSet<Point> obstacles = pathCollidersProvider.GetBlockedPoints();
        IEnumerable<Point> accessible = pathFinder.GetAccessiblePointsAroundPoint(point, obstacles, removeDiagonals);

        if (removeAgents)
        {
            filterPointSet.Clear();
            // Cells held by agents are excluded, except cells of aliens that are moving, which
            // stay available.
            filterPointSet.UnionWith(
                EntityManager.GetUncastEntitiesOfType<AgentGameEntity>().Where(x => !(x is AlienAgentGameEntity) || !((x as AgentGameEntity).IsMoving)).Select(x => (x as AgentGameEntity).ModelPosition)
            );
            accessible = accessible.Where(x => !filterPointSet.Contains(x));
        }

        return accessible;
    }

    /// <summary>
    /// Hands the pathfinder the occluded points at the moment of the call, for it to cache until
    /// DisableCachedVisibilityChecks.
    /// </summary>
    public void EnableCachedVisibilityChecks()
    {
        cachedVisibilityChecks = true;
        pathFinder.EnableDynamicCollisionCaching(visionOcclusionProvider.GetOccludedPoints());
    }

    public void DisableCachedVisibilityChecks()
    {
        cachedVisibilityChecks = false;
        pathFinder.DisableDynamicCollisionCaching();
    }

    /// <summary>
    /// Answers a visibility query from the per-cycle cache, or asks the pathfinder and stores the
    /// answer in a pooled array. Repeated queries within 0.2 seconds cost a dictionary lookup, and
    /// a pair is keyed in order, so (a,b) and (b,a) are cached apart.
    /// </summary>
    public bool AreModelPointsVisible(Point from, Point to, out bool throughDiagonal)
    {
        bool[] cachedValue;
        PathFinder.PointPair pp = new PathFinder.PointPair(from, to);
        if (!cachedVisibilityPoints.TryGetValue(pp, out cachedValue))
        {
            if (availableResultBools.Count > 0)
            {
                cachedValue = availableResultBools.Pop();
                cachedValue[0] = false;
                cachedValue[1] = false;
            }
            else
            {
                cachedValue = new bool[2];
            }

            cachedValue[0] = pathFinder.IsVisible(from, to, out throughDiagonal, visionOcclusionProvider.GetOccludedPoints());
            cachedValue[1] = throughDiagonal;
            cachedVisibilityPoints.Add(pp, cachedValue);
        }
        else
        {
            throughDiagonal = cachedValue[1];
        }

        return cachedValue[0];
    }

    /// <summary>
    /// Converts both ends with skipCheck, so positions outside the grid are not rejected here and
    /// go on to the model-point visibility test.
    /// </summary>
    public bool AreWorldPointsVisible(Vector3 from, Vector3 to, out bool throughDiagonal)
    {
        throughDiagonal = false;

        bool exists = true;
        Point fromModelPosition = WorldToModelPosition(from, out exists, true);
        if (!exists)
        {
            return false;
        }

        Point toModelPosition = WorldToModelPosition(to, out exists, true);

        if (!exists)
        {
            return false;
        }

        return AreModelPointsVisible(fromModelPosition, toModelPosition, out throughDiagonal);
    }

    public static PathFinder.VisResults LastRaycastResult { get { return raycastResult; } }

    /// <summary>
    /// Fills points with the cells between from and to and records details in the shared
    /// raycastResult.
    /// </summary>
    public void Raycast(IList<Point> points, Point from, Point to, bool ignoreCollision)
    {
        pathFinder.PointsBetween(points, from, to, raycastResult, true, true, ignoreCollision);
    }

    /// <summary>
    /// The first location to wake becomes current if none is set; LoadLocation overrides this
    /// later.
    /// </summary>
    protected override void OnAwake()
    {
        if (currentLocation == null)
        {
            currentLocation = this;
        }
    }

    /// <summary>
    /// Re-keys every cell so the grid starts at (0,0), with X growing to +x and Y growing toward
    /// -z. It builds each partition's cell set and the collision array, and sets the map size. With
    /// topLeftBounds (-5, 3), raw key (-2, 1) becomes (3, 2).
    /// </summary>
    private void FinaliseWorldGrid()
    {
        if (gridFinalised)
            return;

        gridFinalised = true;

        Dictionary<Point, Vector3> newGrid = new Dictionary<Point, Vector3>();
        Dictionary<Point, int> newPartitionMapping = new Dictionary<Point, int>();
        Vector2 maxBounds = Vector2.zero;

        foreach (var pair in locationGrid)
        {
            Point key = pair.Key;
            Vector3 value = pair.Value;
            int partitionID = partitionOwner[key];

            // Raw Y never exceeds topLeftBounds.Y, so the absolute value turns the downward
            // distance from the top edge into a positive row index.
            Point relativeKey = new Point(key.X - topLeftBounds.X, Mathf.Abs(key.Y - topLeftBounds.Y));

            if (relativeKey.X >= maxBounds.x)
                maxBounds.x = relativeKey.X;

            if (relativeKey.Y >= maxBounds.y)
                maxBounds.y = relativeKey.Y;

            newGrid.Add(relativeKey, value);
            newPartitionMapping.Add(relativeKey, partitionID);

            if (!cellsInPartition.ContainsKey(partitionID))
                cellsInPartition.Add(partitionID, new HashSet<Point>());

            cellsInPartition[partitionID].Add(relativeKey);
        }

        locationGrid = newGrid;
        partitionOwner = newPartitionMapping;

        pathFinder.GridDivider = 1;

        // The array is sized to the largest relative key plus one in each axis. Only cells that
        // exist are set true, so gaps between partitions stay false and count as solid.
        bool[,] collisionGrid = new bool[Mathf.RoundToInt(maxBounds.x) + 1, Mathf.RoundToInt(maxBounds.y) + 1];

        foreach (var pair in locationGrid)
        {
            Point key = pair.Key;
            collisionGrid[key.X, key.Y] = true;
        }

        pathFinder.CollisionGrid = collisionGrid;

        mapWidth = collisionGrid.GetUpperBound(0) + 1;
        mapHeight = collisionGrid.GetUpperBound(1) + 1;
    }

    /// <summary>
    /// Finds the shortest chain of connected partitions between two partitions. Edge cost is the
    /// distance between centres times 100, truncated: centres 3.5 apart cost 350.
    /// </summary>
    public List<PartitionGameEntity> GetPartitionsBetweenPartitions(PartitionGameEntity startPartition, PartitionGameEntity endPartition, bool dropLastIfCorridor = false)
    {
        DijkstraSolver<PartitionGameModel> ds = new DijkstraSolver<PartitionGameModel>(GetGameModel<LocationGameModel>().Partitions.ToArray(), x => x.connections.ToArray(), (x, y) => (int)(Vector2.Distance(x.centrePoint, y.centrePoint) * 100));
        PartitionGameModel[] results = ds.GetShortestPath(startPartition.GetGameModel<PartitionGameModel>(), endPartition.GetGameModel<PartitionGameModel>());

        // HashList keeps insertion order and skips duplicates. The list always starts with
        // startPartition and, when a path exists, ends with endPartition unless that is dropped
        // below.
        HashList<PartitionGameEntity> partitionsToStartAt = new HashList<PartitionGameEntity>(results.Length);
        partitionsToStartAt.Add(startPartition);

        if (results.Length != 0)
        {
            for (int i = 0; i < results.Length; i++)
            {
                PartitionGameEntity p1 = partitionsByModel[results[i]];
                if (!partitionsToStartAt.Contains(p1))
                {
                    partitionsToStartAt.Add(p1);
                }
            }

            if (!partitionsToStartAt.Contains(endPartition))
            {
                partitionsToStartAt.Add(endPartition);
            }

            // The corridor drop applies only when a path was found; with no path the result holds
            // just the start partition.
            if (dropLastIfCorridor && partitionsToStartAt.Last.IsCorridor)
            {
                partitionsToStartAt.Remove(partitionsToStartAt.Last);
            }
        }

        return partitionsToStartAt.ToList();
    }

    /// <summary>
    /// Builds the location's outline as a set of model cells. It fills each row between its first
    /// and last walkable cell and each column between its first and last, mirrors the shape top to
    /// bottom, then keeps the cells that have a missing neighbour. It returns an empty array before
    /// the grid is finalised.
    /// </summary>
    public IEnumerable<Point> GenerateLocationOutline()
    {
        if (!gridFinalised)
            return new Point[0];

        bool[,] collision = pathFinder.CollisionGrid;

        int maxX = collision.GetUpperBound(0);
        int maxY = collision.GetUpperBound(1);

        bool[] foundAny = new bool[maxX + 1];
        // Per column, X stores the first row with a walkable cell and Y the last, since the else
        // branch overwrites Y on every later hit.
        Point[] minPercol = new Point[maxX + 1];

        bool foundAnyForIteration = false;

        Point curPoint = new Point();
        HashSet<Point> geoPoints = new HashSet<Point>();
        Point centre = new Point();

        for (int y = 0; y <= maxY; y++)
        {
            //Mark zero for iteration start
            curPoint.X = -1;
            curPoint.Y = -1;

            //We've found no nodes for this iteration at a new point, so reset
            foundAnyForIteration = false;

            //Iterate along x
            for (int x = 0; x <= maxX; x++)
            {
                if (collision[x, y])
                {
                    if (!foundAny[x])
                    {
                        //We've found a new point to keep track of for Min X
                        foundAny[x] = true;
                        minPercol[x].X = y;
                    }
                    else
                    {
                        //We've found a max point now
                        minPercol[x].Y = y;
                    }

                    if (!foundAnyForIteration)
                    {
                        foundAnyForIteration = true;
                        // curPoint is reused per row: X holds the row's first walkable column and
                        // Y its last.
                        curPoint.X = x;
                    }
                    else
                    {
                        curPoint.Y = x;
                    }
                }
            }

            //Adding all of the points between our start and end 
            if (foundAnyForIteration)
            {
                for (int i = curPoint.X; i <= curPoint.Y; i++)
                {
                    Point newPoint = new Point(i, y);
                    geoPoints.Add(newPoint);
                    centre += newPoint;
                }
            }
        }

        //Now add the rest of the points that we've found. 
        for (int i = 0; i <= maxX; i++)
        {
            if (foundAny[i])
            {
                for (int j = minPercol[i].X; j <= minPercol[i].Y; j++)
                {
                    Point newPoint = new Point(i, j);
                    if (!geoPoints.Contains(newPoint))
                    {
                        geoPoints.Add(newPoint);
                        centre += newPoint;
                    }
                }
            }
        }

        // The combined renderer bounds of all partitions; its z centre is the mirror line.
        Bounds buildings = new Bounds();

        foreach (PartitionGameEntity partition in Partitions.Values)
        {
            var bounds = partition.GetUserInterfaceObject<UserInterfaceObject>().renderer.bounds;
            buildings.Encapsulate(bounds);
        }

        HashSet<Point> correctedPoints = new HashSet<Point>();

        foreach (Point point in geoPoints)
        {
            Vector3 worldPoint = ModelToWorldPosition(point);
            Vector3 mirror = new Vector3(worldPoint.x, worldPoint.y, worldPoint.z);

            // Each point is reflected to the same distance on the other side of the centre z,
            // making the outline symmetric top to bottom. Centre z 0 maps z = 1.2 to -1.2.
            if (worldPoint.z > buildings.center.z)
            {
                mirror.z = buildings.center.z - Mathf.Abs(worldPoint.z - buildings.center.z);
            }
            else
            {
                mirror.z = buildings.center.z + Mathf.Abs(worldPoint.z - buildings.center.z);
            }

            Point modelPoint = WorldToModelPosition(worldPoint);
            Point mirrorPoint = WorldToModelPosition(mirror);

            if (!correctedPoints.Contains(modelPoint))
                correctedPoints.Add(modelPoint);

            if (!correctedPoints.Contains(mirrorPoint))
                correctedPoints.Add(mirrorPoint);
        }

        HashSet<Point> finalPoints = new HashSet<Point>();
        foreach (Point edgeP in correctedPoints)
        {
            bool notMatch = false;
            // Checks all nine cells of the 3x3 block around a point, itself included; one missing
            // cell makes the point an edge.
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    Point newP = new Point(edgeP.X + x, edgeP.Y + y);
                    if (!correctedPoints.Contains(newP))
                    {
                        notMatch = true;
                        break;
                    }
                }
            }

            if (notMatch)
                finalPoints.Add(edgeP);
        }

        return finalPoints;
    }

    /// <summary>
    /// True when a path from start to end exists and has at most maximumDistance + 1 points,
    /// counting the start cell. With a maximum of 3, a 4-point path passes and a 5-point path
    /// fails.
    /// </summary>
    public bool IsPointWithinDistanceAndAccessibleToPoint(Point startPoint, Point endPoint, int maximumDistance, bool excludeDynamicColliders = false)
    {
        int resultCount = 0;

        PathFinder.PointPair pp = new PathFinder.PointPair(startPoint, endPoint);

        CacheList<Point> resultPoints;
        bool cacheResult = cachedPathingPoints.TryGetValue(pp, out resultPoints);

        // Recomputes when no cached path exists, when the cache was invalidated by UpdateCaches,
        // or when dynamic colliders are excluded. In that last case blockedPoints stays null, so
        // only static collision counts.
        if (!cacheResult || resultPoints.IsInvalid || excludeDynamicColliders)
        {
            HashSet<Point> blockedPoints = null;

            if (!excludeDynamicColliders)
                blockedPoints = pathCollidersProvider.GetBlockedPoints();

            using (PooledList<Point> path = pathFinder.CreatePath(startPoint, endPoint, false, blockedPoints))
            {
                if (cacheResult)
                {
                    resultPoints.AddRange(path);
                }
                else
                {
                    resultPoints = new CacheList<Point>(path);
                }
                resultCount = resultPoints.Count;
            }
        }
        else
        {
            resultCount = resultPoints.Count;
        }

        return (resultCount > 0) && (!(resultCount > maximumDistance + 1));
    }

    /// <summary>
    /// Tries the orthogonal neighbours of endPoint from nearest to farthest from startPoint and
    /// returns the first one startPoint can reach. When none is reachable, closestPoint is
    /// Point.Empty and the result is false.
    /// </summary>
    public bool GetClosestAccessiblePointNextToPointFromPoint(Point startPoint, Point endPoint, out Point closestPoint)
    {
        using (PooledList<Point> pl = PooledList<Point>.GetFreeCollection())
        {
            pl.AddRange(GetAccessiblePointsAroundPoint(endPoint, true).OrderBy(x => Point.Distance(startPoint, x)));

            if (pl.Count > 0)
            {
                for (int i = 0; i < pl.Count; i++)
                {
                    Point toTest = pl[i];
                    if (CanReachPositionFromPosition(startPoint, toTest))
                    {
                        closestPoint = toTest;
                        return true;
                    }
                }
            }
        }

        closestPoint = Point.Empty;

        return false;
    }

    /// <summary>
    /// Only the end position must lie on the grid; the start is converted without a check.
    /// </summary>
    public bool CanReachPositionFromPosition(Vector3 startPosition, Vector3 endPosition)
    {
        Point startPoint = WorldToModelPosition(startPosition);

        bool exists = false;
        Point endPoint = WorldToModelPosition(endPosition, out exists, false);

        if (!exists)
        {
            return false;
        }

        return CanReachPositionFromPosition(startPoint, endPoint);
    }

    /// <summary>
    /// A blocked end cell is unreachable at once; otherwise any non-empty path means reachable.
    /// Path optimisation follows the debug setting only.
    /// </summary>
    public bool CanReachPositionFromPosition(Point startModelPosition, Point endModelPosition)
    {
        HashSet<Point> blockedPoints = pathCollidersProvider.GetBlockedPoints();

        if (blockedPoints.Contains(endModelPosition))
        {
            return false;
        }

        using (PooledList<Point> path = pathFinder.CreatePath(startModelPosition, endModelPosition, !Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation, blockedPoints))
        {
            return path.Count > 0;
        }
    }


    /// <summary>
    /// Combines static collision with the provider's current dynamic obstacles.
    /// </summary>
    public bool IsPointBlocked(Point point)
    {
        HashSet<Point> blockedPoints = pathCollidersProvider.GetBlockedPoints();
        return pathFinder.IsBlocked(point, blockedPoints);
    }

    public bool IsPositionBlocked(Vector3 position)
    {
        Point point = WorldToModelPosition(position);
        return IsPointBlocked(point);
    }



    /// <summary>
    /// Returns a world-space path whose pooled list the caller must dispose. An off-grid or blocked
    /// end returns an empty pooled list. The debug option to disable optimisation overrides the
    /// argument.
    /// </summary>
    public PooledList<Vector3> GetPathToWorldPositionFromPosition(Vector3 startPosition, Vector3 endPosition, bool disablePathOptimisation = false, bool disableDynamicCollision = false, bool ignoreDoors = false)
    {
        Point startPoint = WorldToModelPosition(startPosition);

        bool exists = false;
        Point endPoint = WorldToModelPosition(endPosition, out exists, false);

        HashSet<Point> blockedPoints;
        if (!disableDynamicCollision)
        {
            blockedPoints = pathCollidersProvider.GetBlockedPoints();

            // We're ignoring doors for the sake of path finding - but doors also account for obstacles. Hence, remove them and their connected spots.
            if (ignoreDoors)
            {
                HashSet<GameEntity> doors = EntityManager.GetUncastEntitiesOfType<DoorGameEntity>();
                tempPointHashset.Clear();
                foreach (DoorGameEntity de in doors)
                {
                    tempPointHashset.Add(WorldToModelPosition(de.transform.position));
                }
                blockedPoints.ExceptWith(tempPointHashset);
            }

            if (blockedPoints.Contains(endPoint))
            {
                exists = false;
            }
        }
        else
        {
            blockedPoints = new HashSet<Point>();
        }

        if (!exists)
        {
            return PooledList<Vector3>.GetFreeCollection();
        }

        bool optimisePath = true;

        if (Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation)
        {
            optimisePath = false;
        }
        else
        {
            optimisePath = !disablePathOptimisation;
        }

        PooledList<Point> pointPath = pathFinder.CreatePath(startPoint, endPoint, optimisePath, blockedPoints);

        PooledList<Vector3> worldSpacePath = PooledList<Vector3>.GetFreeCollection();

        for (int i = 0; i < pointPath.Count; i++)
        {
            worldSpacePath.Add(ModelToWorldPosition(pointPath[i]));
        }

        // The model-space list is returned to its pool once converted; only the world-space list
        // leaves this method.
        pointPath.Dispose();

        return worldSpacePath;
    }

    /// <summary>
    /// Model-space form of the path query. It skips the off-grid check on the end and returns the
    /// pathfinder's pooled list directly, so the caller disposes it.
    /// </summary>
    public PooledList<Point> GetPathToWorldPositionFromPosition(Point startPosition, Point endPosition, bool disablePathOptimisation = false, bool disableDynamicCollision = false)
    {
        bool exists = true;

        HashSet<Point> blockedPoints;
        if (!disableDynamicCollision)
        {
            blockedPoints = pathCollidersProvider.GetBlockedPoints();
            if (blockedPoints.Contains(endPosition))
            {
                exists = false;
            }
        }
        else
        {
            blockedPoints = new HashSet<Point>();
        }

        if (!exists)
        {
            return PooledList<Point>.GetFreeCollection();
        }

        bool optimisePath = true;

        if (Singleton<DebugManager>.Instance.MapDebugOptions.DisablePathOptimisation)
        {
            optimisePath = false;
        }
        else
        {
            optimisePath = !disablePathOptimisation;
        }

        return pathFinder.CreatePath(startPosition, endPosition, optimisePath, blockedPoints);
    }

    /// <summary>
    /// Expresses a world position in a partition's own cells, with the partition's centre cell at
    /// GetPartitionRelativeCentre. For a partition at model (10,6) with centre (2,1), a point at
    /// (11,6) maps to (1,0) + (2,1) = (3,1). The offset is a plain translation; the partition's
    /// rotation is not applied.
    /// </summary>
    public Point WorldToModelPositionRelativeToPartition(Vector3 worldPosition, PartitionGameEntity partition)
    {
        bool exists = false;
        Point worldModelPos = WorldToModelPosition(worldPosition, out exists, true);

        Point partitionWorldPos = WorldToModelPosition(partition.transform.position, out exists, true);

        Point centre = GetPartitionRelativeCentre(partition);

        return (worldModelPos - partitionWorldPos) + centre;
    }

    /// <summary>
    /// Inverse of WorldToModelPositionRelativeToPartition: adds the partition's model position,
    /// less its centre, to a partition-local cell and converts the result to world.
    /// </summary>
    public Vector3 ModelToWorldPositionRelativeToLocation(Point modelPosition, PartitionGameEntity partition)
    {
        Point partitionWorldPos = WorldToModelPosition(partition.transform.position);
        Point centre = GetPartitionRelativeCentre(partition);
        return ModelToWorldPosition((partitionWorldPos - centre) + modelPosition);
    }

    public Point ModelToModelPositionRelativeToPartition(Point modelPosition, PartitionGameEntity partition)
    {
        bool exists = false;
        Point partitionWorldPos = WorldToModelPosition(partition.transform.position, out exists, true);

        Point centre = GetPartitionRelativeCentre(partition);
        return (modelPosition - partitionWorldPos) + centre;
    }

    public Point ModelToModelPositionRelativeToLocation(Point modelPosition, PartitionGameEntity partition)
    {
        Point partitionWorldPos = WorldToModelPosition(partition.transform.position);
        Point centre = GetPartitionRelativeCentre(partition);
        return (partitionWorldPos - centre) + modelPosition;
    }

    /// <summary>
    /// Integer halves of the rounded size: a 5x4 partition gives (2,2) and a 4x3 gives (2,1).
    /// </summary>
    public Point GetPartitionRelativeCentre(PartitionGameEntity partition)
    {
        var pModel = partition.GetGameModel<PartitionGameModel>();
        return new Point(Mathf.RoundToInt(pModel.w) / 2, Mathf.RoundToInt(pModel.h) / 2);
    }

    /// <summary>
    /// Snaps a position to the centre of its cell, with y set to 0.
    /// </summary>
    public Vector3 SnapWorldPosition(Vector3 worldPosition)
    {
        return ModelToWorldPosition(WorldToModelPosition(worldPosition));
    }

    public Point WorldToModelPosition(Vector3 worldPosition)
    {
        bool exists = false;
        return WorldToModelPosition(worldPosition, out exists);
    }

    /// <summary>
    /// Inverse of FinaliseWorldGrid's re-keying. With topLeftBounds (-5, 3), cell (3, 2) maps to x
    /// = (3 - 5) * 0.2 = -0.4 and z = (3 - 2) * 0.2 = 0.2.
    /// </summary>
    public Vector3 ModelToWorldPosition(Point modelPosition)
    {
        float gridIncrement = GetWorldGridIncrement();

        return new Vector3((modelPosition.X * gridIncrement) + topLeftBounds.X * gridIncrement, 0, -((modelPosition.Y * gridIncrement) - topLeftBounds.Y * gridIncrement));
    }

    /// <summary>
    /// Divides x and -z by the cell size, rounds, and applies the top-left offset. World (-0.4, y,
    /// 0.2) gives (-2 + 5, -1 + 3) = (3, 2) with topLeftBounds (-5, 3). Height is ignored, and
    /// exists is true without a lookup when skipCheck is set.
    /// </summary>
    public Point WorldToModelPosition(Vector3 worldPosition, out bool exists, bool skipCheck = false)
    {
        float gridIncrement = GetWorldGridIncrement();

        Point p = new Point(Mathf.RoundToInt(worldPosition.x / gridIncrement) - topLeftBounds.X, Mathf.RoundToInt((-worldPosition.z) / gridIncrement) + topLeftBounds.Y);
        if (!skipCheck)
        {
            exists = locationGrid.ContainsKey(p);
        }
        else
        {
            exists = true;
        }
        return p;
    }


    public void UpdateStaticCollision(IEnumerable<Point> points, bool isCollision)
    {
        // The collision grid stores true for walkable cells, so a request to add collision is
        // queued as false.
        isCollision = !isCollision;

        pathFinder.BeginCollisionUpdate();

        foreach (Point p in points)
        {
            pathFinder.QueueCollisionUpdate(p, isCollision);
        }

        pathFinder.EndCollisionUpdate();
    }

    private IGameEntityPathCollisionProvider pathCollidersProvider;

    private IGameEntityOcclusionProvider visionOcclusionProvider;

    private PathFinder pathFinder;


    /// <summary>
    /// Checks the four orthogonal neighbours in the order +Y, +X, -Y, -X and returns the offset of
    /// the first one blocked by static collision. Returns Point.Empty, which is (0,0), when none
    /// is.
    /// </summary>
    public Point GetWallVectorForModelPosition(Point modelPosition)
    {
        Point[] wallCheckPoints = new Point[]
        {
            new Point(0,1),
            new Point(1,0),
            new Point(0,-1),
            new Point(-1,0)
        };

        foreach (Point pOffset in wallCheckPoints)
        {
            Point check = modelPosition + pOffset;

            if (pathFinder.IsBlocked(check, null))
            {
                return pOffset;
            }
        }

        return Point.Empty;
    }



    public IEnumerable<Point> GetAllPointsAroundPoint(Point point)
    {
        return pathFinder.GetPointsAroundPoint(point, false);
    }

    public IEnumerable<Point> GetAvailableCellsInPartition(PartitionGameEntity partition, bool checkForDoors = false)
    {
        return GetAvailableCellsInPartition(partition.PartitionIdentifier, checkForDoors);
    }

    /// <summary>
    /// Copies the partition's cells and drops those blocked statically or by dynamic obstacles; an
    /// unknown identifier throws. The loop runs backwards so RemoveAt does not skip the next
    /// element.
    /// </summary>
    public IEnumerable<Point> GetAvailableCellsInPartition(int partitionID, bool checkForDoors)
    {
        List<Point> allPoints = new List<Point>(cellsInPartition[partitionID]);

        HashSet<Point> occupiedPoints = pathCollidersProvider.GetBlockedPoints();

        for (int i = allPoints.Count - 1; i >= 0; i--)
        {
            if (pathFinder.IsBlocked(allPoints[i], occupiedPoints))
            {
                allPoints.RemoveAt(i);
            }
        }

        // With checkForDoors, each door touching this partition removes its own cell and its
        // accessible neighbours from the result.
        if (checkForDoors)
        {
            PartitionGameEntity partition = partitions[partitionID];
            IEnumerable<DoorGameEntity> doors = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.ConnectedPartitions.Contains(partition));
            foreach (var d in doors)
            {
                Point[] doorPoints = new Point[]
                {
                WorldToModelPosition(d.transform.position)
                };

                if (doorPoints.Count() > 0)
                {
                    foreach (Point door in doorPoints)
                    {
                        IEnumerable<Point> toExclude = GetAccessiblePointsAroundPoint(door);
                        allPoints.Remove(door);
                        allPoints.RemoveRange(toExclude);
                    }
                }
            }
        }

        return allPoints;
    }

    public IEnumerable<Point> GetAllCellsInPartition(PartitionGameEntity partition)
    {
        return GetAllCellsInPartition(partition.PartitionIdentifier);
    }

    /// <summary>
    /// Returns the stored set itself, so changing the result changes the partition's cell list.
    /// </summary>
    public IEnumerable<Point> GetAllCellsInPartition(int partitionID)
    {
        return cellsInPartition[partitionID];
    }

    /// <summary>
    /// Door-adjacent cells are excluded here as well.
    /// </summary>
    public IEnumerable<Point> GetAllAvailableCellsInLocation()
    {
        List<Point> allPoints = new List<Point>(16 * 16);
        foreach (PartitionGameEntity p in partitions.Values)
        {
            allPoints.AddRange(GetAvailableCellsInPartition(p, true));
        }

        return allPoints;
    }

    /// <summary>
    /// Keeps the free cells that can path to at least one door entry cell inside the partition.
    /// That costs up to cells times entries path searches, and a partition with no doors returns
    /// nothing.
    /// </summary>
    public IEnumerable<Point> GetReachableAvailableCellsInPartition(PartitionGameEntity partition)
    {
        if (partition == null)
            return Enumerable.Empty<Point>();

        HashSet<Point> incomingReacheablePoints = new HashSet<Point>(EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x => x.ConnectedPartitions.Contains(partition))
                              .SelectMany(x => x.GetGridConnections())
                              .Where(x => GetPartitionForWorldPosition(x) == partition)
                              .Select(x => WorldToModelPosition(x)));

        IEnumerable<Point> available = GetAvailableCellsInPartition(partition, false);

        HashSet<Point> foundReacheable = new HashSet<Point>();

        foreach (Point newP in available)
        {
            foreach (Point incomingP in incomingReacheablePoints)
            {
                if (CanReachPositionFromPosition(newP, incomingP))
                {
                    foundReacheable.Add(newP);
                    break;
                }
            }
        }

        return foundReacheable;
    }

    public PartitionGameEntity GetPartitionForWorldPosition(Vector3 position)
    {
        return GetPartitionForModelPoint(WorldToModelPosition(position));
    }

    /// <summary>
    /// Null-safe lookup: cells outside the grid or unknown identifiers give null, unlike
    /// GetPartitionByModelPosition, which throws.
    /// </summary>
    public PartitionGameEntity GetPartitionForModelPoint(Point point)
    {
        int id;
        if (!partitionOwner.TryGetValue(point, out id))
        {
            return null;
        }

        PartitionGameEntity partition;

        if (!partitions.TryGetValue(id, out partition))
            return null;

        return partition;
    }

    public PartitionGameEntity GetPartitionByModelPosition(Point point)
    {
        return partitions[partitionOwner[point]];
    }

    public int GetPartitionIdentifierByModelPosition(Point point)
    {
        return partitionOwner[point];
    }

    public IEnumerable<PartitionGameEntity> GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates state)
    {
        return partitions.Values.Where(x => x.ExplorationState == state);
    }

    /// <summary>
    /// Keeps free cells, door cells excluded, that have exactly one statically blocked neighbour
    /// among those the pathfinder returns with its flag set. Counting stops at 2, so cells touching
    /// two walls, as in corners, are left out.
    /// </summary>
    public IEnumerable<Point> GetPointsInPartitionNextToWall(int partitionID)
    {
        IEnumerable<Point> pointsInPartition = GetAvailableCellsInPartition(partitionID, true);

        HashSet<Point> modelPointsNextToWall = new HashSet<Point>();

        foreach (Point modelPoint in pointsInPartition)
        {
            IEnumerable<Point> pointsAroundPoint = pathFinder.GetPointsAroundPoint(modelPoint, true);

            int blockedPointsFound = 0;
            foreach (Point p in pointsAroundPoint)
            {
                if (pathFinder.IsBlocked(p, null))
                {
                    blockedPointsFound++;
                    if (blockedPointsFound >= 2)
                        break;
                }
            }

            if (blockedPointsFound == 1)
            {
                modelPointsNextToWall.Add(modelPoint);
            }
        }
        return modelPointsNextToWall;
    }

    /// <summary>
    /// A cell is a corner when one diagonal neighbour and both orthogonal neighbours beside it are
    /// blocked, statically or dynamically, forming an L. Door-adjacent cells are excluded first.
    /// </summary>
    public IEnumerable<Point> GetCornersInPartition(int partitionID)
    {
        IEnumerable<Point> pointsInPartition = GetAvailableCellsInPartition(partitionID, true);

        HashSet<Point> modelPointsInCorners = new HashSet<Point>();

        HashSet<Point> occupiedPoints = pathCollidersProvider.GetBlockedPoints();

        foreach (Point modelPoint in pointsInPartition)
        {
            IEnumerable<Point> pointsAroundPoint = pathFinder.GetPointsAroundPoint(modelPoint, false);
            bool[,] matchingPoints = new bool[3, 3];

            foreach (Point p in pointsAroundPoint)
            {
                // The neighbour offset is reversed into the 3x3 array, so the neighbour at +1,+1
                // lands at [0,0]. The four L-shapes tested are symmetric, so this reversal does
                // not change the result; neighbours the pathfinder omits stay false.
                Point displayPoint = modelPoint - p + new Point(1, 1);
                matchingPoints[displayPoint.X, displayPoint.Y] = pathFinder.IsBlocked(p, occupiedPoints);
            }

            if ((matchingPoints[0, 0] && matchingPoints[1, 0] && matchingPoints[0, 1]) ||
                    (matchingPoints[1, 0] && matchingPoints[2, 0] && matchingPoints[2, 1]) ||
                    (matchingPoints[2, 2] && matchingPoints[2, 1] && matchingPoints[1, 2]) ||
                    (matchingPoints[0, 2] && matchingPoints[1, 2] && matchingPoints[0, 1])
                    )
            {
                modelPointsInCorners.Add(modelPoint);
            }
        }
        return modelPointsInCorners;
    }

    /// <summary>
    /// Picks a random free cell in the partition, excluding excludedPoints, and returns its world
    /// centre. By default it adds the pick to excludedPoints so repeated calls do not reuse it.
    /// </summary>
    public bool GetRandomPositionInPartition(int partitionID, bool checkForDoors, out Vector3 randomPosition, HashSet<Point> excludedPoints = null, bool addPointToExclusionList = true)
    {
        IEnumerable<Point> possibleSpawnPoints = GetAvailableCellsInPartition(partitionID, checkForDoors);

        if (excludedPoints != null)
        {
            possibleSpawnPoints = possibleSpawnPoints.Where(x => !excludedPoints.Contains(x));
        }

        randomPosition = Vector3.zero;

        if (possibleSpawnPoints.Count() == 0)
        {
            return false;
        }

        Point randomPoint = possibleSpawnPoints.Random();

        if (excludedPoints != null && addPointToExclusionList)
        {
            excludedPoints.Add(randomPoint);
        }

        randomPosition = locationGrid[randomPoint];
        return true;
    }

    /// <summary>
    /// Shuffles the partition's free cells and takes the first one not excluded that has exactly
    /// one statically blocked neighbour. vector points from the cell to that wall: cell (4,2) with
    /// wall (4,1) gives (0,-1).
    /// </summary>
    public bool GetRandomPositionInPartitionNextToWall(int partitionID, out Vector3 randomPosition, out Point vector, HashSet<Point> excludedPoints = null, bool addPointToExclusionList = true)
    {
        IEnumerable<Point> possibleSpawnPoints = GetAvailableCellsInPartition(partitionID, true);

        vector = Point.Empty;
        randomPosition = Vector3.zero;

        if (possibleSpawnPoints.Count() == 0)
        {
            return false;
        }

        possibleSpawnPoints = possibleSpawnPoints.Shuffle();

        foreach (Point pointToTest in possibleSpawnPoints)
        {
            if (excludedPoints != null && excludedPoints.Contains(pointToTest))
            {
                continue;
            }

            IEnumerable<Point> pointsAroundPoint = pathFinder.GetPointsAroundPoint(pointToTest, true);

            int blockedPointsFound = 0;
            Point blockedPointFound = Point.Empty;
            foreach (Point p in pointsAroundPoint)
            {
                if (pathFinder.IsBlocked(p, null))
                {
                    blockedPointsFound++;
                    blockedPointFound = p;
                    if (blockedPointsFound >= 2)
                        break;
                }
            }

            if (blockedPointsFound == 1)
            {
                vector = blockedPointFound - pointToTest;
                randomPosition = locationGrid[pointToTest];

                if (excludedPoints != null && addPointToExclusionList)
                {
                    excludedPoints.Add(pointToTest);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps startPoint if it is free. Otherwise it picks a random accessible neighbour that is not
    /// excluded, then any free cell in the same partition; it returns false only when all three
    /// fail.
    /// </summary>
    public bool CheckAndSubstitutePlacementPoint(Point startPoint, out Point replacementPoint, HashSet<Point> excludedPoints = null)
    {
        replacementPoint = startPoint;

        HashSet<Point> obstacles = pathCollidersProvider.GetBlockedPoints();
        if (!pathFinder.IsBlocked(startPoint, obstacles))
        {
            return true;
        }

        IEnumerable<Point> nearbyPoints = GetAccessiblePointsAroundPoint(startPoint).Where(x => excludedPoints == null || !excludedPoints.Contains(x));
        if (nearbyPoints.Count() > 0)
        {
            replacementPoint = nearbyPoints.Random();
            return true;
        }

        IEnumerable<Point> fallbackPoints = GetAvailableCellsInPartition(GetPartitionByModelPosition(startPoint), false).Where(x => excludedPoints == null || !excludedPoints.Contains(x));

        if (fallbackPoints.Count() > 0)
        {
            replacementPoint = fallbackPoints.Random();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Fills entitiesAtPoint with every entity whose position rounds to the cell and returns
    /// whether any was found. Exclusion matches exact types only, so subclasses of an excluded type
    /// are still included.
    /// </summary>
    public bool GetGameEntitiesAtPosition(Point point, HashSet<Type> excludedTypes, ICollection<GameEntity> entitiesAtPoint)
    {
        if (entitiesAtPoint == null)
            return false;

        entitiesAtPoint.Clear();
        Point locPoint = point;

        foreach (var e in EntityManager.GetUncastEntitiesOfType<GameEntity>())
        {
            if (excludedTypes.Contains(e.GetType()))
            {
                continue;
            }
            Point worldPoint = WorldToModelPosition(e.transform.position);

            if (locPoint == worldPoint)
            {
                entitiesAtPoint.Add(e);
            }
        }

        return entitiesAtPoint.Count > 0;
    }

    /// <summary>
    /// Returns the first entity on the cell in the entity manager's enumeration order, or null.
    /// </summary>
    public GameEntity GetGameEntityAtPosition(Point point, HashSet<Type> excludedTypes)
    {
        Point locPoint = point;

        foreach (var e in EntityManager.GetUncastEntitiesOfType<GameEntity>())
        {
            if (excludedTypes.Contains(e.GetType()))
            {
                continue;
            }
            Point worldPoint = WorldToModelPosition(e.transform.position);

            if (locPoint == worldPoint)
            {
                return e;
            }
        }

        return null;
    }

    /// <summary>
    /// Like the single-type overload, but it also skips entities of type X and the structural and
    /// node types listed. Those span whole areas and can sit on any cell.
    /// </summary>
    public T GetGameEntityAtPosition<T,X>(Point point, T excludeEntity = null) where T : GameEntity where X : GameEntity
    {
        Point locPoint = point;

        foreach (var e in EntityManager.GetUncastEntitiesOfType<T>())
        {
            if (e == excludeEntity)
                continue;

            if (e is X)
                continue;

            if (e is PartitionGameEntity)
                continue;

            if (e is LocationGameEntity)
                continue;

            if (e is DomainGameEntity)
                continue;

            if (e is SectorGameEntity)
                continue;

            if (e is PowerNodeGameEntity)
                continue;

            if (e is NetworkNodeGameEntity)
                continue;

            if (e is NetworkNodeConnectorGameEntity)
                continue;

            if (e is PowerNodeConnectorGameEntity)
                continue;

            Point worldPoint = WorldToModelPosition(e.transform.position);

            if (locPoint == worldPoint)
            {
                return e as T;
            }
        }

        return null;
    }

    public T GetGameEntityAtPosition<T>(Point point, T excludeEntity = null) where T : GameEntity
    {
        Point locPoint = point;

        foreach (var e in EntityManager.GetUncastEntitiesOfType<T>())
        {
            if (e == excludeEntity)
                continue;

            Point worldPoint = WorldToModelPosition(e.transform.position);

            if (locPoint == worldPoint)
            {
                return e as T;
            }
        }

        return null;
    }

    /// <summary>
    /// Takes a world position; no types are excluded, only excludeEntity itself.
    /// </summary>
    public GameEntity GetGameEntityAtPosition(Vector3 position, GameEntity excludeEntity = null)
    {
        HashSet<GameEntity> entities = EntityManager.GetEntitiesOfType(typeof(GameEntity));
        Point locPoint = WorldToModelPosition(position);

        foreach (var e in entities)
        {
            if (e == excludeEntity)
                continue;

            Point worldPoint = WorldToModelPosition(e.transform.position);

            if (locPoint == worldPoint)
            {
                return e;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts enemies per partition from the model's enemy positions. Enemies whose point has no
    /// partition are skipped, and rooms with no enemies have no entry.
    /// </summary>
    private Dictionary<PartitionGameModel, int> GetPlacedEnemiesPerRoom()
    {
        LocationGameModel locModel = GetGameModel<LocationGameModel>();

        Dictionary<PartitionGameModel, int> currentlyPlacedEnemiesPerRoom = new Dictionary<PartitionGameModel, int>();

        foreach (var kvp in locModel.Enemies)
        {
            PartitionGameModel partitionOfPoint = null;
            if (locModel.PointsToPartitions.TryGetValue(kvp.Value, out partitionOfPoint))
            {
                if (!currentlyPlacedEnemiesPerRoom.ContainsKey(partitionOfPoint))
                {
                    currentlyPlacedEnemiesPerRoom.Add(partitionOfPoint, 1);
                }
                else
                {
                    currentlyPlacedEnemiesPerRoom[partitionOfPoint]++;
                }
            }
        }

        return currentlyPlacedEnemiesPerRoom;
    }

    /// <summary>
    /// Lists rooms that can hold a captured deadnaut: integrity above 20, a cell-type or small
    /// form, fully explored, and as many closed doors as connections. Cell-type rooms come first;
    /// with a source partition, ties break by the fewest steps along the model's paths to it.
    /// </summary>
    public List<PartitionGameModel> GetPrisonRooms(PartitionGameModel sourcePartition = null)
    {
        LocationGameModel locModel = GetGameModel<LocationGameModel>();

        IEnumerable<PartitionGameModel> validPartitions = locModel.PartitionsKnowableAccessibleRoomsOnly
            .Where(p =>
            {
                if (p.StructuralIntegrity <= 20)
                    return false;

                if (!((p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CELL) ||
                    (p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)))
                {
                    return false;
                }

                if (EntityManager.ModelToEntity<PartitionGameEntity>(p).ExplorationState != PartitionGameEntity.ExplorationStates.Explored)
                {
                    return false;
                }

                if (MissionBuilder.GetDoorsInAndAroundPartition(locModel, p).Count(d => d.GetHackState() == HackableStates.CLOSED) != p.connections.Count)
                {
                    return false;
                }

                return true;
            });

        if (sourcePartition == null)
        {
            return validPartitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CELL).ToList();
        }

        return validPartitions
            .OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CELL)
                .Select(p => new
                {
                    p,
                    distance = locModel.GetPathsBetweenPartitions(sourcePartition, p).Min(path => path.Count())
                })
                    .OrderByDescending(a => a.p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CELL)
                    .ThenBy(a => a.distance)
                    .Select(a => a.p)
                    .ToList();
    }

    #endregion

    /// <summary>
    /// No per-tick work; the location's recurring work runs in its coroutines.
    /// </summary>
    protected override void OnGameLogicTick()
    {
    }
}
