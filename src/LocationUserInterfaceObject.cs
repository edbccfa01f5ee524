/*
 * Runs the presentation layer of one location. It builds a hull mesh from the location's outline
 * cells and draws it every frame, with x-ray settings chosen by camera zoom. It keeps a fog-of-war
 * texture current by casting sight rays from living deadnauts and from timed visibility points
 * every 0.2 s. It keeps hull snapshots per location model in a static cache and stores them as
 * base64 PNG in game state. It plays short pulse, teleport, death and fade effects by drawing
 * cloned meshes and materials, and it draws power lines in late update.
 * CreateLocationOutlineVisualEffect must run first, because fog rendering and snapshots read the
 * outline holder and the combined hull mesh that it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using Object = UnityEngine.Object;

public class LocationUserInterfaceObject : GameEntityUserInterfaceObject<LocationGameEntity>
{
    [SerializeField]
    private Material locationOutlineMaterial;
    [SerializeField]
    private Mesh baseExteriorMesh;
    [SerializeField]
    private Material exteriorMaterial;
    [SerializeField]
    private Mesh finalExteriorMesh;
    [SerializeField]
    private Material partitionMaterial;
    private Texture2D hullSnapshotTextureTop;
    private Texture2D hullSnapshotTextureSide;
    private GameObject hullSnapshotCamera;
    private GameObject locationOutlineHolder;
    [SerializeField]
    private Texture2D fogOfWarTexture;
    [SerializeField]
    private Material fogOfWarMaterial;
    [SerializeField]
    private Mesh fogOfWarMesh;
    private GameObject fogOfWarGameObject;
    /// <summary>
    /// Set by DisableLocationFogOfWar and cleared by CreateLocationFogOfWar. Both fog coroutines
    /// check it at the top of each pass and end when it is set.
    /// </summary>
    private bool fogOfWarCancelRequested;
    /// <summary>
    /// Pixel buffer for fogOfWarTexture, one entry per grid cell. It is kept between refreshes, so
    /// a cell holds its last written colour until a later refresh writes it again.
    /// </summary>
    private Color32[] colourArray;
    private bool explodeHull;
    /// <summary>
    /// Static, so one quad scaled by 0.55 is built on first use and shared by the waypoints of
    /// every instance.
    /// </summary>
    private static ScalableMesh sharedQuadMesh;
    private MaterialPropertyBlock materialBlock;
    private bool generatingSnapshot;
    private const float minXrayRadius = 0.33f;
    private const float maxXrayRadius = 0.38f;
    /// <summary>
    /// The only one of these limits read here: UpdateFogOfWar subtracts it from each deadnaut's
    /// visual range, so a range of 3 casts rays 2.75 long.
    /// </summary>
    private const float minXrayRadiusFalloff = 0.25f;
    private const float maxXrayRadiusFalloff = 0.35f;
    private bool doingPulseCooldowns;
    private List<Mesh> meshDebug = new List<Mesh>();
    /// <summary>
    /// Cells of partitions reported through UpdateDiscoveredShipPoints. Every fog refresh paints
    /// them half-transparent black before it clears the visible cells.
    /// </summary>
    private List<Point> discoveredShipPoints = new List<Point>();
    [SerializeField]
    private int lineOfSightRays = 128;
    private List<Point> selectedDeadnautLOS = new List<Point>();
    /// <summary>
    /// Rebuilt on each fog pass from all sight sources, temporary points included. IsPointShrouded
    /// reads it, so a cell counts as shrouded between passes until the next pass marks it seen.
    /// </summary>
    private HashSet<Point> deadnautVisibilityPoints = new HashSet<Point>();
    /// <summary>
    /// These three dictionaries share keys: an expiry time, a ray range and a collision flag for
    /// each timed visibility point.
    /// </summary>
    private Dictionary<Point, float> temporaryVisibilityPoints = new Dictionary<Point, float>(8);
    private Dictionary<Point, float> temporaryVisibilityPointsRange = new Dictionary<Point, float>(8);
    private Dictionary<Point, bool> temporaryVisibilityPointIgnoreCollision = new Dictionary<Point, bool>(8);
    /// <summary>
    /// Indexed by CameraManager.ZoomLevel in DrawLocationOutline, so zoom levels are expected to be
    /// 0, 1 or 2. Any other level indexes outside these three-entry arrays.
    /// </summary>
    private float[] zoomXrayRadius = { 0.38f, 0.35500002f, 0.33f };
    private float[] zoomXrayRadiusFalloff = { 0.35f, 0.3f, 0.25f };
    private float[] zoomXrayMinAlpha = { 0.05f, 0.05f, 0.05f };
    /// <summary>
    /// Maps each agent with a running pulse to the strongest strength requested. An entry exists
    /// exactly while that agent's AgentBriefPulseAnimation coroutine runs.
    /// </summary>
    private Dictionary<AgentGameEntity, float> ongoingAgentPulses = new Dictionary<AgentGameEntity, float>();
    /// <summary>
    /// Maps each pulsed agent to a map from spotter to seconds of cooldown left. While an entry
    /// exists, that spotter cannot pulse that agent again unless overwrite is passed.
    /// </summary>
    private Dictionary<AgentGameEntity, Dictionary<AgentGameEntity, float>> pulseCooldowns = new Dictionary<AgentGameEntity, Dictionary<AgentGameEntity, float>>();
    /// <summary>
    /// Keyed by caller-chosen names with ordinal comparison. Registering an existing key replaces
    /// its action rather than adding a second one.
    /// </summary>
    private Dictionary<string, System.Action> lateUpdateRoutines = new Dictionary<string, System.Action>(16, StringComparer.Ordinal);
    /// <summary>
    /// Displayed power level per powered entity. Late update eases it toward the real level so the
    /// lines do not jump.
    /// </summary>
    private Dictionary<GameEntity, float> currentPowerLevels = new Dictionary<GameEntity, float>();
    /// <summary>
    /// Static, so snapshots outlive the instance and are shared across locations. Each key holds at
    /// most one texture, and ClearLocationHullSnapshots destroys the textures.
    /// </summary>
    private static Dictionary<LocationGameModel, Texture2D> locationHullShots = new Dictionary<LocationGameModel, Texture2D>();
    /// <summary>
    /// Static opacity shared by every fog overlay. SetFogOfWarOpacity clamps it to 0..1, and
    /// CreateLocationFogOfWar resets it to 1 when it is 0.
    /// </summary>
    private static float fogOfWarAlpha = 1.0f;

    /// <summary>
    /// Returns null when no snapshot is cached for the model, because TryGetValue assigns the
    /// default on a miss.
    /// </summary>
    public static Texture2D GetLocationHullSnapshot(LocationGameModel locationModel)
    {
        Texture2D texture;
        locationHullShots.TryGetValue(locationModel, out texture);

        return texture;
    }

    /// <summary>
    /// Rebuilds the cache from game state. Keys are "locationSnapshot" plus the mission's index in
    /// the current campaign, the same keys that LocationSnapshotGenerator_OnSnapshotTaken writes.
    /// </summary>
    public static void LoadLocationHullSnapshotsFromDomain()
    {
        // Clearing first destroys the old textures and keeps the Add calls below from hitting an
        // existing key.
        ClearLocationHullSnapshots();

        for (int i = 0; i < DomainGameEntity.CurrentDomain.CurrentCampaign.Missions.Count; i++)
        {
            string value = DomainGameEntity.GetGameStateData("locationSnapshot" + i);

            if (value != null)
            {
                var locationModel = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions[i].Location;
                // The stored value is base64 of PNG bytes, so malformed text makes
                // Convert.FromBase64String throw.
                byte[] imageBytes = Convert.FromBase64String(value);
                // The 2x2 size is only a starting value: LoadImage resizes the texture to the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(imageBytes);

                locationHullShots.Add(locationModel, texture);

                value = null;
            }
        }
    }

    /// <summary>
    /// Destroys each cached texture before emptying the map, so textures handed out by
    /// GetLocationHullSnapshot become destroyed objects.
    /// </summary>
    public static void ClearLocationHullSnapshots()
    {
        locationHullShots.ForEach(x =>
        {
            UnityEngine.Object.Destroy(x.Value);
        });

        locationHullShots.Clear();
    }

    public Texture2D HullSnapshotTextureTop
    {
        get { return hullSnapshotTextureTop; }
    }

    public Texture2D HullSnapshotTextureSide
    {
        get { return hullSnapshotTextureSide; }
    }

    /// <summary>
    /// Applies the noise effect to the partition material when one is assigned; otherwise the start
    /// does nothing.
    /// </summary>
    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (partitionMaterial != null)
        {
            NoiseUISpecialEffect effect = new NoiseUISpecialEffect(partitionMaterial);
            PlayUISpecialEffect(effect, false);
        }
    }

    public void MarkExitLocationWithWayPoint(Vector3 position)
    {
        StartSelfEnablingCoroutine(RenderEndMissionWayPoint(position));
    }

    /// <summary>
    /// Turns the set of outline cells into a closed ring of corner positions. The walk below
    /// records a position each time it changes axis, and each corner is then pushed 0.3 outward
    /// along its bisector. The ring feeds GenerateLocationHull, and the hull is drawn every frame
    /// by DrawLocationOutline.
    /// </summary>
    public void CreateLocationOutlineVisualEffect()
    {
		if(DebugManager.DisableOutlineGeneration) {return;}

        var location = Entity;
        // A HashSet gives constant-time membership tests for the neighbour checks in the walk.
        HashSet<Point> partitionEdges = new HashSet<Point>(location.GenerateLocationOutline());

        // Encapsulates every partition renderer's bounds so the holder can sit at their centre.
        Bounds locationBounds = new Bounds();

        foreach (var partition in location.Partitions.Values)
        {
            var bounds = partition.GetUserInterfaceObject<UserInterfaceObject>().renderer.bounds;
            locationBounds.Encapsulate(bounds);
        }

        // The holder is created only once and keeps its first position. Fog rendering and
        // snapshots also read its position.
        if (locationOutlineHolder == null)
        {
            locationOutlineHolder = new GameObject();
            locationOutlineHolder.name = "Location outline holder";
            locationOutlineHolder.transform.parent = transform;
            locationOutlineHolder.transform.position = locationBounds.center;
        }

        // Positions are relative to the bounds centre because the hull is drawn at the holder's
        // position.
        var worldPositionMethod = new Func<Point, Vector3>(x =>
        {
            var position = location.ModelToWorldPosition(x);
            return position - locationBounds.center;
        });

        // With no outline cells the method returns before building the hull or starting the draw
        // coroutine, but the holder may already exist.
        if (partitionEdges.Count == 0)
        {
            return;
        }

        // The start cell is not put in walkedEdges, so the walk can step back onto it and close
        // the loop.
        HashSet<Point> walkedEdges = new HashSet<Point>();
        PooledList<Vector3> positions = PooledList<Vector3>.GetFreeCollection(partitionEdges.Count);
        Point currentPoint = partitionEdges.First();
        Point startPoint = currentPoint;
        int firstEdge = 0;

        // The neighbour order sets walk priority: down, left, right, then up in grid Y. The first
        // unwalked outline neighbour in this order is always taken.
        Point[] neighbours = new Point[]
        {
            new Point(0, -1),
            new Point(-1, 0),
            new Point(1, 0),
            new Point(0, 1)
        };

        // Axis of the matching neighbour step: 1 for a step along Y and 2 for a step along X. Only
        // changes between them matter.
        int[] edges = new int[]
        {
            1,
            2,
            2,
            1
        };

        int currentEdge = 0;

        // Walk around edges
        bool walking;

        // Each pass moves to at most one neighbour. The loop ends when the current cell has no
        // unwalked outline neighbour left.
        do
        {
            walking = false;

            for (int i = 0; i < neighbours.Length; i++)
            {
                int edgeDirection = edges[i];
                Point nextPoint = currentPoint + neighbours[i];

                if (partitionEdges.Contains(nextPoint) && !walkedEdges.Contains(nextPoint))
                {
                    walkedEdges.Add(nextPoint);

                    // currentEdge stays 0 until the first step, so the first step only records its
                    // axis for the closing check after the loop.
                    if (currentEdge == 0)
                    {
                        firstEdge = edgeDirection;
                    }

                    // Edge changed
                    if (currentEdge != 0 && edgeDirection != currentEdge)
                    {
                        // The cell where the axis changed is a corner. For example, three steps
                        // along X followed by a step along Y record the last cell reached along X.
                        positions.Add(worldPositionMethod(currentPoint));
                    }

                    currentPoint = nextPoint;
                    currentEdge = edgeDirection;
                    walking = true;

                    break;
                }
            }
        } while (walking);

        // A walk that closed back on its start cell adds that cell when it is a corner.
        if (currentPoint.Equals(startPoint) && currentEdge != firstEdge)
        {
            positions.Add(worldPositionMethod(startPoint));
        }

        // Each corner is moved by the normalised sum of the two edge normals, so it shifts along
        // the corner bisector.
        var finalPositions = PooledList<Vector3>.GetFreeCollection(positions.Count);

        for (int currentPosition = 0; currentPosition < positions.Count; currentPosition++)
        {
            // Indices wrap, so the first corner uses the last as its previous and the last uses
            // the first as its next.
            var previousWorldPosition = positions[currentPosition > 0 ? currentPosition - 1 : positions.Count - 1];
            var currentWorldPosition = positions[currentPosition];
            var nextWorldPosition = positions[currentPosition < positions.Count - 1 ? currentPosition + 1 : 0];

            Vector3 prevDir = (currentWorldPosition - previousWorldPosition);
            Vector2 prevNormal = new Vector2(-prevDir.z, prevDir.x).normalized;

            Vector3 nextDir = (nextWorldPosition - currentWorldPosition);
            Vector2 nextNormal = new Vector2(-nextDir.z, nextDir.x).normalized;

            // Worked example: a previous edge along +X gives the normal (0,1), and a next edge
            // along +Z gives (-1,0). Their sum normalises to about (-0.707, 0.707), which is
            // negated to (0.707, 0, -0.707), so the 0.3 offset moves the corner by about 0.212 in
            // X and -0.212 in Z.
            Vector2 normal = (prevNormal + nextNormal).normalized;
            Vector3 normalWorld = -new Vector3(normal.x, 0, normal.y);

            Vector3 out_ = currentWorldPosition + normalWorld * 0.3f;

            finalPositions.Add(out_);
        }
        
        // Builds finalExteriorMesh, which DrawLocationOutline draws and
        // GenerateLocationSnapshotTextures photographs.
        GenerateLocationHull(finalPositions);

        StartSelfEnablingCoroutine(DrawLocationOutline());
        // The pooled lists are returned only after the hull is built, because GenerateLocationHull
        // reads finalPositions.
        positions.Dispose();
        finalPositions.Dispose();
    }

    public static float FogOfWarAlpha
    {
        get { return fogOfWarAlpha; }
    }

    /// <summary>
    /// Values outside 0..1 are clamped, so -0.5 stores 0 and 2 stores 1.
    /// </summary>
    public static void SetFogOfWarOpacity(float value)
    {
        fogOfWarAlpha = Mathf.Clamp(value, 0.0f, 1.0f);
    }

    /// <summary>
    /// Adds every cell of the partition, and nothing removes duplicates, so reporting a partition
    /// twice adds its cells twice. They are painted on the next fog refresh.
    /// </summary>
    public void UpdateDiscoveredShipPoints(PartitionGameEntity partition)
    {
        discoveredShipPoints.AddRange(Entity.GetAllCellsInPartition(partition));
    }

    /// <summary>
    /// Setting the flag makes both fog coroutines end at their next check. The texture and overlay
    /// object are destroyed right away, and each later refresh then returns early.
    /// </summary>
    public void DisableLocationFogOfWar()
    {
        fogOfWarCancelRequested = true;
        UnityEngine.Object.Destroy(fogOfWarTexture);

        if (fogOfWarGameObject != null)
        {
            fogOfWarGameObject.SetActive(false);
            UnityEngine.Object.Destroy(fogOfWarGameObject);
        }
    }

    /// <summary>
    /// Needs CreateLocationOutlineVisualEffect to have run, because RenderFogOfWar places the
    /// overlay at the outline holder's position. The texture has one pixel per grid cell.
    /// </summary>
    public void CreateLocationFogOfWar(int mapWidth, int mapHeight)
    {
        fogOfWarCancelRequested = false;

        if (fogOfWarAlpha == 0.0f)
        {
            fogOfWarAlpha = 1.0f;
        }

        // Replaces the serialized texture with one sized to the map. Trilinear filtering and
        // anisotropy soften the cell edges when the texture is stretched.
        fogOfWarTexture = new Texture2D(mapWidth, mapHeight, TextureFormat.ARGB32, false);
        fogOfWarTexture.filterMode = FilterMode.Trilinear;
        fogOfWarTexture.anisoLevel = 9;
        fogOfWarTexture.wrapMode = TextureWrapMode.Clamp;
        // Dropping the old buffer makes the next refresh allocate one that matches the new texture
        // size.
        colourArray = null;

        // Refreshing with no visible cells paints the discovered cells before the first sight pass
        // has run.
        RefreshFogOfWarTexture(new List<Point>());

        StartCoroutine(UpdateFogOfWar());
        StartCoroutine(RenderFogOfWar());
    }

    /// <summary>
    /// Writes discovered cells half-transparent black, then writes the given visible cells clear,
    /// so a cell in both lists ends up clear. It returns early when fog is disabled or not yet
    /// created.
    /// </summary>
    public void RefreshFogOfWarTexture(List<Point> points)
    {
        if (fogOfWarTexture == null)
        {
            return;
        }

        // A new buffer has every component at zero, so cells never written stay transparent black.
        if (colourArray == null)
        {
            colourArray = new Color32[fogOfWarTexture.width * fogOfWarTexture.height];
        }

        var clear = (Color32)Color.clear;

        var black = (Color32)Color.black;
        black.a = 128;

        for (int i = 0; i < discoveredShipPoints.Count; i++)
        {
            var point = discoveredShipPoints[i];
            int x = point.X;
            // Texture rows run opposite to grid Y, so the row is flipped. With width 10 and height
            // 8, cell (3,2) goes to index 3 + (8-1-2)*10 = 53.
            int y = (fogOfWarTexture.height - 1 - point.Y) * fogOfWarTexture.width;
            colourArray[x + y] = black;
        }

        for (int i = 0; i < points.Count; i++)
        {
            var point = points[i];
            int x = point.X;
            int y = (fogOfWarTexture.height - 1 - point.Y) * fogOfWarTexture.width;
            colourArray[x + y] = clear;
        }

        // SetPixels32 only fills the CPU copy; Apply uploads it to the GPU.
        fogOfWarTexture.SetPixels32(colourArray);
        fogOfWarTexture.Apply();
    }

    /// <summary>
    /// Depends on the last completed fog pass; before any pass has run, every cell counts as
    /// shrouded.
    /// </summary>
    public bool IsPointShrouded(Point point)
    {
        return !deadnautVisibilityPoints.Contains(point);
    }

    /// <summary>
    /// Remove followed by Add replaces earlier values, so adding a point again restarts its timer
    /// and takes the new range and flag.
    /// </summary>
    public void AddTemporaryVisibilityPoint(Point point, float range, float duration, bool ignoreCollision)
    {
        float expirationTime = TimeManager.Time + duration;

        temporaryVisibilityPoints.Remove(point);
        temporaryVisibilityPoints.Add(point, expirationTime);

        temporaryVisibilityPointsRange.Remove(point);
        temporaryVisibilityPointsRange.Add(point, range);

        temporaryVisibilityPointIgnoreCollision.Remove(point);
        temporaryVisibilityPointIgnoreCollision.Add(point, ignoreCollision);
    }

    /// <summary>
    /// Only points that have not yet been dropped as expired can be adjusted; for other points the
    /// call does nothing.
    /// </summary>
    public void AdjustTemporaryVisibilityPointRange(Point point, float range)
    {
        if (temporaryVisibilityPoints.ContainsKey(point))
        {
            temporaryVisibilityPointsRange[point] = range;
        }
    }

    /// <summary>
    /// Every 0.2 s it collects sight sources, casts lineOfSightRays rays from each into a grid the
    /// size of the texture, and converts the marked cells into the visible list and the shroud set.
    /// The grid and lists are allocated once and cleared each pass to avoid garbage.
    /// </summary>
    private IEnumerator UpdateFogOfWar()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);
        List<GameEntity> deadnauts = new List<GameEntity>(8);
        List<Point> visiblePoints = new List<Point>(256);
        List<Point> losPoints = new List<Point>(64);
        // Sized from the texture when the coroutine starts, so CreateLocationFogOfWar must create
        // the texture before it starts this coroutine.
        bool[,] visibilityGrid = new bool[fogOfWarTexture.width, fogOfWarTexture.height];

        List<Point> positionsToProcess = new List<Point>(16);
        List<float> positionRanges = new List<float>(16);
        List<bool> positionIgnoreCollision = new List<bool>(16);

        while (true)
        {
            // The flag is checked only at the top of a pass, so a pass already running still
            // finishes.
            if (fogOfWarCancelRequested)
            {
                yield break;
            }

            // While no location is loaded it only waits, and deadnautVisibilityPoints keeps its
            // last contents.
            if (!LocationGameEntity.IsLocationLoaded)
            {
                yield return wfs;
                continue;
            }

            LocationGameEntity location = LocationGameEntity.CurrentLocation;

            visiblePoints.Clear();
            deadnautVisibilityPoints.Clear();
            positionsToProcess.Clear();
            positionRanges.Clear();
            positionIgnoreCollision.Clear();
            // All state from the previous pass is cleared, so visibility never carries over
            // between passes.
            Array.Clear(visibilityGrid, 0, visibilityGrid.Length);

            // Begin cached visibility checks
            location.EnableCachedVisibilityChecks();

            // Get deadnauts
            deadnauts.Clear();
            deadnauts.AddRange(EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)));

            for (int i = 0; i < deadnauts.Count; i++)
            {
                DeadnautAgentGameEntity deadnaut = deadnauts[i] as DeadnautAgentGameEntity;

                // Dead or destroyed deadnauts give no sight. The three lists grow together, so one
                // index addresses the same source in each.
                if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
                {
                    positionsToProcess.Add(deadnaut.ModelPosition);
                    positionRanges.Add(deadnaut.GetVisualRange() - minXrayRadiusFalloff);
                    positionIgnoreCollision.Add(false);
                }
            }

            // Get temporary visibility points
            var points = PooledList<Point>.GetFreeCollection(temporaryVisibilityPoints.Keys);

            // The keys are copied into a pooled list first because expired entries are removed
            // during the loop, and changing a Dictionary while enumerating it throws.
            for (int i = 0; i < points.Count; i++)
            {
                Point point = points[i];
                float expireTime = temporaryVisibilityPoints[point];

                // Expiry compares against TimeManager.Time, the same clock used when the point was
                // added.
                if (TimeManager.Time >= expireTime)
                {
                    temporaryVisibilityPoints.Remove(point);
                }
                else
                {
                    positionsToProcess.Add(point);
                    positionRanges.Add(temporaryVisibilityPointsRange[point]);
                    positionIgnoreCollision.Add(temporaryVisibilityPointIgnoreCollision[point]);
                }
            }

            points.Dispose();

            // Calculate LOS for all positions
            for (int position = 0; position < positionsToProcess.Count; position++)
            {
                Point modelPosition = positionsToProcess[position];
                Vector3 agentPosition = location.ModelToWorldPosition(modelPosition);
                // Rays are spread evenly over 360 degrees: ray i is at angle
                // 360*i/lineOfSightRays, so ray 32 of 128 is at 90 degrees.
                float rayIncrement = 1.0f / lineOfSightRays;
                float rayLength = positionRanges[position];

                for (int i = 0; i < lineOfSightRays; i++)
                {
                    float angle = 360.0f * (i * rayIncrement);

                    Vector3 emptyPosition = agentPosition;
                    // Rotating a zero vector and normalising it gives no direction, so a tiny
                    // offset is used when the source sits at the world origin.
                    if(agentPosition == Vector3.zero)
                    {
                        emptyPosition = new Vector3(0.001f, 0, 0.001f);                        
                    }
                    
                    // Each ray direction is the source's own world position rotated about the up
                    // axis. The fan of rays therefore starts from the source's bearing from the
                    // origin, not from a fixed axis.
                    Vector3 direction = (Quaternion.AngleAxis(angle, Vector3.up) * emptyPosition).normalized;
                    direction.y = 0.0f;

                    bool outside = false;
                    // The ray end is converted back to a grid cell, and Raycast fills losPoints
                    // with the cells between source and end. Collision is skipped for temporary
                    // points flagged to ignore it.
                    Point endGridLocation = location.WorldToModelPosition(agentPosition + direction * rayLength, out outside, true);
                    bool ignoreCollision = positionIgnoreCollision[position];
                    location.Raycast(losPoints, modelPosition, endGridLocation, ignoreCollision);

                    for (int j = 0; j < losPoints.Count; j++)
                    {
                        Point p = losPoints[j];

                        // Only cells inside the texture are marked, which keeps the index in range
                        // for the grid and for the pixel buffer.
                        if (p.X >= 0 && p.X < fogOfWarTexture.width && p.Y >= 0 && p.Y < fogOfWarTexture.height)
                        {
                            visibilityGrid[p.X, p.Y] = true;
                        }
                    }

                    // Always clear
                    losPoints.Clear();
                }
            }

            // End cached visibility checks
            location.DisableCachedVisibilityChecks();

            // Scanning the grid rather than the ray lists turns cells hit by several rays into a
            // single entry.
            for (int x = 0; x <= visibilityGrid.GetUpperBound(0); x++)
            {
                for (int y = 0; y <= visibilityGrid.GetUpperBound(1); y++)
                {
                    if (visibilityGrid[x, y])
                    {
                        Point p = new Point(x, y);

                        visiblePoints.Add(p);
                        deadnautVisibilityPoints.Add(p);
                    }
                }
            }

            // Clears the visible cells in the texture. Cells seen earlier keep their clear value
            // until a discovered-cell repaint writes them again.
            RefreshFogOfWarTexture(visiblePoints);
            yield return wfs;
        }
    }

    /// <summary>
    /// Only sets the flag; DrawLocationOutline then jitters the hull alpha and fades it out.
    /// </summary>
    public void ExplodeHull()
    {
        explodeHull = true;
    }

    /// <summary>
    /// Creates the overlay object once, then each frame pushes the shared opacity and texture to
    /// the material. The object is placed just above the floor and turned flat.
    /// </summary>
    private IEnumerator RenderFogOfWar()
    {
        Mesh mesh = null;
        fogOfWarGameObject = new GameObject("Fog of war overlay");
        // Reads locationOutlineHolder, so the outline must already exist when this coroutine
        // starts.
        Vector3 position = locationOutlineHolder.transform.position;
        position.y = 0.125f;
        fogOfWarGameObject.transform.position = position;
        fogOfWarGameObject.transform.rotation = Quaternion.Euler(90, 0, 0);
        MeshFilter mf = fogOfWarGameObject.AddComponent<MeshFilter>();
        MeshRenderer mr = fogOfWarGameObject.AddComponent<MeshRenderer>();

        mr.sharedMaterial = fogOfWarMaterial;

        while (true)
        {
            if (fogOfWarCancelRequested)
            {
                yield break;
            }

            // Waits for a texture to exist before the mesh is sized.
            if (fogOfWarTexture == null)
            {
                yield return null;
                continue;
            }

            // The template mesh is cloned once and scaled so one texture pixel covers one grid
            // cell. For a 40x30 texture and a grid step of 0.5, the scale is 20 by 15.
            if (mesh == null)
            {
                mesh = Object.Instantiate(fogOfWarMesh);

                float scaleX = fogOfWarTexture.width * LocationGameEntity.GetWorldGridIncrement();
                float scaleY = fogOfWarTexture.height * LocationGameEntity.GetWorldGridIncrement();
                MeshUtilities.ScaleMesh(ref mesh, null, new Vector3(scaleX, scaleY, 1));

                mf.sharedMesh = mesh;
            }

            // These calls set the shared material, so every object that uses fogOfWarMaterial sees
            // the same opacity and texture.
            fogOfWarMaterial.SetFloat("_Alpha", fogOfWarAlpha);
            fogOfWarMaterial.SetTexture("_MainTex", fogOfWarTexture);

            yield return null;
        }
    }

    /// <summary>
    /// Graphics.DrawMesh draws for a single frame only, so the quad is submitted every frame. The
    /// loop never exits on its own.
    /// </summary>
    private IEnumerator RenderEndMissionWayPoint(Vector3 position)
    {
        Material material = SpecialEffectsManager.GetMaterial("WaypointMaterial", false);
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        // The quad is built and scaled only for the first waypoint; later waypoints reuse it.
        if (sharedQuadMesh == null)
        {
            sharedQuadMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), true);
            sharedQuadMesh.Scale(0.55f);
        }

        float rotation = 0.0f;

        while (true)
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", 0.75f);
            Graphics.DrawMesh(sharedQuadMesh.Mesh, position, Quaternion.Euler(90, rotation, 0), material, 0, CameraManager.Camera, 0, propertyBlock);
            // Spins at 54 degrees per second, so a full turn takes about 6.7 s.
            rotation += 54.0f * Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Builds four rings from the corner ring: 0.4 above and below it, plus rings 0.8 above and
    /// below that are pulled in by Project. Three bands of quads join neighbouring rings, and
    /// triangulated caps close the top and bottom. All pieces are merged into finalExteriorMesh.
    /// </summary>
    private void GenerateLocationHull(IEnumerable<Vector3> points)
    {
        // Count() enumerates the sequence, and each Select below enumerates it again, so the input
        // is read several times.
        int pointsCount = points.Count();

        // A negative amount moves corners against the direction of the outline's 0.3 offset, so
        // the top and bottom rings are drawn toward the centre.
        Vector3[] projectedUpper = Project(points.Select(x => x + (Vector3.up * 0.8f)).ToArray(), -0.75f);
        Vector3[] upperPoints = points.Select(x => x + (Vector3.up * 0.4f)).ToArray();
        Vector3[] lowerPoints = points.Select(x => x + (Vector3.down * 0.4f)).ToArray();
        Vector3[] projectedLower = Project(points.Select(x => x + (Vector3.down * 0.8f)).ToArray(), -0.75f);

        // Side 1
        for (int s = 0; s < pointsCount; s++)
        {
            // j wraps to 0 on the last corner, so with 4 corners the quad for s = 3 joins corner 3
            // to corner 0 and closes the ring.
            int j = s + 1;

            if (j == pointsCount)
            {
                j = 0;
            }

            // Each quad is a clone of the template whose first four vertices are replaced, so the
            // template must have at least four vertices with triangles that fit this order.
            Mesh mesh = Object.Instantiate(baseExteriorMesh);
            Vector3[] vertices = mesh.vertices;

            // Vertical wall band from the lower ring up to the upper ring.
            vertices[0] = lowerPoints[s];
            vertices[1] = upperPoints[j];
            vertices[2] = lowerPoints[j];
            vertices[3] = upperPoints[s];

            mesh.vertices = vertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Side 2
        for (int s = 0; s < pointsCount; s++)
        {
            int j = s + 1;

            if (j == pointsCount)
            {
                j = 0;
            }

            Mesh mesh = Object.Instantiate(baseExteriorMesh);
            Vector3[] vertices = mesh.vertices;

            // Upper slope band from the upper ring to the pulled-in top ring.
            vertices[0] = upperPoints[s];
            vertices[1] = projectedUpper[j];
            vertices[2] = upperPoints[j];
            vertices[3] = projectedUpper[s];

            mesh.vertices = vertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Side 3
        for (int s = 0; s < pointsCount; s++)
        {
            int j = s + 1;

            if (j == pointsCount)
            {
                j = 0;
            }

            Mesh mesh = Object.Instantiate(baseExteriorMesh);
            Vector3[] vertices = mesh.vertices;

            // Lower slope band from the pulled-in bottom ring to the lower ring.
            vertices[0] = projectedLower[s];
            vertices[1] = lowerPoints[j];
            vertices[2] = projectedLower[j];
            vertices[3] = lowerPoints[s];

            mesh.vertices = vertices;

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            meshDebug.Add(mesh);
        }

        // Top cap: the top ring is triangulated on its X/Z coordinates, since all its points share
        // one height.
        Mesh topMesh = Object.Instantiate(baseExteriorMesh);

        topMesh.vertices = projectedUpper;
        topMesh.triangles = new MeshUtilities.Triangulator(projectedUpper.Select(x => new Vector2(x.x, x.z)).ToArray()).Triangulate();
        topMesh.Optimize();
        topMesh.RecalculateBounds();
        topMesh.RecalculateNormals();

        meshDebug.Add(topMesh);

        Mesh botMesh = Object.Instantiate(baseExteriorMesh);

        botMesh.vertices = projectedLower;
        botMesh.triangles = new MeshUtilities.Triangulator(projectedLower.Select(x => new Vector2(x.x, x.z)).ToArray()).Triangulate();
        botMesh.Optimize();
        botMesh.RecalculateBounds();
        botMesh.RecalculateNormals();

        meshDebug.Add(botMesh);

        // Each piece goes in with no transform, because the vertices are already relative to the
        // outline holder.
        CombineInstance[] combine = new CombineInstance[meshDebug.Count];

        for (int i = 0; i < meshDebug.Count; i++)
        {
            combine[i].mesh = meshDebug[i];
        }

        finalExteriorMesh = new Mesh();
        // mergeSubMeshes true makes one submesh, so one material draws the whole hull. useMatrices
        // false keeps vertices as they are.
        finalExteriorMesh.CombineMeshes(combine, true, false);
        finalExteriorMesh.Optimize();
        finalExteriorMesh.RecalculateBounds();
        finalExteriorMesh.RecalculateNormals();
    }

    /// <summary>
    /// Moves each point along the negated, normalised sum of its two edge normals by amount. The
    /// maths is the same as the corner offset in CreateLocationOutlineVisualEffect, with indices
    /// wrapping at both ends.
    /// </summary>
    private Vector3[] Project(Vector3[] points, float amount)
    {
        Vector3[] justice = new Vector3[points.Length];

        for (int currentPosition = 0; currentPosition < points.Length; currentPosition++)
        {
            var previousWorldPosition = points[currentPosition > 0 ? currentPosition - 1 : points.Length - 1];
            var currentWorldPosition = points[currentPosition];
            var nextWorldPosition = points[currentPosition < points.Length - 1 ? currentPosition + 1 : 0];

            Vector3 prevDir = (currentWorldPosition - previousWorldPosition);
            Vector2 prevNormal = new Vector2(-prevDir.z, prevDir.x).normalized;

            Vector3 nextDir = (nextWorldPosition - currentWorldPosition);
            Vector2 nextNormal = new Vector2(-nextDir.z, nextDir.x).normalized;

            Vector2 normal = (prevNormal + nextNormal).normalized;
            Vector3 normalWorld = -new Vector3(normal.x, 0, normal.y);

            // Positive amounts move the same way as the outline's 0.3 offset, and negative amounts
            // move the opposite way.
            Vector3 out_ = currentWorldPosition + normalWorld * amount;

            justice[currentPosition] = out_;
        }

        return justice;
    }

    /// <summary>
    /// Subscribes before requesting, so the handler is attached when the snapshot arrives. The
    /// generator receives the hull mesh, its material, the holder position and this location's
    /// model as the cache key.
    /// </summary>
    public void GenerateLocationSnapshotTextures()
    {
        LocationSnapshotGenerator.OnSnapshotTaken += LocationSnapshotGenerator_OnSnapshotTaken;
        LocationSnapshotGenerator.TakeLocationSnapshot(finalExteriorMesh, exteriorMaterial, locationOutlineHolder.transform.position, Entity.GetGameModel<LocationGameModel>());
    }

    private void LocationSnapshotGenerator_OnSnapshotTaken(Texture2D snapshot, LocationGameModel key)
    {
        // Only the first snapshot for a model is cached and saved. Later ones are ignored and
        // their textures are not stored.
        if (!locationHullShots.ContainsKey(key))
        {
            locationHullShots.Add(key, snapshot);
            // Saves under the mission's index in the campaign, which matches the keys that
            // LoadLocationHullSnapshotsFromDomain reads.
            int index = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions.IndexOf(key.CampaignMission);
            DomainGameEntity.SetGameStateData("locationSnapshot" + index, Convert.ToBase64String(snapshot.EncodeToPNG()));
        }

        // Unsubscribes after any snapshot event, so each request handles one event.
        LocationSnapshotGenerator.OnSnapshotTaken -= LocationSnapshotGenerator_OnSnapshotTaken;
    }

    /// <summary>
    /// Every frame, sets the x-ray settings for the current zoom on the hull and partition
    /// materials and submits the hull mesh on the Hull layer. It never exits, so the hull is drawn
    /// for the object's lifetime.
    /// </summary>
    private IEnumerator DrawLocationOutline()
    {
        if (materialBlock == null)
        {
            materialBlock = new MaterialPropertyBlock();
        }

        int layer = LayerMask.NameToLayer("Hull");
        Vector4 mPos = new Vector4(0.5f, 0.5f, 0.0f, 0.0f);

        // Read once, so the explode fade starts from the material's alpha when the coroutine
        // starts.
        float hullAlpha = exteriorMaterial.GetFloat("_Alpha");

        while (true)
        {
            materialBlock.Clear();
            materialBlock.AddVector("_XrayPosition", mPos);

            int zoomLevel = CameraManager.ZoomLevel;

            // Example: zoom level 1 gives radius 0.355, falloff 0.3 and minimum alpha 0.05.
            float xrayRadius = zoomXrayRadius[zoomLevel];
            float falloffXrayRadius = zoomXrayRadiusFalloff[zoomLevel];
            float xrayMinAlpha = zoomXrayMinAlpha[zoomLevel];

            // Hull
            exteriorMaterial.SetFloat("_XrayRadius", xrayRadius);
            exteriorMaterial.SetFloat("_XrayFalloffRadius", falloffXrayRadius);
            exteriorMaterial.SetFloat("_XrayMinAlpha", xrayMinAlpha);

            // Partition
            partitionMaterial.SetVector("_XrayPosition", mPos);
            // The partition material gets its position through SetVector because it is not drawn
            // with this property block.
            partitionMaterial.SetFloat("_XrayRadius", xrayRadius);
            partitionMaterial.SetFloat("_XrayFalloffRadius", falloffXrayRadius);
            partitionMaterial.SetFloat("_XrayMinAlpha", xrayMinAlpha);

            // While exploding, alpha jitters by up to 0.2 either way and its base falls at 0.5 per
            // second, so it takes 2 s from an alpha of 1. Without the flag the block sets no
            // _Alpha and the material value is used.
            if (explodeHull)
            {
                materialBlock.AddFloat("_Alpha", hullAlpha + UnityEngine.Random.Range(-0.2f, 0.2f));
                hullAlpha = Mathf.MoveTowards(hullAlpha, 0.0f, 0.5f * Time.deltaTime);
            }

            // Graphics.DrawMesh lasts one frame, which is why this call sits inside the per-frame
            // loop.
            Graphics.DrawMesh(finalExteriorMesh, locationOutlineHolder.transform.position, Quaternion.identity, exteriorMaterial, layer, CameraManager.Camera, 0, materialBlock);

            yield return null;
        }
    }

    /// <summary>
    /// Copies the entries with ToArray before destroying each line. The map is then set to null,
    /// which also stops late update from drawing power lines.
    /// </summary>
    public void ClearSubPowerLines()
    {
        if (subPowerLines == null)
        {
            return;
        }

        foreach (var kv in subPowerLines.ToArray())
        {
            var line = kv.Value;
            VectorLine.Destroy(ref line);
        }

        subPowerLines.Clear();
        subPowerLines = null;
        currentPowerLevels.Clear();
    }

    /// <summary>
    /// Guards GenerateNodeGraphVisuals so its graphs are built once per instance.
    /// </summary>
    private bool graphVisualsGenerated = false;
    private Dictionary<GameEntity, VectorLine> subPowerLines = null;

    /// <summary>
    /// Builds the power graph below the floor and the network graph at floor level, creates the
    /// per-entity power lines, and starts watcher visibility tracking. It does this on the first
    /// call only.
    /// </summary>
    public void GenerateNodeGraphVisuals()
    {
        if (!graphVisualsGenerated)
        {
            NodeGraphUserInterfaceBuilder<PowerNodeGameEntity, PowerNodeConnectorGameEntity> pngub = new NodeGraphUserInterfaceBuilder<PowerNodeGameEntity, PowerNodeConnectorGameEntity>();
            pngub.GenerateVisualNodeGraph(Vector3.down * 0.85f, -10);

            subPowerLines = PowerNodeUserInterfaceObject.GenerateSubPowerLines(Entity);

            NodeGraphUserInterfaceBuilder<NetworkNodeGameEntity, NetworkNodeConnectorGameEntity> ngub = new NodeGraphUserInterfaceBuilder<NetworkNodeGameEntity, NetworkNodeConnectorGameEntity>();
            ngub.GenerateVisualNodeGraph(Vector3.zero, 25);

            // Connector bounds are read inside this coroutine, so connectors must exist when it
            // starts.
            StartCoroutine(UpdateWatcherVisibility());

            graphVisualsGenerated = true;
        }
    }

    /// <summary>
    /// Every 0.2 s, gives each watcher the render state of the first network connector whose bounds
    /// contain it. Watchers inside no connector keep their visibility.
    /// </summary>
    private IEnumerator UpdateWatcherVisibility()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.2f);
        // Bounds are computed once at start, so connectors created later and connectors that move
        // are not seen.
        Dictionary<NodeConnectorUserInterfaceObject, Bounds> connectorBounds = new Dictionary<NodeConnectorUserInterfaceObject, Bounds>(64);

        foreach (var connector in EntityManager.GetEntitiesOfType<NetworkNodeConnectorGameEntity>())
        {
            var connectorUserInterfaceObject = connector.GetUserInterfaceObject<NodeConnectorUserInterfaceObject>();
            var bounds = connectorUserInterfaceObject.CalculateBounds();
            // Bounds.Expand grows the total size, so each side moves out by 0.0125 in X and Z and
            // by 0.5 in Y.
            bounds.Expand(new Vector3(0.025f, 1.0f, 0.025f));

            connectorBounds.Add(connectorUserInterfaceObject, bounds);
        }

        while (true)
        {
            var watchers = EntityManager.GetEntitiesOfType(typeof(WatcherGameEntity));

            foreach (WatcherGameEntity watcher in watchers)
            {
                foreach (var kv in connectorBounds)
                {
                    var connector = kv.Key;
                    var connectorBound = kv.Value;

                    // Only the first matching connector applies, and the break stops the search
                    // for that watcher.
                    if (connectorBound.Contains(watcher.gameObject.transform.position))
                    {
                        watcher.GetUserInterfaceObject<WatcherUserInterfaceObject>().SetVisibility(connector.Renderer.enabled);
                        break;
                    }
                }
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Gates pulses per spotter and agent pair. A new pair records its cooldown and pulses. An
    /// existing pair pulses only with overwrite, which drops its cooldown so the next call starts a
    /// new one. Otherwise the call is skipped.
    /// </summary>
    public void PlayAgentBriefPulse(AgentGameEntity spotter, AgentGameEntity agent, float strength, float cooldown, bool overwrite = false)
    {
        // The cooldown coroutine starts on the first call and then runs for the object's lifetime.
        if (!doingPulseCooldowns)
        {
            doingPulseCooldowns = true;
            StartCoroutine(UpdatePulseCooldowns());
        }

        Dictionary<AgentGameEntity, float> spotterCooldowns;

        if (!pulseCooldowns.TryGetValue(agent, out spotterCooldowns))
        {
            spotterCooldowns = new Dictionary<AgentGameEntity, float>();
            pulseCooldowns.Add(agent, spotterCooldowns);
        }

        bool play = true;

        if (!spotterCooldowns.ContainsKey(spotter))
        {
            spotterCooldowns.Add(spotter, cooldown);
        }
        else if (overwrite)
        {
            // Removing the entry rather than resetting it means the next call for this pair counts
            // as new and sets a fresh cooldown.
            spotterCooldowns.Remove(spotter);
        }
        else
        {
            play = false;
        }

        if (play)
        {
            // Only one animation runs per agent. A later pulse only raises the stored strength,
            // which the running animation picks up.
            if (!ongoingAgentPulses.ContainsKey(agent))
            {
                ongoingAgentPulses.Add(agent, strength);
                StartCoroutine(AgentBriefPulseAnimation(agent));
            }
            else
            {
                float currentStrength = ongoingAgentPulses[agent];
                ongoingAgentPulses[agent] = Mathf.Max(currentStrength, strength);
            }
        }
    }

    /// <summary>
    /// Every 0.05 s, reduces each remaining cooldown by TimeManager.DeltaTime and drops entries
    /// that reach zero. Keys are copied to lists first so removal during the loops does not break
    /// enumeration.
    /// </summary>
    private IEnumerator UpdatePulseCooldowns()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.05f);
        List<AgentGameEntity> cooldowns = new List<AgentGameEntity>(16);
        List<AgentGameEntity> spotterCooldowns = new List<AgentGameEntity>(16);

        while (true)
        {
            cooldowns.Clear();
            cooldowns.AddRange(pulseCooldowns.Keys);

            for (int i = 0; i < cooldowns.Count; i++)
            {
                AgentGameEntity key = cooldowns[i];
                Dictionary<AgentGameEntity, float> cooldownDictionary;

                if (pulseCooldowns.TryGetValue(key, out cooldownDictionary))
                {
                    spotterCooldowns.Clear();
                    spotterCooldowns.AddRange(cooldownDictionary.Keys);

                    for (int j = 0; j < spotterCooldowns.Count; j++)
                    {
                        AgentGameEntity spotter = spotterCooldowns[j];

                        // The ContainsKey check reads only entries still present at this point.
                        if (cooldownDictionary.ContainsKey(spotter))
                        {
                            float time = cooldownDictionary[spotter];
                            time = Mathf.Max(0.0f, time - ((1.0f) * TimeManager.DeltaTime));

                            // Mathf.Max clamps at zero, so an exact zero check finds every expired
                            // cooldown.
                            if (time == 0.0f)
                            {
                                cooldownDictionary.Remove(spotter);
                            }
                            else
                            {
                                cooldownDictionary[spotter] = time;
                            }
                        }
                    }
                }
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Draws a clone of the agent's mesh and material, with alpha easing from the requested
    /// strength to zero. It then removes the agent's pulse entry and destroys the clones.
    /// </summary>
    private IEnumerator AgentBriefPulseAnimation(AgentGameEntity agent)
    {
        Material material = Object.Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);

        // Enemy pulses show the blip texture on the cloned material, leaving the agent's own
        // material unchanged.
        if (agent as EnemyAgentGameEntity != null)
        {
            material.mainTexture = agent.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().EnemyBlipTexture;
        }

        Mesh mesh = Object.Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);
        float startAlpha = 0.0f;
        // TryGetValue sets startAlpha to 0 on a miss, and that pulse fades out within a frame.
        ongoingAgentPulses.TryGetValue(agent, out startAlpha);

        float alpha = startAlpha;
        float alphaVelocity = 0.0f;
        MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;
        Vector3 position = agent.transform.position;

        while (true)
        {
            // While the agent lives, the pulse follows it and restarts from a higher strength if
            // one is requested. After death it stays at the last position and fades.
            if (agent && !agent.IsDead)
            {
                position = agent.transform.position;

                float test = 0.0f;
                ongoingAgentPulses.TryGetValue(agent, out test);

                if (test > startAlpha)
                {
                    startAlpha = test;
                    alpha = startAlpha;
                }
            }

            // SmoothDamp with a 0.25 s smoothing time gives a quick start and a slow tail. The
            // snap below ends that tail.
            alpha = Mathf.SmoothDamp(alpha, 0.0f, ref alphaVelocity, 0.25f);

            if (alpha <= 0.01f)
            {
                alpha = 0.0f;
            }

            propertyBlock.Clear();
            // The jitter range leans upward, from -0.025 to +0.075, so the pulse flickers mostly
            // brighter.
            propertyBlock.AddFloat("_Alpha", alpha + UnityEngine.Random.Range(-0.025f, 0.075f));

            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            // The final draw at zero alpha happens before the break, so the last frame is still
            // submitted.
            if (alpha == 0.0f)
            {
                break;
            }

            yield return null;
        }

        // Removing the entry lets the next PlayAgentBriefPulse for this agent start a new
        // animation.
        ongoingAgentPulses.Remove(agent);

        Object.Destroy(mesh);
        Object.Destroy(material);
    }

    public void PlayAgentDeathAnimation(AgentGameEntity agent)
    {
        StartCoroutine(AgentDeathAnimation(agent));
    }

    public void PlayAgentTeleportAnimation(AgentGameEntity agent)
    {
        StartCoroutine(AgentTeleportAnimation(agent));
    }

    /// <summary>
    /// Three phases: alpha rises at 5 per second to 1 while the colour shifts to white, holds for
    /// 0.75 s, then falls at 1.25 per second. Example from 0.5: 0.1 s up, 0.75 s hold, 0.8 s down.
    /// The clones are then destroyed.
    /// </summary>
    private IEnumerator AgentTeleportAnimation(AgentGameEntity agent)
    {
        Material material = Object.Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);
        Mesh mesh = Object.Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);
        Vector3 position = agent.transform.position;
        float alpha = 0.5f;
        // The out parameter always replaces the 0.5 default with the renderer's current alpha.
        agent.GetUserInterfaceObject().GetPerMaterialProperty("_Alpha", out alpha);

        Color color = material.color;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        bool alphaUp = true;
        float countdown = 0.0f;

        while (true)
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);

            // Shake shrinks as alpha grows: 2.85 at alpha 0, 0.1 at alpha 1, and about 1.475 at
            // alpha 0.5.
            float shakeAmount = Mathf.Lerp(2.85f, 0.1f, alpha);

            propertyBlock.AddFloat("_RandomX", UnityEngine.Random.Range(-shakeAmount, shakeAmount));
            propertyBlock.AddFloat("_RandomY", UnityEngine.Random.Range(-shakeAmount, shakeAmount));

            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            // The countdown is tested first, so the hold freezes alpha and colour until it runs
            // out.
            if (countdown > 0.0f)
            {
                countdown = Mathf.Max(0.0f, countdown - ((1.0f) * Time.deltaTime));
            }
            else if (alphaUp && alpha >= 1.0f)
            {
                // This branch runs on the frame after alpha reaches 1, so it only starts the hold.
                alphaUp = false;
                countdown = 0.75f;
            }
            else if (alphaUp && alpha < 1.0f)
            {
                // The colour's lerp factor equals alpha, so it is fully white at the peak and
                // stays white while alpha falls.
                alpha = Mathf.Min(1.0f, alpha + (5.0f * Time.deltaTime));
                colorToUse = Color.Lerp(color, Color.white, alpha);
            }
            else if (!alphaUp && alpha > 0.0f)
            {
                alpha = Mathf.Max(0.0f, alpha - (1.25f * Time.deltaTime));
            }
            else if (!alphaUp && alpha == 0.0f)
            {
                break;
            }

            yield return null;
        }

        Object.Destroy(mesh);
        Object.Destroy(material);
    }

    /// <summary>
    /// Same three phases as the teleport effect but slower: up at 4.5 per second, 0.75 s hold, down
    /// at 0.85 per second, with no shake. From alpha 1, the fade alone takes about 1.18 s.
    /// </summary>
    private IEnumerator AgentDeathAnimation(AgentGameEntity agent)
    {
        Material material = Object.Instantiate(agent.GetUserInterfaceObject().Renderer.sharedMaterial);
        Mesh mesh = Object.Instantiate(agent.GetComponent<MeshFilter>().sharedMesh);
        // Only enemies and lures get the _Health override, which is set to zero on every frame.
        bool hasHealth = agent as EnemyAgentGameEntity != null || agent as LureAgentGameEntity != null;
        Vector3 position = agent.transform.position;
        float alpha = 0.5f;
        agent.GetUserInterfaceObject().GetPerMaterialProperty("_Alpha", out alpha);

        Color color = material.color;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        bool alphaUp = true;
        float countdown = 0.0f;

        while (true)
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);

            if (hasHealth)
            {
                propertyBlock.AddFloat("_Health", 0.0f);
            }

            Graphics.DrawMesh(mesh, position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);

            if (countdown > 0.0f)
            {
                countdown = Mathf.Max(0.0f, countdown - ((1.0f) * Time.deltaTime));
            }
            else if (alphaUp && alpha >= 1.0f)
            {
                alphaUp = false;
                countdown = 0.75f;
            }
            else if (alphaUp && alpha < 1.0f)
            {
                alpha = Mathf.Min(1.0f, alpha + (4.5f * Time.deltaTime));
                colorToUse = Color.Lerp(color, Color.white, alpha);
            }
            else if (!alphaUp && alpha > 0.0f)
            {
                alpha = Mathf.Max(0.0f, alpha - (0.85f * Time.deltaTime));
            }
            else if (!alphaUp && alpha == 0.0f)
            {
                break;
            }

            yield return null;
        }

        Object.Destroy(mesh);
        Object.Destroy(material);
    }

    /// <summary>
    /// Plays the rise, hold and fade effect for any mesh and material at a fixed pose. It works on
    /// clones, so the caller's assets are not changed or destroyed.
    /// </summary>
    public void
        PlayFadeOutAnimationForMeshAndMaterial(Mesh mesh, Material material, float startingAlpha, Color startingColour, Vector3 position, Quaternion rotation)
    {
        StartCoroutine(FadeOutAnimator(mesh, material, startingAlpha, startingColour, position, rotation));
    }

    private IEnumerator FadeOutAnimator(Mesh mesh, Material material, float startingAlpha, Color startingColour, Vector3 position, Quaternion rotation)
    {
        material = Object.Instantiate(material);
        mesh = Object.Instantiate(mesh);
        float alpha = startingAlpha;
        Color color = startingColour;
        Color colorToUse = color;

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        bool alphaUp = true;
        float countdown = 0.0f;
        // The peak is above 1, so alpha goes to 1.25. Color.Lerp clamps its factor, so the colour
        // is white from alpha 1 onward. Timing from 0: about 0.28 s up, 0.55 s hold, then about
        // 1.32 s down at 0.95 per second.
        float targetAlpha = 1.25f;
        while (true)
        {
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", alpha);
            propertyBlock.AddColor("_Color", colorToUse);

            Graphics.DrawMesh(mesh, position, rotation, material, 0, CameraManager.Camera, 0, propertyBlock);

            if (countdown > 0.0f)
            {
                countdown = Mathf.Max(0.0f, countdown - ((1.0f) * Time.deltaTime));
            }
            else if (alphaUp && alpha >= targetAlpha)
            {
                alphaUp = false;
                countdown = 0.55f;
            }
            else if (alphaUp && alpha < targetAlpha)
            {
                alpha = Mathf.Min(targetAlpha, alpha + (4.5f * Time.deltaTime));
                colorToUse = Color.Lerp(color, Color.white, alpha);
            }
            else if (!alphaUp && alpha > 0.0f)
            {
                alpha = Mathf.Max(0.0f, alpha - (0.95f * Time.deltaTime));
            }
            else if (!alphaUp && alpha == 0.0f)
            {
                break;
            }

            yield return null;
        }

        Object.Destroy(mesh);
        Object.Destroy(material);
    }

    /// <summary>
    /// Draws a flat green marker at the world position of each cell in selectedDeadnautLOS.
    /// </summary>
    protected override void OnUserInterfaceDrawGizmos()
    {
        Gizmos.color = Color.green;

        foreach (var point in selectedDeadnautLOS)
        {
            Gizmos.DrawCube(Entity.ModelToWorldPosition(point), new Vector3(0.1f, 0.025f, 0.1f));
        }
    }

    /// <summary>
    /// Removes before adding so an existing key is replaced rather than throwing on a duplicate.
    /// </summary>
    public void RegisterMethodForLateUpdate(string key, System.Action method)
    {
        lateUpdateRoutines.Remove(key);
        lateUpdateRoutines.Add(key, method);
    }

    public void UnregisterMethodForLateUpdate(string key)
    {
        lateUpdateRoutines.Remove(key);
    }

    /// <summary>
    /// Draws the power lines first, then runs the registered routines. A routine must not register
    /// or unregister while they run, because changing the dictionary during enumeration throws.
    /// </summary>
    protected override void OnUserInterfaceObjectLateUpdate()
    {
        // Lines are drawn only when the power graph is visible, a location is loaded and lines
        // exist, so after ClearSubPowerLines this block is skipped.
        if (NodeGameEntity.GetNodeGraphVisibility<PowerNodeGameEntity>() && LocationGameEntity.IsLocationLoaded && subPowerLines != null && subPowerLines.Count > 0)
        {
            // Entries for removed entities are gathered here and deleted after the loop, because
            // the map cannot change while it is being enumerated.
            var deadKeys = PooledList<KeyValuePair<GameEntity, VectorLine>>.GetFreeCollection(32);
            var block = SpecialEffectsManager.SharedMaterialBlock;

            foreach (var kv in subPowerLines)
            {
                if (MonoBehaviourBase.IsNullOrDestroyed(kv.Key) || !EntityManager.DoesEntityExist(kv.Key))
                {
                    deadKeys.Add(kv);
                }
                else if (kv.Key.Visibility != GameEntity.GameEntityVisibilityStates.NotVisible)
                {
                    block.Clear();

                    float currentStrength = 1.0f;
                    float newStrength = 1.0f;

                    // Entities without power stay at full strength.
                    var powered = kv.Key as IGameEntityPowered;
                    if (powered != null)
                        newStrength = powered.CurrentPowerLevel;

                    // A level of -1 turns the line fully off. Any other level is eased and mapped.
                    if (newStrength != -1.0f)
                    {
                        // The first reading sets the displayed level directly. Later readings move
                        // it by 0.15 per second, so going from 0 to 0.75 takes 5 s.
                        if (!currentPowerLevels.TryGetValue(kv.Key, out currentStrength))
                        {
                            currentPowerLevels.Add(kv.Key, newStrength);
                            currentStrength = newStrength;
                        }
                        else if (currentStrength != newStrength)
                        {
                            currentStrength = Mathf.MoveTowards(currentStrength, newStrength, (0.15f) * TimeManager.DeltaTime);
                            currentPowerLevels[kv.Key] = currentStrength;
                        }

                        // Mathf.Lerp clamps its factor, so levels of 0.75 or more map to 1. A
                        // level of 0.375 gives a factor of 0.5 and a value of 0.575, and a level
                        // of 0 gives 0.15.
                        block.AddFloat("_Value", Mathf.Lerp(0.15f, 1.0f, currentStrength / 0.75f));
                    }
                    else
                    {
                        block.AddFloat("_Value", 0.0f);
                    }

                    kv.Value.vectorObject.renderer.SetPropertyBlock(block);
                    kv.Value.Draw3D();
                }
            }

            // Destroys each removed entity's line after taking it out of the map, so it is not
            // drawn again.
            if (deadKeys.Count > 0)
            {
                foreach (var pair in deadKeys)
                {
                    subPowerLines.Remove(pair.Key);

                    var line = pair.Value;
                    VectorLine.Destroy(ref line);
                }
            }

            deadKeys.Dispose();
        }

        // Routines run in the dictionary's enumeration order, which does not follow registration
        // order.
        if (lateUpdateRoutines.Count > 0)
        {
            foreach (var routine in lateUpdateRoutines.Values)
            {
                routine();
            }
        }
    }
}
