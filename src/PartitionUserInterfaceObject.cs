/*
 * Drives the on-screen presentation of one ship partition: corridor sizing, a grey tint when
 * inaccessible, an overlay label that tracks the partition through the UI camera, creak sounds,
 * lighting-overlay toggling, exploration reveals, the explosion sequence, and right-click move
 * orders. Start launches looping coroutines that run for as long as the object does; the
 * overlay-text loop starts only when a label is assigned. The two static flags are shared by every
 * partition and are polled by those loops and by UpdateOverlayTextVisibility. The Explored state
 * reveals the partition with its walls, nodes and connectors, while Unexplored hides it and clears
 * what was seen inside.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PartitionUserInterfaceObject : GameEntityUserInterfaceObject<PartitionGameEntity>
{
    static bool showPartitionOverlayText;

    [SerializeField]
    Transform firstEnd = null;

    [SerializeField]
    Transform secondEnd = null;

    [SerializeField]
    TextMeshPro overlayText = null;

    MeshRenderer overlayTextRenderer;

    /// <summary>
    /// A value of -1 means no reading yet, so the first model seen snaps the displayed integrity to
    /// the target instead of counting up from zero.
    /// </summary>
    float integrityTarget = -1.0f;

    public static bool ShowPartitionOverlayText 
    {
        get { return showPartitionOverlayText; }
        set { showPartitionOverlayText = value; }
    }

    public static bool ShowLightingLevelPerPartition { get; set; }

    /// <summary>
    /// The ends move symmetrically to plus and minus (length - 1) * 0.1 on local Z, and the
    /// collider depth becomes length * 0.2. For example, length 6 puts the ends at -0.5 and +0.5
    /// with a 1.2-deep collider, and length 1 leaves both ends at zero. The collider must be a
    /// BoxCollider.
    /// </summary>
    public void SetCorridorLength(float length)
    {
        float offset = (length - 1) * 0.1f;

        var firstEndLocalPostition = firstEnd.transform.localPosition;
        var secondEndLocalPosition = secondEnd.transform.localPosition;

        firstEndLocalPostition.z = -offset;
        secondEndLocalPosition.z = offset;

        firstEnd.transform.localPosition = firstEndLocalPostition;
        secondEnd.transform.localPosition = secondEndLocalPosition;

        var boxCollider = collider as BoxCollider;
        var size = boxCollider.size;

        // Increase the collider length too.
        size.z = length * 2f * 0.1f;
        boxCollider.size = size;
    }

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (!Entity.IsAccessible)
        {
            // Inaccessible partitions get a fixed grey, half-transparent tint on a per-material
            // property.
            ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
        }

        if(overlayText != null)
        {
            // The label is straightened to world rotation and hidden until
            // UpdateOverlayTextVisibility decides to show it.
            overlayTextRenderer= overlayText.renderer as MeshRenderer;
            StartSelfEnablingCoroutine(UpdateOverlayText());

            overlayText.transform.rotation = Quaternion.identity;
            overlayTextRenderer.enabled = false;
        }

        PlayUISpecialEffect(new RoomDamageUISpecialEffect(), false);

        StartSelfEnablingCoroutine(CheckLighting());
        StartSelfEnablingCoroutine(CreakPartition());
    }

    /// <summary>
    /// The label shows only when the global flag is on and the partition is not Unexplored. The
    /// partition's centre is projected to screen through the world camera and back through the UI
    /// camera, then set to the UI anchor's depth and raised 0.3.
    /// </summary>
    public void UpdateOverlayTextVisibility()
    {
        if(overlayTextRenderer == null)
        {
            return;
        }

        var show = false;
        if (ShowPartitionOverlayText && Entity.ExplorationState != PartitionGameEntity.ExplorationStates.Unexplored)
        {
            show = true;
        }

        if(show)
        {
            Vector3 screenPosition = CameraManager.Camera.WorldToScreenPoint(transform.position);
            Vector3 overlayPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
            overlayPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
            overlayPosition.y += 0.3f;
            overlayText.transform.position = overlayPosition;
        }

        overlayTextRenderer.enabled = show;
    }

    IEnumerator CreakPartition()
    {
        var soundEmitter = GetComponent<SoundEmitter>();
        if(soundEmitter == null)
        {
            yield break;
        }

        // Only the first wait is staggered, by partition identifier times 2.5 to 5 seconds, which
        // spreads creaks across partitions; identifier 0 adds nothing. The value is zeroed after
        // the first creak.
        float delayTime = Entity.PartitionIdentifier * Random.Range(2.5f, 5f);

        while(true)
        {
            // Health is integrity scaled to 0..1. The wait is 25 to 50 seconds scaled from half at
            // zero health to full at full health, so damaged partitions creak more often. Volume
            // rises from 0.25 at full health to 0.5 at zero.
            var health = Entity.GetGameModel<PartitionGameModel> ().StructuralIntegrity / 100f;
            var playDelay = Random.Range(25f, 50f) * Mathf.Lerp(0.5f, 1f, health);
            var newDelay = delayTime + playDelay;
            yield return new WaitForSeconds(newDelay);

            soundEmitter.PlaySound("creak", 0, 0.5f * Mathf.Lerp(1f, 0.5f, health));

            // The loop waits for the creak to finish before starting the next delay, so creaks
            // from one partition never overlap.
            while(soundEmitter.IsPlaying)
            {
                yield return null;
            }

            delayTime = 0;
        }
    }

    /// <summary>
    /// Every 0.05 seconds the displayed integrity eases toward the model's value using SmoothDamp
    /// with 0.25-second smoothing. The text shows the name, " | ", and the eased integrity as a
    /// whole percent. It is rebuilt only while the name differs or the eased value hasn't reached
    /// the target.
    /// </summary>
    IEnumerator UpdateOverlayText()
    {
        var currentName = "";
        var currentIntegrity = 0f;
        var velocity = 0f;
        var wfs = new WaitForSeconds(0.05f);

        if(overlayText != null)
        {
            overlayText.text = "Scanning...";
        }

        while (true)
        {
            var model = Entity.GetGameModel<PartitionGameModel>();
            if (model != null)
            {
                if(integrityTarget < 0f)
                {
                    integrityTarget = model.StructuralIntegrity;
                    currentIntegrity = integrityTarget;
                }
                integrityTarget = model.StructuralIntegrity;
                

                if(model.FullName != currentName || currentIntegrity != integrityTarget)
                {
                    overlayText.text = model.FullName + " | " + string.Format("{0:0}%", currentIntegrity);
                    currentName = model.FullName;
                }
            }

            // This runs even when the model is null, so the number keeps easing toward the last
            // known target.
            currentIntegrity = Mathf.SmoothDamp(currentIntegrity, integrityTarget, ref velocity, 0.25f);

            yield return wfs;
        }
    }

    /// <summary>
    /// Every 0.1 seconds the lighting overlay is started or stopped to match the static flag, but
    /// it is left untouched while a destruction effect is playing.
    /// </summary>
    IEnumerator CheckLighting()
    {
        var wfs = new WaitForSeconds(0.1f);
        while(true)
        {       
            if(!IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>())
            {
                var lightingOverlayPlaying = IsUISpecialEffectPlaying<PartitionLightingUIEffect>();
                if (ShowLightingLevelPerPartition && !lightingOverlayPlaying)
                {
                    PlayUISpecialEffect(new PartitionLightingUIEffect(), false);
                }
                else if (!ShowLightingLevelPerPartition && lightingOverlayPlaying)
                {
                    StopUISpecialEffect<PartitionLightingUIEffect>();
                }
            }
            
            yield return wfs;
        }
        
    }

    /// <summary>
    /// While the label is visible, this repeats the same screen projection every frame so the label
    /// keeps up with camera movement.
    /// </summary>
    protected override void OnUserInterfaceObjectLateUpdate()
    {  
        if(overlayTextRenderer != null && overlayTextRenderer.enabled)
        {
            var textTransform = overlayText.transform;
            var t = transform;
            var anchor = UserInterfaceManager.UserInterfaceAnchor.transform;

            Vector3 screenPosition = CameraManager.Camera.WorldToScreenPoint(t.position);
            Vector3 overlayPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
            overlayPosition.z = anchor.position.z;
            overlayPosition.y += 0.3f;
            textTransform.position = overlayPosition;
        }
    }

    /// <summary>
    /// The lighting, damage and reveal effects are stopped first so none runs alongside the
    /// destruction effect.
    /// </summary>
    public void DoPartitionExplosionEffect()
    {
        StopUISpecialEffect<PartitionLightingUIEffect>();
        StopUISpecialEffect<RoomDamageUISpecialEffect>();
        StopUISpecialEffect<PartitionRevealUISpecialEffect>();

        PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(this, 0.15f), false);

        var entities = Entity.GetEntitiesInPartition<GameEntity>();
        var locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();

        var soundEmitter = GetComponent<SoundEmitter>();
        if(soundEmitter != null)
        {
            // Each of the three explosion sounds gets a fresh pitch between 0.75 and 1.25, set on
            // the modifier just before its PlaySound call.
            soundEmitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>().Pitch = Random.Range(0.75f, 1.25f);
            soundEmitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode", 0, 1f, false);

            soundEmitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>().Pitch = Random.Range(0.75f, 1.25f);
            soundEmitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode", Random.Range(0.2f, 0.4f), 1f, false);

            soundEmitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>().Pitch = Random.Range(0.75f, 1.25f);
            soundEmitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("explode", Random.Range(0.6f, 0.8f), 1f, false);            
        }

        // Walls, artifacts and power controllers get their own destruction effect, and doors get
        // their explode effect. Agents, sentinels, portals and mysterious artifacts are
        // deactivated; other entity types are left as they are.
        foreach (var e in entities)
        {
            if(e is WallGameEntity || e is ArtifactGameEntity || e is PowerControllerGameEntity)
            {
                var ui = e.GetUserInterfaceObject();
                ui.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(ui, 0.15f), false);
            }
            else if(e is DoorGameEntity)
            {
                var door = e.GetUserInterfaceObject<DoorUserInterfaceObject>();
                door.PlayDoorExplodeEffect(0.15f);
            }
            else if(e is AgentGameEntity || e is SentinelGameEntity || e is PortalGameEntity || e is MysteriousArtifactGameEntity)
            {
                e.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only the new state matters, and states other than Explored and Unexplored do nothing.
    /// </summary>
    public void UpdateExplorationState(PartitionGameEntity.ExplorationStates previousState, PartitionGameEntity.ExplorationStates newState)
    {
        switch(newState)
        {
            case PartitionGameEntity.ExplorationStates.Explored:
                PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
                Renderer.enabled = true;

                Entity.GetEntitiesInPartition<WallGameEntity> ().ForEach(x => x.GetUserInterfaceObject<WallUserInterfaceObject>().RevealWall());

                UpdateOverlayTextVisibility();

                //Portal
                var portalNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(Entity);
                if(portalNode != null)
                {
                    portalNode.Entity.GetUserInterfaceObject<NetworkNodeUserInterfaceObject>().MarkAsVisible();
                }

                //Controls
                var controllerNode = NodeGameEntity.GetNodeByPartition<PowerNodeGameEntity>(Entity);
                if (controllerNode != null)
                {
                    // The power node is shown unless it is a plain Connection node.
                    if(controllerNode.NodeType != NodeGameEntity.Node<Point>.NodeTypes.Connection)
                    {
                        controllerNode.Entity.GetUserInterfaceObject().Renderer.enabled = true;
                    }
                }

                // Connectors that touch this partition become visible here.
                NodeConnectorGameEntity.GetConnectorsForPartition(Entity).ForEach(x => x.GetUserInterfaceObject().Renderer.enabled = true);

                LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().UpdateDiscoveredShipPoints(Entity);
            break;

            case PartitionGameEntity.ExplorationStates.Unexplored:
                // Artifacts and connected doors forget their seen state and visibility data, so
                // they must be rediscovered after re-exploration.
                foreach (var item in Entity.GetEntitiesInPartition<ArtifactGameEntity>())
                {
                    item.ResetSeenState();
                    item.ClearVisibilityInformation();
                }

                var doors = Entity.GetConnectedDoors();
                for (int i = 0; i < doors.Length; i++)
                {
                    doors[i].ResetSeenState();
                    doors[i].ClearVisibilityInformation();
                }

                Renderer.enabled = false;

                // Because the state is now Unexplored, this hides the label.
                UpdateOverlayTextVisibility();
            break;
        }
    }

    /// <summary>
    /// Only right-clicks act. Holding either Shift key, being over a view control, or clicking an
    /// unexplored partition ignores the click. Otherwise selected deadnauts are ordered to the
    /// clicked world position and a click sound plays.
    /// </summary>
    protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
    {
        if(!inputState.RightMouseButton)
        {
            return;
        }

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            return;
        }

        if(ViewControl.IsMouseOverViewControl)
        {
            // Do not let the click pass through onto the partition.
            return;
        }

        if(Entity.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored)
        {
            return;
        }

        var deadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
        if (deadnauts.Count > 0 && inputState.RightMouseButton && deadnauts.Count > 0)
        {
            Entity.OrderDeadnautsToPosition(deadnauts, inputState.WorldInputPosition);

            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }   
    }
}
