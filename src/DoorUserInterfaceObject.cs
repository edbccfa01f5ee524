/*
 * Animates a door as two hatch bones that slide apart 0.15 along local x. It also fades the
 * hatches by how far open they are, and drives the door entity's state when a move finishes.
 * SwitchDoorState starts a coroutine that eases the hatches toward the target picked from the
 * current DoorState. Only when the move ends does it flip DoorState, change the physics layer and
 * call the entity's open or close handler. The Real and Last hatch positions are shared by the
 * coroutine, UpdateGameEntityVisibility and UpdateHatchAlpha. The first Update instantly opens and
 * unlocks doors flagged StartsOpen.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class DoorUserInterfaceObject : GameEntityUserInterfaceObject<DoorGameEntity>
{
    [SerializeField()]
    private GameObject leftHatch;

    [SerializeField()]
    private GameObject leftHatchBone;

    [SerializeField()]
    private GameObject rightHatch;
    
    [SerializeField()]
    private GameObject rightHatchBone;

    /// <summary>
    /// Each open position is the closed bone position offset 0.15 outward on x, the left to -x and
    /// the right to +x.
    /// </summary>
    Vector3 leftHatchClosedPosition;
    Vector3 leftHatchOpenedPosition;

    Vector3 leftHatchRealPosition;
    Vector3 leftHatchLastPosition;

    Vector3 rightHatchClosedPosition;
    Vector3 rightHatchOpenedPosition;

    Vector3 rightHatchRealPosition;
    Vector3 rightHatchLastPosition;

    /// <summary>
    /// Both end up as 0.15, the divisor in UpdateHatchAlpha.
    /// </summary>
    float leftHatchDistanceMax;
    float rightHatchDistanceMax;

    DoorHatchUserInterfaceObject leftHatchUI;
    DoorHatchUserInterfaceObject rightHatchUI;

    /// <summary>
    /// Captured at start after the colour is set; this is the alpha of a fully closed hatch.
    /// </summary>
    float originalLeftHatchAlpha;
    float originalRightHatchAlpha;

    /// <summary>
    /// Smoothing time for the hatch slide, divided by TimeManager.TimeRate during animation.
    /// </summary>
    float doorTime = 0.25f;

    public float DoorTime
    {
        get
        {
            return doorTime;
        }
        set
        {
            doorTime = value;
        }
    }

    /// <summary>
    /// Per-instance flag, yet the keyword is enabled on the hatch's shared material, so the change
    /// reaches every renderer that uses that material.
    /// </summary>
    private bool configuredMaterial = false;
    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        // Reset so the first Update checks StartsOpen.
        startsOpenCheck = false;
        leftHatchClosedPosition = leftHatchBone.transform.localPosition;
        rightHatchClosedPosition = rightHatchBone.transform.localPosition;
        leftHatchOpenedPosition = leftHatchClosedPosition + new Vector3(-0.15f, 0f, 0f);
        rightHatchOpenedPosition = rightHatchClosedPosition + new Vector3(0.15f, 0f, 0f);

        leftHatchRealPosition = leftHatchClosedPosition;
        rightHatchRealPosition = rightHatchClosedPosition;

        leftHatchDistanceMax = Vector3.Distance(leftHatchClosedPosition, leftHatchOpenedPosition);
        rightHatchDistanceMax = Vector3.Distance(rightHatchClosedPosition, rightHatchOpenedPosition);

        leftHatchUI = leftHatch.GetComponent<DoorHatchUserInterfaceObject>();
        rightHatchUI = rightHatch.GetComponent<DoorHatchUserInterfaceObject>();

        // Same colours as SetDoorsToEnabledColour and SetDoorsToDisabledColour.
        Color startingColour = new Color(1f, 0.75f, 0.5f);
        if (Entity.IsDisabled)
        {
            startingColour = new Color(0.25f, 0.25f, 0.25f);
        }

        if (!configuredMaterial)
        {
            Material shared = leftHatchUI.Renderer.sharedMaterial;
            shared.EnableKeyword("NO_XRAY");

            NoiseUISpecialEffect _partitionSpecialEffect = new NoiseUISpecialEffect(shared);
            PlayUISpecialEffect(_partitionSpecialEffect);
            configuredMaterial = true;
        }

        leftHatchUI.ApplyPerMaterialProperty("_Color", startingColour);
        rightHatchUI.ApplyPerMaterialProperty("_Color", startingColour);

        originalLeftHatchAlpha = leftHatchUI.MaterialBlockAlpha;
        originalRightHatchAlpha = rightHatchUI.MaterialBlockAlpha;
    }

    public void ColourAsDebugDoor()
    {
        Color color = Color.magenta;
        leftHatchUI.ApplyPerMaterialProperty("_Color", color);
        rightHatchUI.ApplyPerMaterialProperty("_Color", color);
    }

    /// <summary>
    /// Reuses the caller's array when it already holds two entries, and looks up the hatch
    /// components if start has not run yet.
    /// </summary>
    public void GetHatchRendererBounds(ref Bounds[] bounds)
    {
        if(bounds == null || bounds.Length != 2)
        {
            bounds = new Bounds[2];
        }

        if(leftHatchUI == null || rightHatchUI == null)
        {
            leftHatchUI = leftHatch.GetComponent<DoorHatchUserInterfaceObject>();
            rightHatchUI = rightHatch.GetComponent<DoorHatchUserInterfaceObject>();
        }

        bounds[0] = leftHatchUI.Renderer.bounds;
        bounds[1] = rightHatchUI.Renderer.bounds;
    }

    protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
    {
    }



    /// <summary>
    /// Toggles.  Invert logic.
    /// </summary>
    public void SwitchDoorState(bool instant = false)
    {
        // Calls made while a move is running are ignored, not queued.
        StartCoroutine(ToggleDoorState(instant));
    }

    bool animatingDoor;
    public bool IsAnimating
    {
        get
        {
            return animatingDoor;
        }
    }

    Vector3 leftHatchVelocity;
    Vector3 rightHatchVelocity;

    /// <summary>
    /// Picks the target from the current DoorState but changes DoorState only on arrival, so during
    /// a move DoorState still holds the old state.
    /// </summary>
    IEnumerator ToggleDoorState(bool instant)
    {
        // already animating
        if (animatingDoor)
        {
            yield break;
        }

        // lets go!
        animatingDoor = true;

        Vector3 targetLeftPos = leftHatchOpenedPosition;
        Vector3 targetRightPos = rightHatchOpenedPosition;

        DoorGameEntity entity = Entity;

        // Needs a SoundEmitter with a low-pass modifier on this object; cutoff 600 and resonance 1
        // are set before either sound plays.
        SoundEmitter se = GetComponent<SoundEmitter>();
        SoundEmitter.LowPassSoundEffectModifier lpm = se.GetSoundEffectModifier<SoundEmitter.LowPassSoundEffectModifier>();
        lpm.CutOff = 600;
        lpm.Resonance = 1;

        if (entity.DoorState == DoorGameEntity.DoorStates.Open)
        {
            targetLeftPos = leftHatchClosedPosition;
            targetRightPos = rightHatchClosedPosition;
            se.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("CloseDoor", 0, 0.5f, false);
            // Leaves the open-doors layer as soon as closing starts, but joins it only after
            // opening finishes.
            gameObject.layer = PhysicsExtensions.Layers.DefaultLayer;
        }
        else
        {
            se.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("OpenDoor", 0, 0.5f, false);
        }

        // Instant moves place the hatches at the target instead of easing them over DoorTime.
        if(instant)
        {
            leftHatchRealPosition = targetLeftPos;
            rightHatchRealPosition = targetRightPos;
        }

        // While time is paused nothing moves, and the loop waits one frame per pass.
        while (true)
        {
            if (!TimeManager.IsTimePaused)
            {
                // Faster time shortens the slide; at DoorTime 0.25 and TimeRate 2, the smoothing
                // time is 0.125 s, with speed capped at 5.
                leftHatchRealPosition = Vector3.SmoothDamp(leftHatchRealPosition, targetLeftPos, ref leftHatchVelocity, DoorTime / TimeManager.TimeRate, 5f);
                rightHatchRealPosition = Vector3.SmoothDamp(rightHatchRealPosition, targetRightPos, ref rightHatchVelocity, DoorTime / TimeManager.TimeRate, 5f);

                leftHatchBone.transform.localPosition = leftHatchRealPosition;
                rightHatchBone.transform.localPosition = rightHatchRealPosition;

                // Copied for UpdateHatchAlpha and UpdateGameEntityVisibility, which read the Last
                // positions.
                leftHatchLastPosition = leftHatchRealPosition;
                rightHatchLastPosition = rightHatchRealPosition;

                // Finishing is judged by the left hatch alone; both hatches are then snapped to
                // their targets.
                if (Vector3.Distance(leftHatchRealPosition, targetLeftPos) <= 0.005f)
                {
                    leftHatchRealPosition = targetLeftPos;
                    rightHatchRealPosition = targetRightPos;

                    if (entity.DoorState == DoorGameEntity.DoorStates.Closed)
                    {
                        entity.DoorState = DoorGameEntity.DoorStates.Open;
                        gameObject.layer = PhysicsExtensions.Layers.OpenDoorsLayer;
                        entity.OnDoorOpened();
                    }
                    else
                    {
                        entity.DoorState = DoorGameEntity.DoorStates.Closed;
                        entity.OnDoorClosed();
                    }

                    // Forced so the fade is worked out once more for the final, snapped position.
                    UpdateHatchAlpha(true);

                    animatingDoor = false;
                    yield break;
                }
            }

            yield return null;
        }
    }

    

    void OnCollisionEnter(Collision collision)
    {
    }

    void OnTriggerEnter(Collider other)
    {
    }

    bool startsOpenCheck;
    protected override void OnUserInterfaceObjectUpdate()
    {
        if(!startsOpenCheck)
        {
            startsOpenCheck = true;
            
            // Opens with no animation and unlocks the door, once, on the first Update.
            if(Entity.StartsOpen)
            {
                SwitchDoorState(true);
                Entity.ManuallyUnlockDoor();
            }
        }

        if (revealing)
        {
            // Once neither hatch still plays its reveal effect, the fade is recomputed.
            if (!leftHatchUI.IsUISpecialEffectPlaying<PartitionRevealUISpecialEffect>() && !rightHatchUI.IsUISpecialEffectPlaying<PartitionRevealUISpecialEffect>())
            {
                revealing = false;
                UpdateHatchAlpha(true);
            }
        }
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
    }

    bool revealing;
    /// <summary>
    /// Update polls the revealing flag to notice when both reveal effects have ended.
    /// </summary>
    public void PlayRevealDoorsEffect()
    {
        leftHatchUI.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(leftHatch.GetComponent<UserInterfaceObject>()));
        rightHatchUI.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(rightHatch.GetComponent<UserInterfaceObject>()));
        revealing = true;
    }

    public void PlayDoorExplodeEffect(float magnitude = 0.15f)
    {
        leftHatchUI.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(leftHatch.GetComponent<UserInterfaceObject>(), magnitude));
        rightHatchUI.PlayUISpecialEffect(new PartitionDestructionUISpecialEffect(rightHatch.GetComponent<UserInterfaceObject>(), magnitude));
    }

    public bool BeingDestroyed
    {
        get
        {
            // True while either hatch is still playing its destruction effect.
            return leftHatchUI.IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>() || rightHatchUI.IsUISpecialEffectPlaying<PartitionDestructionUISpecialEffect>();
        }
    }

    public void SetDoorsToEnabledColour()
    {
        Color color = new Color(1f, 0.75f, 0.5f);
        leftHatchUI.ApplyPerMaterialProperty("_Color", color);
        rightHatchUI.ApplyPerMaterialProperty("_Color", color);
    }

    public void SetDoorsToDisabledColour()
    {
        leftHatchUI.ApplyPerMaterialProperty("_Color", new Color(0.25f, 0.25f, 0.25f));
        rightHatchUI.ApplyPerMaterialProperty("_Color", new Color(0.25f, 0.25f, 0.25f));
    }

    /// <summary>
    /// Restarts an existing flash rather than stacking a second one, and does nothing before the
    /// hatch UIs are found.
    /// </summary>
    public void DoDamageFlash()
    {
        if (leftHatchUI != null && rightHatchUI != null)
        {
            FlashColourUISpecialEffect flashEffectLeft = leftHatchUI.GetUISpecialEffect<FlashColourUISpecialEffect>();
            if (flashEffectLeft == null)
            {
                leftHatchUI.PlayUISpecialEffect(new FlashColourUISpecialEffect(Color.white), false);
            }
            else
            {
                flashEffectLeft.ResetFlashTime();
            }

            FlashColourUISpecialEffect flashEffectRight = rightHatchUI.GetUISpecialEffect<FlashColourUISpecialEffect>();
            if (flashEffectRight == null)
            {
                rightHatchUI.PlayUISpecialEffect(new FlashColourUISpecialEffect(Color.white), false);
            }
            else
            {
                flashEffectRight.ResetFlashTime();
            }
        }
    }



    /// <summary>
    /// When no move is running, it puts the stored positions back on the bones. Renderers show only
    /// while the entity is Visible.
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {   
        if(!IsAnimating)
        {
            Vector3 currentPosL = leftHatchLastPosition;
            Vector3 currentPosR = rightHatchLastPosition;

            currentPosL = leftHatchRealPosition;
            currentPosR = rightHatchRealPosition;

            leftHatchLastPosition = currentPosL;
            rightHatchLastPosition = currentPosR;

            leftHatchBone.transform.localPosition = currentPosL;
            rightHatchBone.transform.localPosition = currentPosR;
        }

        UpdateHatchAlpha();

        bool visible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
        leftHatchUI.Renderer.enabled = visible;
        rightHatchUI.Renderer.enabled = visible;
    }

    /// <summary>
    /// Alpha falls with distance from the open position; with original 0.8, half open gives 0.8 ×
    /// 0.075/0.15 = 0.4 and fully open gives max(0.3, 0) = 0.3. It updates only when forced or
    /// animating.
    /// </summary>
    void UpdateHatchAlpha(bool force = false)
    {
        if(force || IsAnimating)
        {
            float leftAlpha = Mathf.Max(0.3f, originalLeftHatchAlpha * (Vector3.Distance(leftHatchLastPosition, leftHatchOpenedPosition) / leftHatchDistanceMax));
            float rightAlpha = Mathf.Max(0.3f, originalRightHatchAlpha * (Vector3.Distance(rightHatchLastPosition, rightHatchOpenedPosition) / rightHatchDistanceMax));

            leftHatchUI.ApplyPerMaterialProperty("_Alpha", leftAlpha);
            rightHatchUI.ApplyPerMaterialProperty("_Alpha", rightAlpha);
        }
    }
}
