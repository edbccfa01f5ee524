/*
 * Keeps a registry of live game entities indexed by their runtime type and each base type, plus a
 * model-to-entity lookup. Deactivated entities are reused through per-name pools before the code
 * falls back to instantiating prefabs loaded from Resources. Registering or unregistering also
 * adds the entity to, or removes it from, the combat target, path collider and vision occluder
 * sets when it implements the matching interface. Collider and occluder sets are turned into sets
 * of blocked and occluded points, rebuilt on each registration change and on a repeating timer,
 * and handed out through the provider interfaces. Start must run before any entity is recycled
 * into a pool, since it creates the pool parent object.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public sealed class EntityManager : Singleton<EntityManager>, Combat.ICombatTargetsProvider, IGameEntityPathCollisionProvider, IGameEntityOcclusionProvider
{
    /// <summary>
    /// Each entity is stored under its runtime type and every ancestor type below
    /// MonoBehaviourBase, so a lookup by a base type returns the registered entities of all its
    /// subtypes.
    /// </summary>
    Dictionary<Type, HashSet<GameEntity>> entities = new Dictionary<Type, HashSet<GameEntity>>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// Pools are keyed by GameObject name. GetNewGameEntityForWorld names new instances with the
    /// same hierarchy name it later looks up, so recycled entities come back under the same key.
    /// </summary>
    Dictionary<string, Stack<GameEntity>> entityPools = new Dictionary<string, Stack<GameEntity>>(StringComparer.Ordinal);
    /// <summary>
    /// Filled lazily by ModelToEntity and pruned in Unregister.
    /// </summary>
    Dictionary<GameModel, GameEntity> modelToEntity = new Dictionary<GameModel, GameEntity>();

    HashSet<IGameEntityOccluder> visionOccluders = new HashSet<IGameEntityOccluder>();
    HashSet<IGameEntityPathCollider> pathColliders = new HashSet<IGameEntityPathCollider>();
    HashSet<Combat.ICombatTarget> combatTargets = new HashSet<Combat.ICombatTarget>();

    /// <summary>
    /// These point sets are rebuilt in place by UpdateGameEntityProviderCaches. The same set
    /// objects are returned to callers, so a held reference sees each refresh.
    /// </summary>
    HashSet<Point> cachedPathColliders = new HashSet<Point>();
    HashSet<Point> cachedOccluders = new HashSet<Point>();

    /// <summary>
    /// Static, so loaded prefabs stay cached for the life of the process, keyed by entity type and
    /// then by prefab name.
    /// </summary>
    static Dictionary<Type, Dictionary<string, GameObject>> gameEntityPrefabCache = new Dictionary<Type, Dictionary<string, GameObject>>(ReflectionUtilities.TypeComparer.Comparer);

    GameObject entityPoolObject;

    void Start()
    {
        // The pool parent is created inactive, which keeps every pooled entity parented under it
        // inactive in the hierarchy.
        if (Singleton<EntityManager>.Instance.entityPoolObject == null)
        {
            GameObject entityPool = new GameObject();
            entityPool.name = "Entity Pool";
            entityPool.transform.position = Vector3.zero;
            entityPool.transform.rotation = Quaternion.identity;
            entityPool.SetActive(false);

            Singleton<EntityManager>.Instance.entityPoolObject = entityPool;
        }

        // Refreshes the point sets every 0.05 seconds after a one second delay, so changes to
        // IsCollidable, IsOccluding or Position are picked up without re-registration. The method
        // is named by string, so renaming it stops the timer without a compile error.
        InvokeRepeating("UpdateGameEntityProviderCaches", 1f, 0.05f);
    }

    /// <summary>
    /// Recurses up the inheritance chain, adding the entity to one set per type. E.g. an entity of
    /// type B deriving from A, where A's base is MonoBehaviourBase, lands in the B and A sets, and
    /// recursion stops at A.
    /// </summary>
    void Register(GameEntity entity, Type entityType = null)
    {
        if (entityType == null)
            entityType = entity.GetType();

        if (!entities.ContainsKey(entityType))
            entities.Add(entityType, new HashSet<GameEntity>());

        entities[entityType].Add(entity);

        if (entityType.BaseType != typeof(MonoBehaviourBase))
            Register(entity, entityType.BaseType);
    }

    /// <summary>
    /// Mirrors Register level by level and also drops the model cache entry, keyed by the entity's
    /// current GameModel.
    /// </summary>
    void Unregister(GameEntity entity, Type entityType = null)
    {
        if (entityType == null)
            entityType = entity.GetType();

        if (entities.ContainsKey(entityType))
            entities[entityType].Remove(entity);

        if (entityType.BaseType != typeof(MonoBehaviourBase))
            Unregister(entity, entityType.BaseType);

        if (entity.GameModel != null)
            modelToEntity.Remove(entity.GameModel);
    }

    public static void RegisterGameEntity(GameEntity entity)
    {
        Singleton<EntityManager>.Instance.Register(entity);
        Singleton<EntityManager>.Instance.AddCombatTarget(entity);
        Singleton<EntityManager>.Instance.AddPathCollider(entity);
        Singleton<EntityManager>.Instance.AddVisionOccluders(entity);

        // Rebuilt at once so the new entity's points count without waiting for the timer.
        Singleton<EntityManager>.Instance.UpdateGameEntityProviderCaches();
    }

    public static void UnregisterGameEntity(GameEntity entity)
    {
        Singleton<EntityManager>.Instance.Unregister(entity);
        Singleton<EntityManager>.Instance.RemoveCombatTarget(entity);
        Singleton<EntityManager>.Instance.RemovePathCollider(entity);
        Singleton<EntityManager>.Instance.RemoveVisionOccluder(entity);

        Singleton<EntityManager>.Instance.UpdateGameEntityProviderCaches();
    }

    /// <summary>
    /// Returns a fresh copy cast to T, so callers may change it without touching the registry. An
    /// unknown type first gets an empty set registered under it.
    /// </summary>
    public static HashSet<T> GetEntitiesOfType<T>() where T : GameEntity
    {
        if (!Singleton<EntityManager>.Instance.entities.TryGetValue(typeof(T), out HashSet<GameEntity> castList))
        {
            castList = new HashSet<GameEntity>();
            Singleton<EntityManager>.Instance.entities.Add(typeof(T), castList);
        }

        return new HashSet<T>(castList.Cast<T>());
    }

    /// <summary>
    /// Unlike GetEntitiesOfType&lt;T&gt;, this hands back the registry's own set. It changes as
    /// entities register and unregister, and altering it alters the registry.
    /// </summary>
    public static HashSet<GameEntity> GetUncastEntitiesOfType<T>() where T : GameEntity
    {
        if (!Singleton<EntityManager>.Instance.entities.TryGetValue(typeof(T), out HashSet<GameEntity> castList))
        {
            castList = new HashSet<GameEntity>();
            Singleton<EntityManager>.Instance.entities.Add(typeof(T), castList);
        }

        return castList;
    }

    public static HashSet<GameEntity> GetEntitiesOfType(Type type)
    {
        if (!Singleton<EntityManager>.Instance.entities.TryGetValue(type, out HashSet<GameEntity> castList))
        {
            castList = new HashSet<GameEntity>();
            Singleton<EntityManager>.Instance.entities.Add(type, castList);
        }

        return castList;
    }

    /// <summary>
    /// Clears the target first, then appends each type's entities. A List keeps duplicates: passing
    /// both a type and its base type yields each derived entity twice. A HashSet merges them, and
    /// any other collection gets plain Add calls.
    /// </summary>
    public static void GetEntitiesOfTypes(ICollection<GameEntity> entityList, params Type[] types)
    {
        entityList.Clear();

        if (types == null || types.Length == 0)
            return;

        // No need to check for ISet<T> since the HashSet class implements it
        var entityListAsList = entityList as List<GameEntity>;
        var entityListAsHashSet = entityList as HashSet<GameEntity>;

        for (int i = 0; i < types.Length; i++)
        {
            var entityByType = GetEntitiesOfType(types[i]);
            if (entityListAsList != null)
            {
                entityListAsList.AddRange(entityByType);
            }
            else if (entityListAsHashSet != null)
            {
                entityListAsHashSet.UnionWith(entityByType);
            }
            else
            {
                foreach (var otherEntityType in entityByType)
                    entityList.Add(otherEntityType);
            }
        }
    }

    /// <summary>
    /// With several entities of T, which one FirstOrDefault returns follows HashSet order and is
    /// not defined. With none, it returns null.
    /// </summary>
    public static T GetSingleEntityOfType<T>() where T : GameEntity
    {
        if (!Singleton<EntityManager>.Instance.entities.ContainsKey(typeof(T)))
            Singleton<EntityManager>.Instance.entities.Add(typeof(T), new HashSet<GameEntity>());

        return (T)Singleton<EntityManager>.Instance.entities[typeof(T)].FirstOrDefault();
    }

    /// <summary>
    /// Checks only the set for the exact runtime type, which holds every registered entity of that
    /// type.
    /// </summary>
    public static bool DoesEntityExist(GameEntity entity)
    {
        return Singleton<EntityManager>.Instance.entities.TryGetValue(entity.GetType(), out HashSet<GameEntity> castList) && castList.Contains(entity);
    }

    /// <summary>
    /// On a cache miss, scans the hinted type's set, or a copy of all entities, and caches the
    /// first entity whose GameModel matches. A miss returns null and is not cached, so repeated
    /// misses rescan.
    /// </summary>
    public static GameEntity ModelToEntity(GameModel model, Type typeHint = null)
    {
        if (!Singleton<EntityManager>.Instance.modelToEntity.TryGetValue(model, out GameEntity entity))
        {
            IEnumerable<GameEntity> query;
            if (typeHint == null)
                query = GetEntitiesOfType<GameEntity>();
            else
                query = GetEntitiesOfType(typeHint);

            foreach (GameEntity otherEntity in query)
            {
                if (otherEntity.GameModel == model)
                {
                    entity = otherEntity;
                    Singleton<EntityManager>.Instance.modelToEntity.Add(model, entity);
                    break;
                }
            }
        }

        return entity;
    }

    /// <summary>
    /// Returns null when the found entity is not a T.
    /// </summary>
    public static T ModelToEntity<T>(GameModel model) where T : GameEntity
    {
        return ModelToEntity(model, typeof(T)) as T;
    }

    public static IEnumerable<GameEntity> GetAllEntities()
    {
        return GetEntitiesOfType<GameEntity>();
    }

    /// <summary>
    /// Deactivates and unregisters first, so the entity leaves every provider set whether it is
    /// destroyed or pooled.
    /// </summary>
    public static void RecycleEntity(GameEntity entity, bool destroy)
    {
        if (entity == null)
            return;

        entity.gameObject.SetActive(false);
        UnregisterGameEntity(entity);

        if (destroy)
        {
            GameObject.Destroy(entity.gameObject);
        }
        else
        {
            Stack<GameEntity> entityPool;
            // Keyed by the GameObject name, which matches the hierarchy name given at creation.
            if (!Singleton<EntityManager>.Instance.entityPools.TryGetValue(entity.name, out entityPool))
            {
                entityPool = new Stack<GameEntity>();
                Singleton<EntityManager>.Instance.entityPools.Add(entity.name, entityPool);
            }

            // Reparenting under the inactive pool object and zeroing the position leave the entity
            // ready for GetNewGameEntityForWorld.
            entity.transform.parent = Singleton<EntityManager>.Instance.entityPoolObject.transform;
            entity.transform.position = Vector3.zero;

            entityPool.Push(entity);
        }
    }

    public static T GetNewGameEntityForWorld<T>(Transform parent = null, Vector3 position = default(Vector3), GameModel model = null, string subTypeName = null) where T : GameEntity
    {
        return (T)GetNewGameEntityForWorld(typeof(T), parent, position, model, subTypeName);
    }

    public static GameEntity GetNewGameEntityForWorld(Type entityType, Transform parent, Vector3 position = default(Vector3), GameModel model = null, string subTypeName = null)
    {
        string hierarchyName = "", prefabName = "";
        GenerateInternalNames(entityType, subTypeName, out hierarchyName, out prefabName);

        Stack<GameEntity> entityPool;
        // Pooled instances are reused first. They are reset, re-registered and given the model,
        // and are reactivated last.
        if (Singleton<EntityManager>.Instance.entityPools.TryGetValue(hierarchyName, out entityPool))
        {
            if (entityPool.Count > 0)
            {
                GameEntity entity = entityPool.Pop();

                entity.transform.parent = parent;
                entity.transform.position = position;

                entity.ResetGameEntity();
                entity.GetUserInterfaceObject().ResetUserInterfaceObject();
                RegisterGameEntity(entity);
                // The model is set to null and then to the requested one, even when the requested
                // one is also null.
                entity.AssignModel(null);
                entity.AssignModel(model);
                entity.gameObject.SetActive(true);

                return entity;
            }
        }

        // Otherwise the prefab is loaded once from Resources under Prefabs and cached; a missing
        // prefab throws.
        Dictionary<string, GameObject> prefabCacheForType;
        if (!gameEntityPrefabCache.TryGetValue(entityType, out prefabCacheForType))
        {
            prefabCacheForType = new Dictionary<string, GameObject>(StringComparer.Ordinal);
            gameEntityPrefabCache.Add(entityType, prefabCacheForType);
        }

        GameObject prefab;
        if (!prefabCacheForType.TryGetValue(prefabName, out prefab))
        {
            prefab = (GameObject)Resources.Load("Prefabs/" + prefabName);
            if (prefab == null)
                throw new Exception("Prefab does not exist for GameEntity type - " + prefabName);

            prefabCacheForType.Add(prefabName, prefab);
        }

        GameObject duplicatedPrefab = GameObject.Instantiate(prefab);
        // Naming the instance with the hierarchy name lets RecycleEntity pool it under the key
        // looked up above.
        duplicatedPrefab.name = hierarchyName;
        GameEntity newEntity = duplicatedPrefab.GetComponent<GameEntity>();

        newEntity.AssignModel(model);

        duplicatedPrefab.transform.parent = parent;
        duplicatedPrefab.transform.position = position;

        return newEntity;
    }

    /// <summary>
    /// E.g. type EnemyGameEntity with subTypeName Boss gives hierarchy name BossEnemy and prefab
    /// name BossEnemyPrefab. Without a subtype they are Enemy and EnemyPrefab. Replace strips every
    /// occurrence of GameEntity from the type name.
    /// </summary>
    static void GenerateInternalNames(Type type, string subTypeName, out string hierarchyName, out string prefabName)
    {
        if (!string.IsNullOrEmpty(subTypeName))
            hierarchyName = subTypeName + type.Name.Replace("GameEntity", "");
        else
            hierarchyName = type.Name.Replace("GameEntity", "");

        prefabName = hierarchyName + "Prefab";
    }

    /// <summary>
    /// Entities that do not implement the interface are ignored; the path collider and combat
    /// target helpers below follow the same pattern.
    /// </summary>
    void AddVisionOccluders(GameEntity entity)
    {
        var castEntity = entity as IGameEntityOccluder;
        if(castEntity != null)
            visionOccluders.Add(castEntity);
    }

    void RemoveVisionOccluder(GameEntity entity)
    {
        var castEntity = entity as IGameEntityOccluder;
        if(castEntity != null)
            visionOccluders.Remove(castEntity);
    }

    void AddPathCollider(GameEntity entity)
    {
        var castEntity = entity as IGameEntityPathCollider;
        if (castEntity != null)
            pathColliders.Add(castEntity);
    }

    void RemovePathCollider(GameEntity entity)
    {
        var castEntity = entity as IGameEntityPathCollider;
        if (castEntity != null)
            pathColliders.Remove(castEntity);
    }

    /// <summary>
    /// Removes only the path collider entry; the entity stays registered and stays in the other
    /// sets.
    /// </summary>
    public static void UnregisterPathCollider(GameEntity entity)
    {
        Instance.RemovePathCollider(entity);
    }

    void AddCombatTarget(GameEntity entity)
    {
        var combatTarget = entity as Combat.ICombatTarget;
        if (combatTarget != null)
            combatTargets.Add(combatTarget);
    }

    void RemoveCombatTarget(GameEntity entity)
    {
        var combatTarget = entity as Combat.ICombatTarget;
        if (combatTarget != null)
            combatTargets.Remove(combatTarget);
    }

    /// <summary>
    /// Adds only to the combat targets, with no registration or cache refresh.
    /// </summary>
    public static void RegisterCombatTarget(GameEntity target)
    {
        Instance.AddCombatTarget(target);
    }

    /// <summary>
    /// Returns the live set, not a copy.
    /// </summary>
    IEnumerable<Combat.ICombatTarget> Combat.ICombatTargetsProvider.GetAvailableCombatTargets()
    {
        return combatTargets;
    }

    /// <summary>
    /// Empties only the source sets. The cached point sets keep their contents until the next
    /// refresh empties them.
    /// </summary>
    public static void ClearGameEntityProvidersCaches()
    {
        Instance.pathColliders.Clear();
        Instance.visionOccluders.Clear();
        Instance.combatTargets.Clear();
    }

    /// <summary>
    /// Only entities that are currently collidable or occluding contribute, and several entities on
    /// one Point collapse to a single entry.
    /// </summary>
    void UpdateGameEntityProviderCaches()
    {
        cachedPathColliders.Clear();
        foreach(IGameEntityPathCollider pathCollider in pathColliders)
        {
            if (pathCollider.IsCollidable)
                cachedPathColliders.Add(pathCollider.Position);
        }

        cachedOccluders.Clear();
        foreach(IGameEntityOccluder occluder in visionOccluders)
        {
            if (occluder.IsOccluding)
                cachedOccluders.Add(occluder.Position);
        }
    }

    HashSet<Point> IGameEntityPathCollisionProvider.GetBlockedPoints()
    {
        return cachedPathColliders;
    }

    HashSet<Point> IGameEntityOcclusionProvider.GetOccludedPoints()
    {
        return cachedOccluders;
    }
}
