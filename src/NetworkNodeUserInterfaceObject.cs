/*
 * Draws the hacking overlay on the location map for network nodes. It has three parts: a shared
 * preview line along the node path from the hack source to the hovered node or hackable; one
 * pooled line per running hack, showing progress and a timer tag; and short sub-lines from each
 * node to the hackables in its own partition. Static state is shared by every instance: the line
 * pool, the active lines, the current target and path, the reset pulses, and the shared materials
 * and meshes. The first start fills the shared assets and pool and launches one drawing coroutine
 * on the location's UI object, while each instance registers its own late-update callback for its
 * sub-lines. Hovering a node's tag or calling SetCurrentHackableEntity sets the target, the
 * coroutine builds and draws the path, and a tag click or InitiateCurrentHack copies that path
 * into a pooled line and registers the hack.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;
using Random = UnityEngine.Random;

public class NetworkNodeUserInterfaceObject : GameEntityUserInterfaceObject<NetworkNodeGameEntity>
{
    /// <summary>
    /// Inspector assets. The first instance to start copies them into the shared static fields, and
    /// every instance clears its own references at the end of its start.
    /// </summary>
    [SerializeField]
    private Material firewallMaterial;
    [SerializeField]
    private Mesh firewallMesh;
    [SerializeField]
    private Material hackLineMaterial;
    [SerializeField]
    private ParticleSystem hitParticleSystem;

    /// <summary>
    /// Shared preview line for the path being aimed; it is created once with room for 64 points and
    /// only its draw range changes afterwards.
    /// </summary>
    private static VectorLine currentHackLine;

    /// <summary>
    /// Pool of 32 hack lines. A line moves to activeHackLines, keyed by the hacked entity, when a
    /// hack starts, and returns here when the hack's progress turns negative or the map data is
    /// cleared.
    /// </summary>
    private static Stack<VectorLine> availableHackLines;
    private static Dictionary<GameEntity, VectorLine> activeHackLines;
    /// <summary>
    /// Tag id per hacked entity, so the per-frame timer tag reuses the same id instead of asking
    /// for a new one each frame.
    /// </summary>
    private static Dictionary<GameEntity, int> hackLineTagIDs;

    /// <summary>
    /// Set once the drawing coroutine has been started, so only one instance starts it; cleared by
    /// ClearAllNetworkNodeUIData so the next start launches it again.
    /// </summary>
    private static bool isDrawingInitialised;

    private bool isTagged;
    private bool nodeTypeChecked;
    private float startingCollisionSize;
    private bool isVisible;

    /// <summary>
    /// Hover and selection state read by the coroutine; currentNodePath is rebuilt only while it is
    /// null, so every change of target must also null it.
    /// </summary>
    private static NetworkNodeUserInterfaceObject currentNode;
    private static NodeGameEntity.Node<Point> targetNode;
    private static NodeGameEntity.Node<Point> sourceNode;
    private static GameEntity currentHackableEntity;

    private static NodeGameEntity.Node<Point>[] currentNodePath;

    /// <summary>
    /// Progress from 0 to 1 of the pulse travelling along a sub-line toward a hackable, shared
    /// across nodes and filled by StartResetPulse.
    /// </summary>
    private static Dictionary<IGameEntityHackable, float> resetHackPulses;

    private SphereCollider cachedCollider;

    /// <summary>
    /// Resistance value each hackable is easing toward after a pulse lands; held per node because
    /// each node handles only its own sub-lines.
    /// </summary>
    private Dictionary<IGameEntityHackable, float> resistanceTarget = new Dictionary<IGameEntityHackable, float>();

    /// <summary>
    /// Sub-lines built on this node's first update, keyed by the hackable or console they lead to;
    /// hackablesToNodes records the node that owns each one.
    /// </summary>
    private Dictionary<GameEntity, VectorLine> subHackLines;

    private Dictionary<GameEntity, NetworkNodeGameEntity> hackablesToNodes;

    private static bool reattachHackLines;

    private static Material sharedHackLineMaterial;
    private static Material sharedSubHackLineMaterial;
    private static Material sharedFirewallMaterial;
    private static Mesh sharedFirewallMesh;
    private static Mesh antiBodyMesh;
    private static Material antiBodyMaterial;
    private static Mesh scrambleMesh;
    private static Material scrambleMaterial;

    /// <summary>
    /// Firewall mesh yaw in degrees, advanced by the coroutine and shared by every firewalled node.
    /// </summary>
    private static float firewallRotation;

    /// <summary>
    /// Reused property block for sub-lines and firewall draws; it is cleared before each use so no
    /// values carry over between draws.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Shows the node's mesh unless it is a connection node, which stays hidden; isVisible also
    /// feeds the tag's visibility predicate set up in the first update.
    /// </summary>
    public void MarkAsVisible()
    {
        if (Entity.LinkedNode.NodeType != NodeGameEntity.Node<Point>.NodeTypes.Connection)
        {
            Renderer.enabled = true;
        }

        isVisible = true;
    }

    /// <summary>
    /// With sourceNode null, the next update of any node recomputes it from the hack source's
    /// partition while the hacking state is active.
    /// </summary>
    public static void ClearSourceNode()
    {
        sourceNode = null;
    }

    /// <summary>
    /// Resets shared state for a new map: it drops the selection, empties the reset pulses, returns
    /// every active line to the pool without its tag id, and flags the pool for reattachment and
    /// the coroutine for a restart on the next start.
    /// </summary>
    public static void ClearAllNetworkNodeUIData()
    {
        ClearCurrentHackableEntity();

        reattachHackLines = true;

        isDrawingInitialised = false;

        if (resetHackPulses != null)
        {
            resetHackPulses.Clear();
        }

        // Before the first start the pool and dictionaries do not exist yet, so there is nothing
        // to return.
        if (activeHackLines == null)
        {
            return;
        }

        foreach (KeyValuePair<GameEntity, VectorLine> kvp in activeHackLines)
        {
            GameEntity hackedEntity = kvp.Key;
            VectorLine hackLine = kvp.Value;

            hackLine.active = false;

            availableHackLines.Push(hackLine);

            hackLineTagIDs.Remove(hackedEntity);
        }

        activeHackLines.Clear();

        // Pooled lines are unparented from the node anchor here; reattachHackLines makes the next
        // start parent them to the anchor again.
        foreach (VectorLine hackLine in availableHackLines)
        {
            hackLine.vectorObject.transform.parent = null;
        }
    }

    /// <summary>
    /// Builds shared assets once, takes the pool from the first instance, starts the coroutine if
    /// needed, and registers this node's late-update callback; the blocks run in order because
    /// later ones copy earlier results.
    /// </summary>
    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (sharedHackLineMaterial == null)
        {
            sharedHackLineMaterial = hackLineMaterial;
        }

        if (sharedFirewallMaterial == null)
        {
            sharedFirewallMaterial = firewallMaterial;
        }

        if (sharedFirewallMesh == null)
        {
            sharedFirewallMesh = firewallMesh;
        }

        if (resetHackPulses == null)
        {
            resetHackPulses = new Dictionary<IGameEntityHackable, float>(32);
        }

        // Copies the watcher prefab's material and mesh so that scaling the mesh to 0.2 leaves the
        // prefab's own mesh unchanged; this mesh marks the reset pulse on sub-lines.
        if (antiBodyMaterial == null || antiBodyMesh == null)
        {
            GameObject watcherPrefab = Resources.Load<GameObject>("Prefabs/WatcherPrefab");

            antiBodyMaterial = Instantiate(watcherPrefab.GetComponent<SkinnedMeshRenderer>().sharedMaterial);
            antiBodyMesh = Instantiate(watcherPrefab.GetComponent<SkinnedMeshRenderer>().sharedMesh);

            MeshUtilities.ScaleMesh(ref antiBodyMesh, null, 0.2f);
        }

        // Must follow the watcher block because it copies antiBodyMaterial. It is drawn one step
        // earlier in the render queue, tinted cyan, and paired with a cube scaled to 0.075 that
        // marks a hackable's current resistance.
        if (scrambleMaterial == null || scrambleMesh == null)
        {
            scrambleMaterial = Instantiate(antiBodyMaterial);

            scrambleMaterial.renderQueue -= 1;
            scrambleMaterial.color = UserInterfaceManager.Colours.Cyan;

            scrambleMesh = SpecialEffectsManager.GetCubeMesh();
            MeshUtilities.ScaleMesh(ref scrambleMesh, null, 0.075f);
        }

        // Sub-lines use a copy of the hack line material at 0.65 alpha; UpdateSubHackLines reads
        // that alpha back for every colour it sets.
        if (sharedSubHackLineMaterial == null)
        {
            sharedSubHackLineMaterial = Instantiate(sharedHackLineMaterial);

            Color subHackColor = Color.white;
            subHackColor.a = 0.65f;

            sharedSubHackLineMaterial.color = subHackColor;
        }

        hackLineMaterial = null;
        firewallMaterial = null;
        firewallMesh = null;

        // The preview line is 32 wide with welded joins and is created once for all nodes.
        if (currentHackLine == null)
        {
            currentHackLine = new VectorLine("Current hack line", new Vector3[64], sharedHackLineMaterial, 32f,
                LineType.Continuous, Joins.Weld);

            currentHackLine.renderCamera = CameraManager.Camera;
            currentHackLine.continuousTexture = true;

            currentHackLine.AttachToVectorLineHolder();
        }

        // Each pooled line gets the same point count as the preview line, so a whole preview path
        // always fits when a hack copies it. The lines start inactive under the node anchor.
        if (availableHackLines == null)
        {
            int hackLineCount = 32;

            availableHackLines = new Stack<VectorLine>(hackLineCount);
            activeHackLines = new Dictionary<GameEntity, VectorLine>(hackLineCount);
            hackLineTagIDs = new Dictionary<GameEntity, int>(hackLineCount);

            GameObject networkNodeAnchor = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>();

            for (int i = 0; i < hackLineCount; i++)
            {
                VectorLine hackLine = new VectorLine("Active hack line", new Vector3[currentHackLine.points3.Length], sharedHackLineMaterial, 32f,
                    LineType.Continuous, Joins.Weld);

                hackLine.renderCamera = CameraManager.Camera;
                hackLine.continuousTexture = true;

                hackLine.vectorObject.transform.parent = networkNodeAnchor.transform;

                hackLine.active = false;

                availableHackLines.Push(hackLine);
            }
        }

        if (reattachHackLines)
        {
            reattachHackLines = false;

            GameObject networkNodeAnchor = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>();

            foreach (VectorLine hackLine in availableHackLines)
            {
                hackLine.vectorObject.transform.parent = networkNodeAnchor.transform;
            }
        }

        // The current location's UI object hosts both the shared coroutine and every node's
        // late-update callback.
        LocationUserInterfaceObject rayTracer = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();

        if (!isDrawingInitialised)
        {
            isDrawingInitialised = true;

            rayTracer.StartCoroutine(UpdateHackLines());
        }

        // The collider stays off until the hacking state becomes active; each update turns it on
        // or off to match that state.
        cachedCollider = collider as SphereCollider;
        if (cachedCollider != null)
        {
            cachedCollider.enabled = false;
        }

        // A GUID and a random number make the key unique per instance, so every node's sub-line
        // callback is registered separately.
        rayTracer.RegisterMethodForLateUpdate("updateHackLines-" + Guid.NewGuid().ToString() + "-" + UnityEngine.Random.Range(10000, 99999).ToString(), UpdateSubHackLines);
    }

    /// <summary>
    /// Runs every late update for this node's sub-lines. It removes lines whose entity is gone,
    /// colours each line by hack state, moves the resistance marker, and steps any reset pulse.
    /// When a pulse reaches the marker, it lowers the hackable's resistance by a share of the
    /// watcher's power.
    /// </summary>
    private void UpdateSubHackLines()
    {
        if (subHackLines != null && subHackLines.Count > 0)
        {
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            Color hackLineColor = UserInterfaceManager.Colours.White;

            // Removals are collected and applied after the loop, because the dictionary cannot
            // change while it is being enumerated.
            PooledList<GameEntity> hackLinesToRemove = PooledList<GameEntity>.GetFreeCollection(8);

            bool showNodeAnchors = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();

            float watcherPower = EntityManager.GetSingleEntityOfType<WatcherGameEntity>().WatcherPower;

            foreach (KeyValuePair<GameEntity, VectorLine> kvp in subHackLines)
            {
                // Sub-lines can also lead to consoles that are not IGameEntityHackable, so
                // hackable can be null here.
                IGameEntityHackable hackable = kvp.Key as IGameEntityHackable;

                if (!EntityManager.DoesEntityExist(kvp.Key) || kvp.Key.IsNullOrDestroyed())
                {
                    hackLinesToRemove.Add(kvp.Key);

                    if (hackable != null)
                    {
                        resetHackPulses.Remove(hackable);
                    }

                    continue;
                }

                NetworkNodeGameEntity parentNode = hackablesToNodes[kvp.Key];

                // Lines whose owning node is not rendered are neither drawn nor stepped this
                // frame, so their pulses and resistance pause.
                if (!parentNode.GetUserInterfaceObject().Renderer.enabled)
                {
                    continue;
                }

                VectorLine subHackLine = kvp.Value;

                if (!NetworkNodeGameEntity.IsGameEntityBeingHacked(kvp.Key))
                {
                    hackLineColor = UserInterfaceManager.Colours.White;
                }
                else
                {
                    hackLineColor = UserInterfaceManager.Colours.Cyan;
                }

                hackLineColor.a = sharedSubHackLineMaterial.color.a;

                // The shader's _Value is 1 - resistance, for example 0.3 at resistance 0.7, and it
                // is 1 when resistance is zero.
                float lerp = 1f;

                if (!hackable.IsNullOrDestroyed())
                {
                    if (hackable.HackResistance > 0)
                    {
                        lerp = 1f - hackable.HackResistance;
                    }
                }

                propertyBlock.Clear();

                propertyBlock.AddColor("_Color", hackLineColor);
                propertyBlock.AddFloat("_Value", lerp);

                subHackLine.vectorObject.renderer.SetPropertyBlock(propertyBlock);

                subHackLine.Draw3D();

                float adRemovalValue = 0;

                if (!hackable.IsNullOrDestroyed())
                {
                    if (hackable.HackResistance > 0)
                    {
                        float target = 0;

                        if (resistanceTarget.TryGetValue(hackable, out target))
                        {
                            // Resistance eases toward its target at 0.45 per second. MoveTowards
                            // lands exactly on the target, so the equality tests below are
                            // reached.
                            hackable.HackResistance = Mathf.MoveTowards(hackable.HackResistance, target, 0.45f * TimeManager.DeltaTime);

                            if (hackable.HackResistance == target)
                            {
                                resistanceTarget.Remove(hackable);
                            }

                            // A resistance brought to zero by the easing resets the hack on the
                            // entity.
                            if (hackable.HackResistance == 0)
                            {
                                NetworkNodeGameEntity.DoHackResetOnEntity(hackable);
                            }
                        }

                        // The scramble cube sits 1 - resistance along the line from the node end
                        // (0) toward the hackable end (1), and is drawn only while the node graph
                        // is shown.
                        Vector3 point = subHackLine.GetPoint3D01(1 - hackable.HackResistance);

                        if (showNodeAnchors)
                        {
                            Graphics.DrawMesh(scrambleMesh, point, Quaternion.identity, scrambleMaterial, 0, CameraManager.Camera, 0);
                        }
                    }

                    if (resetHackPulses.TryGetValue(hackable, out adRemovalValue))
                    {
                        // The pulse cannot pass the scramble cube. At resistance 0.8 it stops at
                        // 0.2, which at 0.4 per second takes half a second from 0.
                        float max = 1 - hackable.HackResistance;

                        float adLerp = Mathf.Min(max, adRemovalValue);

                        Vector3 point = subHackLine.GetPoint3D01(adLerp);

                        if (showNodeAnchors)
                        {
                            Graphics.DrawMesh(antiBodyMesh, point, Quaternion.identity, antiBodyMaterial, 0, CameraManager.Camera, 0);
                        }

                        if (hackable.HackResistance > 0)
                        {
                            // Arrival within 0.01 counts, so a pulse stopping just short of the
                            // cube still lands.
                            if (adLerp >= max || Mathf.Abs(adLerp - max) <= 0.01f)
                            {
                                resetHackPulses.Remove(hackable);
                                resistanceTarget.Remove(hackable);

                                // The new target is the current resistance minus 0.3 of the
                                // watcher's power for sentinels and 0.5 for others, floored at
                                // zero. For example, 0.8 with power 1 gives 0.3, reached in about
                                // 1.1 seconds at 0.45 per second.
                                if (hackable is SentinelGameEntity)
                                {
                                    resistanceTarget.Add(hackable, Mathf.Max(0, hackable.HackResistance - (watcherPower * 0.3f)));
                                }
                                else
                                {
                                    resistanceTarget.Add(hackable, Mathf.Max(0, hackable.HackResistance - (watcherPower * 0.5f)));
                                }

                                // The pulse has ended, so the rest of this entry is skipped.
                                continue;
                            }
                        }

                        // adLerp can only reach 1 when resistance is already zero; the pulse then
                        // reaches the hackable, which forces a hack reset.
                        if (adLerp == 1)
                        {
                            resetHackPulses.Remove(hackable);

                            hackable.HackResistance = 0;

                            NetworkNodeGameEntity.DoHackResetOnEntity(hackable);
                        }
                        else
                        {
                            adRemovalValue = Mathf.MoveTowards(adRemovalValue, 1, 0.4f * TimeManager.DeltaTime);

                            resetHackPulses[hackable] = adRemovalValue;
                        }
                    }
                }

            }

            // Each removed entity's line is destroyed as well as unlisted.
            if (hackLinesToRemove.Count > 0)
            {
                foreach (GameEntity entityToRemove in hackLinesToRemove)
                {
                    VectorLine hackLine = subHackLines[entityToRemove];

                    VectorLine.Destroy(ref hackLine);

                    subHackLines.Remove(entityToRemove);
                }
            }

            hackLinesToRemove.Dispose();
        }
    }

    /// <summary>
    /// Label shown on the node's tag, switching while this node itself is being hacked.
    /// </summary>
    private string TagText()
    {
        if (NetworkNodeGameEntity.IsGameEntityBeingHacked(Entity))
        {
            return "In Progress...";
        }

        return "Firewall";
    }

    /// <summary>
    /// Emits the given number of particles when a hit particle system is assigned, and does nothing
    /// otherwise.
    /// </summary>
    public void DoWeakenVisualEffect(int amount)
    {
        if (hitParticleSystem != null)
        {
            hitParticleSystem.Emit(amount);
        }
    }

    /// <summary>
    /// The argument must be a GameEntity. Entities already under a hack are ignored; otherwise the
    /// target becomes the node of the partition the entity occupies.
    /// </summary>
    public static void SetCurrentHackableEntity(IGameEntityHackable hackEntity)
    {
        GameEntity entity = (GameEntity)hackEntity;

        if (NetworkNodeGameEntity.IsGameEntityBeingHacked(entity))
        {
            return;
        }

        currentHackableEntity = entity;

        targetNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(hackEntity.OccupiedPartition);
    }

    /// <summary>
    /// Queues a pulse starting at the node end, unless one is already travelling to that hackable
    /// or no instance has started yet.
    /// </summary>
    public static void StartResetPulse(IGameEntityHackable hackEntity)
    {
        if (!hackEntity.IsNullOrDestroyed())
        {
            if (resetHackPulses != null)
            {
                if (!resetHackPulses.ContainsKey(hackEntity))
                {
                    resetHackPulses.Add(hackEntity, 0);
                }
            }
        }
    }

    /// <summary>
    /// Drops the target, the hovered node and the cached path, so the coroutine collapses or
    /// rebuilds the preview line.
    /// </summary>
    public static void ClearCurrentHackableEntity()
    {
        currentHackableEntity = null;

        targetNode = null;
        currentNode = null;
        currentNodePath = null;
    }

    /// <summary>
    /// Starts a hack along the current preview path. A null targetEntity accepts whatever is
    /// currently selected, while a non-null one must match it. A source, a target and a free pooled
    /// line are required, and the hacking deadnaut needs a hack item and enough power.
    /// </summary>
    public static void InitiateCurrentHack(GameEntity targetEntity)
    {
        if (targetEntity != null && targetEntity != currentHackableEntity)
        {
            return;
        }

        if (currentHackableEntity != null && sourceNode != null && targetNode != null)
        {
            if (NetworkNodeGameEntity.IsGameEntityBeingHacked(currentHackableEntity))
            {
                return;
            }

            if (availableHackLines.Count == 0)
            {
                Debug.LogError("Ran out of vector lines for hacks!");

                return;
            }

            DeadnautAgentGameEntity currentDeadnaut = MapHackingGameState.HackingDeadnaut;

            if (currentDeadnaut.IsNullOrDestroyed())
            {
                return;
            }

            if (currentDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.HACK) == null)
            {
                return;
            }

            // Power is spent only after every other check has passed. If it fails, the
            // rate-limited NoPower sound plays and no hack is added.
            if (!currentDeadnaut.TryAndUseActivePower())
            {
                SoundEmitter soundEmitter = currentDeadnaut.GetComponent<SoundEmitter>();

                if (soundEmitter.CanPlaySound("NoPower"))
                {
                    soundEmitter.PlaySound("NoPower", 0, 0.5f, CameraManager.Camera.transform, false);
                }

                return;
            }

            // The hack length is the distance over the preview line's first drawEnd + 1 points; a
            // four-node path has drawEnd 3, so four points are measured.
            NetworkNodeGameEntity.AddHack(targetNode, currentHackableEntity, VectorExtensions.Distance(currentHackLine.points3, currentHackLine.drawEnd + 1));

            VectorLine newHackLine = availableHackLines.Pop();

            // Copies points 0 to maxDrawIndex of the preview into the pooled line and repeats its
            // draw range, so the hack line traces the same path.
            newHackLine.Resize(currentHackLine.maxDrawIndex + 1);

            for (int i = 0; i < currentHackLine.maxDrawIndex + 1; i++)
            {
                newHackLine.points3[i] = currentHackLine.points3[i];
            }

            newHackLine.drawEnd = currentHackLine.drawEnd;
            newHackLine.maxDrawIndex = currentHackLine.maxDrawIndex;

            newHackLine.active = true;

            // _Value starts at 0 so the line shows no progress until the coroutine writes the
            // hack's progress.
            MaterialPropertyBlock props = new MaterialPropertyBlock();

            props.AddFloat("_Value", 0f);

            newHackLine.vectorObject.GetComponent<MeshRenderer>().SetPropertyBlock(props);

            activeHackLines.Add(currentHackableEntity, newHackLine);

            newHackLine.DrawFixed3D(Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize());

            // Clearing the selection here nulls the cached path, so the next hover builds a fresh
            // preview.
            ClearCurrentHackableEntity();
        }
    }

    /// <summary>
    /// Per-frame node work: one-time tag and sub-line setup, source tracking, tag visibility, the
    /// firewall mesh, and collider switching with the hacking state.
    /// </summary>
    protected override void OnUserInterfaceObjectUpdate()
    {
        if (!isTagged)
        {
            isTagged = true;

            // The tag is registered once, for the hacking state only, and stays hidden until
            // MarkAsVisible sets isVisible.
            TagViewControl.TagGameObject(gameObject, TagText, Vector3.zero, OnTagClick, OnTagMouseOver, OnTagMouseExit, new Type[] { typeof(MapHackingGameState) }, delegate
            {
                return isVisible;
            });
        }

        if (!nodeTypeChecked)
        {
            nodeTypeChecked = true;

            if (Entity.LinkedNode != null)
            {
                if (Entity.LinkedNode.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Connection)
                {
                    renderer.enabled = false;
                }
            }
        }

        // Sub-lines are built once per node, on its first update, from every entity other than
        // network nodes. Non-interactable entities are skipped, and only hackables or artifacts
        // whose model is named Console are kept.
        if (subHackLines == null)
        {
            subHackLines = new Dictionary<GameEntity, VectorLine>();
            hackablesToNodes = new Dictionary<GameEntity, NetworkNodeGameEntity>();

			HashSet<GameEntity> allGameEntities = EntityManager.GetEntitiesOfType<GameEntity>();
			foreach (GameEntity entity in allGameEntities)
            {
                if (entity is NetworkNodeGameEntity)
                {
                    continue;
                }

                IGameEntityInteractable interactableEntity = entity as IGameEntityInteractable;

                // Don't need to create sub hack lines for any inaccessible hackables
                if (interactableEntity != null && !interactableEntity.IsInteractable)
                {
                    continue;
                }

                IGameEntityHackable hackableEntity = entity as IGameEntityHackable;

                ArtifactGameModel consoleGameModel = entity.GetGameModel<ArtifactGameModel>();

                if (hackableEntity != null || (consoleGameModel != null && consoleGameModel.name == "Console"))
                {
                    PartitionGameEntity hackablePartition;

                    if (hackableEntity != null)
                    {
                        hackablePartition = hackableEntity.OccupiedPartition;
                    }
                    else
                    {
                        hackablePartition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(entity.transform.position);
                    }

                    // This node's partition comes from its linked node's key. When there is none
                    // and the hackable is not in a corridor, the hackable's partition is adopted
                    // so the check below passes.
                    PartitionGameEntity myPartition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(this.Entity.LinkedNode.Key);

                    // Connections can have null partitions, presuming that all consoles are not in them.
                    if (myPartition == null && !hackablePartition.IsCorridor)
                    {
                        myPartition = hackablePartition;
                    }

                    // A sub-line is built only when the hackable shares this node's partition and
                    // that partition is accessible.
                    if (hackablePartition == myPartition && hackablePartition.IsAccessible)
                    {
                        // Five points: the node anchor, a point 0.15 below it, up to two corner
                        // points at that height, then the end position.
                        Vector3[] points = new Vector3[5];

                        Vector3 hackableMapNodeAnchorPosition = transform.position;

                        // Get the console's position, and if it's interactable, take the interactor's position.
                        Vector3 endPosition = entity.transform.position;
                        if (interactableEntity != null)
                        {
                            endPosition += interactableEntity.InteractorWorldOrigin;
                        }

                        points[0] = hackableMapNodeAnchorPosition;
                        points[1] = hackableMapNodeAnchorPosition + Vector3.down * 0.15f;
                        points[2] = new Vector3(endPosition.x, points[1].y, endPosition.z);

                        VectorLine subHackLine;

                        // When both x and z differ, the first leg runs along the longer axis. For
                        // anchor (0,0) and end (3,1) in x,z, the corners are (3,0) then (3,1).
                        // When x or z is shared, points 3 and 4 are both the end.
                        if (hackableMapNodeAnchorPosition.x != endPosition.x && hackableMapNodeAnchorPosition.z != endPosition.z)
                        {
                            points[3] = points[2];

                            Vector3 offsets = new Vector3(Mathf.Abs(hackableMapNodeAnchorPosition.x - endPosition.x), 0, Mathf.Abs(hackableMapNodeAnchorPosition.z - endPosition.z));

                            if (offsets.x < offsets.z)
                            {
                                points[2].x = hackableMapNodeAnchorPosition.x;
                            }
                            else
                            {
                                points[2].z = hackableMapNodeAnchorPosition.z;
                            }
                        }
                        else
                        {
                            points[3] = endPosition;
                        }

                        points[4] = endPosition;

                        subHackLine = new VectorLine("Sub hack line: " + entity.name, points, sharedSubHackLineMaterial, 5f,
                            LineType.Continuous, Joins.Fill);

                        subHackLine.renderCamera = CameraManager.Camera;
                        subHackLine.continuousTexture = true;

                        subHackLine.vectorObject.transform.parent = NodeGameEntity.GetNodeAnchor<NetworkNodeGameEntity>().transform;

                        subHackLines.Add(entity, subHackLine);
                        hackablesToNodes.Add(entity, this.Entity);
                    }
                }
            }
        }

        // sourceNode follows the hack source's partition while the hacking state is active and is
        // dropped when that state ends.
        if (sourceNode == null && GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            sourceNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(MapHackingGameState.HackSource.OccupiedPartition);
        }
        else if (sourceNode != null && !GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            sourceNode = null;
        }

        // Sets the tag's visibility from the source node; the firewall check below sets it again
        // on every path, so its result is the one left in place each frame.
        if (Entity.LinkedNode == sourceNode)
        {
            TagViewControl.SetTagOnGameObjectVisibility(gameObject, true);
        }
        else
        {
            TagViewControl.SetTagOnGameObjectVisibility(gameObject, false);
        }

        if (Entity.IsFirewalled)
        {
            TagViewControl.SetTagOnGameObjectVisibility(gameObject, true);

            Quaternion firewallRot = Quaternion.Euler(0, firewallRotation, 0);
            Vector3 firewallPos = transform.position + (Vector3.up * 0.05f);

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            propertyBlock.Clear();
            // Alpha scales with the remaining firewall duration from 0.10 to 1, so a duration of
            // 0.5 gives 0.55.
            propertyBlock.AddFloat("_Alpha", Mathf.Lerp(0.10f, 1f, Entity.FirewallDuration));

            Graphics.DrawMesh(sharedFirewallMesh, firewallPos, firewallRot, sharedFirewallMaterial, 0, CameraManager.Camera, 0, propertyBlock);
        }
        else
        {
            TagViewControl.SetTagOnGameObjectVisibility(gameObject, false);
        }

        // The collider is enabled only during the hacking state, and only changes when its state
        // differs.
        if (cachedCollider != null)
        {
            if (!cachedCollider.enabled && GameStateManager.IsGameStateActive<MapHackingGameState>())
            {
                cachedCollider.enabled = true;
            }
            else if (cachedCollider.enabled && !GameStateManager.IsGameStateActive<MapHackingGameState>())
            {
                cachedCollider.enabled = false;
            }
        }
    }

    /// <summary>
    /// A click starts a hack on this node only during the hacking state; returning null offers no
    /// further tag options.
    /// </summary>
    private string[] OnTagClick(TagViewControl tag, GameObject go, string option)
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            InitiateCurrentHack(Entity);
        }

        return null;
    }

    /// <summary>
    /// Hovering makes this node the target unless it is already being hacked; the coroutine then
    /// builds a path to it from the source.
    /// </summary>
    private void OnTagMouseOver()
    {        
        NetworkNodeGameEntity hostNetworkNode = Entity;

        if(NetworkNodeGameEntity.IsGameEntityBeingHacked(hostNetworkNode))
        {
            return;
        }

        currentNode = this;
        targetNode = hostNetworkNode.LinkedNode;
        currentHackableEntity = hostNetworkNode;
    }

    /// <summary>
    /// Leaving the tag clears the target and the cached path, but not sourceNode.
    /// </summary>
    private void OnTagMouseExit()
    {
        targetNode = null;
        currentNode = null;
        currentNodePath = null;
        currentHackableEntity = null;
    }

    /// <summary>
    /// Shared drawing loop, run every frame by the first started instance. It advances the firewall
    /// spin, updates each active hack line and its timer tag, returns dead hacks to the pool, and
    /// keeps the preview path in step with the selection.
    /// </summary>
    private IEnumerator UpdateHackLines()
    {
        MaterialPropertyBlock props = new MaterialPropertyBlock();

        while (true)
        {
            yield return null;

            if (LocationGameEntity.IsLocationLoaded)
            {
                // Any network node serves here only as the height reference for the hack tip.
                NetworkNodeGameEntity linkedNode = EntityManager.GetSingleEntityOfType<NetworkNodeGameEntity>();

                // Spins at 64 degrees per second and jumps back to 0 after passing 360.
                firewallRotation += 64.0f * TimeManager.DeltaTime;
                if (firewallRotation > 360) firewallRotation = 0;

                if (activeHackLines.Count > 0)
                {
                    int iterCount = 0;

                    PooledList<GameEntity> gameEntitiesWithDeadHacks = PooledList<GameEntity>.GetFreeCollection(8);

                    Color hackingStartColor = UserInterfaceManager.Colours.Cyan;
                    hackingStartColor.a = 0.95f;

                    Color hackingEndColor = Color.black;
                    hackingEndColor.a = 0.95f;

                    foreach (GameEntity entity in activeHackLines.Keys)
                    {
                        VectorLine hackLine = activeHackLines[entity];

                        // A negative progress means the hack no longer exists; its line is
                        // deactivated now and returned to the pool after the loop.
                        float lerpValue = NetworkNodeGameEntity.GetHackProgressForGameEntity(entity, true);

                        if (lerpValue < 0)
                        {
                            gameEntitiesWithDeadHacks.Add(entity);

                            hackLine.active = false;
                        }
                        else
                        {
                            lerpValue = Mathf.Clamp01(lerpValue);

                            props.Clear();

                            props.AddFloat("_Value", lerpValue);

                            hackLine.vectorObject.GetComponent<MeshRenderer>().SetPropertyBlock(props);

                            // -1 stands for no cached tag; the id returned by the draw call is
                            // stored the first time.
                            int tagId = -1;
                            bool cachedTag = hackLineTagIDs.TryGetValue(entity, out tagId);

                            if (!cachedTag)
                            {
                                tagId = -1;
                            }

                            if (hackLine.vectorObject.activeInHierarchy)
                            {
                                float timeRemaining = Mathf.Max(0, NetworkNodeGameEntity.GetHackTimeRemaining(entity));
                                float challengeTimeRemaining = NetworkNodeGameEntity.GetHackChallengeTimeRemaining(entity);

                                // Shows remaining time and challenge time, such as 3.2s / 1.5s for
                                // 3.24 and 1.5. When there is no challenge (a negative value) only
                                // the time is shown, and when neither is positive the text stays
                                // 0.0s / 0.0s.
                                string hackTime = "0.0s / 0.0s";

                                if (timeRemaining > 0 || challengeTimeRemaining > 0)
                                {
                                    if (challengeTimeRemaining >= 0)
                                    {
                                        hackTime = string.Format("{0:0.0}s / {1:0.0}s", timeRemaining, challengeTimeRemaining);
                                    }
                                    else
                                    {
                                        hackTime = string.Format("{0:0.0}s", timeRemaining);
                                    }
                                }

                                // The tip position is the point at the progress fraction along the
                                // line's drawn points.
                                Vector3 hackLineTipPosition = hackLine.points3.Lerp(hackLine.maxDrawIndex + 1, lerpValue);

                                // At full progress with no time left, the tip snaps to the hack's
                                // end node, raised 0.05 above the reference node's height.
                                if (lerpValue < 0 || lerpValue == 1 || float.IsNaN(lerpValue))
                                {
                                    if (timeRemaining == 0)
                                    {
                                        hackLineTipPosition = NetworkNodeGameEntity.GetEndHackNodeForGameEntity(entity).Position;
                                        hackLineTipPosition.y = linkedNode.transform.position.y + 0.05f;
                                    }
                                }

                                tagId = TagViewControl.DrawTagAtPositionThisFrame(hackLineTipPosition, hackTime, tagId);
                                // The tip position is written back to the hack, and the tag is
                                // tinted cyan to black for this frame.
                                NetworkNodeGameEntity.UpdateWorldPositionForHackOnGameEntity(entity, hackLineTipPosition);

                                TagViewControl.SetPerFrameTagColour(tagId, hackingEndColor, hackingStartColor);

                                if (!cachedTag)
                                {
                                    hackLineTagIDs.Add(entity, tagId);
                                }
                            }

                            iterCount++;
                        }
                    }

                    // Dead hacks are removed after the enumeration, returning their lines to the
                    // pool and dropping their tag ids.
                    iterCount = 0;
                    for (; iterCount < gameEntitiesWithDeadHacks.Count; iterCount++)
                    {
                        GameEntity entity = gameEntitiesWithDeadHacks[iterCount];

                        VectorLine hackLine = activeHackLines[entity];

                        activeHackLines.Remove(entity);
                        availableHackLines.Push(hackLine);

                        hackLineTagIDs.Remove(entity);
                    }

                    gameEntitiesWithDeadHacks.Dispose();
                }

                #region Draw current hack path

                if (GameStateManager.IsGameStateActive<MapHackingGameState>())
                {
                    // With nothing hovered or selected, the preview collapses to zero length, and
                    // it is redrawn only when it was not already collapsed.
                    if (currentNode == null && currentHackableEntity == null)
                    {
                        if (currentHackLine.drawEnd != 0)
                        {
                            currentHackLine.drawEnd = 0;
                            currentHackLine.DrawFixed3D(Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize());
                        }
                    }
                    else
                    {
                        // The path is built once per selection and skipped when source and target
                        // are the same node, so nothing is drawn then.
                        if (currentNodePath == null && sourceNode != null && targetNode != null)
                        {
                            if (sourceNode != targetNode)
                            {
                                PooledList<NodeGameEntity.Node<Point>> p = PooledList<NodeGameEntity.Node<Point>>.GetFreeCollection(32);

                                p.Add(sourceNode);
                                p.AddRange(NodeGameEntity.GetPathBetweenNodes<NetworkNodeGameEntity>(sourceNode, targetNode));

                                currentNodePath = p.ToArray();

                                bool connectedToSubNode = false;
                                Vector3 subHackPosition = Vector3.zero;

                                IGameEntityHackable hackable = currentHackableEntity as IGameEntityHackable;

                                // A hackable with a position override ends the path at that
                                // override in place of its partition node.
                                if (hackable != null && hackable.UseHackPositionOverride)
                                {
                                    subHackPosition = hackable.HackPositionOverride;
                                    connectedToSubNode = true;
                                }

                                if (currentNodePath.Length > 0)
                                {
                                    int iLength = currentNodePath.Length;

                                    // Every point sits 0.05 above the height of the instance
                                    // running this coroutine.
                                    float y = transform.position.y + 0.05f;

                                    for (int i = 0; i < currentNodePath.Length; i++)
                                    {
                                        currentHackLine.points3[i] = currentNodePath[i].Position;
                                        currentHackLine.points3[i].y = y;
                                    }

                                    if (connectedToSubNode)
                                    {
                                        subHackPosition.y = y;

                                        currentHackLine.points3[iLength - 1] = subHackPosition;
                                    }

                                    // Only the first iLength points are drawn, so leftover points
                                    // from a longer earlier path are ignored.
                                    currentHackLine.minDrawIndex = 0;
                                    currentHackLine.maxDrawIndex = iLength - 1;

                                    currentHackLine.drawStart = 0;
                                    currentHackLine.drawEnd = iLength - 1;
                                }

                                p.Dispose();
                            }
                        }

                        if (currentNodePath != null && currentNodePath.Length > 0)
                        {
                            currentHackLine.DrawFixed3D(Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize());
                        }
                    }
                }
                else
                {
                    // Leaving the hacking state collapses the preview once and clears the
                    // selection.
                    if (currentHackLine.drawEnd != 0)
                    {
                        currentHackLine.drawEnd = 0;
                        currentHackLine.DrawFixed3D(Vector3.up, UserInterfaceManager.GetUserInterfacePixelSize());

                        ClearCurrentHackableEntity();
                    }
                }

                #endregion
            }
        }
    }
}
