/*
 * Drives how a sentinel looks and sounds on screen. On start it gathers the turret and base mesh
 * renderers and moves them onto one material shared by every sentinel, cloned once with the
 * NO_XRAY keyword. It also starts a noise effect on that material when none is running. On the
 * first update it finds the sentinel's partition, recycles the entity if there is none, tints both
 * renderers through a property block, and starts the hack-state loop and the tracking-sound loop.
 * Update relies on start having run first, because it uses the property block and renderer array
 * created there.
 */
using System.Collections;
using UnityEngine;

public class SentinelUserInterfaceObject : GameEntityUserInterfaceObject<SentinelGameEntity>
{
    [SerializeField]
    private GameObject sentinelTurret;
    [SerializeField]
    private Transform leftGun;
    [SerializeField]
    private Transform rightGun;
    [SerializeField]
    private GameObject sentinelBase;

    /// <summary>
    /// Turret first, then base, filled on start; every tint and visibility change loops over this
    /// array.
    /// </summary>
    private MeshRenderer[] renderers;
    private MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Because all sentinels render with this one material, per-sentinel colour goes through the
    /// property block rather than the material.
    /// </summary>
    private static Material sentinelMaterial;
    /// <summary>
    /// A new noise effect is made only when none exists or the last one has finished, so sentinels
    /// starting together share one.
    /// </summary>
    private static NoiseUISpecialEffect noiseEffect;

    private bool initialised;
    private SoundEmitter emitter;

    public GameObject Turret
    {
        get { return this.sentinelTurret; }
    }

    public Transform LeftGun
    {
        get { return this.leftGun; }
    }

    public Transform RightGun
    {
        get { return this.rightGun; }
    }

    public GameObject Base
    {
        get { return this.sentinelBase; }
    }

    public MeshRenderer[] Renderers
    {
        get { return this.renderers; }
    }

    /// <summary>
    /// Called when the user interface object starts.
    /// </summary>
    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (this.propertyBlock == null)
        {
            this.propertyBlock = new MaterialPropertyBlock();
        }

        // Both objects are expected to carry a MeshRenderer, since the as-cast gives null for any
        // other renderer type.
        this.renderers = new MeshRenderer[] { this.sentinelTurret.renderer as MeshRenderer, this.sentinelBase.renderer as MeshRenderer };
        if (sentinelMaterial == null)
        {
            // Here is an exception for sentinels, which have their own material disabling XRay level mode.
            sentinelMaterial = Instantiate(renderers[0].sharedMaterial);
            sentinelMaterial.EnableKeyword("NO_XRAY");
        }

        if (noiseEffect == null || noiseEffect.HasFinished)
        {
            noiseEffect = new NoiseUISpecialEffect(sentinelMaterial);
            this.PlayUISpecialEffect(noiseEffect);
        }

        for (int i = 0, count = this.renderers.Length; i < count; i++)
        {
            this.renderers[i].sharedMaterial = sentinelMaterial;
        }
    }

    /// <summary>
    /// Called on update.
    /// </summary>
    protected override void OnUserInterfaceObjectUpdate()
    {
        // One-time setup; the flag is set before the partition check, so a recycled sentinel does
        // not run the setup again.
        if (this.initialised == false)
        {
            this.initialised = true;
            var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.transform.position);
            if (partition == null)
            {
                Debug.LogError("Sentinel not in partition, recycling.");
                this.Entity.Recycle();
                return;
            }

            // The base material's own colour is the default tint; an inaccessible partition
            // replaces it with grey at half alpha.
            var color = this.sentinelBase.renderer.sharedMaterial.color;
            if (partition.IsAccessible == false)
            {
                // Set the alpha and color of this object to match that of a partition.
                color = new Color(0.4f, 0.4f, 0.4f, 0.5f);
            }

            this.propertyBlock.AddColor("_Color", color);
            for (int i = 0, cnt = this.renderers.Length; i < cnt; i++)
            {
                this.renderers[i].SetPropertyBlock(this.propertyBlock);
            }

            if (partition.IsAccessible == true)
            {
                // Start the state updater if the partition can ever be unlocked.
                this.Entity.StartEntityLifetimeCoroutine(this.CheckHackState());
            }

            this.StartSelfEnablingCoroutine(this.PlayTrackingSound());
        }
    }

    /// <summary>
    /// Every 0.2 seconds it rebuilds the property block: empty, so the material colour shows, or
    /// cyan while hacked. It skips this while a flash effect plays so the flash is not overwritten.
    /// The first clear also drops the tint set during first-update setup.
    /// </summary>
    private IEnumerator CheckHackState()
    {
        var wfs = new WaitForSeconds(0.2f);
        var hackableEntity = this.Entity as IGameEntityHackable;
        while (true)
        {
            // Only change the color if there isn't any special effects.
            if (this.IsUISpecialEffectPlaying<SentinelFlashColourUISpecialEffect>() == false)
            {
                this.propertyBlock.Clear();

                if (hackableEntity.IsHacked == true)
                {
                    // If the sentinel is hacked, visually reflect that on the sentinel.
                    this.propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
                }

                for (int i = 0, count = this.renderers.Length; i < count; i++)
                {
                    this.renderers[i].SetPropertyBlock(this.propertyBlock);
                }
            }

            yield return wfs;
        }
    }

    // Sentinels should play a tracking sound every so often.
    private IEnumerator PlayTrackingSound()
    {
        if (this.emitter == null)
        {
            this.emitter = this.GetComponent<SoundEmitter>();
        }

        // After a one-second delay it compares the turret rotation frame to frame. On a change,
        // and if the emitter allows, it plays 'Tracking' at pitch 0.7 and then pauses 0.275
        // seconds.
        Quaternion previousRotation = this.Turret.transform.rotation;

        yield return new WaitForSeconds(1f);

        while (true)
        {
            // Check the rotation, play a sound if the sentinel is moving.
            if (this.Turret.transform.rotation != previousRotation && this.emitter.CanPlaySound("Tracking") == true)
            {
                var pitchModifier = this.emitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
                pitchModifier.Pitch = 0.7f;
                this.emitter.PlaySound<SoundEmitter.PitchSoundEffectModifier>("Tracking", 0f, 0.1f, false);

                yield return new WaitForSeconds(0.275f);
            }

            // Sampled after any pause, so turning during the 0.275-second wait is not counted as
            // new movement.
            previousRotation = this.Turret.transform.rotation;
            yield return null;
        }
    }

    /// <summary>
    /// When the entity's visibility has been updated.
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {
        // Only the Visible state shows the renderers; any other state hides both.
        var visible = this.Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
        for (int i = 0, count = this.renderers.Length; i < count; i++)
        {
            this.renderers[i].enabled = visible;
        }
    }

    /// <summary>
    /// Plays the reveal effect on the Sentinel.
    /// </summary>
    public void RevealSentinel()
    {
        // The reveal effect plays on the turret's and base's own UserInterfaceObject components,
        // not on this object.
        var uiObject = this.sentinelTurret.GetComponent<UserInterfaceObject>();
        uiObject.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(uiObject));

        uiObject = this.sentinelBase.GetComponent<UserInterfaceObject>();
        uiObject.PlayUISpecialEffect(new PartitionRevealUISpecialEffect(uiObject));
    }

    /// <summary>
    /// Plays one white flash effect on this object for each renderer, so two effects start.
    /// CheckHackState leaves the colour alone while they play.
    /// </summary>
    public void DoTakeDamageFlash()
    {
        // Flash white to say "ouch."
        for (int i = 0, count = this.renderers.Length; i < count; i++)
        {
            var flashEffect = new SentinelFlashColourUISpecialEffect(Color.white);
            this.PlayUISpecialEffect(flashEffect);
        }
    }

    /// <summary>
    /// Plays the 'Alert' sound.
    /// </summary>
    public void PlayAlertSound()
    {
        // Fetched lazily here as well as in PlayTrackingSound, since either may run first.
        if (this.emitter == null)
        {
            this.emitter = this.GetComponent<SoundEmitter>();
        }

        if (this.emitter.CanPlaySound("Alert") == true)
        {
            this.emitter.PlaySound("Alert");
        }
    }
}
