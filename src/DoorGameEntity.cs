/*
 * Runs a map door that blocks paths, sight and shots while closed, and that agents can open or
 * close, hack, or shoot down. The static AddDoorsToLocation builds every door while a location is
 * being generated: it places one where each room meets a connected corridor, links it to both
 * partitions and binds the door artifact model found at its grid point. The combat, interaction,
 * hacking, powered and path/occluder members all share doorState, isLocked, startsOpen, unlockTime
 * and the partition links. CacheDoorInfo fills the position, bounds and collider caches on first
 * use, and UpdateDoorCache refills them after a move. ResetGameEntity returns a pooled door to
 * closed, locked and full strength, and OnStart begins a loop that refreshes the power level every
 * 0.1 seconds.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Combat;
using Deadnauts.Missions;

public class DoorGameEntity : GameEntity, ICombatTarget, IGameEntityPathCollider, IGameEntityInteractable, IGameEntityOccluder, IGameEntityHackable, IGameEntityPowered
{

    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
    }
    /// <summary>
    /// Clears only the lock flag. The door's state, the artifact model's hack state and the UI are
    /// left as they are.
    /// </summary>
    public void ManuallyUnlockDoor()
    {
        isLocked = false;
    }
    /// <summary>
    /// Locks the door and sets the artifact model to CLOSED. The closing swing starts only when
    /// CanDoorBeClosed passes, so a door that is already closed, or whose cell holds an agent or
    /// mine, keeps its current look.
    /// </summary>
    public void SealDoor()
    {
        isLocked = true;
        this.GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.CLOSED);
        if (this.CanDoorBeClosed() == true)
        {
            this.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
        }
    }

    public void SetLastInteractionTimestamp(float timestamp)
    {
        lastInteractionTimestamp = timestamp;
    }
    public float LastInteractionTimestamp
    {
        get
        {
            return lastInteractionTimestamp;
        }
    }

    /// <summary>
    /// Starts true, so a fresh closed door shows UNLOCK rather than OPEN until a hack or
    /// ManuallyUnlockDoor clears it.
    /// </summary>
    private bool isLocked = true;
    /// <summary>
    /// Remaining manual-unlock time. -1 means no manual hack is running; IsBeingManuallyHacked
    /// counts only values above zero, so 0 also reads as idle.
    /// </summary>
    private float unlockTime = -1;
    private float lastInteractionTimestamp = -1;

    public float UnlockTime
    {
        get
        {
            return unlockTime;
        }
    }
    public void SetUnlockTime(float time)
    {
        unlockTime = time;
    }
    public bool IsBeingManuallyHacked
    {
        get
        {
            // For example, unlockTime 1.5 gives true, and the interaction text becomes
            // "UNLOCKING... 1.5s".
            return (unlockTime > 0);
        }
    }

    public bool StartsOpen
    {
        get
        {
            return startsOpen;
        }
    }

    /// <summary>
    /// Serialized, and also set by AddDoorsToLocation when the bound artifact model's hack state is
    /// OPEN. It fixes the door's resting state: IsHacked, OnSuccessfulHack and ResetHack all
    /// measure against it.
    /// </summary>
    [SerializeField] private bool startsOpen;

    public HashSet<PartitionGameEntity> ConnectedPartitions
    {
        get
        {
            // Built on first read only when generation recorded no links, from the partition
            // found under the door's current world position.
            if (connections.Count == 0)
            {
                // Takes the partition whose area contains the door's current world position, then
                // maps it and each of its model's connections back to entities through
                // PartitionsByModel.
                PartitionGameModel corridorModel = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position).GetGameModel<PartitionGameModel>();
                if (corridorModel != null)
                {
                    connections.Add(LocationGameEntity.CurrentLocation.PartitionsByModel[corridorModel]);
                    // UnionWith skips partitions already in the set. Every connection model must
                    // be a key of PartitionsByModel, or the dictionary indexer throws
                    // KeyNotFoundException.
                    connections.UnionWith(from x in corridorModel.connections select LocationGameEntity.CurrentLocation.PartitionsByModel[x]);
                }
            }
            return connections;
        }
    }

    /// <summary>
    /// Records a partition linked during level generation. ConnectedPartitions only works the
    /// links out from the grid when none were recorded.
    /// </summary>
    public void AddConnection(PartitionGameEntity connection)
    {
        connections.Add(connection);
    }

    /// <summary>
    /// Filled by AddConnection during generation or worked out by ConnectedPartitions, and emptied
    /// by ResetGameEntity. Being a HashSet, a partition linked twice counts once.
    /// </summary>
    private HashSet<PartitionGameEntity> connections = new HashSet<PartitionGameEntity>();

    private Vector3[] gridConnections;

    /// <summary>
    /// Gives the two grid points one world grid increment in front of and behind the door along its
    /// forward axis, in local space. They are built once and kept until ResetGameEntity. Example:
    /// localPosition (5,0,3), forward (0,0,1), increment 1 gives (5,0,4) and (5,0,2).
    /// </summary>
    public Vector3[] GetGridConnections()
    {
        if (gridConnections == null)
        {
            gridConnections = new Vector3[2];
            gridConnections[0] = transform.localPosition + transform.forward * LocationGameEntity.GetWorldGridIncrement();
            gridConnections[1] = transform.localPosition - transform.forward * LocationGameEntity.GetWorldGridIncrement();
        }
        return gridConnections;
    }

    private Vector3[] visibilityPositions;

    /// <summary>
    /// Returns the door's world position followed by both grid connection points, built once and
    /// kept until ResetGameEntity clears it.
    /// </summary>
    public override Vector3[] GetPointsVisibleFrom()
    {
        if (visibilityPositions == null)
        {
            visibilityPositions = new Vector3[3];
            Vector3[] connections = GetGridConnections();

            visibilityPositions[0] = transform.position;
            visibilityPositions[1] = connections[0];
            visibilityPositions[2] = connections[1];
        }
        return visibilityPositions;
    }

    /// <summary>
    /// Each cache cleared here (cached, gridConnections, visibilityPositions, networkPartition,
    /// cachedDefence) is rebuilt on next use, so a recycled door recomputes them at its new place.
    /// doorStrength goes back to the same 100 as the field initializer.
    /// </summary>
    public override void ResetGameEntity()
    {
        cached = false;
        doorState = DoorStates.Closed;
        isLocked = true;
        cachedDefence = null;
        doorStrength = 100;
        connections.Clear();
        this.gridConnections = null;
        this.visibilityPositions = null;
        this.networkPartition = null;
        this.canInteract = true;
        this.GetUserInterfaceObject<DoorUserInterfaceObject>().SetDoorsToEnabledColour();
    }


    public enum DoorStates
    {
        Closed,
        Open
    }

    /// <summary>
    /// Defaults to Closed, the first enum value.
    /// </summary>
    private DoorStates doorState;
    public DoorStates DoorState
    {
        get
        {
            return doorState;
        }
        set
        {
            doorState = value;
        }
    }

    private DeadnautAgentGameEntity interactingDeadnaut;

    /// <summary>
    /// Stores the deadnaut acting on the door; OnDoorOpened clears it.
    /// </summary>
    public void SetInteractingDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
        interactingDeadnaut = deadnaut;
    }
    public void OnDoorOpened()
    {
        interactingDeadnaut = null;
    }
    
    public void OnDoorClosed()
    {

    }

    /// <summary>
    /// Mirrors canInteract. Here only DisableDoor sets it false and only ResetGameEntity sets it
    /// back.
    /// </summary>
    public bool IsDisabled
    {
        get
        {
            return (canInteract == false);
        }
    }

    /// <summary>
    /// Marks the door as not interactable and switches the UI to the disabled colour. IsDisabled
    /// then also makes CanBeHacked false and OccupiedPartition null.
    /// </summary>
    public void DisableDoor()
    {
        canInteract = false;
        this.GetUserInterfaceObject<DoorUserInterfaceObject>().SetDoorsToDisabledColour();
    }

    public override void OnFirstSightingByPlayer()
    {
        (this.GetUserInterfaceObject() as DoorUserInterfaceObject).PlayRevealDoorsEffect();
    }

    #region Combat

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers
    {
        get
        {
            return attackers;
        }
    }
    void ICombatTarget.AddAttacker(ICombatAttacker attacker)
    {
    }
    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker)
    {
    }

    private ICombatAttacker[] attackers = new ICombatAttacker[0];
    /// <summary>
    /// Door health, from 100 down to 0 and exposed as ICombatTarget.Health. TakeDamage clamps it at
    /// 0, and reaching 0 destroys the door.
    /// </summary>
    private float doorStrength = 100;

    private Defence cachedDefence;
    /// <summary>
    /// Creates one DefaultDefence on first request and reuses it; ResetGameEntity drops it.
    /// </summary>
    Defence ICombatTarget.GetDefence()
    {
        if (cachedDefence == null)
        {
            cachedDefence = new DefaultDefence();
        }
        return cachedDefence;
    }

    /// <summary>
    /// Acts only while strength is above 0, so hits after destruction are ignored. Example:
    /// strength 30 and damage 45 clamp to 0 and trigger destruction; strength 100 and damage 45
    /// leave 55 and only flash the door.
    /// </summary>
    void ICombatTarget.TakeDamage(float damage)
    {
        if (doorStrength > 0)
        {
            doorStrength = Mathf.Max(0, doorStrength - damage);
            if (doorStrength == 0)
            {

                TagViewControl.UntagGameObject(this.gameObject);
                this.GetUserInterfaceObject<DoorUserInterfaceObject>().PlayDoorExplodeEffect(0.0125f);
                this.GetComponent<SoundEmitter>().PlaySound("Destroy");
                TransitionManager.DoGameCameraShake(0.4f, 0.01f);
                // Every connected partition is marked Explored and takes five separate BLAST
                // structural-damage calls.
                foreach (PartitionGameEntity partition in this.ConnectedPartitions)
                {
                    partition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
                    for (int i = 0; i < 5; i++)
                    {
                        partition.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
                    }
                }
                // Removal runs as a coroutine so the explode effect can finish first.
                this.StartCoroutine(this.DoRemoveDoor());
            }
            else
            {
                this.GetUserInterfaceObject<DoorUserInterfaceObject>().DoDamageFlash();
            }
        }
    }

    /// <summary>
    /// Polls each frame until the UI is no longer BeingDestroyed, then removes the artifact model
    /// from the location and recycles this entity into the pool.
    /// </summary>
    private IEnumerator DoRemoveDoor()
    {
        DoorUserInterfaceObject ui = this.GetUserInterfaceObject<DoorUserInterfaceObject>();

        while (ui.BeingDestroyed)
        {
            yield return null;
        }
        ArtifactGameEntity.RemovePlacedArtifactFromLocation(this.GetGameModel<ArtifactGameModel>());
        Recycle();
    }

    /// <summary>
    /// A door is a valid target only while it exists, is closed and is not being destroyed. The
    /// destroyed check comes first, before the UI object is fetched.
    /// </summary>
    bool ICombatTarget.IsValidTarget
    {
        get
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(this))
            {
                return false;
            }
            DoorUserInterfaceObject ui = this.GetUserInterfaceObject<DoorUserInterfaceObject>();

            if (this.DoorState == DoorStates.Open)
            {
                return false;
            }
            if (ui.BeingDestroyed == true)
            {
                return false;
            }
            return true;
        }
    }

    void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
    {
    }

    /// <summary>
    /// Reads the world position cached by CacheDoorInfo, raised by 0.115 on y. It does not follow a
    /// later move until UpdateDoorCache runs.
    /// </summary>
    Vector3 ICombatTarget.Position
    {
        get
        {
            CacheDoorInfo();

            return doorPosition + new Vector3(0, 0.115f, 0);
        }

    }
    #endregion

    private Point cachedModelPoint;
    private Bounds[] cachedBounds;
    private Vector3 doorPosition;
    private DoorUserInterfaceObject cachedUI;
    /// <summary>
    /// Guards CacheDoorInfo. It is set once the caches below are filled and cleared by
    /// ResetGameEntity and UpdateDoorCache.
    /// </summary>
    private bool cached;
    private Vector3 worldOrigin;
    private BoxCollider[] cachedColliders;

    /// <summary>
    /// AddDoorsToLocation calls this after it sets a door's final position, so the cached point,
    /// bounds and colliders match the placed door.
    /// </summary>
    public void UpdateDoorCache()
    {
        this.cached = false;
        CacheDoorInfo();
    }
    /// <summary>
    /// Fills the UI reference, world position, two hatch bounds, grid point and child colliders,
    /// including inactive ones. worldOrigin is the door position raised by the first hatch bound's
    /// y extent. Physics is told to ignore contacts between the first two colliders, so the door
    /// needs at least two BoxColliders.
    /// </summary>
    private void CacheDoorInfo()
    {
        if (this.cached == false)
        {
            this.cachedUI = this.GetUserInterfaceObject<DoorUserInterfaceObject>();

            this.doorPosition = this.transform.position;
            this.cachedBounds = new Bounds[2];
            this.cachedUI.GetHatchRendererBounds(ref this.cachedBounds);
            this.cachedModelPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position);
            this.worldOrigin = new Vector3(doorPosition.x, doorPosition.y + this.cachedBounds[0].extents.y, doorPosition.z);
            this.cachedColliders = GetComponentsInChildren<BoxCollider>(true);
            Physics.IgnoreCollision(this.cachedColliders[0], this.cachedColliders[1]);
            this.cached = true;
        }
    }

    /// <summary>
    /// A door that is open and idle is ignored, but one still swinging blocks shots. Projectiles
    /// more than 1 unit away are skipped before any physics query.
    /// </summary>
    bool ICombatTarget.DoHitCheck(Projectile projectile)
    {
        CacheDoorInfo();

        bool isAnimating = this.cachedUI.IsAnimating;
        
        if (this.doorState == DoorStates.Open && isAnimating == false)
        {
            return false;
        }

        if (Vector3.Distance(projectile.Position, this.transform.position) > 1)
        {
            return false;
        }
        
        // Traces back along the projectile's path. This catches a projectile that crossed a thin
        // collider during its last step.
        Ray hitRay = new Ray(projectile.Position, projectile.ReverseDirection);
        
        // A stationary projectile has a zero direction and cannot be traced, so it counts as a
        // miss.
        if (hitRay.direction == Vector3.zero)
        {
            return false;
        }

        // The ray length is the distance moved last step, at least 0.001. Example: previous
        // (0,0,0), now (0,0,0.4) casts 0.4 back toward the previous point.
        float distance = Mathf.Max(0.001f, Vector3.Distance(projectile.PreviousPosition, projectile.Position));

        // A hit is reported if any collider contains the projectile's position or the backward ray
        // meets it within that length.
        foreach (BoxCollider collider in this.cachedColliders)
        {
            if(collider.bounds.Contains(projectile.Position) == true)
            {
                return true;
            }

            RaycastHit hit;
           
            if (collider.Raycast(hitRay, out hit, distance))
            {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Closing needs an open door and a grid cell with no AgentGameEntity or MineGameEntity on it.
    /// Entities are compared by grid point through WorldToModelPosition, so one anywhere in the
    /// door's cell blocks closing.
    /// </summary>
    public bool CanDoorBeClosed()
    {

        if (this.DoorState == DoorStates.Closed)
        {
            return false;
        }

        Point doorModelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position);

        if (EntityManager.GetEntitiesOfType(typeof(AgentGameEntity)).Where(x => LocationGameEntity.CurrentLocation.WorldToModelPosition(x.transform.position) == doorModelPosition).Any() == true)
        {
            return false;
        }

        if (EntityManager.GetEntitiesOfType(typeof(MineGameEntity)).Where(x => LocationGameEntity.CurrentLocation.WorldToModelPosition(x.transform.position) == doorModelPosition).Any() == true)
        {
            return false;
        }

        return true;
    }
    #region GridStuff
    #region Interactor
    /// <summary>
    /// Runs only in generation mode. For each non-corridor partition and each partition model it
    /// connects to, it creates a door under PartitionAnchor, rotated like that corridor. It then
    /// binds the door to the door artifact model at its grid point.
    /// </summary>
    public static void AddDoorsToLocation(LocationGameEntity location)
    {
        if (location.InGenerationMode == false)
        {
            Debug.LogError("Location could not have doors added as it is not in generation mode.");
            return;
        }

        // Artifact models are keyed by grid point. Each match is removed as it is assigned, so no
        // model goes to two doors, and any left over are reported at the end.
        Dictionary<Point, ArtifactGameModel> doorModels = location.GetDoorsAtPoints();

        int missedDoors = 0;
        float increment = LocationGameEntity.GetWorldGridIncrement();

        Dictionary<PartitionGameModel, PartitionGameEntity> partitionMappings = location.PartitionsByModel;

        Dictionary<PartitionGameModel, DoorGameEntity> cachedDoors = new Dictionary<PartitionGameModel, DoorGameEntity>();

        foreach (PartitionGameModel model in partitionMappings.Keys)
        {
            PartitionGameEntity partition = partitionMappings[model];

            if (partition.IsCorridor == true)
            {
                continue;
            }
            foreach (PartitionGameModel corridorModel in model.connections)
            {
                PartitionGameEntity corridor = partitionMappings[corridorModel];

                if (((corridorModel.w == 1 && corridorModel.h == 1))) //if corridor is one cell, then we could have created it already so check cache
                {
                    if(cachedDoors.ContainsKey(corridorModel) == true)
                    {
                        // A one-cell corridor gets a single door shared by every room beside it.
                        // Later rooms are linked to the cached door instead of getting a new one.
                        DoorGameEntity cachedDoor = cachedDoors[corridorModel];
                        partition.LinkInteractorToPartition(cachedDoor);
                        cachedDoor.AddConnection(partition);
                        continue;
                    }
                }

                DoorGameEntity preDoor = EntityManager.GetNewGameEntityForWorld<DoorGameEntity>(location.PartitionAnchor.transform, Vector3.zero, null);

                preDoor.transform.localRotation = corridor.transform.localRotation;

                Vector3 diff;
                if ((corridorModel.w == 1 && corridorModel.h == 1))
                {
                    diff = Vector3.zero;
                }
                else
                {
                    // For longer corridors the door goes at the centre of the end cell, measured
                    // from the corridor centre along forward. Example: increment 1 and w 5 give
                    // 1*2.5 - 0.5 = 2 units.
                    if (corridorModel.w > corridorModel.h) //horizontal
                    {
                        diff = preDoor.transform.forward * ((increment * (corridorModel.w * 0.5f)) - (increment * 0.5f));
                        // The sign follows the corridor and room centres: horizontally it flips
                        // when the corridor lies at greater x, vertically when it lies at smaller
                        // y.
                        if (corridorModel.centrePoint.x > model.centrePoint.x)
                        {
                            diff = -diff;
                        }
                    }
                    else //vertical
                    {
                        diff = preDoor.transform.forward * ((increment * (corridorModel.h * 0.5f)) - (increment * 0.5f));
                        if (corridorModel.centrePoint.y < model.centrePoint.y)
                        {
                            diff = -diff;
                        }
                    }
                }

                preDoor.transform.position = corridor.transform.position + diff;

                partition.LinkInteractorToPartition(preDoor);
                corridor.LinkInteractorToPartition(preDoor);
                preDoor.AddConnection(partition);

                // A door is disabled when the partition on either side is inaccessible.
                if (model.InAccessible == true || corridorModel.InAccessible == true)
                {
                    preDoor.DisableDoor();
                }

                if ((corridorModel.w == 1 && corridorModel.h == 1))
                {
                    // Cached only after creation, so the next room reaching this one-cell corridor
                    // takes the branch above.
                    cachedDoors.Add(corridorModel, preDoor);
                }
                preDoor.AddConnection(corridor);
                Point p = location.WorldToModelPosition(preDoor.transform.position);
                ArtifactGameModel model2;
                if (doorModels.TryGetValue(p, out model2) == true)
                {
                    preDoor.AssignModel(model2);

                    doorModels.Remove(p);

                    if(model2.GetHackState() == HackableStates.OPEN)
                    {
                        // A model already in OPEN state makes the door's resting state open.
                        preDoor.startsOpen = true;
                    }
                }
                else
                {
                    // No artifact model was found at this door's grid point, so the door keeps
                    // running without one and is counted for the warning below.
                    missedDoors++;
                }

                preDoor.UpdateDoorCache();
            }
        }

        // Second pass over shared one-cell corridor doors. The door is disabled if any neighbour
        // is inaccessible, and it is linked to neighbouring corridors, which the room loop never
        // reached.
        foreach (PartitionGameModel corridorModel in cachedDoors.Keys)
        {
            DoorGameEntity door = cachedDoors[corridorModel];
            
            foreach(PartitionGameModel roomModel in corridorModel.connections)
            {
                if(roomModel.InAccessible == true)
                {
                    door.DisableDoor();
                }
                else
                {
                    PartitionGameEntity room = partitionMappings[roomModel];
                    if(room.IsCorridor == true)
                    {
                        room.LinkInteractorToPartition(door);
                    }
                }
            }
        }

        if (missedDoors > 0)
        {
            Debug.LogWarning("Failed to place " + missedDoors + " doors during location generation.");
        }
        if (doorModels.Count > 0)
        {
            Debug.LogWarning(doorModels.Count + " door models were not assigned.");
        }
    }

    /// <summary>
    /// Holds the click hint while this door is the one that claimed the per-type helper. It is
    /// emptied whenever the countdown or an animation label is shown.
    /// </summary>
    private string helperString = "";

    /// <summary>
    /// Priority order: manual-unlock countdown, then animation labels, then labels for the resting
    /// state. Example: unlockTime 1.5 returns "UNLOCKING... 1.5s".
    /// </summary>
    string IGameEntityInteractable.UpdateInteractionText()
    {
        DoorUserInterfaceObject uiObject = this.GetUserInterfaceObject<DoorUserInterfaceObject>();
        
        if (this.IsBeingManuallyHacked == true)
        {
            if (this.helperString.Length > 0)
            {
                this.helperString = "";
            }
            return string.Format("UNLOCKING... {0:0.0}s", this.unlockTime);
        }

        if (uiObject.IsAnimating)
        {
            if(this.helperString.Length > 0)
            {
                this.helperString = "";
            }
            if (this.DoorState == DoorStates.Closed)
            {
                if (this.isLocked == true)
                {
                    return "UNLOCKING...";
                }
                else
                {
                    return "OPENING...";
                }
            }
            else
            {
                return "CLOSING...";
            }
        }

        // The helper is claimed once per door type, by the first door whose tag is visible while
        // the renderer allows help. Only that door adds the hint.
        if (GameEntityInteractionsRenderer.HasInteractionHelperBeenSet<DoorGameEntity>() == false)
        {
            if (TagViewControl.IsTagForGameObjectVisible(this.gameObject) && GameEntityInteractionsRenderer.ShowInteractionHelpForType<DoorGameEntity>())
            {
                GameEntityInteractionsRenderer.SetInteractionHelper<DoorGameEntity>();
                this.helperString = " [Click text to interact]";
            }
        }
        if (this.DoorState == DoorStates.Closed)
        {   //CLOSED
            if (this.isLocked == true)
            {
                return string.Format("UNLOCK{0}", helperString);
            }
            else
            {
                return string.Format("OPEN{0}", helperString);
            }
        }
        else
        {
            return string.Format("CLOSE{0}", helperString);
        }
    }

    /// <summary>
    /// The option string is not read, and every path returns null. At least one selected deadnaut
    /// is needed.
    /// </summary>
    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        List<DeadnautAgentGameEntity> agents = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();

        if(agents.Count == 0)
        {
            return null;
        }
        
        bool hacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
        DoorUserInterfaceObject door = this.GetUserInterfaceObject<DoorUserInterfaceObject>();
        Point doorModelPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position);
        Point agentClosestPoint = Point.Empty;

        DeadnautAgentGameEntity agent;

        // On the hacking map the hacking deadnaut acts. Otherwise it is the best HACK candidate
        // among the selection, falling back to the first selected.
        if (hacking == true)
        {
            agent = MapHackingGameState.HackingDeadnaut;
        }
        else
        {
            if (DeadnautAgentGameEntity.GetBestDeadnautForAction(agents, ActionManager.ACTIONS.HACK, out agent, this) == false)
            {
                agent = agents.First();
            }
        }

        if(hacking == false)
        {
            // Outside hacking, the agent needs an accessible cell beside the door that it can
            // reach, otherwise the order is dropped.
            if (LocationGameEntity.CurrentLocation.GetClosestAccessiblePointNextToPointFromPoint(agent.ModelPosition, doorModelPoint, out agentClosestPoint) == false)
            {
                return null;
            }
        }

        bool canReceiveOrders =  GlitchManager.CanDeadnautReceiveOrders(agent);

        // A deadnaut that cannot receive orders only flashes its disconnect icon, if that effect
        // exists, and nothing is queued.
        if(canReceiveOrders == false)
        {
            AgentDisconnectUISpecialEffect dscSfx = agent.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();

            if (dscSfx != null)
            {
                dscSfx.FlashDisconnectIcon();
            }
            return null;
        }
        // While the door is animating, neither branch runs, so clicks during a swing do nothing.
        if (this.DoorState == DoorStates.Closed && door.IsAnimating == false)
        {
            if (hacking == false)
            {
                // Queues a move to the cell beside the door and an OpenDoorActivity, both with
                // UniqueAndOverwrite, then plays the order-received reaction. On the hacking map
                // it starts the network hack instead.
                MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(agentClosestPoint));
                agent.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                OpenDoorActivity openDoorActivity = new OpenDoorActivity(this);
                agent.Activities.Add(openDoorActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                agent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
            }
            else
            {
                NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
            }
        }
        else if (this.DoorState == DoorStates.Open && door.IsAnimating == false)
        {
            if (hacking == false)
            {
                if (canReceiveOrders == false)
                {
                    return null;
                }
                MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(agentClosestPoint));
                agent.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                CloseDoorActivity closeDoorActivity = new CloseDoorActivity(this);
                agent.Activities.Add(closeDoorActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                agent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
            }
            else
            {
                NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
            }
        }

        return null;
    }

    /// <summary>
    /// Static, so one array is shared by every door and built on first request.
    /// </summary>
    private static Type[] validGameStates;

    Type[] IGameEntityInteractable.GetValidGameStates()
    {
        if (validGameStates == null)
        {
            validGameStates = new Type[] { typeof(MapGameState), typeof(MapHackingGameState) };
        }
        return validGameStates;
    }

    /// <summary>
    /// Takes the accessible cells around the door's cached grid point. When a partition is given,
    /// they are narrowed to that partition's cells, for example only the room-side cells of a
    /// doorway.
    /// </summary>
    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        CacheDoorInfo();

        IEnumerable<Point> allPoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(this.cachedModelPoint);

        if (activePartition != null)
        {
            IEnumerable<Point> activePartitionPoints = LocationGameEntity.CurrentLocation.GetAllCellsInPartition(activePartition);

            allPoints = allPoints.Intersect(activePartitionPoints);
        }

        return allPoints;
    }

    /// <summary>
    /// Returns null while not visible. Unlike GetPossibleInteractions, it ignores animation and
    /// whether closing is blocked.
    /// </summary>
    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get
        {
            if(this.Visibility != GameEntity.GameEntityVisibilityStates.NotVisible)
            {
                if (this.DoorState == DoorStates.Closed)
                {
                    OpenDoorGameEntityInteraction o = new OpenDoorGameEntityInteraction();
                    o.SetInteractor(this);
                    return o;
                }
                else if (this.DoorState == DoorStates.Open)
                {
                    CloseDoorGameEntityInteraction c = new CloseDoorGameEntityInteraction();
                    c.SetInteractor(this);
                    return c;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The interactions the door offers in its present state: a closed door can be opened (a locked
    /// one is unlocked on the way in), an open door can be closed when nothing sits in its cell.
    /// Nothing is offered while the door is hidden or still swinging.
    /// </summary>
    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        List<IInteraction> interactions = new List<IInteraction>(2);
        if (this.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible || this.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating)
        {
            return interactions;
        }

        if (this.DoorState == DoorStates.Closed)
        {
            OpenDoorGameEntityInteraction o = new OpenDoorGameEntityInteraction();
            o.SetInteractor(this);
            interactions.Add(o);
        }
        else if (this.DoorState == DoorStates.Open && this.CanDoorBeClosed())
        {
            CloseDoorGameEntityInteraction c = new CloseDoorGameEntityInteraction();
            c.SetInteractor(this);
            interactions.Add(c);
        }
        return interactions;
    }

    /// <summary>
    /// Applies the default interaction for the first agent, in enumeration order, standing on an
    /// accessible cell around the door. If none stands there, nothing happens.
    /// </summary>
    public void AttemptInteraction(IEnumerable<DeadnautAgentGameEntity> agents)
    {
        IGameEntityInteractable interactable = this;
        IInteraction interaction = interactable.DefaultInteraction;

        if (interaction != null)
        {
            IEnumerable<Point> accessiblePoints = interactable.GetAccessiblePoints(null);

            foreach (DeadnautAgentGameEntity agent in agents)
            {
                Point agentPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(agent.transform.position);
                if (accessiblePoints.Contains(agentPoint))
                {
                    interaction.Apply(agent, agentPoint);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Fixed offset equal to the y lift used by the combat Position.
    /// </summary>
    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get
        {
            return new Vector3(0, 0.115f, 0);
        }
    }


    /// <summary>
    /// Only on the hacking map does hovering make this door the current hack target; mouse exit
    /// clears it the same way.
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseOver()
    {
        if(GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
        }
    }

    void IGameEntityInteractable.OnInteractionMouseExit()
    {
        if(GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
        }
    }

    #endregion

    #region HACKING
    /// <summary>
    /// An open door that cannot close is left alone. Hacking a door that is currently away from its
    /// resting state sets HackResistance to 0, then it is unlocked and swung unless it is already
    /// animating.
    /// </summary>
    void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
    {
        if(this.DoorState == DoorStates.Open && this.CanDoorBeClosed() == false)
        {
            return;
        }

        if ((this.DoorState == DoorStates.Open && this.startsOpen == false) ||
            (this.DoorState == DoorStates.Closed && this.startsOpen == true))
        {
            (this as IGameEntityHackable).HackResistance = 0;
        }

        DoorUserInterfaceObject door = this.GetUserInterfaceObject<DoorUserInterfaceObject>();

        this.isLocked = false;

        if (door.IsAnimating == false)
        {
            door.SwitchDoorState(false);
        }
    }

    void IGameEntityHackable.OnUndoneHack()
    {
    }


    /// <summary>
    /// Picks the nearest non-corridor room beside the door, preferring one that has a network node.
    /// If none has a node, the first non-corridor connected partition is used. The result is kept
    /// until ResetGameEntity clears it.
    /// </summary>
    PartitionGameEntity IGameEntityHackable.OccupiedPartition
    {
        get
        {
            // Disabled doors return null before anything is cached.
            if(this.IsDisabled == true)
            {
                return null;
            }
            if (networkPartition == null)
            {
                // Maps the accessible cells around the door to their partitions, drops corridors
                // and sorts by distance from the door to each partition's transform. The same room
                // can appear more than once, which does not change FirstOrDefault.
                var partitions = from x in LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position), true) select LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(x) into p where p.IsCorridor == false orderby Vector3.Distance(this.transform.position, p.transform.position) ascending select p;


                if(partitions.Any() == false)
                {
                    Debug.LogError("Couldn't find connected, non-corridor partition for door!");
                }

                networkPartition = partitions.FirstOrDefault(x => NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(x) != null);
                if(networkPartition == null)
                {
                    networkPartition = this.ConnectedPartitions.Where(x => x.IsCorridor == false).First();
                }
            }
            
            return networkPartition;
        }
    }

    private PartitionGameEntity networkPartition;

    Vector3 IGameEntityHackable.HackPositionOverride
    {
        get
        {
            return this.transform.position;
        }
    }
    bool IGameEntityHackable.UseHackPositionOverride
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// True when the door is away from its resting state. startsOpen false with Open gives true,
    /// startsOpen true with Closed gives true, and the other two cases give false.
    /// </summary>
    bool IGameEntityHackable.IsHacked
    {
        get
        {
            if (this.startsOpen == true)
            {
                if (this.DoorState == DoorStates.Closed)
                {
                    return true;
                }
            }
            else
            {
                if (this.DoorState == DoorStates.Open)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Refused while disabled, during a manual-unlock countdown, or while the door is swinging.
    /// </summary>
    bool IGameEntityHackable.CanBeHacked
    {
        get
        {
            if(this.IsDisabled == true)
            {
                return false;
            }
            if (this.IsBeingManuallyHacked == true || this.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating == true)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Always shown on the hacking map or during a manual unlock. Otherwise the door must be
    /// visible to deadnauts and linked to the current or previous active partition.
    /// </summary>
    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        if(GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            return true;
        }
        if (this.IsBeingManuallyHacked == true)
        {
            return true;
        }
        if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
        {
            return false;
        }

        if(ConnectedPartitions.Contains(GameEntityInteractionsRenderer.ActivePartition) || ConnectedPartitions.Contains(GameEntityInteractionsRenderer.PreviousActivePartition))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the door to its resting state. A door that starts closed is relocked and swung shut
    /// only if its cell is clear. A door that starts open is unlocked and reopened when it is
    /// closed and idle.
    /// </summary>
    void IGameEntityHackable.ResetHack()
    {
        if(this.startsOpen == false)
        {
            if(this.DoorState == DoorStates.Closed)
            {
                this.isLocked = true;
            }
            else if(this.DoorState == DoorStates.Open && this.CanDoorBeClosed() == true)
            {
                this.isLocked = true;
                this.GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.CLOSED);
                this.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
            }
        }
        else
        {
            this.isLocked = false;

            if(this.DoorState == DoorStates.Closed)
            {
                if(this.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating == false)
                {
                    this.GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.OPEN);
                    this.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a disabled door. Otherwise it floors the challenge bonus at 1 and scales it
    /// from 60% to 100% by partition power. Mathf.Lerp clamps its factor to 0..1; for example,
    /// bonus 10 and power 0.5 give 8.
    /// </summary>
    private float GetHackChallengeScore()
    {
        if (this.canInteract == false)
        {
            return 0;
        }

        int bonus;
        ArtifactGameEntity.GetHackChallenge(this, out bonus);

        if(bonus <= 0)
        {
            bonus = 1;
        }

        PartitionGameEntity partition = (this as IGameEntityHackable).OccupiedPartition;
        if (partition == null)
        {
            LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
        }
        
        float powerPercentage = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(partition, false);

        float value = bonus;

        return Mathf.Lerp(value * 0.6f, value, powerPercentage);
    }

    /// <summary>
    /// -1 marks an unlocked door. Only locked doors get a real challenge score.
    /// </summary>
    float IGameEntityHackable.HackChallengeScore
    {
        get
        {
            if (this.isLocked == false)
            {
                return -1;
            }
            return GetHackChallengeScore();
        }
    }

    /// <summary>
    /// Auto-property starting at 0; in this file only OnSuccessfulHack writes it.
    /// </summary>
    float IGameEntityHackable.HackResistance
    {
        get;
        set;
    }

    #endregion


    #endregion

    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
    {
        return false;
    }

    #region Powered
    /// <summary>
    /// Written only by UpdateCaches. -1 means the partition's power is damaged.
    /// </summary>
    private float cachedPowerLevel;
    float IGameEntityPowered.CurrentPowerLevel
    {
        get
        {
            return this.cachedPowerLevel;
        }
    }
    protected override void OnStart()
    {
        this.StartSelfEnablingCoroutine(this.UpdateCaches());
    }

    /// <summary>
    /// Loops for the entity's life, waiting 0.1 s between passes and idling until a location is
    /// loaded. Example: SECURITY power 50 and DOOR_LOCKS 40 give securityMod 20; power percentage
    /// 0.8 then gives 0.8 * 0.2 = 0.16.
    /// </summary>
    private IEnumerator UpdateCaches()
    {
        WaitForSeconds wait = new WaitForSeconds(0.1f);

        while (true)
        {
            while (LocationGameEntity.IsLocationLoaded == false)
            {
                yield return wait;
            }

            LocationGameEntity location = LocationGameEntity.CurrentLocation;

            float securityMod = (location.GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] * (float)location.GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS]) / 100;
            PartitionGameEntity partition = (this as IGameEntityHackable).OccupiedPartition;
            if (partition == null)
            {
                partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
            }

            if (location.IsPartitionPowerDamaged(partition) == true)
            {
                this.cachedPowerLevel = -1;
            }
            else
            {
                float p = (location.GetPowerInPartitionAsPercentage(partition, false) * (securityMod / 100));
                this.cachedPowerLevel = p;
            }

            yield return wait;
        }
    }

    Vector3 IGameEntityPowered.PowerPointWorldOffset
    {
        get
        {
            return Vector3.zero;
        }
    }
    #endregion

    bool IGameEntityInteractable.IsInteractable
    {
        get
        {
            return canInteract;
        }
    }

    /// <summary>
    /// Starts true; DisableDoor clears it and ResetGameEntity restores it.
    /// </summary>
    private bool canInteract = true;

    float ICombatTarget.Health
    {
        get
        {
            return doorStrength;
        }
    }

    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get
        {
            return false;
        }
    }



    /// <summary>
    /// Blocks pathing while closed and while still swinging open, matching DoHitCheck, which also
    /// treats a moving door as solid.
    /// </summary>
    bool IGameEntityPathCollider.IsCollidable
    {
        get
        {
            if (this.doorState == DoorStates.Closed)
            {
                return true;
            }
            if (this.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating == true && this.doorState == DoorStates.Open)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Blocks sight only in the Closed state.
    /// </summary>
    bool IGameEntityOccluder.IsOccluding
    {
        get
        {
            return (this.DoorState == DoorStates.Closed);
        }

    }

    /// <summary>
    /// Returns the grid point cached by CacheDoorInfo, which follows a move only after
    /// UpdateDoorCache.
    /// </summary>
    Point IGameEntityPathCollider.Position
    {
        get
        {
            CacheDoorInfo();

            return this.cachedModelPoint;
        }

    }

    Point IGameEntityOccluder.Position
    {
        get
        {
            CacheDoorInfo();

            return this.cachedModelPoint;
        }

    }

    /// <summary>
    /// Reported as non-static; IsCollidable changes as the door opens and closes.
    /// </summary>
    bool IGameEntityPathCollider.IsStatic
    {
        get
        {
            return false;
        }

    }
}
