#if DEVELOPMENT_BUILD || UNITY_EDITOR
#define DEBUG
#endif

namespace Deadnauts.Missions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Combat;

    /// <summary>
    /// Renders the interaction cursor and any range overlay at the current mouse position on the map, and handles
    /// mouse selection and orders for the deadnauts.
    /// </summary>
    public class GameEntityInteractionsRenderer : MonoBehaviourBase
    {
        public enum CursorBehaviours
        {
            Free,
            PartitionsOnly,
            PartitionsOnlyWithPathfinding
        }

        public enum Cursors
        {
            Move,
            Ping,
            Attack,
            Lure,
            Mine,
            None
        }

        /// <summary> Types whose interaction help has already been set or shown during this session. </summary>
        private static HashSet<Type> setInteractorHelpTypes = new HashSet<Type>();

        /// <summary> Marks the type's interaction help as set for this session. </summary>
        public static void SetInteractionHelper<T>()
        {
            setInteractorHelpTypes.Add(typeof(T));
        }

        /// <summary> Returns true if the type's interaction help has been set during this session. </summary>
        public static bool HasInteractionHelperBeenSet<T>()
        {
            return setInteractorHelpTypes.Contains(typeof(T));
        }

        public static bool ShowInteractionHelpForType<T>()
        {
            //  If we haven't already seen it THIS playthough due to a constructor or OnActivate call.
            if (HasInteractionHelperBeenSet<T>())
            {
                return false;
            }

            //  If the player has seen the interaction help before.
            string playerPref = string.Format("ShowInteractionHelp_{0}", typeof(T).Name.Replace("GameEntity", ""));
            if (PlayerPrefs.HasKey(playerPref))
            {
                setInteractorHelpTypes.Add(typeof(T));
                return false;
            }

            // Log to show we have shown the set up and then return that we should show the help.
            PlayerPrefs.SetInt(playerPref, 1);
            PlayerPrefs.Save();

            return true;
        }


        /// <summary> Key codes that act as the interaction modifier key. </summary>
        public static readonly KeyCode[] InteractionKeyCodes = new KeyCode[] { KeyCode.LeftControl, KeyCode.RightControl };

        /// <summary> Helper method abstracting when the relevant <see cref="InteractionKeyCodes" /> are being pressed. </summary>
        public static bool IsInteractionKeyDown(bool keyDownCheckOnly = false)
        {
            for (int i = 0; i < InteractionKeyCodes.Length; i++)
            {
                if (Input.GetKeyDown(InteractionKeyCodes[i]))
                {
                    return true;
                }

                if (keyDownCheckOnly == false && Input.GetKey(InteractionKeyCodes[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsInteractionKeyUp()
        {
            for (int i = 0; i < InteractionKeyCodes.Length; i++)
            {
                if (Input.GetKeyUp(InteractionKeyCodes[i]))
                {
                    return true;
                }
            }

            return false;
        }


        private HashSet<IGameEntityInteractable> activeInteractors = new HashSet<IGameEntityInteractable>();
        private HashSet<Type> interactionEntityTypesToExclude = new HashSet<Type>()
        {
            typeof(PartitionGameEntity),
            typeof(LocationGameEntity),
            typeof(SectorGameEntity),
            typeof(DomainGameEntity),
            typeof(NodeGameEntity),
            typeof(PowerNodeGameEntity),
            typeof(NetworkNodeGameEntity),
            typeof(PowerNodeConnectorGameEntity),
            typeof(NetworkNodeConnectorGameEntity),
            typeof(EnemySpawnerGameEntity),
            typeof(AlienAgentGameEntity),
            typeof(GhostAgentGameEntity),
            typeof(LureAgentGameEntity),
            typeof(MineGameEntity),
            typeof(CapturedDeadnautAgentGameEntity)
        };


        #region Renderer inspector set fields

        [SerializeField]
        private Mesh interactionMesh;
        private Mesh interactionMouseDownMesh;

        [SerializeField]
        private Material interactionMaterial;

        [SerializeField]
        private Texture2D moveOrderTexture;

        [SerializeField]
        private Texture2D emptyOrderTexture;

        [SerializeField]
        private Texture2D pingOrderTexture;

        [SerializeField]
        private Texture2D attackOrderTexture;

        [SerializeField]
        private Texture2D lureOrderTexture;

        [SerializeField]
        private Texture2D invalidOrderTexture;

        [SerializeField]
        private Texture2D targetOrderTexture;

        [SerializeField]
        private Material rangeMaterial;

        [SerializeField]
        private Material arcMaterial;

        [SerializeField]
        private ScalableMesh rangeMesh;
        #endregion


        private GameEntityInteractionsProcessor interactionsProcessor;

        private bool drawInteractionCursor;
        private bool deadnautSelected;
        private bool canWalkToCursor;
        private bool invalidSelection;

        private static Vector3 interactionCursorPosition;

        private static PartitionGameEntity activePartition;
        private static PartitionGameEntity previousPartition;

        private static GameEntity overGameEntity;

        private IGameEntityInteractable activeInteractor;
        private Point activeInteractionPoint;
        private AgentGameEntity activeAgent;

        private static InteractionMode currentInteractionMode;
        private static Cursors currentCursor = Cursors.Move;
        private static CursorBehaviours currentCursorBehaviour = CursorBehaviours.Free;

        private static Func<float> rangeOverlayProvider = null;
        private static Func<float> altRangeOverlayProvider = null;
        private static Func<Vector3> overlayOriginProvider = null;
        private static Func<Vector3> altOverlayOriginProvider = null;
        private static bool isRangeOverlayEnabled = false;
        private static bool useArcOverlay = false;

        private static bool shiftDown = false;

        private MaterialPropertyBlock interactionPropertyBlock;


        public static Vector3 InteractionCursorPosition { get { return interactionCursorPosition; } }

        public static PartitionGameEntity ActivePartition { get { return activePartition; } }

        public static PartitionGameEntity PreviousActivePartition { get { return previousPartition; } }

        public static GameEntity OverGameEntity { get { return overGameEntity; } }


        public static void SetInteractionMode(InteractionMode mode)
        {
            if (currentInteractionMode != null)
            {
                currentInteractionMode.OnDeactivation();
            }

            currentInteractionMode = null;
            currentCursor = Cursors.Move;
            currentCursorBehaviour = CursorBehaviours.Free;
            isRangeOverlayEnabled = false;
            rangeOverlayProvider = null;
            overlayOriginProvider = null;
            altRangeOverlayProvider = null;
            useArcOverlay = false;

            if (mode != null)
            {
                currentInteractionMode = mode;
                currentInteractionMode.OnActivation();
                currentInteractionMode.OnInitialisation(out currentCursor, out currentCursorBehaviour);
                currentInteractionMode.EnableRangeOverlay(out rangeOverlayProvider, out overlayOriginProvider, out altRangeOverlayProvider, out altOverlayOriginProvider, out useArcOverlay);
                isRangeOverlayEnabled = rangeOverlayProvider != null && overlayOriginProvider != null;
            }
        }

        public static void ClearInteractionMode()
        {
            SetInteractionMode(null);
        }

        public static T GetActiveInteractionMode<T>() where T : InteractionMode
        {
            return currentInteractionMode as T;
        }

        public static bool IsInteractionModeActive<T>() where T : InteractionMode
        {
            if (currentInteractionMode == null)
            {
                return false;
            }

            return currentInteractionMode is T;
        }

        public static bool IsInteractionModeActive()
        {
            return currentInteractionMode != null;
        }


        private void Start()
        {
            if (this.rangeMesh == null)
            {
                Mesh quad = SpecialEffectsManager.GetQuadMesh();
                this.rangeMesh = new ScalableMesh(quad, true);
                SpecialEffectsManager.ReleaseQuadMesh(quad);
            }

            this.interactionMouseDownMesh = Instantiate(this.interactionMesh);
            MeshUtilities.ScaleMesh(ref this.interactionMouseDownMesh, null, 0.9f);

            interactionPropertyBlock = new MaterialPropertyBlock();

            StartSelfEnablingCoroutine(UpdateInteractions());
            StartSelfEnablingCoroutine(DrawInteractionCursor());
            StartSelfEnablingCoroutine(CheckForMouseInputs());
        }


        private IEnumerator CheckForMouseInputs()
        {
            while (true)
            {
                //  Only process while the map is active
                if (GameStateManager.IsGameStateActive<MapGameState>() == false)
                {
                    yield return null;
                }
                else if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable == false)
                {
                    activePartition = null;
                    previousPartition = null;
                    overGameEntity = null;
                    canWalkToCursor = false;
                    drawInteractionCursor = false;
                    yield return null;
                }
                else
                {
                    bool leftMouseDown = Input.GetMouseButtonDown(0);
                    bool rightMouseDown = Input.GetMouseButtonDown(1);
                    bool middleMouseDown = Input.GetMouseButtonDown(2);

                    if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
                    {
                        shiftDown = true;
                    }
                    else if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
                    {
                        shiftDown = false;
                    }

                    // Quick tools to spawn agents at the cursor position in non-release builds
                    if (Game.Build == Game.Builds.Debug || Game.Build == Game.Builds.Test || Game.Build == Game.Builds.Marketing)
                    {
                        if (ActivePartition != null || GameStateManager.IsGameStateActive<MapGameState>())
                        {
                            LocationGameEntity location = LocationGameEntity.CurrentLocation;
                            Point modelPosition = location.WorldToModelPosition(interactionCursorPosition);

                            //  Quickly throw down an alien
                            if (Input.GetKeyDown(KeyCode.F1))
                            {
                                location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_A, modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.F2))
                            {
                                location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_B, modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.F3))
                            {
                                location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_C, modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.F4))
                            {
                                location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_D, modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.F5))
                            {
                                location.PlaceSentinelAtCursor(modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.F6))
                            {
                                location.TeleportSelectedDeadnautsToCursor(modelPosition);
                            }
                            else if (Input.GetKeyDown(KeyCode.Delete))
                            {
                                IEnumerable<GameEntity> enemyEntities = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity)).Union(EntityManager.GetEntitiesOfType(typeof(SentinelGameEntity)));
                                foreach (GameEntity enemyEntity in enemyEntities)
                                {
                                    Point enemyModelPosition = location.WorldToModelPosition(enemyEntity.transform.position);
                                    if (modelPosition == enemyModelPosition)
                                    {
                                        enemyEntity.Delete();
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Select the current game entity at the cursor, which we use for various things like hovering and set ordering.
                    Point cursorModelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(interactionCursorPosition);
                    GameEntity clickedEntity = LocationGameEntity.CurrentLocation.GetGameEntityAtPosition(cursorModelPosition, interactionEntityTypesToExclude);
                    if (clickedEntity.IsNullOrDestroyed())
                    {
                        clickedEntity = null;
                    }

                    // We are over a game entity if it is a deadnaut or one of the selected deadnauts can see the game entity.
                    List<DeadnautAgentGameEntity> selectedDeadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
                    if (clickedEntity is DeadnautAgentGameEntity || selectedDeadnauts.Any(x => x.CanSeeGameEntity(clickedEntity)))
                    {
                        overGameEntity = clickedEntity;
                    }
                    else
                    {
                        overGameEntity = null;
                    }

                    if (leftMouseDown || rightMouseDown || middleMouseDown)
                    {
                        if (GameStateManager.IsGameStateActive<MapGameState>())
                        {
                            DeadnautAgentGameEntity firstDeadnaut = selectedDeadnauts.Count > 0 ? selectedDeadnauts[0] : null;

                            // Right clicking a visible combat target toggles it as the preferred target of the selected deadnauts
                            if (selectedDeadnauts.Count > 0 && rightMouseDown && clickedEntity != null && clickedEntity is ICombatTarget && (clickedEntity is DeadnautAgentGameEntity) == false)
                            {
                                if (clickedEntity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible)
                                {
                                    foreach (DeadnautAgentGameEntity deadnaut in selectedDeadnauts)
                                    {
                                        deadnaut.Activities.RemoveAllActivitiesOfType<AttackActivity>();
                                        RememberPreferredCombatTargetActivity rememberActivity = deadnaut.Activities.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
                                        if (rememberActivity != null && rememberActivity.PreferredTarget == (clickedEntity as ICombatTarget))
                                        {
                                            deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>();
                                        }
                                        else
                                        {
                                            rememberActivity = new RememberPreferredCombatTargetActivity(clickedEntity as ICombatTarget);
                                            deadnaut.Activities.Add(rememberActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)))
                                {
                                    if (cursorModelPosition == deadnaut.ModelPosition)
                                    {
                                        if (leftMouseDown && !IsInteractionKeyDown())
                                        {
                                            // hit shift to select multiple
                                            if (shiftDown)
                                            {
                                                UserInterfaceManager.UpdateSelectedGameObjects(new GameObject[] { deadnaut.gameObject });
                                            }
                                            // Solo Select 
                                            else
                                            {
                                                UserInterfaceManager.SelectGameObject(deadnaut.gameObject);
                                            }

                                            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
                                        }

                                        // Attempt orders on entity
                                        else if ((middleMouseDown || (leftMouseDown && IsInteractionKeyDown())) && firstDeadnaut != null)
                                        {
                                            firstDeadnaut.DoActionOnTarget(deadnaut, DeadnautAgentGameEntity.ActionTypes.Primary);
                                        }

                                        break;
                                    }
                                }

                                if (firstDeadnaut != null)
                                {
                                    foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity)))
                                    {
                                        if (cursorModelPosition == enemy.ModelPosition)
                                        {
                                            if (middleMouseDown || (leftMouseDown && IsInteractionKeyDown()))
                                            {
                                                firstDeadnaut.DoActionOnTarget(enemy, DeadnautAgentGameEntity.ActionTypes.Primary);
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    yield return null;
                }
            }
        }


        private IEnumerator UpdateInteractions()
        {
            while (true)
            {
                //  Only process while the map is active
                if (GameStateManager.IsGameStateActive<MapGameState>() == false)
                {
                    yield return null;
                }
                else
                {
                    if (currentInteractionMode != null)
                    {
                        currentInteractionMode.OnUpdate();
                    }

                    Vector3 screenPosition = CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);

                    Vector3 worldPlaneIntersection = Vector3.zero;

                    // Normal gameplay and partition based interaction modes only draw the cursor over explored partitions.
                    if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnly || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
                    {
                        Ray ray = CameraManager.Camera.ScreenPointToRay(screenPosition);
                        Vector3 intersection = PhysicsUtilities.GetWorldPlaneIntersection(CameraManager.Camera.transform.position, ray.direction);
                        worldPlaneIntersection = intersection;

                        PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(intersection);
                        if (partition != null && (partition.ExplorationState == PartitionGameEntity.ExplorationStates.Explored))
                        {
                            if (previousPartition != null && previousPartition.IsCorridor == false)
                            {
                                previousPartition = null;
                            }

                            drawInteractionCursor = true;

                            // Normal gameplay and pathfinding cursors check whether the selected deadnauts can reach the cursor.
                            if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
                            {
                                List<DeadnautAgentGameEntity> selectedDeadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
                                if (selectedDeadnauts.Count > 0)
                                {
                                    if (selectedDeadnauts[0].Activities != null)
                                    {
                                        deadnautSelected = true;
                                        invalidSelection = selectedDeadnauts[0].Activities.IsPerformingActivity<PreventMovementActivity>();

                                        if (overGameEntity != null && overGameEntity is ICombatTarget && overGameEntity is IGameEntityPathCollider && (overGameEntity as IGameEntityPathCollider).IsCollidable)
                                        {
                                            canWalkToCursor = selectedDeadnauts.Any(x => x.CanSeeGameEntity(overGameEntity));
                                        }
                                        else
                                        {
                                            PooledList<Vector3> path = LocationGameEntity.CurrentLocation.GetPathToWorldPositionFromPosition(selectedDeadnauts[0].transform.position, worldPlaneIntersection, false, false, false);
                                            canWalkToCursor = path.Count > 0;
                                            path.Dispose();
                                        }
                                    }
                                }
                                else
                                {
                                    deadnautSelected = false;
                                    canWalkToCursor = false;
                                }
                            }

                            // Most basic interactions are based on partitions, so this just sets some states.
                            if ((currentInteractionMode == null) || (currentCursorBehaviour == CursorBehaviours.PartitionsOnly) || (currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding))
                            {
                                PartitionGameEntity partitionGameEntity = partition;
                                if (partitionGameEntity != activePartition)
                                {
                                    previousPartition = activePartition;
                                    activePartition = partitionGameEntity;
                                }
                            }
                        }
                        else
                        {
                            drawInteractionCursor = false;

                            if (activePartition != null)
                            {
                                previousPartition = activePartition;
                            }

                            activePartition = null;
                        }
                    }
                    // Free interactions (i.e. all that isn't partitions or ones requesting a bit of pathfinding) are just rendered as is.
                    else if (currentCursorBehaviour == CursorBehaviours.Free)
                    {
                        screenPosition = CameraManager.CameraMousePositionProvider.GetMousePosition();
                        Ray ray = CameraManager.Camera.ScreenPointToRay(screenPosition);
                        worldPlaneIntersection = PhysicsUtilities.GetWorldPlaneIntersection(CameraManager.Camera.transform.position, ray.direction);
                        drawInteractionCursor = true;

                        previousPartition = null;
                        activePartition = null;
                    }

                    if (isRangeOverlayEnabled)
                    {
                        Vector3 overlayOrigin = Vector3.zero;
                        if (altOverlayOriginProvider != null)
                        {
                            overlayOrigin = altOverlayOriginProvider();
                        }
                        else
                        {
                            overlayOrigin = overlayOriginProvider();
                        }

                        float rangeOverlay = rangeOverlayProvider() * 0.5f;
                        if (Vector3.Distance(overlayOrigin, worldPlaneIntersection) > rangeOverlay)
                        {
                            Vector3 normal = (worldPlaneIntersection - overlayOrigin).normalized;
                            worldPlaneIntersection = overlayOrigin + (normal * rangeOverlay);
                        }

                        interactionCursorPosition = worldPlaneIntersection;
                    }
                    else
                    {
                        GameEntityInteractionsRenderer.interactionCursorPosition = worldPlaneIntersection;
                    }

                    yield return null;
                }
            }
        }

        private IEnumerator DrawInteractionCursor()
        {
            while (true)
            {
                //  Only draw while the map is active
                if (GameStateManager.IsGameStateActive<MapGameState>() == false)
                {
                    yield return null;
                }
                else if (TimeManager.IsTimePaused == true)
                {
                    yield return null;
                }
                else
                {
                    // Check for if we are over a interactable entity or location and return, unless we are in an interation mode.
                    if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnly || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
                    {
                        if (overGameEntity == null && activePartition != null && activeInteractor == null && activePartition.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored)
                        {
                            yield return null;
                            continue;
                        }

                        if (ViewControl.IsMouseOverViewControl == true)
                        {
                            yield return null;
                            continue;
                        }
                    }

                    bool invalidLocation = false;

                    // Draw the cursor.
                    if (drawInteractionCursor)
                    {
                        interactionPropertyBlock.Clear();

                        Texture2D texture = emptyOrderTexture;
                        float orderColorAlpha = 0.5f;
                        switch (currentCursor)
                        {
                            case Cursors.Ping:
                                {
                                    texture = pingOrderTexture;
                                    orderColorAlpha = 1f;
                                }
                                break;
                            case Cursors.Lure:
                                {
                                    texture = lureOrderTexture;
                                    orderColorAlpha = 1f;
                                }
                                break;
                            case Cursors.Attack:
                            case Cursors.Mine:
                                {
                                    texture = attackOrderTexture;
                                    orderColorAlpha = 1f;

                                    if (currentCursor == Cursors.Mine && LocationGameEntity.IsLocationLoaded == true && PlaceMineInteractionMode.IsPositionValidForMine(InteractionCursorPosition) == false)
                                    {
                                        texture = invalidOrderTexture;
                                        interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);
                                        orderColorAlpha = 1f;
                                        invalidLocation = true;
                                    }
                                }
                                break;
                            case Cursors.Move:
                                {
                                    // If we have a selected deadnaut that can walk to the cursor, show a move marker.
                                    if (deadnautSelected == true && canWalkToCursor == true)
                                    {
                                        texture = moveOrderTexture;

                                        if (overGameEntity != null && (overGameEntity is DeadnautAgentGameEntity) == false && overGameEntity is ICombatTarget && (overGameEntity as ICombatTarget).IsValidTarget)
                                        {
                                            texture = targetOrderTexture;
                                            interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);
                                            orderColorAlpha = 1.0f;
                                        }
                                    }

                                    if (canWalkToCursor == true)
                                    {
                                        orderColorAlpha = 1.0f;
                                    }
                                    else
                                    {
                                        texture = invalidOrderTexture;
                                    }

                                    if (invalidSelection)
                                    {
                                        texture = invalidOrderTexture;
                                        interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.White);
                                    }
                                }
                                break;
                        }

                        interactionPropertyBlock.AddTexture("_MainTex", texture);
                        interactionPropertyBlock.AddFloat("_Alpha", orderColorAlpha);

                        if (deadnautSelected == true)
                        {
                            Mesh mesh = interactionMesh;
                            // Change mesh to smaller one if mouse button is being held down
                            if (Input.GetMouseButton(1) || Input.GetMouseButton(2))
                            {
                                mesh = interactionMouseDownMesh;
                            }

                            if (currentCursor != Cursors.None)
                            {
                                Graphics.DrawMesh(mesh, interactionCursorPosition, Quaternion.identity, interactionMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
                            }
                        }

                        // Also show a cursor when >over< a deadnaut
                        if (overGameEntity != null && overGameEntity is DeadnautAgentGameEntity)
                        {
                            interactionPropertyBlock.Clear();

                            texture = emptyOrderTexture;
                            orderColorAlpha = 1f;

                            interactionPropertyBlock.AddTexture("_MainTex", texture);
                            interactionPropertyBlock.AddFloat("_Alpha", orderColorAlpha);


                            Vector3 position = overGameEntity.transform.position;
                            position.y = 0;
                            Graphics.DrawMesh(interactionMesh, position, Quaternion.identity, interactionMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
                        }

                    }

                    // Optional range overlay based on an interaction.
                    if (isRangeOverlayEnabled)
                    {
                        // Core projection
                        interactionPropertyBlock.Clear();

                        if (invalidLocation == true)
                        {
                            interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);
                        }
                        else
                        {
                            interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
                        }

                        if (altRangeOverlayProvider != null)
                        {
                            rangeMesh.Scale(altRangeOverlayProvider() * 1.08f);
                        }
                        else
                        {
                            rangeMesh.Scale(rangeOverlayProvider() * 1.08f);
                        }

                        Material thisRangeMaterial = rangeMaterial;
                        Quaternion rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
                        Vector3 overlayOrigin = overlayOriginProvider();

                        if (useArcOverlay == true)
                        {
                            thisRangeMaterial = arcMaterial;
                            Vector3 arcRotation = Quaternion.LookRotation((interactionCursorPosition - overlayOrigin).normalized).eulerAngles;
                            rotation = Quaternion.Euler(90.0f, arcRotation.y, 0.0f);

                            interactionPropertyBlock.AddFloat("_Alpha", 0.45f);
                        }
                        else
                        {
                            interactionPropertyBlock.AddFloat("_Alpha", 0.35f);
                        }

                        if (invalidLocation == true)
                        {
                            interactionPropertyBlock.AddFloat("_Alpha", 0.25f);
                        }

                        Graphics.DrawMesh(rangeMesh.Mesh, overlayOrigin, rotation, thisRangeMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
                    }

                    yield return null;
                }
            }
        }
    }
}
