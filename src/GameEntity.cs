/*
 * Base component for scene entities that ties each entity to its model and user interface object
 * and keeps a two-way visibility graph between entities. SeeGameEntity and UnSeeGameEntity keep
 * two sets in step: what this entity sees and what sees it, with optional timed persistence that
 * blocks unseeing until Update counts it down. The Visibility property reads that graph to judge
 * whether the player's agents see this entity, and fires OnFirstSightingByPlayer the first time
 * they do. Unity's Awake, Start and Update are private here and forward to virtual hooks, while
 * Recycle stops tracked coroutines and clears visibility before returning the entity to
 * EntityManager.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents a game entity in the scene
/// </summary>
public abstract class GameEntity : MonoBehaviourBase
{
    /// <summary>
    /// AlwaysVisible and NeverVisible force the Visibility result, and StaysVisible keeps Visible
    /// once seen. Disabled makes Visibility and GetVisibilityToEntityType report NotVisible,
    /// SeeGameEntity and UnSeeGameEntity do nothing, and the array getters return empty.
    /// </summary>
    public enum GameEntityVisibilityHandling
    {
        Default,
        AlwaysVisible,
        NeverVisible,
        StaysVisible,
        Disabled
    }

    public enum GameEntityVisibilityStates
    {
        NotVisible,
        Visible
    }

    /// <summary>
    /// Ordered weakest to strongest; SeeGameEntity compares with &gt;, so a seen state only rises
    /// until ResetSeenState.
    /// </summary>
    public enum SeenStates
    {
        None,
        Partial,
        Full
    }

    /// <summary>
    /// Shared by all entities and filled on the first Awake; Update reads it to skip timed work
    /// while paused.
    /// </summary>
    private static TimeManager cachedTimeManager;

    private SeenStates seenState = SeenStates.None;
    public SeenStates SeenState { get { return seenState; } }

    /// <summary>
    /// Should be called when this game entity can see another game entity.
    /// </summary>
    /// <param name="gameEntity"></param>
    /// <returns>True if GE was not previously seen and this call successfully added it to GEs visible to this one, false otherwise</returns>
    public bool SeeGameEntity(GameEntity gameEntity, float persistDuration = -1, SeenStates newSeenState = SeenStates.Full)
    {
        if (gameEntity == this)
        {
            return false;
        }

        if (VisibilityHandling == GameEntityVisibilityHandling.Disabled)
        {
            return false;
        }

        // Both directions are recorded, but the return value comes only from this entity's set, so
        // a repeat call for the same target returns false.
        bool successfulAdd = visibleGameEntities.Add(gameEntity);
        gameEntity.gameEntitiesVisibleTo.Add(this);

        // Example: a target at Partial seen with Full rises to Full; one already at Full seen with
        // Partial stays Full.
        if (newSeenState > gameEntity.seenState)
        {
            gameEntity.seenState = newSeenState;
        }
        
        // Removing first replaces a running timer, so a target with 0.5 seconds left that is seen
        // again with 3 restarts at 3; a non-positive duration leaves any timer untouched.
        if (persistDuration > 0)
        {
            persistVisibility.Remove(gameEntity);
            persistVisibility.Add(gameEntity, persistDuration);
        }

        return successfulAdd;
    }

    /// <summary>
    /// Should be called if this game entity can no longer see another game entity.
    /// 
    /// Nothing happens if the persistDuration > 0 when this is called.
    /// </summary>
    /// <param name="gameEntity"></param>
    public void UnSeeGameEntity(GameEntity gameEntity)
    {
        if (gameEntity == this)
        {
            return;
        }

        if (VisibilityHandling == GameEntityVisibilityHandling.Disabled)
        {
            return;
        }

        // While a timer runs for this target the unsee is ignored; expiry in Update only removes
        // the timer, so a later call is needed to drop the link.
        if (persistVisibility.Count > 0 && persistVisibility.ContainsKey(gameEntity))
        {
            return;
        }

        if (visibleGameEntities.Count > 0)
        {
            visibleGameEntities.Remove(gameEntity);
        }

        if (gameEntity.gameEntitiesVisibleTo.Count > 0)
        {
            gameEntity.gameEntitiesVisibleTo.Remove(this);
        }
    }

    public bool SeenOnceByPlayer { get { return seenOnce; } }

    /// <summary>
    /// Passing true marks the entity as already seen once, so a StaysVisible entity reads Visible
    /// and OnFirstSightingByPlayer will not fire again.
    /// </summary>
    public void ResetSeenState(bool overrideDefault = false)
    {
        seenState = SeenStates.None;
        seenOnce = overrideDefault;
    }

    private bool seenOnce;
    public GameEntityVisibilityHandling VisibilityHandling = GameEntityVisibilityHandling.Default;

    public GameEntityVisibilityStates Visibility
    {
        get
        {
            if (VisibilityHandling == GameEntityVisibilityHandling.Disabled)
            {
                return GameEntityVisibilityStates.NotVisible;
            }

            // Checked before the other modes, so once seen the entity stays Visible even with no
            // current viewers.
            if (seenOnce && VisibilityHandling == GameEntityVisibilityHandling.StaysVisible)
            {
                return GameEntityVisibilityStates.Visible;
            }

            GameEntityVisibilityStates state = GameEntityVisibilityStates.NotVisible;

            // In the remaining modes the entity is Visible only when some viewer is a
            // DeadnautAgentGameEntity and, if requiresFullSeenState is set, its seen state is
            // Full; a Partial sighting then leaves it hidden.
            if (VisibilityHandling == GameEntityVisibilityHandling.AlwaysVisible)
            {
                state = GameEntityVisibilityStates.Visible;
            }
            else if (VisibilityHandling == GameEntityVisibilityHandling.NeverVisible)
            {
                state = GameEntityVisibilityStates.NotVisible;
            }
            else if
            (
                (!requiresFullSeenState || 
                (requiresFullSeenState && seenState == SeenStates.Full)) &&
                gameEntitiesVisibleTo.Count > 0 &&
                this.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntityVisibilityStates.Visible
            )
            {
                state = GameEntityVisibilityStates.Visible;
            }

            // Reading this property has a side effect: the first Visible result sets seenOnce and
            // calls OnFirstSightingByPlayer, so the hook runs once until ResetSeenState clears the
            // flag.
            if (!seenOnce)
            {
                if (state == GameEntityVisibilityStates.Visible)
                {
                    seenOnce = true;
                    OnFirstSightingByPlayer();
                }
            }

            return state;
        }
    }

    public bool CanSeeGameEntity(GameEntity entity)
    {
        return visibleGameEntities.Contains(entity);
    }

    [SerializeField] private bool requiresFullSeenState;

    /// <summary>
    /// Linear scan of the entities seeing this one, returning Visible at the first viewer of type
    /// T.
    /// </summary>
    public GameEntityVisibilityStates GetVisibilityToEntityType<T>() where T : GameEntity
    {
        if (VisibilityHandling == GameEntityVisibilityHandling.Disabled)
        {
            return GameEntityVisibilityStates.NotVisible;
        }

        foreach (GameEntity visibleEntity in gameEntitiesVisibleTo)
        {
            if (visibleEntity is T)
            {
                return GameEntityVisibilityStates.Visible;
            }
        }

        return GameEntityVisibilityStates.NotVisible;
    }

    /// <summary>
    /// Entities this one sees; each is mirrored in that target's gameEntitiesVisibleTo.
    /// </summary>
    private HashSet<GameEntity> visibleGameEntities = new HashSet<GameEntity>();

    /// <summary>
    /// Reuses the caller's list, clearing it first; a null list is ignored, and unlike the array
    /// version the Disabled mode is not checked.
    /// </summary>
    public void GetVisibleGameEntities(List<GameEntity> entities)
    {
        if (entities != null)
        {
            entities.Clear();
            entities.AddRange(visibleGameEntities);
        }
    }

    public void GetVisibleGameEntities<T>(List<T> entities) where T : GameEntity
    {
        if (entities != null)
        {
            entities.Clear();
            entities.AddRange(visibleGameEntities.OfType<T>());
        }
    }

    /// <summary>
    /// Allocates a fresh array per call, empty when Disabled or nothing is seen.
    /// </summary>
    public GameEntity[] GetVisibleGameEntities()
    {
        if (VisibilityHandling == GameEntityVisibilityHandling.Disabled || visibleGameEntities.Count == 0)
        {
            return new GameEntity[0];
        }

        return visibleGameEntities.ToArray();
    }

    private HashSet<GameEntity> gameEntitiesVisibleTo = new HashSet<GameEntity>();

    public GameEntity[] GetGameEntitiesVisibleTo()
    {
        if (VisibilityHandling == GameEntityVisibilityHandling.Disabled || gameEntitiesVisibleTo.Count == 0)
        {
            return new GameEntity[0];
        }

        return gameEntitiesVisibleTo.ToArray();
    }

    /// <summary>
    /// Remaining seconds per target during which UnSeeGameEntity ignores that target.
    /// </summary>
    private Dictionary<GameEntity, float> persistVisibility = new Dictionary<GameEntity, float>();

    /// <summary>
    /// Removes this entity from every other entity's sets before clearing its own, leaving no links
    /// to it; SeeGameEntity never links an entity to itself, so these loops never edit the set
    /// being iterated.
    /// </summary>
    public void ClearVisibilityInformation()
    {
        foreach (GameEntity gameEntity in gameEntitiesVisibleTo)
        {
            gameEntity.visibleGameEntities.Remove(this);
        }

        foreach (GameEntity gameEntity in visibleGameEntities)
        {
            gameEntity.gameEntitiesVisibleTo.Remove(this);
        }

        persistVisibility.Clear();
        gameEntitiesVisibleTo.Clear();
        visibleGameEntities.Clear();
        ResetSeenState();
    }

    private Vector3[] defaultVisiblePoints = new Vector3[1];

    /// <summary>
    /// Returns the same one-element array on each call, overwritten with the current position, so a
    /// kept reference changes on the next call.
    /// </summary>
    public virtual Vector3[] GetPointsVisibleFrom()
    {
        defaultVisiblePoints[0] = transform.position;

        return defaultVisiblePoints;
    }

    public GameModel GameModel { get { return gameModel; } }

    private GameModel gameModel;

    public T GetGameModel<T>() where T : GameModel
    {
        return gameModel as T;
    }

    private UserInterfaceObject uiObject;

    /// <summary>
    /// returns the user interface object typed to T if it exists
    /// </summary>
    /// <typeparam name="T">Type of UserInterfaceObject</typeparam>
    /// <returns></returns>
    public T GetUserInterfaceObject<T>() where T : UserInterfaceObject
    {
        // A direct cast: null passes through, but a UI object of another type throws
        // InvalidCastException.
        return (T)uiObject;
    }

    public UserInterfaceObject GetUserInterfaceObject()
    {
        return uiObject;
    }

    [SerializeField] private bool noUserInterfaceObject = false; 

    private void Awake()
    {
        if (gameObject != null)
        {
            // Get the visual component
            uiObject = gameObject.GetComponent<UserInterfaceObject>();

            if (uiObject == null && !noUserInterfaceObject)
            {
                Debug.LogError("Game entity " + name + " can't find user interface object. If this object has no UI object, set noUserInterfaceObject to true.");
            }
        }

        if (cachedTimeManager == null)
        {
            cachedTimeManager = Singleton<TimeManager>.Instance;
        }

        // Registration happens before OnAwake, so subclass hooks run with the entity already
        // registered.
        EntityManager.RegisterGameEntity(this);

        OnAwake();
    }

    private void Start()
    {
        OnStart();
    }

    private void Update()
    {
        // OnUpdate runs every frame even while paused; the countdown and both tick hooks run only
        // when time is unpaused.
        OnUpdate();

        if (cachedTimeManager.TimePaused)
        {
            return;
        }

        if(persistVisibility.Count > 0)
        {
            // Iterates a pooled copy of the keys because changing entries while enumerating the
            // dictionary's keys would throw.
            using (PooledList<GameEntity> keys = PooledList<GameEntity>.GetFreeCollection(persistVisibility.Keys))
            {
                for (int i = 0; i < keys.Count; ++i)
                {
                    GameEntity key = keys[i];

                    float value = 0;

                    if (persistVisibility.TryGetValue(keys[i], out value))
                    {
                        // Example: a 2 second timer with DeltaTime 0.5 goes 1.5, 1.0, 0.5 and is
                        // removed on the fourth unpaused update.
                        value -= 1f * TimeManager.DeltaTime;

                        if (value <= 0)
                        {
                            persistVisibility.Remove(key);
                        }
                        else
                        {
                            persistVisibility[key] = value;
                        }
                    }
                }
            }
        }
        
        // Within each unpaused frame the logic tick runs before the game tick.
        OnGameLogicTick();

        OnGameTick();
    }

    public delegate void GenerationFinalisedDelegate();

    /// <summary>
    /// Starts with an empty handler so FinaliseGeneration can raise it without a null check.
    /// </summary>
    public event GenerationFinalisedDelegate OnPostGenerationFinalisation = () => { };

    protected virtual void OnGameTick()
    {
    }

    protected virtual void OnGameLogicTick()
    {
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    /// <summary>
    /// Runs the subclass's generation step first, then notifies subscribers.
    /// </summary>
    public void FinaliseGeneration()
    {
        FinaliseEntityGeneration();

        OnPostGenerationFinalisation();
    }

    protected virtual void FinaliseEntityGeneration()
    {

    }

    public virtual void OnFirstSightingByPlayer()
    {

    }

    public virtual void ResetGameEntity()
    {
        // Stands in for a real reset by rerunning OnStart.
        Debug.LogWarning("GameEntity " + GetType().Name + " does not have a ResetGameEntity implementation! Calling OnStart instead.");

        OnStart();
    }

    /// <summary>
    /// Coroutines from StartEntityLifetimeCoroutine, kept so Recycle can stop them.
    /// </summary>
    private HashSet<IEnumerator> entityCoroutines = new HashSet<IEnumerator>();

    public bool DestroyOnRecycle { get { return destroyOnRecycle; } }

    [SerializeField] private bool destroyOnRecycle = false;

    public void Recycle(bool forceDestroyEntity = false)
    {
        // Coroutines stop and visibility links go before EntityManager takes the entity, so it
        // carries no running loops or links.
        foreach (IEnumerator coroutine in entityCoroutines)
        {
            StopSelfEnablingCoroutine(coroutine);
        }

        entityCoroutines.Clear();
        ClearVisibilityInformation();

        // The entity's own flag can force destruction but cannot cancel a caller's request for it.
        if (!forceDestroyEntity) forceDestroyEntity = DestroyOnRecycle;

        EntityManager.RecycleEntity(this, forceDestroyEntity);
    }

    public virtual void Delete()
    {
        Debug.LogWarning("Delete called on Entity that does not support it.");
    }

    /// <summary>
    /// A model is set once; null clears it, and a second non-null model logs an error and keeps the
    /// first.
    /// </summary>
    public void AssignModel(GameModel model)
    {
        if (gameModel == null)
        {
            gameModel = model;
        }
        else if (model == null)
        {
            gameModel = null;
        }
        else
        {
            Debug.LogError("Attempted to assign model to entity that already has a model!");
        }
    }

    public void StartEntityLifetimeCoroutine(IEnumerator coroutine)
    {
        // Only the same enumerator instance is deduplicated; each call to an iterator method makes
        // a new instance, so two loops of one method can still run.
        if (!entityCoroutines.Contains(coroutine))
        {
            entityCoroutines.Add(coroutine);
            StartSelfEnablingCoroutine(coroutine);
        }
    }

    protected bool DoHitCheckOnGameEntity(Combat.Projectile projectile)
    {
        Collider attachedCollider = GetComponent<Collider>();

        if (attachedCollider == null)
        {
            return false;
        }

        // The test point is the projectile position pushed forward along its direction by
        // CollisionPositionOffset.
        Vector3 position = projectile.Position + projectile.Direction * projectile.CollisionPositionOffset;
        // Cast length spans the previous position to the test point, floored at 0.001 so a
        // stationary projectile still casts.
        float distance = Mathf.Max(0.001f, Vector3.Distance(projectile.PreviousPosition, position));

        Ray ray = new Ray(position, projectile.ReverseDirection);

        // The bounds are an axis-aligned box, so this test can be looser than the collider's
        // shape.
        if (attachedCollider.bounds.Contains(position))
        {
            return true;
        }

        // A zero reverse direction gives no ray, so only the bounds test applies.
        if (projectile.ReverseDirection == Vector3.zero)
        {
            return false;
        }

        RaycastHit hitInfo;
        
        // Casting back toward the previous position catches a projectile that passed through the
        // collider within one step.
        return attachedCollider.Raycast(ray, out hitInfo, distance);
    }
}
