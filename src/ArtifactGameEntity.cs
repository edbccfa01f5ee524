/*
 * A placeable map artifact such as furniture or a console. It reads hack, investigate and range
 * data from its ArtifactGameModel, acts as a path collider and as cover, builds its interaction
 * label, and turns a clicked label into a move followed by a hack or investigate activity for the
 * best selected deadnaut. Its static part fills a location that is in generation mode. A model
 * found at two points becomes one piece centred between those points, other models are placed one
 * by one, and wall pieces are rotated from the wall vector. FinaliseEntityGeneration marks the
 * entity placed, which enables position caching; ResetGameEntity clears those caches for
 * recycling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Deadnauts.Missions;

/// <summary>
/// An entity that the player can interact with to perform manipulation, investigation (tbc)
/// </summary>
public class ArtifactGameEntity : GameEntity, IGameEntityPathCollider, IGameEntityInteractable, IGameEntityInvestigateable
{
    /// <summary>
    /// For static artifacts this is computed once; for moving ones it is looked up again on every
    /// read.
    /// </summary>
    PartitionGameEntity cachedOccupiedPartition = null;
    public PartitionGameEntity OccupiedPartition
    {
        get
        {
            // Returns null without touching the cache while no location is loaded.
            if (!LocationGameEntity.IsLocationLoaded) return null;

            if(!isStatic || isStatic && cachedOccupiedPartition == null)
            {
                cachedOccupiedPartition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
            }

            return cachedOccupiedPartition;
        }
    }

    /// <summary>
    /// Plays the reveal effect when the player first sees this artifact.
    /// </summary>
    public override void OnFirstSightingByPlayer()
    {
        UserInterfaceObject ui = GetUserInterfaceObject();
        ui.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(ui), false);
    }


    #region IManipulateable

    /// <summary>
    /// Gets the manipulations this artifact supports, with their challenge scores.
    /// </summary>
    /// <returns>The manipulations.</returns>
    public Dictionary<ActionManager.ACTIONS, int> GetManipulations()
    {
        return GetGameModel<ArtifactGameModel>().GetManipulations();
    }

    /// <summary>
    /// Static, so it works for any entity. It returns false with a score of 0 when there is no
    /// ArtifactGameModel or no HACK entry.
    /// </summary>
    public static bool GetHackChallenge(GameEntity entity, out int score)
    {
        ArtifactGameModel model = entity.GetGameModel<ArtifactGameModel>();
        if (model == null)
        {
            score = 0;
            return false;
        }

        if (!model.GetManipulations().TryGetValue(ActionManager.ACTIONS.HACK, out score))
            return false;

        if (LocationGameEntity.CurrentLocation != null)
        {
            LocationGameEntity location = LocationGameEntity.CurrentLocation;
            // Security power as a fraction: 50 becomes 0.5.
            float powDiff = location.GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] / 100f;
            float securityDifficultyRatio = 1;
            // For a door, ratio = 5 × power × lock share. Power 50 and locks 40 give 5 × 0.5 × 0.4
            // = 1, which leaves the score unchanged; locks 60 give 1.5, which rounds up to 2 and
            // doubles it. Artifacts that are neither doors nor offensive furniture keep a ratio of
            // 1.
            if (model.Profile == ArtifactTemplateManager.FurnitureProfiles.DOOR)
            {
                securityDifficultyRatio = 5f * powDiff * (location.GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS] / 100f);
            }
            else if (model.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
            {
                securityDifficultyRatio = 5f * powDiff * (location.GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER] / 100f);
            }

            // CeilToInt rounds up, so a ratio of 1.01 already doubles the score, while a ratio of
            // 0 (no power or no locks) makes the score 0.
            score = score * Mathf.CeilToInt(securityDifficultyRatio);
        }
        return true;
    }

    public bool GetInvestigationChallenge(out int score)
    {
        // On a miss, TryGetValue leaves the score at 0.
        if (GetManipulations().TryGetValue(ActionManager.ACTIONS.INVESTIGATE, out score)) return true;
        return false;
    }
    #endregion

    #region IDamageDealer
    public bool GetActiveRange(out int score)
    {
        // The model's active range; only a positive value counts as having one.
        score = GetGameModel<ArtifactGameModel>().GetRange(true);
        return score > 0;
    }

    public bool GetPassiveRange(out int score)
    {
        score = GetGameModel<ArtifactGameModel>().GetRange(false);
        return score > 0;
    }
    #endregion

    #region IDamageResistant
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetPenetrationResistances()
    {
        return GetGameModel<ArtifactGameModel>().GetDefensiveDamageMethodBonuses();
    }

    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageResistances()
    {
        return GetGameModel<ArtifactGameModel>().GetDefensiveDamageEffectBonuses();
    }
    #endregion

    /// <summary>
    /// Needs a current location; the removal goes through that location's model data.
    /// </summary>
    public static void RemovePlacedArtifactFromLocation(ArtifactGameModel model)
    {
        LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(model);
    }

    /// <summary>
    /// Gets the damage dealt after modifying by each artifact's respective penetration and resistance scores.
    /// </summary>
    /// <returns>The damage dealt modified by penetration.</returns>
    /// <param name="attacker">Attacker.</param>
    /// <param name="target">Target.</param>
    /// <param name="min">Minimum.</param>
    public static float GetDamageDealtModifiedByPenetration(ArtifactGameModel attacker, ArtifactGameModel target, float min = 1)
    {
        // The method ratios are multiplied together starting from 1, and only the positive effect
        // differences are summed. Ratios 2 and 0.5 with differences 3 and -2 give 1 × 3 = 3. When
        // no effect difference is positive, the sum is 0 and the result is the minimum.
        float offensiveDmgRatio = DictionaryExtensions.MergeAndRatio(attacker.GetOffensiveDamageMethodBonuses(), target.GetDefensiveDamageMethodBonuses()).Values.Aggregate(1f, (x, y) => { return x * y; });
        int offensiveEffParam = DictionaryExtensions.MergeAndDiff(attacker.GetOffensiveDamageEffectBonuses(), target.GetDefensiveDamageEffectBonuses()).Values.Where(score => score > 0).Sum();
        return Mathf.Max(min, offensiveDmgRatio * offensiveEffParam);
    }

    /// <summary>
    /// Gets the damage dealt after modifying by each artifact's respective penetration and resistance scores.
    /// </summary>
    /// <returns>The damage dealt modified by penetration.</returns>
    /// <param name="attacker">Attacker.</param>
    /// <param name="target">Target.</param>
    /// <param name="min">Minimum.</param>
    public static float GetDamageDealtModifiedByPenetration(ArtifactGameModel attacker, AgentGameEntity target, float min = 1)
    {
        // The same formula as the model overload, with the agent's penetration and damage
        // resistances as the defensive side.
        float offensiveDmgRatio = DictionaryExtensions.MergeAndRatio(attacker.GetOffensiveDamageMethodBonuses(), target.GetPenetrationResistances()).Values.Aggregate(1f, (x, y) => { return x * y; });
        int offensiveEffParam = DictionaryExtensions.MergeAndDiff(attacker.GetOffensiveDamageEffectBonuses(), target.GetDamageResistances()).Values.Where(score => score > 0).Sum();
        return Mathf.Max(min, offensiveDmgRatio * offensiveEffParam);
    }


    #region IGameEntityReacive
    /// <summary>
    /// Determines whether an entity can path through this entity.
    /// </summary>
    /// <value><c>true</c> if is collidable; otherwise, <c>false</c>.</value>
    bool IGameEntityPathCollider.IsCollidable { get { return isCollidableArtifact; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:ArtifactGameEntity"/> needs to be ditribued
    /// close to a wall.
    /// </summary>
    /// <value><c>true</c> if requires wall placement; otherwise, <c>false</c>.</value>
    public bool RequiresPlacementNearWall { get { return requiresWallPlacement; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:ArtifactGameEntity"/> is placed in the map.
    /// </summary>
    /// <value><c>true</c> if is placed; otherwise, <c>false</c>.</value>
    public bool IsPlaced { get { return placed; } }

    /// <summary>
    /// Resets components and members for recycling.
    /// </summary>
    public override void ResetGameEntity()
    {
        // Clearing these means the position, partition, label and action are computed again, and
        // the position is not cached again until the next FinaliseEntityGeneration.
        cached = false;
        cachedOrigin = false;
        cachedOccupiedPartition = null;
        interactorText = null;
        isInteractable = false;
        placed = false;
        isActionCached = false;
        cachedAction = default(ActionManager.ACTIONS);
    }

    /// <summary>
    /// Cache behind IGameEntityPathCollider.Position; it only stays valid once cached is true.
    /// </summary>
    Point cachedPosition;
    bool cached = false;

    /// <summary>
    /// Set by FinaliseEntityGeneration and cleared on reset; it gates position caching.
    /// </summary>
    bool placed = false;

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:ArtifactGameEntity"/> is interactable.
    /// </summary>
    /// <value><c>true</c> if is interactable; otherwise, <c>false</c>.</value>
    bool isInteractable = false;

    [SerializeField]
    [Tooltip("Does this artifact provide entities with cover from incoming fire?")]
    bool providesCover = false;


    /// <summary>
    /// Set to true if provides cover. Used internally to actually confirm interaction when speaking to cover providers.
    /// </summary>
    /// <value><c>true</c> if provides cover selected interaction; otherwise, <c>false</c>.</value>
    public bool ProvidesCoverSelectedInteraction
    {
        get;
        internal set;
    }

    /// <summary>
    /// Gets the position of the artifact in Point units.
    /// </summary>
    /// <value>The position.</value>
    Point IGameEntityPathCollider.Position
    {
        get
        {
            // The cache only becomes fixed once the artifact is both static and placed; until then
            // the position is computed again on each read.
            if (!cached)
            {
                bool temp = false;
                cachedPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position, out temp, true);
                if (isStatic && placed) cached = true;
            }
            return cachedPosition;
        }
    }

    bool IGameEntityInteractable.IsInteractable
    {
        get
        {
            // A visible cover artifact is interactable even if it has no manipulations.
            if (Visibility == GameEntityVisibilityStates.Visible && providesCover) return true;
            return isInteractable;
        }
    }

    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get
        {
            IInteraction interaction = null;
            if (providesCover) interaction = new UseCoverGameEntityInteraction();
            return interaction;
        }
    }

    bool cachedOrigin = false;
    Vector3 cachedOriginPosition;

    [SerializeField]
    [Tooltip("Should this artifact block entities?")]
    private bool isCollidableArtifact;


    [SerializeField]
    [Tooltip("Should this artifact be placed and aligned next to a wall?")]
    private bool requiresWallPlacement;

    /// <summary>
    /// Gets the interactions that this artifact currently provides (based on artifact type and state)
    /// </summary>
    /// <returns>The possible interactions.</returns>
    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        List<IInteraction> interactions = new List<IInteraction>(8);
        ArtifactGameModel model = GetGameModel<ArtifactGameModel>();

        // Only the cover interaction is listed here; manipulations are reached through
        // UpdateInteractionText and ProcessInteractionOption instead.
        if (providesCover) interactions.Add(new UseCoverGameEntityInteraction());
        return interactions;
    }

    /// <summary>
    /// Gets the accessible points around this artifact in real world space.
    /// </summary>
    /// <returns>The real world accessible points.</returns>
    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        LocationGameEntity location = LocationGameEntity.CurrentLocation;

        // Points around the artifact's model cell. When a partition is given, only points inside
        // that partition remain.
        IEnumerable<Point> ret = location.GetAccessiblePointsAroundPoint(location.WorldToModelPosition(transform.position));
        if (activePartition != null)
        {
            IEnumerable<Point> cells = LocationGameEntity.CurrentLocation.GetAllCellsInPartition(activePartition);
            ret = ret.Intersect(cells);
        }

        return ret;
    }

    #endregion

    #region IGameEntityInteractable

    [SerializeField]
    Vector3 interactionOffsets;

    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get
        {
            // The serialized offsets are local x, y and z amounts turned into a world-space offset
            // along the artifact's own axes; the artifact's position is not added.
            return transform.right * interactionOffsets.x + transform.up * interactionOffsets.y + transform.forward * interactionOffsets.z;
        }
    }

    bool IGameEntityInteractable.IsCursorInteractorOnly {
        get {
            if (providesCover) return true;
            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:ArtifactGameEntity"/> IsStatic i.e. does not move and thus can be cached by the renderer.
    /// </summary>
    /// <value><c>true</c> if is static; otherwise, <c>false</c>.</value>

    bool IGameEntityPathCollider.IsStatic
    {
        get
        {
            return isStatic;
        }
    }

    /// <summary>
    /// Does this artifact ever move?
    /// </summary>
    [SerializeField]
    [Tooltip("Does this artifact ever move?")]
    bool isStatic = true;

    #region Location furniture
    /// <summary>
    /// Shared by every random placement lookup in this class, across all locations.
    /// </summary>
    private static HashSet<Point> placedFurniturePoints = new HashSet<Point>();

    #region Wallplacement
    /// <summary>
    /// Places nothing and logs an error unless the location is in generation mode.
    /// </summary>
    public static void AddArtifactsToLocation(LocationGameEntity location)
    {
        if (!location.InGenerationMode)
        {
            Debug.LogError("Location could not have artifacts added as it is not in generation mode.");
            return;
        }
        AddFurnitureToLocation(location);
    }

    private static void AddFurnitureToLocation(LocationGameEntity location, int maxWallFurniture = 20, int maxFreeFurniture = 3)
    {
        // Maps each point to its model; the same model instance at two points marks a two-cell
        // piece.
        Dictionary<Point, ArtifactGameModel> placed = location.GetFurnitureAtPoints();
        Dictionary<ArtifactGameModel, Point[]> largeFurniture = new Dictionary<ArtifactGameModel, Point[]>();

        // A snapshot, because pairs are removed from placed while it is being scanned.
        var placedArr = placed.ToArray();
        foreach (var item in placedArr)
        {
            // Skips the second point of a pair already recorded.
            if (largeFurniture.ContainsKey(item.Value)) continue;

            foreach (var item2 in placedArr)
            {
                //Don't try the same instance in the pair
                if (item.Key == item2.Key) continue;

                // Only the first other point with the same model is paired. If a model sits on
                // three points, the third stays in placed and is placed on its own.
                if (item.Value == item2.Value)
                {
                    largeFurniture.Add(item.Value, new Point[] { item.Key, item2.Key });
                    placed.Remove(item.Key);
                    placed.Remove(item2.Key);
                    break;
                }


            }
        }

        foreach (var itemSet in largeFurniture)
        {
            ArtifactGameModel model = itemSet.Key;
            Point[] modelPoints = itemSet.Value;

            PartitionGameEntity partition = location.GetPartitionByModelPosition(modelPoints[0]);
            // The unit direction between the two cells. Points (3,5) and (3,6) give (0,-1); x is
            // 0, so the piece is turned 90 degrees.
            Vector2 posDiff = (modelPoints[0].ToVector() - modelPoints[1].ToVector()).normalized;

            Vector3[] points = new Vector3[]{location.ModelToWorldPosition(modelPoints[0]),location.ModelToWorldPosition(modelPoints[1])};

            // Midpoint on x and z, at the height of the first point.
            Vector3 centerPoint = new Vector3((points[0].x + points[1].x) / 2, points[0].y, (points[0].z + points[1].z) / 2);

            // With a provided position, the creation step always counts as a success, so an entity
            // is returned here.
            var entity = CreateArtifactEntityForFurnitureModelAndPlace(model, partition, true, centerPoint);

            if (posDiff.x == 0)
            {
                entity.transform.Rotate(Vector3.up, 90); 
            }

            // Shows the pair's span in the editor view for 100 seconds.
            Debug.DrawLine(points[0], points[1], Color.red, 100);
            var artifactEntity = entity as ArtifactGameEntity;

            // A blocking two-cell piece stops being a path collider itself, and an entity named
            // Dummy with no model is created at each of its two cell positions.
            if (artifactEntity.isCollidableArtifact)
            {
                EntityManager.UnregisterPathCollider(artifactEntity);
                for (int i = 0; i < points.Length; i++)
                    EntityManager.GetNewGameEntityForWorld<ArtifactGameEntity>(location.ArtifactAnchor.transform, points[i], null, "Dummy");
            }
        }

        // Whatever is left holds single-cell furniture.
        foreach (var item in placed)
        {
            Point itemPoint = item.Key;
            ArtifactGameModel model = item.Value;
            PartitionGameEntity partition = location.GetPartitionByModelPosition(itemPoint);
            CreateArtifactEntityForFurnitureModelAndPlace(model, partition, itemPoint);

        }
    }

    private static void CreateArtifactEntityForFurnitureModelAndPlace(ArtifactGameModel model, PartitionGameEntity partition, Vector3 worldPosition)
    {
        CreateArtifactEntityForFurnitureModelAndPlace(model, partition, true, worldPosition);
    }

    private static void CreateArtifactEntityForFurnitureModelAndPlace(ArtifactGameModel model, PartitionGameEntity partition, Point modelPosition)
    {
        // Turns the model cell into a world position and places the piece there rather than at a
        // random spot.
        CreateArtifactEntityForFurnitureModelAndPlace(model, partition, true, partition.ParentLocation.ModelToWorldPosition(modelPosition));
    }

    /// <summary>
    /// Creates the artifact entity for furniture model and place.
    /// </summary>
    /// <returns>The created entity, or <c>null</c> if it could not be placed.</returns>
    /// <param name="model">Model.</param>
    /// <param name="partition">Partition.</param>
    /// <param name="useProvidedWorldPosition">If set to <c>true</c> use provided world position instead of calculating one itself.</param>
    /// <param name="worldPosition">World position.</param>
    private static GameEntity CreateArtifactEntityForFurnitureModelAndPlace(ArtifactGameModel model, PartitionGameEntity partition, bool useProvidedWorldPosition = false, Vector3 worldPosition = default(Vector3))
    {

        LocationGameEntity location = partition.ParentLocation;
        Vector3 position = Vector3.zero;
        // Without a provided position this stays zero until a random lookup fills it.
        if (useProvidedWorldPosition) position = worldPosition;

        bool dummy = false;
        // The model name with its spaces removed selects the entity kind; the two large names map
        // to their single-piece kinds.
        string entityName = model.name.Replace(" ", "");
        if (entityName == "Largeshelf") entityName = "Shelf";
        else if (entityName == "Largelockers") entityName = "Locker";

        bool requiresWallPlacement = false;
        GameEntity entity;

        // A power controller gets its own entity type and always needs wall placement.
        if (entityName == "Powercontroller")
        {
            entity = EntityManager.GetNewGameEntityForWorld<PowerControllerGameEntity>(location.ArtifactAnchor.transform, position, model);
            requiresWallPlacement = true;
        }
        else
        {
            entity = EntityManager.GetNewGameEntityForWorld<ArtifactGameEntity>(location.ArtifactAnchor.transform, position, model, entityName);
            requiresWallPlacement = ((ArtifactGameEntity)entity).RequiresPlacementNearWall;
        }

        if (requiresWallPlacement)
        {
            Point vector = Point.Empty;
            // With a provided position, the wall vector comes from that cell and placement always
            // counts as a success.
            if (useProvidedWorldPosition)
            {
                Point pos = location.WorldToModelPosition(position);
                vector = location.GetWallVectorForModelPosition(pos);
                dummy = true;
            }
            else
            {
                
                // Otherwise a random wall spot in the partition is picked; the result says whether
                // one was found, along with the position and the wall vector.
                dummy = location.GetRandomPositionInPartitionNextToWall(partition.PartitionIdentifier, out position, out vector, placedFurniturePoints);
            }

            if (dummy)
            {
                
                // The wall vector sets the facing: Y -1 gives 0°, Y 1 gives 180°, X -1 gives -90°
                // and X 1 gives 90°. Y is checked first, and a zero vector leaves the rotation as
                // it was.
                if (vector.Y == -1)
                {
                    entity.transform.rotation = Quaternion.Euler(0, 0, 0);
                }
                else if (vector.Y == 1)
                {

                    entity.transform.rotation = Quaternion.Euler(0, 180, 0);
                }
                else if (vector.X == -1)
                {
                    entity.transform.rotation = Quaternion.Euler(0, -90, 0);
                }
                else if (vector.X == 1)
                {
                    entity.transform.rotation = Quaternion.Euler(0, 90, 0);
                }
            }
        }
        else
        {
            if (useProvidedWorldPosition)
            {
                dummy = true;
            }
            else if(location.GetRandomPositionInPartition(partition.PartitionIdentifier, true, out position, placedFurniturePoints))
            {
                dummy = true;
            }
        }

        // A mesh variant is picked for every piece, including one that is about to be recycled.
        var ui = entity.GetComponent<ArtifactUserInterfaceObject>();
        if (ui != null)
        {
            ui.PickVariantMesh();
        }

        entity.transform.position = position;

        // The dummy flag records whether placement succeeded; on failure the entity is recycled
        // and null is returned.
        if (!dummy)
        {
            Debug.LogWarning("Furniture could not be placed, recycling!");
            entity.Recycle();
            return null;
        }


        entity.FinaliseGeneration();
        return entity;
    }

    #endregion Wallplacement
    #endregion Location furniture

    /// <summary>
    /// The cached label; null means it has not been computed yet, and ResetGameEntity sets it back
    /// to null.
    /// </summary>
    protected string interactorText = null;
    /// <summary>
    /// True while the label carries the click hint.
    /// </summary>
    bool interactorTextHackHelper = false;
    string IGameEntityInteractable.UpdateInteractionText()
    {
        // Computed once per use of the entity. A model named bridge computer, in any case, reads
        // Ship's Log; otherwise HACK takes priority, then the first manipulation key.
        if (interactorText == null)
        {

            Dictionary<ActionManager.ACTIONS, int> manipulations = GetManipulations();
            if (manipulations.Count > 0)
            {
                if (this.GetGameModel<ArtifactGameModel>().name.ToLower() == "bridge computer") interactorText = "Ship's Log";
                else if (manipulations.ContainsKey(ActionManager.ACTIONS.HACK)) interactorText = "Hack";
                else { interactorText = manipulations.Keys.First().ToString(); }
            }
            else interactorText = null;
        }

        // The hint is appended only while no ArtifactGameEntity has set the helper yet. Once it is
        // added, the label is no longer exactly Hack, so it is not added twice.
        if (interactorText == "Hack" && !GameEntityInteractionsRenderer.HasInteractionHelperBeenSet<ArtifactGameEntity>() && TagViewControl.IsTagForGameObjectVisible(gameObject) && GameEntityInteractionsRenderer.ShowInteractionHelpForType<ArtifactGameEntity>())
        {
            GameEntityInteractionsRenderer.SetInteractionHelper<ArtifactGameEntity>();
            interactorText += " [Click text to interact]";
            interactorTextHackHelper = true;
        }

        return interactorText;
    }

    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        List<DeadnautAgentGameEntity> selectedDeadnaut = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
        // Nothing happens without at least one selected deadnaut.
        if (selectedDeadnaut.Count == 0) return null;

        // Compared against the current label, including any hint suffix, so only this artifact's
        // own option acts.
        if (option == interactorText)
        {
            DeadnautAgentGameEntity deadnaut;

            bool doInteraction = false;
            System.Action deaclarationOfActivity = null;

            Dictionary<ActionManager.ACTIONS, int> manip = GetManipulations();
            ActionManager.ACTIONS baseAction = manip.First().Key;
            // The same HACK-first choice as the label.
            if (manip.ContainsKey(ActionManager.ACTIONS.HACK)) baseAction = ActionManager.ACTIONS.HACK;

            DeadnautAgentGameEntity.GetBestDeadnautForAction(selectedDeadnaut, baseAction, out deadnaut, this);
            // Stops when no selected deadnaut is suitable.
            if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut)) return null;

            switch (baseAction)
            {
                case ActionManager.ACTIONS.HACK:
                    {
                        InitiateHackActivity hackOrder = new InitiateHackActivity(this);
                        doInteraction = true;
                        // The activity is only added after the move below has been queued.
                        deaclarationOfActivity = () => deadnaut.Activities.Add(hackOrder, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

                        if (interactorTextHackHelper)
                        {
                            // Clicking the hinted label restores the plain Hack text.
                            interactorTextHackHelper = false;
                            interactorText = "Hack";
                        }
                    }
                    break;
                case ActionManager.ACTIONS.INVESTIGATE:
                case ActionManager.ACTIONS.DOWNLOAD:
                    {
                        bool isDownload = baseAction == ActionManager.ACTIONS.DOWNLOAD;
                        InvestigateClueActivity investigateOrder = new InvestigateClueActivity(this, isDownload);
                        doInteraction = true;
                        deaclarationOfActivity = () => deadnaut.Activities.Add(investigateOrder, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
                    }
                    break;
                   
            }

            if (doInteraction)
            {
                Point centerOfArtifactInModelSpace;

                // A deadnaut that cannot receive orders flashes its disconnect icon and is given
                // nothing.
                if (!GlitchManager.CanDeadnautReceiveOrders(deadnaut))
                {
                    AgentDisconnectUISpecialEffect effect = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
                    if (effect != null)
                        effect.FlashDisconnectIcon();
                    return null;
                }

                centerOfArtifactInModelSpace = LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
                
                // A blocking artifact's own cell cannot be entered, so the target becomes the
                // closest accessible point next to it as seen from the deadnaut; if there is none,
                // nothing is queued.
                if (((IGameEntityPathCollider)this).IsCollidable)
                {
                    Point centerOfArtifactCachedInModelSpace = centerOfArtifactInModelSpace;
                    if (!LocationGameEntity.CurrentLocation.GetClosestAccessiblePointNextToPointFromPoint(deadnaut.ModelPosition, centerOfArtifactCachedInModelSpace, out centerOfArtifactInModelSpace))
                        return null;
                }

                MoveActivity move = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(centerOfArtifactInModelSpace));
                deadnaut.Activities.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                if (deaclarationOfActivity != null) deaclarationOfActivity();
            }
            else
            {
                if (deaclarationOfActivity != null) deaclarationOfActivity();
            }
        }
        // Returns null on every path.
        return null;
    }

    static System.Type[] validGameStates;

    System.Type[] IGameEntityInteractable.GetValidGameStates()
    {
        // Created once and shared by all instances; interaction is only valid in MapGameState.
        if (validGameStates == null)
            validGameStates = new System.Type[] { typeof(MapGameState) };
        return validGameStates;
    }

    void IGameEntityInteractable.OnInteractionMouseOver()
    {
    }

    void IGameEntityInteractable.OnInteractionMouseExit()
    {
    }

    #endregion IGameEntityInteractable

    #region IGameEntityInvestigateable

    bool IGameEntityInvestigateable.HasClue
    {
        get
        {
            ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
            return model != null && model.GetClues().Count > 0;
        }
    }

    void IGameEntityInvestigateable.CluesFound()
    {
        // Besides marking the artifact investigated, this removes its tag.
        investigated = true;
        TagViewControl.UntagGameObject(gameObject);
    }

    Vector3 IGameEntityInvestigateable.Position
    {
        get
        {
            return transform.position;
        }
    }

    ArtifactGameModel IGameEntityInvestigateable.Model
    {
        get
        {
            return GetGameModel<ArtifactGameModel>();
        }
    }

    bool IGameEntityInvestigateable.IsInvestigated
    {
        get
        {
            return investigated;
        }
    }
    #endregion

    bool investigated;

    /// <summary>
    /// Carry out additional processing of recently created entities.
    /// </summary>
    protected override void FinaliseEntityGeneration()
    {
        // The artifact has just been positioned, so any cached partition from before is dropped;
        // marking it placed lets static artifacts cache their position.
        cachedOccupiedPartition = null;
        placed = true;
        Dictionary<ActionManager.ACTIONS, int> manipulations = GetManipulations();
        isInteractable = manipulations.Count > 0;
        investigated = true;
        
        // An artifact that only supports investigate or download counts as not investigated when
        // it has clues. Without clues it is not interactable. Every other artifact counts as
        // investigated.
        if (!manipulations.ContainsKey(ActionManager.ACTIONS.HACK) && (manipulations.ContainsKey(ActionManager.ACTIONS.INVESTIGATE) || manipulations.ContainsKey(ActionManager.ACTIONS.DOWNLOAD)))
        {
            if (this.GetGameModel<ArtifactGameModel>().GetClues().Count > 0) investigated = false;
            else isInteractable = false;
        }
    }

    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        // Hidden when the deadnauts cannot see it or, on the map, when it is outside both the
        // active and the previous partitions.
        if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntityVisibilityStates.NotVisible || (GameStateManager.IsGameStateActive<MapGameState>() && GameEntityInteractionsRenderer.ActivePartition != OccupiedPartition && GameEntityInteractionsRenderer.PreviousActivePartition != OccupiedPartition)) return false;

        // An artifact with clues shows only after it has been fully seen.
        if (((IGameEntityInvestigateable)this).HasClue) return SeenState == SeenStates.Full;

        // Worked out once until reset; with no manipulations, cachedAction keeps its default
        // value.
        if (!isActionCached)
        {
            isActionCached = true;

            Dictionary<ActionManager.ACTIONS, int> manip = GetManipulations();
            if (manip.Count > 0)
            {
                if (manip.ContainsKey(ActionManager.ACTIONS.HACK)) cachedAction = ActionManager.ACTIONS.HACK;
                else cachedAction = manip.First().Key;
            }
        }

        if (cachedAction == ActionManager.ACTIONS.HACK)
        {
            // A hack label shows only if some selected deadnaut has an item it can use for
            // hacking.
            if (!UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>().Any(x => x.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK) != null)) return false;
        }

        return true;
    }
    ActionManager.ACTIONS cachedAction;
    bool isActionCached;
}
