using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Class object containing all special effect logic for ping special effects.
/// </summary>
public class PingSpecialEffect : SpecialEffect
{
    /// <summary>
    /// Entities which have been scanned by Deadnauts.
    /// </summary>
    private static HashSet<GameEntity> scannedEntities = new HashSet<GameEntity>();

    /// <summary>
    /// Whether this entities has been scanned by a ping.
    /// </summary>
    public static bool IsScannedEntity(GameEntity entity)
    {
        // The set is static, so scan marks outlive the ping that made them until they are removed.
        return scannedEntities.Contains(entity);
    }

    /// <summary>
    /// Removes a specified entity from the "Scanned" entity collection.
    /// </summary>
    public static void RemoveScannedEntity(GameEntity entity)
    {
        scannedEntities.Remove(entity);
    }

    /// <summary>
    /// Persist time of ping.
    /// </summary>
    private float persistTime = 5.0f;

    /// <summary>
    /// Current ping size of ping special effect instance.
    /// </summary>
    private float pingSize = 0.05f;

    /// <summary>
    /// The current alpha of this ping special effect instance.
    /// </summary>
    private float pingAlpha = 1.0f;

    /// <summary>
    /// Reference to the ping quad mesh instance used by this special effect.
    /// </summary>
    private Mesh quadMesh = null;

    /// <summary>
    /// Original vertex positions of the ping quad mesh.
    /// </summary>
    private Vector3[] quadMeshVerts = null;

    /// <summary>
    /// Reference to the ping material instance used by this special effect.
    /// </summary>
    private Material pingMaterial = null;

    /// <summary>
    /// Reference to the Deadnaut who produced this ping.
    /// </summary>
    private DeadnautAgentGameEntity deadnaut = null;

    /// <summary>
    /// Reference to the Location occupied by this ping special effect instance.
    /// </summary>
    private LocationGameEntity location = null;

    /// <summary>
    /// Static material property block object, used to set shader properties.
    /// </summary>
    private static MaterialPropertyBlock propertyBlock = null;

    /// <summary>
    /// Whether this ping instance is a passive or standard ping instance.
    /// </summary>
    private bool passivePing = false;
    private float pingRotation = 0.0f;
    private bool detectStarted = false;

    /// <summary>
    /// Ping parameters.
    /// </summary>
    private float pingMaxSize = 0.0f;
    private float pingDuration = 0.0f;

    /// <summary>
    /// Current ping size of this ping special effect instance.
    /// </summary>
    public float CurrentPingSize
    {
        get { return this.pingSize; }
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="origin">World origin of the ping.</param>
    /// <param name="sourceDeadnaut">Deadnaut source of the ping.</param>
    public PingSpecialEffect(Vector3 origin, DeadnautAgentGameEntity sourceDeadnaut, LocationGameEntity sourceLocation, bool isPassive = false)
    {
        this.passivePing = isPassive;
        this.deadnaut = sourceDeadnaut;
        this.location = sourceLocation;

        this.Origin = origin;

        var ping = sourceDeadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
        if(ping != null)
        {
            // The area value is scaled by a tenth; with no ping item the max size stays 0 and the
            // standard ping alpha divides by zero.
            this.pingMaxSize = ping.GetAOE() * 0.1f;
            // For example a duration of 10 gives 3.5 + 2.5 = 6 seconds of partial sight.
            this.persistTime = 3.5f + (2.5f * (ping.GetDuration() * 0.1f));
        }

        // The base constructor already ran Initialise before passivePing was set; its quad mesh is
        // released here, so only the one taken below is held and released in CleanUp.
        this.CleanUp();
        this.Initialise();
    }

    /// <summary>
    /// Initialises the ping special effect instance.
    /// </summary>
    protected override void Initialise()
    {
        if (this.passivePing)
        {
            this.pingMaterial = SpecialEffectsManager.GetMaterial("PingPassiveMaterial");
        }
        else
        {
            this.pingMaterial = SpecialEffectsManager.GetMaterial("PingMaterial");
        }

        if(PingSpecialEffect.propertyBlock == null)
        {
            PingSpecialEffect.propertyBlock = new MaterialPropertyBlock();
        }

        this.quadMesh = SpecialEffectsManager.GetQuadMesh();
        // Keeps the unscaled vertices so each rescale starts from the original shape instead of
        // compounding.
        this.quadMeshVerts = this.quadMesh.vertices;

        MeshUtilities.ScaleMesh(ref this.quadMesh, this.quadMeshVerts, this.pingSize);
    }

    /// <summary>
    /// Main ping render loop.
    /// </summary>
    /// <param name="deltaTime">Delta seconds until next frame.</param>
    protected override void RenderEffect(float deltaTime)
    {
        // Paused time freezes growth, fading and detection drawing, but the detection coroutine
        // keeps running.
        if(TimeManager.IsTimePaused)
        {
            return;
        }
        if(this.pingAlpha == 0.0f || !LocationGameEntity.IsLocationLoaded ||
           MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut))
        {
            // finish up ping if user has moved away from a location or another action is being used
            this.Destroy();
            return;
        }
        if (!this.detectStarted)
        {
            this.detectStarted = true;
            this.location.StartCoroutine(DoPingLogic());
        }
        if (!this.passivePing)
        {
            // Alpha uses the size from before this frame's growth, and reaches 0 once the size
            // reaches pingMaxSize.
            this.pingAlpha = Mathf.Lerp(1.0f, 0.0f, this.pingSize / this.pingMaxSize);
            this.pingSize += 1.0f * deltaTime;
            this.pingRotation += 512.0f * deltaTime;
        }
        else
        {
            // A passive ping follows the Deadnaut and fades over one second regardless of its
            // size.
            this.Origin = this.deadnaut.transform.position;
            this.pingSize += 1.0f * deltaTime;
            this.pingAlpha = Mathf.Max(0.0f, this.pingAlpha - 1.0f * deltaTime);
            this.pingRotation = 0.0f;
        }

        PingSpecialEffect.propertyBlock.Clear();
        PingSpecialEffect.propertyBlock.AddFloat("_Alpha", this.pingAlpha);

        Vector3 drawPosition = this.Origin;
        // The ping is always drawn on the ground plane, whatever the origin height.
        drawPosition.y = 0.0f;
        Graphics.DrawMesh(this.quadMesh,
                          drawPosition,
                          Quaternion.Euler(90.0f, this.pingRotation, 0.0f),
                          this.pingMaterial,
                          0,
                          CameraManager.Camera,
                          0,
                          PingSpecialEffect.propertyBlock);
        // The scale for the next frame is applied after drawing, so each draw uses the previous
        // frame's size.
        MeshUtilities.ScaleMesh(ref this.quadMesh, this.quadMeshVerts, this.pingSize);
    }

    /// <summary>
    /// Cleans up this ping special effect instance after use.
    /// </summary>
    protected override void CleanUp()
    {
        SpecialEffectsManager.ReleaseQuadMesh(this.quadMesh);
    }

    private IEnumerator DoPingLogic()
    {
        // Detection runs every 0.025 seconds instead of every frame.
        var waitPeriod = new WaitForSeconds(0.025f);
        var entities = EntityManager.GetEntitiesOfType(typeof(GameEntity));
        var checkedEntities = new HashSet<GameEntity>();

        // Computed once, so the map reveal stays at the starting point even while a passive ping
        // follows the Deadnaut.
        Point modelOrigin = this.location.WorldToModelPosition(this.Origin);
        var locationUI = this.location.GetUserInterfaceObject<LocationUserInterfaceObject>();
        var detectionProfile = deadnaut.GetDetectionThreshold();
        while (this.IsPlaying)
        {
            if(!LocationGameEntity.IsLocationLoaded)
            {
                yield break;
            }
            // The size is a diameter; only entities within half of it are reached.
            float pingRadius = this.CurrentPingSize * 0.5f;

            // We need to visually pulse the map.
            locationUI.AddTemporaryVisibilityPoint(modelOrigin, this.CurrentPingSize * 0.5f, 4f, true);

            foreach (var entity in entities)
            {
                if(MonoBehaviourBase.IsNullOrDestroyed(entity) ||
                   checkedEntities.Contains(entity))
                {
                    continue;
                }
                Vector3 entityOrigin = entity.transform.position;

                PartitionGameEntity partition = entity as PartitionGameEntity;
                if (partition == null)
                {
                    // Entities already visible, or excluded from visibility handling, are skipped
                    // but not marked as checked, so they are tested again on each pass.
                    if (entity.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.AlwaysVisible ||
                        entity.VisibilityHandling == GameEntity.GameEntityVisibilityHandling.Disabled ||
                        entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible)
                    {
                        continue;
                    }
                }
                else if (partition.ExplorationState != PartitionGameEntity.ExplorationStates.Unexplored)
                {
                    continue;
                }

                bool pingedEntity = false;
                if (partition == null)
                {
                    pingedEntity = Vector3.Distance(this.Origin, entityOrigin) <= pingRadius;
                }
                else
                {
                    Bounds b = partition.renderer.bounds;
                    Ray r = new Ray(this.Origin, (entityOrigin - this.Origin).normalized);
                    float d = 0.0f;
                    // When the ray misses, d stays 0 and the partition counts as reached at once.
                    b.IntersectRay(r, out d);
                    pingedEntity = d <= pingRadius;
                }
                if (pingedEntity)
                {
                    if(partition != null)
                    {
                        partition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored, null, true, this.deadnaut);
                    }
                    else
                    {
                        // Check whether deadnaut knows about this entity already to cut back on the spam
                        bool shouldSeeEntity = true;
                        var robot = entity as EnemyAgentGameEntity;
                        if (robot != null)
                        {
                            var findRobots = this.deadnaut.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                            // The rate is divided by 0.002 to give the detection value passed to
                            // awareness.
                            float detectionSide = AgentGameEntity.GetDetectionRate(detectionProfile, robot) / 0.002f;
                            bool awareOfRobot = findRobots.MakeAwareOfEntity(robot, detectionSide);
                            // An unaware robot only gets a pulse on the map and is not seen, which
                            // limits repeated notices.
                            if (!awareOfRobot)
                            {
                                locationUI.PlayAgentBriefPulse(this.deadnaut, robot, detectionSide, 0.1f, true);
                                shouldSeeEntity = false;
                            }

                            // Every reached robot plays a hit sound at a random pitch, whether or
                            // not the Deadnaut is aware of it.
                            SoundEmitter emitter = robot.GetComponent<SoundEmitter>();
                            if (emitter.CanPlaySound("PingHit"))
                            {
                                var effect = emitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
                                effect.Pitch = UnityEngine.Random.Range(0.75f, 1.0f);
                                emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("PingHit", 0.0f, 0.75f, false);
                            }
                        }

                        if (shouldSeeEntity)
                        {
                            this.deadnaut.SeeGameEntity(entity, this.persistTime, GameEntity.SeenStates.Partial);
                        }
                        // A robot is marked as scanned even when it was not made visible.
                        PingSpecialEffect.scannedEntities.Add(entity);
                    }
                    // Each entity is handled at most once per ping.
                    checkedEntities.Add(entity);
                }
            }
            yield return waitPeriod;
        }
    }
}
