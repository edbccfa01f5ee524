using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An entity that represents a partition in a location
/// </summary>
public class PartitionGameEntity : GameEntity
{
    #region Structural Damage-Related

    // Sealing
    private bool sealedByStructuralDamage;

    // Structural damage rates for methods
    private static Dictionary<ArtifactTemplateManager.DamageMethods, float> damageMethodToIntegrity = new Dictionary<ArtifactTemplateManager.DamageMethods, float>()
    {
        { ArtifactTemplateManager.DamageMethods.BALLISTIC, 0.125f },
        { ArtifactTemplateManager.DamageMethods.BEAM, 0.0625f },
        { ArtifactTemplateManager.DamageMethods.BLAST, 0.75f }
    };

    // The base amount of integrity to apply to the structure on damage
    private static float baseIntegrityDamage = 5f;

    // The value that integrity must be at or below to be sealed and to deal damage on partitions with artifacts
    private static float levelToDoDamage = 10f;

    // The value that integrity must be at (or below) to trigger a partition explosion
    private static float levelAtExplode = 5f;

    // The value of deadnaut health to remove when room destruction occurs (speccy event)
    private static float deadnautHealthImpact = 5f;

    public PlacesTemplateManager.SignalFactors PrimarySignal
    {
        get
        {
            return GetGameModel<PartitionGameModel>().PrimarySignal;
        }
    }

    /// <summary>
    /// Inflicts structural damage on this room
    /// </summary>
    public void DoStructuralDamage(ArtifactTemplateManager.DamageMethods damageMethod, DeadnautAgentGameEntity attacker=null)
    {

        // Only the three methods in the table deal hull damage. Any other method logs a warning
        // and leaves integrity and stats unchanged.
        if (!damageMethodToIntegrity.ContainsKey(damageMethod))
        {

            Debug.LogWarning("No structural damage method for " + damageMethod);
            return;

        }

        // The damage is the rate times the base of 5: ballistic gives 0.625, beam 0.3125 and blast
        // 3.75.
        float amt = (damageMethodToIntegrity[damageMethod] * baseIntegrityDamage);

        PartitionGameModel partitionModel = GetGameModel<PartitionGameModel>();

        // Integrity falls by the damage rounded up, so ballistic and beam each take 1 and blast
        // takes 4. Integrity never drops below 1, so GetHealthImpact never returns 0 once a room
        // is at or below 10.
        partitionModel.StructuralIntegrity = Mathf.Clamp(partitionModel.StructuralIntegrity - Mathf.CeilToInt(amt), 1, 100);

        // If structural integrity is damaged enough, seal all doors leading into/out of this partition
        if (!sealedByStructuralDamage)
        {

            if (partitionModel.StructuralIntegrity <= levelToDoDamage)
            {

                foreach (DoorGameEntity door in EntityManager.GetEntitiesOfType<DoorGameEntity>())
                {

                    if (door.ConnectedPartitions.Contains(this))
                        door.SealDoor();

                }

                // Notify that the room is decompressed if any deadnauts are in it
                var deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x => x.OccupiedPartition == this);
                if (deadnauts.Any())
                {

                    // Only the first deadnaut found in the room gives the decompression reaction,
                    // so one voice line plays rather than one for each crew member.
                    deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ROOM_DECOMPRESSED);

                }

                sealedByStructuralDamage = true;

                if (attacker != null)
                {
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(attacker.GetGameModel<DeadnautAgentGameModel>(), StatTracker.Stats.PARTITIONS_DESTROYED, 1);
                }
            }

        }

        // The hull damage stat records the unrounded amount, so a ballistic hit adds 0.625 even
        // though integrity fell by 1.
        if (attacker != null)
        {
            DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(attacker.GetGameModel<AgentGameModel>(), StatTracker.Stats.DAMAGE_ON_HULL, amt);
        }

    }

    /// <summary>
    /// Calculates the health percentage to remove from a deadnaut
    /// </summary>
    /// <returns></returns>
    public float GetHealthImpact()
    {

        // How damaged is the room?
        int cur = GetGameModel<PartitionGameModel>().StructuralIntegrity;

        if (cur > levelToDoDamage)
            return 0;

        // The impact is largest at integrity 1, where 10 / 10 * 5 gives 5, and smallest at 10,
        // where it gives 0.5.
        return ((levelToDoDamage + 1f - cur) / levelToDoDamage) * deadnautHealthImpact;

    }

    #endregion


    protected override void OnGameLogicTick()
    {

    }

    /// <summary>
    /// Called when this entity starts within the scene
    /// </summary>
    protected override void OnStart()
    {

        StartSelfEnablingCoroutine(CheckIfRevealed());

    }

    /// <summary>
    /// Checks if it has been revealed by checking distance to deadnaut crew
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckIfRevealed()
    {

        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        List<Point> line = new List<Point>(32);
        // The first check is delayed by one second.
        yield return new WaitForSeconds(1f);

        while (true)
        {

            // While no location is loaded, the loop polls and does nothing else.
            if (!LocationGameEntity.IsLocationLoaded)
            {
                yield return wfs;
                continue;
            }

            LocationGameEntity location = LocationGameEntity.CurrentLocation;

            // Explored is the end state for this routine. Once it is reached the routine stops for
            // good, even if the state is later set back.
            if (ExplorationState == ExplorationStates.Explored)
            {

                // Nothing to do: explored and processed
                yield break;

            }

            var deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
            Point modelPos = location.WorldToModelPosition(transform.position);

            foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
            {

                // Distance check first
                if (Vector3.Distance(deadnaut.transform.position, transform.position) <= 6)
                {
                    // Two axis-aligned rays are cast from the deadnaut: one to this room's row and
                    // one to its column. The room is revealed if any cell on either ray belongs to
                    // it.
                    Point target = new Point(deadnaut.ModelPosition.X, modelPos.Y);

                    location.Raycast(line, deadnaut.ModelPosition, target, false);

                    // The ray cells are checked from the far end back towards the deadnaut.
                    for (int i = line.Count - 1; i >= 0; i--)
                    {

                        if (location.GetPartitionForModelPoint(line[i]) == this)
                        {

                            SetExplorationState(ExplorationStates.Explored, exploringAgent: deadnaut, ignoreSurroundingPartitions: true);

                            yield break;

                        }

                    }

                    target = new Point(modelPos.X, deadnaut.ModelPosition.Y);

                    location.Raycast(line, deadnaut.ModelPosition, target, false);

                    for (int i = line.Count - 1; i >= 0; i--)
                    {

                        if (location.GetPartitionForModelPoint(line[i]) == this)
                        {

                            SetExplorationState(ExplorationStates.Explored, exploringAgent: deadnaut, ignoreSurroundingPartitions: true);

                            yield break;

                        }

                    }

                }

            }

            yield return wfs;

        }
    }

    #region Bookkeeping

    private LocationGameEntity parentLocation = null;

    /// <summary>
    /// Parent location containing this partition
    /// </summary>
    public LocationGameEntity ParentLocation
    {

        get
        {

            return parentLocation;

        }

    }

    /// <summary>
    /// Sets the parent location of this partition
    /// </summary>
    /// <param name="locationEntity"></param>
    public void SetParentLocation(LocationGameEntity locationEntity)
    {

        parentLocation = locationEntity;

    }

    #endregion

    #region Partition Lookups

    [SerializeField]
    private bool isCorridor = false;

    /// <summary>
    /// Returns if this is a corridor or not
    /// </summary>
    public bool IsCorridor
    {

        get
        {

            return isCorridor;

        }

    }

    /// <summary>
    /// Returns if this partition is sufficiently accesible
    /// </summary>
    public bool IsAccessible
    {

        get
        {

            PartitionGameModel partitionModel = GetGameModel<PartitionGameModel>();

            if (partitionModel == null)
            {

                return false;

            }

            return !partitionModel.InAccessible;

        }

    }

    private HashSet<PartitionGameEntity> connections = null;

    /// <summary>
    /// Directly connected partitions
    /// </summary>
    public HashSet<PartitionGameEntity> ConnectedPartitions
    {

        get
        {

            if (connections == null)
            {

                // Lazy-load because the locations and partitions may not be loaded yet 
                PartitionGameModel partitionModel = GetGameModel<PartitionGameModel>();
                LocationGameEntity location = LocationGameEntity.CurrentLocation;

                // The connections are cached on first access and never rebuilt. Reading this
                // property before the current location has its partitions mapped throws or
                // captures the wrong set.
                connections = new HashSet<PartitionGameEntity>(partitionModel.connections.Select(x => location.PartitionsByModel[x]));

            }

            return connections;

        }

    }

    /// <summary>
    /// Checks if this is a short corridor
    /// </summary>
    public bool IsShortCorridor
    {

        get
        {

            if (GameModel != null)
            {

                PartitionGameModel partitionModel = GetGameModel<PartitionGameModel>();

                if (partitionModel.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SM_CORRIDOR || partitionModel.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.ENT_CORRIDOR)
                {

                    return true;

                }

            }

            return false;

        }

    }

    #endregion

    #region Exploration

    /// <summary>
    /// Describes partition exploration states
    /// </summary>
    public enum ExplorationStates
    {

        /// <summary>
        /// Represents an unexplored partition
        /// </summary>
        Unexplored = 0,

        /// <summary>
        /// Represents a partially explored partition
        /// </summary>
        PartiallyExplored = 1,

        /// <summary>
        /// Represents a completely explored partition
        /// </summary>
        Explored = 2

    }

    /// <summary>
    /// Gets the exploration state of this partition
    /// </summary>
    public ExplorationStates ExplorationState
    {

        get
        {

            return explorationState;

        }

    }

    public PartitionSizes PartitionSize
    {
        get
        {
            PartitionGameModel pgm = GetGameModel<PartitionGameModel>();
            if (pgm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
                return PartitionSizes.Small;
            if (pgm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
                return PartitionSizes.Medium;
            if (pgm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.LARGE)
                return PartitionSizes.Large;
            return PartitionSizes.Corridor;
        }
    }

    /// <summary>
    /// Exploration state of this partition
    /// </summary>
    private ExplorationStates explorationState = ExplorationStates.Unexplored;

    /// <summary>
    /// Sets the exploration state of this partition
    /// </summary>
    /// <param name="state"></param>
    public void SetExplorationState(ExplorationStates state, HashSet<PartitionGameEntity> setPartitions=null, bool ignoreSurroundingPartitions=false, DeadnautAgentGameEntity exploringAgent=null)
    {

        ExplorationStates oldState = explorationState;
        // The state is written even when it has not changed. Both the UI update and the corridor
        // spread still run when the state is the same as before.
        explorationState = state;
        if (state == ExplorationStates.Explored)
        {
            PartitionGameModel pgm = GetGameModel<PartitionGameModel>();
            if (pgm.Knowledge != null)
                pgm.Knowledge.SetKnownAll(null);
        }

        // Only notify of discovery if explored, discovered by a deadnaut, it's not a corridor, and it was not previously explored
        if (exploringAgent != null && !IsCorridor && state == ExplorationStates.Explored && state != oldState)
        {

            exploringAgent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.NEW_ROOM_DISCOVERED, this);

        }

        GetUserInterfaceObject<PartitionUserInterfaceObject>().UpdateExplorationState(oldState, state);

        // Corridors pass their state on to every corridor connected to them, across the whole run
        // of corridors. setPartitions stops the recursion from cycling back.
        if (IsCorridor && !ignoreSurroundingPartitions)
        {

            // Get connected partitions and process
            if (setPartitions == null)
            {

                setPartitions = new HashSet<PartitionGameEntity>();

            }

            setPartitions.Add(this);

            foreach (PartitionGameModel connectionModel in GetGameModel<PartitionGameModel>().connections)
            {

                PartitionGameEntity partition = LocationGameEntity.CurrentLocation.PartitionsByModel[connectionModel];
                
                if (partition.isCorridor && !setPartitions.Contains(partition))
                {

                    // Rooms that are not corridors are never changed by this spread. The agent is
                    // not passed on, so a corridor reached this way triggers no discovery
                    // reaction.
                    partition.SetExplorationState(state, setPartitions);

                }

            }

        }

    }

    /// <summary>
    /// Whether the power reactor has exploded or not
    /// </summary>
    private bool exploded = false;

    /// <summary>
    /// Gets wether this partition has already exploded
    /// </summary>
    public bool HasExploded
    {

        get
        {

            return exploded;

        }

    }

    /// <summary>
    /// Sets this partition to have exploded (if it's a power core)
    /// </summary>
    public void MarkAsExploded()
    {

        exploded = true;

    }

    #endregion


    #region Partition IDs

    private int id = -1;

    /// <summary>
    /// Sets the unique ID of this partition once it's been travelled to
    /// </summary>
    public void SetPartitionIdentifier()
    {
        // An id can only be assigned once, and a second call throws. Ids come from a static
        // counter shared by all partitions and start at 0.
        if (id==-1)
        {
            id = nextAvailableID;
            ++nextAvailableID;
            return;
        }
        
        throw new System.Exception("Partition id already set!");
    }

    /// <summary>
    /// Gets this partitions unique ID
    /// </summary>
    public int PartitionIdentifier
    {

        get
        {

            return id;

        }

    }

    private static int nextAvailableID = 0;

    #endregion


    /// <summary>
    /// Gets all entities within this partition
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public HashSet<T> GetEntitiesInPartition<T>() where T : GameEntity
    {

        return new HashSet<T>(GetEntitiesInPartition(typeof(T)).Cast<T>());

    }

    /// <summary>
    /// Gets all entities of a specific type within this partition
    /// </summary>
    /// <param name="entityType"></param>
    public HashSet<GameEntity> GetEntitiesInPartition(System.Type entityType)
    {

        HashSet<GameEntity> found = new HashSet<GameEntity>();

        // A partition that has not yet been given an id always returns an empty set.
        if (id != -1)
        {

            LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
            IEnumerable<Point> cells = currentLocation.GetAllCellsInPartition(id);

            // Check each entity of the expected type for their location, if a partition
            foreach (GameEntity entity in EntityManager.GetEntitiesOfType(entityType))
            {

                bool notInLocation;

                // Entities whose position maps outside the location are not filtered by
                // notInLocation. They are kept only if the mapped point happens to be one of this
                // partition's cells.
                Point modelPos = currentLocation.WorldToModelPosition(entity.transform.position, out notInLocation);

                if (cells.Contains(modelPos))
                {

                    found.Add(entity);

                }

            }

        }

        return found;

    }

    #region Partition Connectors

    /// <summary>
    /// Gets all connected doors
    /// </summary>
    /// <returns></returns>
    public DoorGameEntity[] GetConnectedDoors()
    {

        return linkedInteractors.OfType<DoorGameEntity>().ToArray();

    }

    /// <summary>
    /// Linked interactors
    /// </summary>
    private HashSet<IGameEntityInteractable> linkedInteractors = new HashSet<IGameEntityInteractable>();

    /// <summary>
    /// Links an interactor with this partition
    /// </summary>
    /// <param name="interactor"></param>
    public void LinkInteractorToPartition(IGameEntityInteractable interactor)
    {

        linkedInteractors.Add(interactor);

    }

    /// <summary>
    /// Gets all connected interactive entities in this partition
    /// </summary>
    /// <returns></returns>
    public IEnumerable<IGameEntityInteractable> GetInteractiveGameEntities()
    {

        IEnumerable<IGameEntityInteractable> entities = GetEntitiesInPartition<GameEntity>().OfType<IGameEntityInteractable>();

        if (linkedInteractors.Count > 0)
        {

            // The union removes any interactor that is both inside the room and linked to it, so
            // it appears only once.
            entities = entities.Union(linkedInteractors);

        }

        return entities.Where(x => x.IsInteractable);

    }

    #endregion


    public enum PartitionSizes
    {

        Small,
        Medium,
        Large,
        Corridor

    }

    public void OrderDeadnautsToPosition(IEnumerable<DeadnautAgentGameEntity> deadnauts, Vector3 position)
    {
        bool first = false;

        Point selectedModel = LocationGameEntity.CurrentLocation.WorldToModelPosition(position);

        // Determine a spread of points around this position for additional deadnauts
        List<Point> allOptions = new List<Point>(16);
        // A blocked target cell is left out, so every deadnaut is sent to the nearest of the
        // accessible points around it instead.
        if (!LocationGameEntity.CurrentLocation.IsPointBlocked(selectedModel))
            allOptions.Add(selectedModel);

        allOptions.AddRange(LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(selectedModel, false));

        foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
        {

            IgnoreOrderCooldownActivity cooldown = deadnaut.Activities.GetPerformingActivity<IgnoreOrderCooldownActivity>();
            // If someone is ignoring orders, they should stay the same colour, but stay on the ground
            if (deadnaut.Activities.IsPerformingActivity<FlawSelectiveDeafnessActivity>() || (cooldown != null && cooldown.IsIgnoringOrders))
            {
                AgentDisconnectUISpecialEffect discon = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
                if (discon != null)
                {
                    discon.FlashDisconnectIcon();
                }
                continue;
            }

            // Clear out all previous behaviours for the deadnaut for this lane
            deadnaut.Activities.ClearLane(0);
            deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>();

            deadnaut.SetAdhocOrderGroup(deadnauts);

            // Select point to move to; only allow one deadnaut on the exact spot
            Point forDeadnaut = selectedModel;
            // The exact target cell, when it is free, goes to the first deadnaut that is not
            // ignoring orders. Each later deadnaut takes the remaining option nearest to itself.
            // Once the options run out, the rest all head to the target cell.
            if (allOptions.Count > 0)
            {
                if (allOptions[0] != selectedModel)
                    forDeadnaut = allOptions.OrderBy(x => Vector3.Distance(LocationGameEntity.CurrentLocation.ModelToWorldPosition(x), deadnaut.transform.position)).First();
                allOptions.Remove(forDeadnaut);
            }

            MoveActivity move = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(forDeadnaut));

            // Priority of 0, Override lane
            deadnaut.Activities.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
            // Only the first deadnaut that accepts the order gives the order-received reaction.
            if (!first)
            {
                first = true;
                deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED, deadnaut);
            }
        }
    }

}
