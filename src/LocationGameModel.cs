/*
 * Holds the state of one generated location: its partitions, the agents and artifacts placed on
 * grid points, and the power, network and connection graphs built over those partitions. The full
 * constructor runs a fixed generation sequence through LocationBuilder, starting with the layout
 * and partition points and then adding doors, furniture, crew, graphs and environmental factors.
 * RegenerateFromDB rebuilds only the graphs and signals. Power queries first find the core whose
 * circuit holds a partition, then read PowerCoreDistribution. Some getters throw until their
 * backing fields are assigned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Represents and collects all locationally-based game data. 
/// </summary>
public class LocationGameModel : GameModel
{
    public bool HasBeenIntuited;

    // Persistence
    public long dbRef = -1;

    // Rooms
    public HashSet<PartitionGameModel> Partitions = new HashSet<PartitionGameModel>();
    /// <summary>
    /// Caches path lists per origin and then per destination, so A to B and B to A are stored and
    /// computed separately. An entry is only replaced when GetPathsBetweenPartitions is called with
    /// refresh set.
    /// </summary>
    private Dictionary<PartitionGameModel, Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>> pathCache = 
        new Dictionary<PartitionGameModel, Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>>();

    // Agents & Artifacts
    public Dictionary<AgentGameModel, Point> Agents = new Dictionary<AgentGameModel, Point>(); // AgentModels
    /// <summary>
    /// Reused backing store for DNRoomLookup, which clears and refills it on every read, so a
    /// caller holding the returned dictionary sees it change on the next read.
    /// </summary>
    private Dictionary<PartitionGameModel, List<AgentGameModel>> _dnRoomDict = new Dictionary<PartitionGameModel, List<AgentGameModel>>(); // ^
    /// <summary>
    /// Rooms flagged through FlagRoomForHatch; exposed only as a copy through HatchRooms.
    /// </summary>
    private HashSet<PartitionGameModel> _hatchRooms = new HashSet<PartitionGameModel>();
    /// <summary>
    /// One artifact may be stored under several points; RemoveArtifact by artifact removes every
    /// key that maps to it. A key whose value is null counts as free in the per-partition
    /// FindAvailablePoints.
    /// </summary>
    public Dictionary<Point, ArtifactGameModel> ArtifactPositions = new Dictionary<Point, ArtifactGameModel>(); // indexed at agent or artifact position

    // Misc & Indexing
    public Dictionary<Point, PartitionGameModel> PointsToPartitions = new Dictionary<Point, PartitionGameModel>(); // Cache for room
    public Dictionary<PartitionGameModel, HashSet<Point>> PartitionPoints = new Dictionary<PartitionGameModel, HashSet<Point>>();

    /// <summary>
    /// The map template used to create this map
    /// </summary>
    /// <value>The template.</value>
    public LocationTemplate template { get; set; }

    public LocationMirror Knowledge { get; set; }

    /// <summary>
    /// The mission that has been assigned to this location.
    /// </summary>
    /// <value>The campaign mission.</value>
    public Mission CampaignMission { get; set; }

    private string _name;
    /// <summary>
    /// Name of the location.
    /// </summary>
    public string Name
    {
        get
        {
            // Reading the name before the constructor or the setter assigns it throws instead of
            // returning null. The full constructor derives it from the first crew member's culture
            // word generator.
            if (_name == null)
            {
                throw new System.Exception("Location does not have a name.");
            }

            return _name;
        }

        set
        {
            _name = value;
        }
    }

    /// <summary>
    /// The sector the spaceship occupies.
    /// </summary>
    public SectorGameModel sector { get; set; }

    private List<PartitionGameModel> _xAxisOrderedPartitions;
    private PartitionGameModel _hardOrigin;
    /// <summary>
    /// Prefers the first room passed to FlagRoomForHatch, otherwise the accessible non-joining room
    /// with the smallest x1. The sorted list is built once and shared with MissionDestination, so
    /// partitions that change later do not affect either result. With no qualifying rooms, First
    /// throws.
    /// </summary>
    public PartitionGameModel MissionOrigin
    {
        get
        {
            if (_hardOrigin != null)
            {
                return _hardOrigin;
            }

            if (_xAxisOrderedPartitions == null)
            {
                _xAxisOrderedPartitions = PartitionsAccessibleRoomsOnly.OrderBy(p => p.x1).ToList();
            }

            return _xAxisOrderedPartitions.First();
        }
    }

    /// <summary>
    /// Returns the accessible non-joining room with the largest x1 from the same cached ordering;
    /// unlike MissionOrigin it ignores any hatch room.
    /// </summary>
    public PartitionGameModel MissionDestination
    {
        get
        {
            if (_xAxisOrderedPartitions == null)
            {
                _xAxisOrderedPartitions = PartitionsAccessibleRoomsOnly.OrderBy(p => p.x1).ToList();
            }

            return _xAxisOrderedPartitions.Last();
        }
    }

    /// <summary>
    /// Each of these three filters builds a new set from Partitions on every read, so changes to a
    /// result do not touch Partitions, but reading them inside a loop repeats the scan each time.
    /// </summary>
    public HashSet<PartitionGameModel> PartitionsAccessibleRoomsAndCorridors { get { return Partitions.Where(p => !p.InAccessible).ToHashSet(); } }
    public HashSet<PartitionGameModel> PartitionsAccessibleRoomsOnly { get { return Partitions.Where(p => !p.InAccessible && !p.partitionForm.IsJoiningPartition).ToHashSet(); } }
    public HashSet<PartitionGameModel> PartitionsKnowableAccessibleRoomsOnly { get { return PartitionsAccessibleRoomsOnly.Where(p => p.Knowledge != null).ToHashSet(); } }

    private Dictionary<PlacesTemplateManager.SecurityFactors, int> _securityFactors;
    /// <summary>
    /// Unlike the other factor dictionaries this one has a setter; the getter creates an empty
    /// dictionary on first read if none was assigned.
    /// </summary>
    public Dictionary<PlacesTemplateManager.SecurityFactors, int> SecurityFactors
    {
        get
        {
            if (_securityFactors == null)
            {
                _securityFactors = new Dictionary<PlacesTemplateManager.SecurityFactors, int>();
            }

            return _securityFactors;
        }

        set { _securityFactors = value; }
    }

    private Dictionary<PlacesTemplateManager.AtmosphereFactors, int> _atmosphereFactors;
    public Dictionary<PlacesTemplateManager.AtmosphereFactors, int> AtmosphereFactors
    {
        get
        {
            if (_atmosphereFactors == null)
            {
                _atmosphereFactors = new Dictionary<PlacesTemplateManager.AtmosphereFactors, int>();
            }

            return _atmosphereFactors;
        }
    }

    private Dictionary<PlacesTemplateManager.PowerFactors, int> _powerFactors;
    public Dictionary<PlacesTemplateManager.PowerFactors, int> PowerFactors
    {
        get
        {
            if (_powerFactors == null)
            {
                _powerFactors = new Dictionary<PlacesTemplateManager.PowerFactors, int>();
            }

            return _powerFactors;
        }
    }

    public Dictionary<PlacesTemplateManager.SignalFactors, int> _signalFactors;
    /// <summary>
    /// Has no lazy fallback: reading it before the full constructor assigns _signalFactors throws,
    /// and RegenerateFromDB does not set it.
    /// </summary>
    public Dictionary<PlacesTemplateManager.SignalFactors, int> SignalFactors
    {
        get
        {
            if (_signalFactors == null)
            {
                throw new System.Exception("Signal factors not set");
            }

            return _signalFactors;
        }
    }

    /// <summary>
    /// Gets the average structural integrity of the location.
    /// </summary>
    public int AverageStructuralIntegrity
    {
        get
        {
            // Averages only non-joining partitions and truncates when casting to int. For example,
            // integrities 70, 80 and 85 give 235 / 3 = 78.33, returned as 78.
            float totalStrucIntegrity = 0;
            float count = 0;

            foreach (PartitionGameModel room in Partitions)
            {
                if (room.partitionForm.IsJoiningPartition)
                {
                    continue;
                }

                totalStrucIntegrity += room.StructuralIntegrity;
                count++;
            }

            return (int)(totalStrucIntegrity / count);
        }
    }

    private Dictionary<PartitionGameModel, List<PartitionGameModel>> _connectionGraph;
    public Dictionary<PartitionGameModel, List<PartitionGameModel>> ConnectionGraph
    {
        get
        {
            // Generated on first read and never cleared in this class, so path lookups keep using
            // the first graph even after RegenerateFromDB rebuilds the power and network graphs.
            if (_connectionGraph == null)
            {
                _connectionGraph = LocationBuilder.GraphGenerator.GenerateConnectionGraph(this);
            }

            return _connectionGraph;
        }
    }

    private HashSet<AlienAgentGameModel> _crew;
    public HashSet<AlienAgentGameModel> Crew
    {
        get
        {
            if (_crew == null)
            {
                _crew = new HashSet<AlienAgentGameModel>();
            }

            return _crew;
        }
    }

    public HashSet<AlienAgentGameModel> CrewAvailable
    {
        // Builds a new set without dead members on each read; Crew itself keeps them.
        get { return Crew.Where(c => !c.IsDead).ToHashSet(); }
    }

    private Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> _powerGraph;
    public Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> PowerGraph
    {
        get
        {
            // Maps each power core partition to the partitions on its circuit. Until the
            // constructor or RegenerateFromDB builds it, this getter throws, and so do
            // PowerCoreDistribution and every power query.
            if (_powerGraph == null)
            {
                throw new System.Exception("Power graph not generated.");
            }

            return _powerGraph;
        }
    }

    public Dictionary<PartitionGameModel, int> _powerCoreDistribution;
    public Dictionary<PartitionGameModel, int> PowerCoreDistribution
    {
        get
        {
            if (_powerCoreDistribution == null)
            {
                // Starts every core at zero, then calls RandomlyDistributeValues with bounds 5 and
                // 95, the same bounds that MinPossibleCoreOutput and the clamp in
                // MaxPossibleCoreOutput use. The result is cached for the life of the object, so
                // rebuilding the power graph later does not add new cores to it.
                _powerCoreDistribution = PowerGraph.Keys.ToDictionary(core => core, core => 0); ;
                _powerCoreDistribution.RandomlyDistributeValues(5, 95);
            }

            return _powerCoreDistribution;
        }
    }

    public int MaxPossibleCoreOutput
    {
        get
        {
            // Reserves 5 for each other core. With 3 cores the result is 100 - 2 * 5 = 90; one
            // core gives 100, clamped to 95; twenty or more cores bottom out at 5.
            return Mathf.Clamp(100 - (PowerCoreDistribution.Keys.Count - 1) * 5, 5, 95);
        }
    }

    public int MinPossibleCoreOutput
    {
        get
        {
            return 5;
        }
    }

    private Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> _networkGraph;
    public Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> NetworkGraph
    {
        get
        {
            if (_networkGraph == null)
            {
                throw new System.Exception("Network graph not generated.");
            }

            return _networkGraph;
        }
    }

    public Dictionary<DeadnautAgentGameModel, Point> Deadnauts
    {
        get
        {
            // Matches the exact runtime type, so subclasses of DeadnautAgentGameModel are
            // excluded; a new dictionary is built on each read.
            return Agents.Where(kvp => kvp.Key.GetType() == typeof(DeadnautAgentGameModel)).ToDictionary(kvp => (DeadnautAgentGameModel)kvp.Key, kvp => kvp.Value);
        }
    }

    public Dictionary<EnemyAgentGameModel, Point> Enemies
    {
        get
        {
            // Uses the same exact-type filter as Deadnauts, applied to EnemyAgentGameModel.
            return Agents.Where(kvp => kvp.Key.GetType() == typeof(EnemyAgentGameModel)).ToDictionary(kvp => (EnemyAgentGameModel)kvp.Key, kvp => kvp.Value);
        }
    }

    public Dictionary<PartitionGameModel, List<AgentGameModel>> DNRoomLookup
    {
        get
        {
            // Groups deadnauts by the partition under their stored point; a deadnaut whose point
            // is not in PointsToPartitions makes the indexer throw.
            _dnRoomDict.Clear();
            foreach (KeyValuePair<DeadnautAgentGameModel, Point> kvp in Deadnauts)
            {
                PartitionGameModel tempRoomDP = PointsToPartitions[kvp.Value];
                if (!_dnRoomDict.ContainsKey(tempRoomDP))
                {
                    _dnRoomDict.Add(tempRoomDP, new List<AgentGameModel>());
                }

                _dnRoomDict[tempRoomDP].Add(kvp.Key);
            }

            return _dnRoomDict;
        }
    }

    /// <summary>
    /// Returns a copy, so additions to the hatch set go only through FlagRoomForHatch.
    /// </summary>
    public HashSet<PartitionGameModel> HatchRooms { get { return _hatchRooms.ToHashSet(); } }
    
    public IEnumerable<ArtifactGameModel> GetArtifactsInPartition(PartitionGameModel partition)
    {
        // Scans every artifact position rather than only the partition's points, and throws if the
        // partition has no entry in PartitionPoints. An artifact stored under several points of
        // the partition is yielded once per point.
        return from pointArtifact in ArtifactPositions
               where PartitionPoints[partition].Contains(pointArtifact.Key)
               select pointArtifact.Value;
    }

    public void PlaceArtifact(Point point, ArtifactGameModel artifact, bool replaceExisting = false)
    {
        // A point is occupied whenever it is a key, even if its value is null. Without
        // replaceExisting an occupied point throws. With it, the old artifact is overwritten here,
        // but any other points it held still map to it.
        if (ArtifactPositions.ContainsKey(point))
        {
            if (replaceExisting)
            {
                ArtifactPositions[point] = artifact;
            }
            else
            {
                throw new System.Exception("Cannot add artifact " + artifact.name + " to point " + point + " - position occupied by " + ArtifactPositions[point].name);
            }
        }
        else
        {
            ArtifactPositions.Add(point, artifact);
        }
    }

    /// <summary>
    /// Collects the matching keys into a list before removing them, because removing from the
    /// dictionary while enumerating it would throw. Every point the artifact occupies is cleared.
    /// </summary>
    public void RemoveArtifact(ArtifactGameModel artifact)
    {
        (from p in ArtifactPositions where p.Value == artifact select p.Key).ToList().ForEach(p => ArtifactPositions.Remove(p));
    }

    /// <summary>
    /// Clears every point held by the artifact found here, not just this point; does nothing if the
    /// point has no entry.
    /// </summary>
    public void RemoveArtifact(Point point)
    {
        ArtifactGameModel artifact;
        if (ArtifactPositions.TryGetValue(point, out artifact))
        {
            RemoveArtifact(artifact);
        }
    }

    /// <summary>
    /// Adds the agent the first time it is seen and overwrites its point afterwards;
    /// ArtifactPositions is left unchanged.
    /// </summary>
    public void UpdateAgentPosition(AgentGameModel agent, Point point)
    {
        if (!Agents.ContainsKey(agent))
        {
            Agents.Add(agent, point);
        }
        else
        {
            Agents[agent] = point;
        }
    }

    public void RemoveAgentFromLocation(AgentGameModel agent)
    {
        Agents.Remove(agent);
    }

    /// <summary>
    /// A point qualifies when it has no artifact or a null one and its zone in the partition's
    /// ZoneToLocationCoord equals zone. If requested, none of its eight neighbours may hold a tall
    /// non-wall artifact. Every point of the partition needs a zone entry or the indexer throws.
    /// </summary>
    public Point[] FindAvailablePoints(PartitionGameModel partition, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours = false)
    {
        return (PartitionPoints[partition].Where
        (
            (p) => ((!ArtifactPositions.ContainsKey(p) || ArtifactPositions[p] == null) && partition.ZoneToLocationCoord[p] == zone && 
            (!filterPointsWithBlockingNeighbours || !HasBlockingNeighbour(p)))
        )).ToArray();
    }

    /// <summary>
    /// Finds the available points as per given filters.
    /// </summary>
    /// <returns>The available points.</returns>
    /// <param name="zone">Zone.</param>
    /// <param name="filterPointsWithBlockingNeighbours">To reduce overcrowding at a location, points that don't have blocking neighbours can be filtered.</param>
    public Point[] FindAvailablePoints(PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours = false, bool accessibleOnly = true)
    {
        // Runs the per-partition search over accessible rooms and corridors by default, or over
        // all partitions when accessibleOnly is false. The outer where repeats the zone test and
        // also drops keys with null artifacts, which the inner search allowed.
        return (from a in from partition in accessibleOnly ? PartitionsAccessibleRoomsAndCorridors : Partitions
                         from p in FindAvailablePoints(partition, zone, filterPointsWithBlockingNeighbours)
                         select new { partition, p }
                where !ArtifactPositions.ContainsKey(a.p) && a.partition.ZoneToLocationCoord[a.p] == zone
                select a.p).ToArray();
    }

    /// <summary>
    /// Keeps only points for which HasBlockingNeighbour is false, the same test the filter flag
    /// applies inside FindAvailablePoints.
    /// </summary>
    public Point[] FilterPointsWithBlockingNeighbours(Point[] points)
    {
        return (points.Where((p) => { return !HasBlockingNeighbour(p); })).ToArray();
    }

    public PooledList<Point> GetFreeNeighboursAroundPoint(Point point)
    {
        // Checks the eight surrounding cells; capacity 9 covers the full 3 by 3 block. Cells
        // outside every partition are skipped and wall cells are always added. Other cells are
        // dropped only when an artifact taller than 1 stands on them. For example, with a wall
        // cell to the left and a height-2 artifact above, the wall point is returned but the upper
        // point is not.
        PooledList<Point> neighbours = PooledList<Point>.GetFreeCollection(9);

        for (int x = -1; x < 2; x++)
        {
            for (int y = -1; y < 2; y++)
            {
                Point testPoint = new Point(point.X + x, point.Y + y);

                if (!PointsToPartitions.ContainsKey(testPoint) || testPoint == point)
                {
                    continue;
                }

                if (PointsToPartitions.ContainsKey(testPoint) && PointsToPartitions[testPoint].ZoneToLocationCoord[testPoint] == PlacesTemplateManager.PartitionZones.WALL)
                {
                    neighbours.Add(testPoint);
                }
                else
                {
                    if (ArtifactPositions.ContainsKey(testPoint) && ArtifactPositions[testPoint].Height > 1)
                    {
                        continue;
                    }

                    neighbours.Add(testPoint);
                }
            }
        }

        return neighbours;
    }

    /// <summary>
    /// Returns true as soon as one of the eight neighbours holds an artifact with Height above 1
    /// and is either outside every partition or not a wall cell. Tall artifacts on wall cells are
    /// ignored.
    /// </summary>
    private bool HasBlockingNeighbour(Point point)
    {
        for (int x = -1; x < 2; x++)
        {
            for (int y = -1; y < 2; y++)
            {
                Point testPoint = new Point(point.X + x, point.Y + y);

                if (testPoint == point)
                {
                    continue;
                }

                if ((!PointsToPartitions.ContainsKey(testPoint) || PointsToPartitions[testPoint].ZoneToLocationCoord[testPoint] != PlacesTemplateManager.PartitionZones.WALL) && ArtifactPositions.ContainsKey(testPoint) && ArtifactPositions[testPoint].Height > 1)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public Point? PlaceArtifactOnRandomAvailableSpot(PartitionGameModel partition, ArtifactGameModel artifact, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours)
    {
        // Returns null rather than throwing when no point fits, so the overload below can move on
        // to the next partition.
        Point[] tempPoints = FindAvailablePoints(partition, zone, filterPointsWithBlockingNeighbours);
        if (!tempPoints.Any())
        {
            return null;
        }

        Point toReturn = tempPoints.Random();
        PlaceArtifact(toReturn, artifact);

        return toReturn;
    }

    public Point? PlaceArtifactOnRandomAvailableSpot(ArtifactGameModel artifact, PlacesTemplateManager.PartitionZones zone, bool filterPointsWithBlockingNeighbours, bool accessibleOnly = true)
    {
        // Partitions are tried in shuffled order. The first one with a free point receives the
        // artifact, and null means none had a free point.
        IEnumerable<PartitionGameModel> shuffledPartitions = (accessibleOnly ? PartitionsAccessibleRoomsAndCorridors : Partitions).Shuffle();

        foreach (PartitionGameModel partition in shuffledPartitions)
        {
            Point? toReturn = PlaceArtifactOnRandomAvailableSpot(partition, artifact, zone, filterPointsWithBlockingNeighbours);
            
            if (toReturn != null)
            {
                return toReturn;
            }
        }

        return null;
    }

    /// <summary>
    /// Leaves every graph, factor and the name unset, so the throwing getters fail until the fields
    /// are filled, as RegenerateFromDB does for the power and network graphs.
    /// </summary>
    public LocationGameModel()
    {

    }

    /// <summary>
    /// Runs the generation steps in dependency order. Partition points are configured after the
    /// layout exists. The name comes from the first crew member, so the crew is generated first and
    /// must not be empty. _powerGraph is assigned before PlacePowerControl runs and the network
    /// graph is built. The location registers with the knowledge manager before its accessible
    /// non-joining rooms do.
    /// </summary>
    public LocationGameModel(LocationTemplate locTemplate, SectorGameModel parentSector, float scale)
    {
        // Template
        template = locTemplate;

        // Sector
        sector = parentSector;

        // Create location layout & partition points
        LocationBuilder.LayoutGenerator.GenerateNewLayout(this, scale);
        LocationBuilder.LayoutGenerator.ConfigurePartitionPoints(this);

        // Create doors & furniture
        LocationBuilder.FurnitureGenerator.PlaceDoors(this);
        LocationBuilder.FurnitureGenerator.PlaceFurniture(this, 20, 3);

        // Name partitions
        LocationBuilder.NameGenerator.GeneratePartitionNames(this);

        // Generate location crew
        _crew = LocationBuilder.CrewGenerator.GenerateCrew(this);
        _name = Crew.First().template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord();

        // Create a power and network grid from location layout
        _powerGraph = LocationBuilder.GraphGenerator.BuildPowerGrid(this);
        LocationBuilder.FurnitureGenerator.PlacePowerControl(this);
        _networkGraph = LocationBuilder.GraphGenerator.BuildNetworkGraph(this);

        // Slot in general factors for environmental states
        _atmosphereFactors = LocationBuilder.EnvironmentGenerator.GenerateAtmosphereFactors(this);
        _securityFactors = LocationBuilder.EnvironmentGenerator.GenerateSecurityFactors(this);
        _powerFactors = LocationBuilder.EnvironmentGenerator.GeneratePowerFactors(this);
        _signalFactors = LocationBuilder.EnvironmentGenerator.GenerateSignalFactors(this);

        foreach (PartitionGameModel p in Partitions)
        {
            // Each partition's primary signal is drawn at random, independently of the generated
            // signal factors.
            p.PrimarySignal = EnumExtensions.RandomEnum<PlacesTemplateManager.SignalFactors>();
        }

        // Register with knowledge manager stack
        DomainGameEntity.CurrentDomain.KnowledgeManager.Register(this);
        foreach (PartitionGameModel p in this.PartitionsAccessibleRoomsOnly)
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.Register(p);
        }
    }

    /// <summary>
    /// Gets the paths between partitions.
    /// </summary>
    /// <returns>The paths between partitions.</returns>
    /// <param name="origin">Origin.</param>
    /// <param name="dest">Dest.</param>
    /// <param name="refresh">Whether to use the partition path cache or regenerate the paths.</param>
    public List<List<PartitionGameModel>> GetPathsBetweenPartitions(PartitionGameModel origin, PartitionGameModel dest, bool refresh = false)
    {
        // A cached entry is returned as is unless refresh is set, in which case the paths are
        // computed again. On a miss, both dictionary levels are created before the paths are
        // computed from ConnectionGraph and stored.
        if (pathCache.ContainsKey(origin) && pathCache[origin].ContainsKey(dest))
        {
            if (refresh)
            {
                pathCache[origin][dest] = null;
            }
            else
            {
                return pathCache[origin][dest];
            }
        }

        if (!pathCache.ContainsKey(origin))
        {
            pathCache.Add(origin, new Dictionary<PartitionGameModel, List<List<PartitionGameModel>>>());
        }

        if (!pathCache[origin].ContainsKey(dest))
        {
            pathCache[origin].Add(dest, new List<List<PartitionGameModel>>());
        }

        // The placeholder list added above is always overwritten here, whichever branch led to
        // this line.
        List<List<PartitionGameModel>> paths = NumericUtilities.GetPaths(ConnectionGraph, origin, dest);
        pathCache[origin][dest] = paths;

        return paths;
    }

    /// <summary>
    /// Returns a dict of partitions keyed against a their relative 'difficulty to access' value. eg: For a bridge room that connects large pontions of the location this will return a greater value than a small side
    /// room towards the edge of the location.
    /// </summary>
    /// <returns>The partition criticality.</returns>
    /// <param name="origin">Origin.</param>
    /// <param name="dest">Destination.</param>
    public Dictionary<PartitionGameModel, float> GetPartitionCriticality(PartitionGameModel origin, PartitionGameModel dest, bool includeInaccessible = false)
    {
        Dictionary<PartitionGameModel, float> outputDict = includeInaccessible ? Partitions.ToDictionary(p => p, p => 0f) : PartitionsAccessibleRoomsAndCorridors.ToDictionary(p => p, p => 0f);
        // Max throws when no path exists between origin and dest, so the two must be connected in
        // ConnectionGraph. The path list is fetched twice, the second time from the cache.
        int maxStepCount = GetPathsBetweenPartitions(origin, dest).Max(p => p.Count);

        foreach (List<PartitionGameModel> path in GetPathsBetweenPartitions(origin, dest))
        {
            // Shorter paths score higher: if the longest path has 6 steps, a 3-step path gets 6 /
            // 3 = 2 and the longest path gets 1.
            float pathBasedCritFactor = (maxStepCount / (float)path.Count);

            for (int pIndex = 0; pIndex < path.Count; pIndex++)
            {
                // Later positions score higher, and each partition keeps its best score over all
                // paths. For a 3-step path when the longest is 6, index 0 gives (2 * 1/3)^2 = 0.44
                // and index 2 gives (2 * 1)^2 = 4. A path partition missing from outputDict, such
                // as an inaccessible one when includeInaccessible is false, makes the indexer
                // throw.
                float posBasedCritFactor = ((pIndex + 1f) / path.Count);
                outputDict[path[pIndex]] = Mathf.Max(outputDict[path[pIndex]], Mathf.Pow(pathBasedCritFactor * posBasedCritFactor, 2));
            }
        }

        return outputDict;
    }

    /// <summary>
    /// Sums the offensive damage bonuses of the artifacts in each partition, including those carried by enemies on start markers.
    /// </summary>
    /// <returns>The partition hostilities.</returns>
    public Dictionary<PartitionGameModel, int> GetPartitionHostilities()
    {
        // Starts every partition at zero, so partitions without artifacts still appear in the
        // result.
        Dictionary<PartitionGameModel, int> outputDict = new Dictionary<PartitionGameModel, int>();
        foreach (PartitionGameModel r in Partitions)
        {
            if (outputDict.ContainsKey(r))
            {
                continue;
            }

            outputDict.Add(r, 0);
        }

        foreach (KeyValuePair<Point, ArtifactGameModel> kvp in ArtifactPositions)
        {
            // An artifact at a point outside PointsToPartitions throws here; the ContainsKey check
            // below skips partitions that were not seeded above.
            PartitionGameModel p = PointsToPartitions[kvp.Key];
            if (!outputDict.ContainsKey(p))
            {
                continue;
            }

            ArtifactGameModel artifact = kvp.Value;
            List<ArtifactGameModel> artifacts = new List<ArtifactGameModel>() { artifact };
            // Exact type match. An enemy start marker also adds its agent's inventory and body
            // parts, so a marker whose agent holds two items and one body part contributes the
            // bonuses of four artifacts.
            if (artifact.GetType() == typeof(EnemyStartMarker))
            {
                EnemyAgentGameModel alienAgentModel = ((EnemyStartMarker)artifact).AssociatedAgent;
                artifacts.AddRange(alienAgentModel.inventory);
                artifacts.AddRange(alienAgentModel.bodyParts);
            }

            int hostilityCountFromArtifacts = 0;
            foreach (ArtifactGameModel a in artifacts)
            {
                // Hostility is the plain sum of the offensive damage effect and method bonus
                // values; for example, effect bonuses 2 and 3 plus a method bonus of 1 add 6.
                hostilityCountFromArtifacts += a.GetOffensiveDamageEffectBonuses().Values.Sum();
                hostilityCountFromArtifacts += a.GetOffensiveDamageMethodBonuses().Values.Sum();
            }

            outputDict[p] += hostilityCountFromArtifacts;
        }

        return outputDict;
    }

    /// <summary>
    /// Resolves the partition to its core: itself if it is a core, otherwise the first core whose
    /// circuit contains it. A partition on no circuit leaves coreToAdjust null, which
    /// AdjustPowerCoreDistribution ignores.
    /// </summary>
    public void AdjustPowerToRoom(PartitionGameModel partition, int adjustment)
    {
        PartitionGameModel coreToAdjust = null;
        if (PowerGraph.ContainsKey(partition))
        {
            coreToAdjust = partition;
        }
        else
        {
            foreach (KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> kvp in PowerGraph)
            {
                if (kvp.Value.Contains(partition))
                {
                    coreToAdjust = kvp.Key;
                    break;
                }
            }
        }

        AdjustPowerCoreDistribution(coreToAdjust, adjustment);
    }

    public void AdjustPowerCoreDistribution(PartitionGameModel core, int adjustment)
    {
        // Null and unknown cores return without change. The adjustment itself goes through
        // AdjustValuesProportionally with the same 5 to 95 bounds used elsewhere, and the power
        // before and after is logged.
        if (core == null || !PowerGraph.Keys.Contains(core))
        {
            return;
        }

        int startPower = GetPowerInPartition(core);
        PowerCoreDistribution.AdjustValuesProportionally(core, adjustment, 5, 95);
        Debug.Log("Adjusting power to core " + core.FullName + " from " + startPower + " to " + (GetPowerInPartition(core)) + " on circuit: " + StringUtilities.JoinAsString(PowerGraph[core].Select(s => s.FullName), ","));
    }

    public int GetPowerInPartition(PartitionGameModel partition)
    {
        // Inaccessible partitions report zero power without a core lookup, but an accessible
        // partition on no circuit throws.
        if (partition.InAccessible)
        {
            return 0;
        }

        PartitionGameModel core = null;
        if (PowerGraph.ContainsKey(partition))
        {
            core = partition;
        }
        else
        {
            foreach (KeyValuePair<PartitionGameModel, HashSet<PartitionGameModel>> kvp in PowerGraph)
            {
                if (kvp.Value.Contains(partition))
                {
                    core = kvp.Key;
                    break;
                }
            }
        }

        if (core == null)
        {
            throw new System.Exception("Could not find core for: " + partition.FullName + " (Inaccessible: " + partition.InAccessible + ")");
        }

        // Rounding up an int leaves it unchanged; callers below treat the core's stored share as a
        // percentage.
        return Mathf.CeilToInt(PowerCoreDistribution[core]);
    }

    public Dictionary<PlacesTemplateManager.PowerFactors, int> GetPowerDistributionInPartition(PartitionGameModel partition)
    {
        Dictionary<PlacesTemplateManager.PowerFactors, int> powerDict = PowerFactors;
        // Scales each base power factor by the room's power percentage and rounds up: a factor of
        // 50 at power 33 gives 50 * 0.33 = 16.5, returned as 17. EnumComparer is passed as the
        // comparer for the enum keys.
        float roomPower = GetPowerInPartition(partition) / 100f;
        return powerDict.ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * roomPower), EnumComparer<PlacesTemplateManager.PowerFactors>.Comparer);
    }

    /// <summary>
    /// Same scaling, but it refills a dictionary supplied by the caller instead of allocating one;
    /// any previous contents are cleared first.
    /// </summary>
    public void GetPowerDistributionInPartition(PartitionGameModel partition, Dictionary<PlacesTemplateManager.PowerFactors, int> powerDict)
    {
        Dictionary<PlacesTemplateManager.PowerFactors, int> basePowerDict = PowerFactors;
        float roomPower = GetPowerInPartition(partition) / 100f;

        powerDict.Clear();
        foreach (KeyValuePair<PlacesTemplateManager.PowerFactors, int> kvp in basePowerDict)
        {
            powerDict.Add(kvp.Key, Mathf.CeilToInt(kvp.Value * roomPower));
        }
    }

    /// <summary>
    /// First derives a crew size from partition forms. Then it computes a hiring count for each
    /// rank on the shortest chain from the leaf rank to the chosen root. Ranks not on that chain
    /// stay at zero.
    /// </summary>
    public Dictionary<CrewRank, int> GetCrewRankCount(int crewCap = 40)
    {
        int crewCount = 0;
        foreach (PartitionGameModel partition in Partitions)
        {
            // Large, medium and small forms count 3, 2 and 1. The cap is checked after adding, so
            // with crewCap 40, a total of 39 followed by a large room stops at 42.
            switch (partition.partitionForm.partitionFormType)
            {
                case PlacesTemplateManager.PartitionForms.LARGE:
                    crewCount += 3;
                    break;
                case PlacesTemplateManager.PartitionForms.MEDIUM:
                    crewCount += 2;
                    break;
                case PlacesTemplateManager.PartitionForms.SMALL:
                    crewCount += 1;
                    break;
                default:
                    crewCount += 0;
                    break;
            }

            if (crewCount >= crewCap)
            {
                break;
            }
        }

        // Each rank's only edge leads to the rank it reports to, so paths through this graph climb
        // the reporting chain.
        Dictionary<CrewRank, List<CrewRank>> crewRanks = Singleton<RootTemplateManager>.Instance.places.CrewRanks.Values.ToDictionary(r => r, r => new List<CrewRank>() { r.reportsTo });
        // The root is a rank whose minCrewSizeRequired is strictly below crewCount, preferring
        // ranks that report to themselves and then the lowest requirement; First throws if no rank
        // qualifies.
        CrewRank crewRankRoot =
            crewRanks.Keys.Where(r => crewCount > r.minCrewSizeRequired).OrderByDescending(r => r.reportsTo == r)
            .ThenBy(r => r.minCrewSizeRequired).First();
        // The leaf is the first rank with maxSubordinates of zero; if several qualify, the
        // enumeration order of the rank collection decides.
        CrewRank crewRankLeaf =
            crewRanks.Keys.Where(r => r.maxSubordinates == 0).First();

        List<CrewRank> path = NumericUtilities.GetPaths(crewRanks, crewRankLeaf, crewRankRoot).OrderBy(h => h.Count).First();

        Dictionary<CrewRank, int> crewRankHirings = crewRanks.Keys.ToDictionary(r => r, r => 0);
        // The leaf holds the whole crew count and the root exactly one; both are set before the
        // loop so the chain can build on the leaf value.
        crewRankHirings[crewRankLeaf] = crewCount;
        crewRankHirings[crewRankRoot] = 1;

        foreach (CrewRank r in path.Except(new CrewRank[] { crewRankRoot }))
        {
            if (r.reportsTo == crewRankRoot)
            {
                continue;
            }

            // Each rank on the chain, except one reporting directly to the root, sets the count of
            // the rank above it. The count is its own count divided by that rank's
            // maxSubordinates, rounded up: 20 crew under a rank allowing 6 subordinates gives
            // ceil(20 / 6) = 4.
            crewRankHirings[r.reportsTo] = Mathf.CeilToInt((float)crewRankHirings[r] / r.reportsTo.maxSubordinates);
        }

        return crewRankHirings;
    }

    public Dictionary<CrewBranch, int> GetCrewBranchDistribution()
    {
        Dictionary<CrewBranch, int> outputDict = new Dictionary<CrewBranch, int>();
        // Sums crew branch weights over every partition's template, joining and inaccessible ones
        // included; two partitions weighting the same branch 2 and 3 yield 5 for it.
        foreach (KeyValuePair<CrewBranch, int> weightKVP in Partitions.SelectMany(p => p.partitionTemplate.crewBranchWeight))
        {
            CrewBranch branch = weightKVP.Key;
            int weight = weightKVP.Value;

            if (!outputDict.ContainsKey(branch))
            {
                outputDict.Add(branch, 0);
            }

            outputDict[branch] += weight;
        }

        return outputDict;
    }

    public string OutputLocationStatus()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("===== LOCATION STATUS =====");
        sb.AppendLine(GetPowerGraphStatus(ConnectionGraph));
        // The path section is given null rooms, so it always prints its none-found line. The power
        // and network sections both read ConnectionGraph.
        sb.AppendLine(GetPathStatusOutput(null, null));
        sb.AppendLine(GetNetworkGraphStatus(ConnectionGraph));
        sb.AppendLine(ValidateConnections());
        return sb.ToString();
    }

    private string GetPowerGraphStatus(Dictionary<PartitionGameModel, List<PartitionGameModel>> graph)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("== Power Graph ==");
        // Counts the partitions of the current location entity's model rather than this instance,
        // so the figures match only when this object is the current location.
        sb.AppendLine("All partitions: " + LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions.Count);
        // Counts every neighbour entry in the graph, so a partition listed under several keys is
        // counted more than once.
        sb.AppendLine("Connected partitions: " + graph.SelectMany(paths => paths.Value).Count());
        sb.AppendLine("Unconnected partitions: " + StringUtilities.JoinAsString(from p in LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions
                                                    where !graph.SelectMany(paths => paths.Value).Contains(p)
                                                    select p.FullName + " (" + StringUtilities.JoinAsString(from cn in p.connections select cn.FullName, ",") + ")", ","));

        foreach (KeyValuePair<PartitionGameModel, List<PartitionGameModel>> paths in graph)
        {
            sb.AppendLine("Core >> " + (paths.Key.FullName + " > " + (StringUtilities.JoinAsString(from c in paths.Value select c.FullName, ","))));
        }

        return sb.ToString();
    }

    private string GetPathStatusOutput(PartitionGameModel startRoom, PartitionGameModel endRoom)
    {
        StringBuilder sb = new StringBuilder();
        if (startRoom == null || endRoom == null)
        {
            sb.AppendLine("== Path Report: none found, start and/or end room can't be null ==");
            return sb.ToString();
        }

        sb.AppendLine("== Path Report: " + (startRoom.FullName + (" to " + endRoom.FullName + " ==")));
        IOrderedEnumerable<List<PartitionGameModel>> paths = GetPathsBetweenPartitions(startRoom, endRoom).OrderBy(path => path.Count);
        sb.AppendLine("Total paths: " + paths.Count());
        foreach (List<PartitionGameModel> path in paths)
        {
            sb.AppendLine("Path >> " + StringUtilities.JoinAsString(from room in path where !room.partitionForm.IsJoiningPartition select room.FullName, " >"));
        }

        return sb.ToString();
    }

    private string GetNetworkGraphStatus(Dictionary<PartitionGameModel, List<PartitionGameModel>> graph)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("== Network Graph ==");
        sb.AppendLine("Networked partitions: " + (from kvp in graph
                                                  where kvp.Value.Count > 0
                                                  select kvp.Key).Count());
        sb.AppendLine("Skipped partitions: " + (from p in Partitions
                                                where !graph.ContainsKey(p)
                                                select p.FullName).Count() + ((from p in Partitions
                                                                               where !graph.ContainsKey(p)
                                                                               select p.FullName).JoinAsString(",")));

        // Deferred query, evaluated once for the names line and again for the Count check.
        IEnumerable<KeyValuePair<PartitionGameModel, List<PartitionGameModel>>> missingConns = from kvp in graph
                                                                                               where kvp.Value.Count == 0 && !kvp.Key.InAccessible
                                                                                               select kvp;

        sb.AppendLine("Missing connections: " + (from p in missingConns select p.Key.FullName + " (" + p.Key.connections.Count + ")").JoinAsString(";"));

        if (missingConns.Count() > 0)
        {
            sb.AppendLine("Validating all connections: ");
            sb.AppendLine(ValidateConnections());
        }

        return sb.ToString();
    }

    private string ValidateConnections()
    {
        // Builds a graph from each partition's raw connections, independent of ConnectionGraph. It
        // then runs a path search for every ordered pair, so both directions are checked
        // separately and the cost grows with the square of the partition count; the report may run
        // this twice.
        Dictionary<PartitionGameModel, List<PartitionGameModel>> allConnections = (from p in  Partitions select new { partition = p, connections = p.connections }).ToDictionary(kvp => kvp.partition, kvp => kvp.connections.ToList());
        StringBuilder sb = new StringBuilder();
        foreach (PartitionGameModel r1 in Partitions)
        {
            foreach (PartitionGameModel r2 in Partitions)
            {
                if (r1 == r2)
                {
                    continue;
                }

                if (NumericUtilities.GetPaths(allConnections, r1, r2).Count == 0)
                {
                    sb.AppendLine("Could not find path between " + r1.FullName + " and " + r2.FullName);
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets a collections of all the enemy artefacts and start markers.
    /// </summary>
    /// <returns>The all enemies or start markers.</returns>
    public HashSet<AgentGameModel> GetAllEnemiesOrStartMarkers()
    {
        // Resolves each start-marker artifact to its agent and unions the result with all placed
        // agents; the set keeps an agent found both ways once.
        return ArtifactPositions.Values.Where(a => a.HasComponentProperty(typeof(StartMarkerProperty))).Select(a => a.GetAgentOnStartMarker()).ToHashSet().Union(Agents.Keys).ToHashSet();
    }

    public HashSet<ArtifactGameModel> GetAllPortalsOrMissionArtifacts()
    {
        // Selects artifacts that carry either a spawn or a controller property.
        return ArtifactPositions.Values.Where(a => a.HasComponentProperty(typeof(SpawnProperty)) || a.HasComponentProperty(typeof(ControllerProperty))).ToHashSet();
    }

    /// <summary>
    /// Enumerate partitions and add them to the origin room list.
    /// </summary>
    /// <param name="rooms">Rooms.</param>
    public void FlagRoomForHatch(IEnumerable<PartitionGameModel> rooms)
    {
        // Flags rooms in enumeration order, so the first room in the sequence becomes the origin
        // if none was set.
        rooms.ForEach(r => FlagRoomForHatch(r));
    }

    /// <summary>
    /// Add a partition to the origin room list.
    /// </summary>
    /// <param name="room">Room.</param>
    public void FlagRoomForHatch(PartitionGameModel room)
    {
        // Only the first flagged room becomes the hard origin that MissionOrigin returns. Later
        // calls only add to the hatch set, and flagging a room twice has no further effect.
        if (_hardOrigin == null)
        {
            _hardOrigin = room;
        }

        _hatchRooms.Add(room);
    }

    /// <summary>
    /// Vacates door points first, then rebuilds the power grid, power control and network graph in
    /// the same order as the constructor. Signals are drawn at random again, so they need not match
    /// earlier values.
    /// </summary>
    public void RegenerateFromDB(DomainGameModel currentDomainModel)
    {
        // Power and network graphs
        LocationBuilder.FurnitureGenerator.VacateCorrespondingDoorPoints(this);
        _powerGraph = LocationBuilder.GraphGenerator.BuildPowerGrid(this);
        LocationBuilder.FurnitureGenerator.PlacePowerControl(this);
        _networkGraph = LocationBuilder.GraphGenerator.BuildNetworkGraph(this);

        // Rebuild signals
        foreach (PartitionGameModel p in Partitions)
        {
            p.PrimarySignal = EnumExtensions.RandomEnum<PlacesTemplateManager.SignalFactors>();
        }

        // If we're in the diseased mission, set the power controllers offline...
        if (currentDomainModel.EnemyTypes[AgentTemplate.Morphologies.TYPE_A].baseVariantType == AgentTemplate.AgentVariants.DISEASED)
        {
            // Every BOOST_POWER controller is switched off when the domain's TYPE_A enemy variant
            // is DISEASED; GetDamagedPowerPartitions then reports their circuits. The EnemyTypes
            // indexer throws if TYPE_A is absent.
            foreach (ArtifactGameModel powerController in GetPowerControllersAtPoints().Values)
            {
                powerController.SetSystemFunctional(false);
            }
        }
    }

    /// <summary>
    /// Static buffer shared by every instance and refilled by each GetDamagedPowerPartitions call,
    /// so its contents hold only the latest call's controllers.
    /// </summary>
    private static Dictionary<Point, ArtifactGameModel> powerControllerCores = new Dictionary<Point, ArtifactGameModel>(32);

    /// <summary>
    /// Refills the caller's dictionary with furniture offering BOOST_POWER, using
    /// GetCachingHackableStates; the allocating overload below applies the same test through
    /// GetHackableStates.
    /// </summary>
    public void GetPowerControllersAtPoints(Dictionary<Point, ArtifactGameModel> dict)
    {
        dict.Clear();
        foreach(KeyValuePair<Point, ArtifactGameModel> kvp in ArtifactPositions)
        {
            if (!kvp.Value.HasComponentProperty(typeof(FurnitureProperty)) || !kvp.Value.GetCachingHackableStates().Contains(HackableStates.BOOST_POWER))
            {
                continue;
            }

            dict.Add(kvp.Key, kvp.Value);
        }
    }

    public float GetLifeSupportDamageModifier(PartitionGameModel p)
    {
        // Scales damage from 1.0 at full atmosphere power to 1.5 at none: atmosphere power 40
        // gives 1 + 0.5 * 0.6 = 1.3. PowerFactors must contain ATMOSPHERE or the indexer throws.
        return 1f + 0.5f * (1 - GetPowerDistributionInPartition(p)[PlacesTemplateManager.PowerFactors.ATMOSPHERE] / 100f);
    }

    public Dictionary<Point, ArtifactGameModel> GetPowerControllersAtPoints()
    {
        return (from pointArtifact in this.ArtifactPositions
                let artifact = pointArtifact.Value
                where artifact.HasComponentProperty(typeof(FurnitureProperty)) && artifact.GetHackableStates().Contains(HackableStates.BOOST_POWER)
                select pointArtifact).ToDictionary(p => p.Key, p => p.Value);
    }

    public PooledHashSet<PartitionGameModel> GetDamagedPowerPartitions()
    {
        PooledHashSet<PartitionGameModel> output = new PooledHashSet<PartitionGameModel>();

        this.GetPowerControllersAtPoints(powerControllerCores);
        foreach (KeyValuePair<Point, ArtifactGameModel> kvp in powerControllerCores)
        {
            // The controller's point must lie in a partition that is a key of PowerGraph. The
            // whole circuit of that core is added, and overlapping circuits merge in the set.
            if (!kvp.Value.IsSystemFunctional())
            {
                PartitionGameModel p = PointsToPartitions[kvp.Key];
                output.UnionWith(this.PowerGraph[p]);
            }
        }

        return output;
    }

    public HashSet<PartitionGameModel> GetPartitionsByPowerRepairState(bool systemFunctional = true)
    {
        // Uses the same expansion from controller to core circuit as GetDamagedPowerPartitions,
        // keeping controllers whose functional state equals systemFunctional; passing false
        // returns partitions on circuits with a broken controller.
        return this.GetPowerControllersAtPoints().Where(pc => pc.Value.IsSystemFunctional() == systemFunctional).Select(pc => PointsToPartitions[pc.Key]).SelectMany(pCore => PowerGraph[pCore], (pCore, p) => p).ToHashSet();
    }

    public void OpenDoors(float chance = 0.1f)
    {
        // The weights exclude the origin, the destination and every partition connected to either,
        // so this step never opens doors around them.
        Dictionary<PartitionGameModel, float> doorPartitionWeights = this.GetPartitionCriticality(this.MissionOrigin, this.MissionDestination).Where(p => !p.Key.connections.Contains(MissionOrigin) && !p.Key.connections.Contains(MissionDestination)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        doorPartitionWeights.Remove(this.MissionOrigin);
        doorPartitionWeights.Remove(this.MissionDestination);

        // Max throws if nothing is left after the exclusions. Weighting by maxCrit minus
        // criticality favours the least critical partitions: with a max of 4, a partition at 0.5
        // weighs 3.5, and the most critical gets the 0.0001 floor.
        float maxCrit = doorPartitionWeights.Values.Max();
        // Draws as many partitions as there are weights. Nothing is removed after a draw, so the
        // same partition can be picked again. Each door in and around a drawn partition opens with
        // probability chance.
        for (int d = 0; d < doorPartitionWeights.Count; d++)
        {
            PartitionGameModel p = doorPartitionWeights.RandomElementByWeight(kvp => Mathf.Max(0.0001f, maxCrit - kvp.Value)).Key;

            foreach (ArtifactGameModel door in MissionBuilder.GetDoorsInAndAroundPartition(this, p))
            {
                if (Random.Range(0f, 1f) < chance)
                {
                    door.SetHackState(HackableStates.OPEN, true);
                }
            }
        }
    }
}
