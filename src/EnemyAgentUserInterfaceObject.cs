/*
 * Draws an enemy agent's model, overlays and sounds. Start-up gives each enemy its own copy of the
 * material, with a "_Scale" set from body size, starts a pulse effect and a health effect, and
 * hides the renderer until UpdateGameEntityVisibility sees the entity become Visible. When the
 * entity stops being visible, a fade plays, and afterwards LateUpdate draws a grey copy at its
 * last known position. LateUpdate also sets the morphology texture once and draws a detection
 * meter beside the enemy. Ambient sounds are spaced by a static timestamp that every instance
 * shares, and alert sounds are throttled for each instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class EnemyAgentUserInterfaceObject : AgentUserInterfaceObject<EnemyAgentGameEntity>
{
    /// <summary>
    /// Set when the entity goes from visible to NotVisible, and cleared when it becomes visible
    /// again or when its last known point is unshrouded and not scanned; gates the grey copy drawn
    /// in LateUpdate.
    /// </summary>
    private bool showLastKnownPosition;
    /// <summary>
    /// Static, so every enemy shares it: the earliest time any enemy may play its next ambient
    /// sound, which spaces ambient sounds 25–45 s apart across all enemies.
    /// </summary>
    private static float lastAmbientSoundPlayedTime = 0f;

    #region Class Properties

    /// <summary>
    /// Red tint written to "_Color" when the enemy becomes visible and when SetNewEnemyMaterial is
    /// called.
    /// </summary>
    static readonly Color enemyColor = new Color(1f, 0.258f, 0.258f);

    /// <summary>
    /// When true, the detection meter is drawn for every visible enemy, even at zero awareness.
    /// </summary>
    public static bool ShowDetectionMeters
    {
        get { return showDetectionMeters; }
        set { showDetectionMeters = value; }
    }

    public Texture2D EnemyBlipTexture { get { return enemyBlip; } }
    #endregion

    #region Unity Editor Attributes

    [SerializeField]
    private Material detectionMeterMaterial;

    [SerializeField]
    private Mesh detectionMeterMesh;

    [SerializeField]
    private Texture2D[] enemyTypeTextures;

    [SerializeField]
    private Texture2D enemyBlip;
    #endregion

    #region Private Variables
    private static bool showDetectionMeters;

    /// <summary>
    /// Set once the morphology texture has been applied or a replacement material supplied, so
    /// LateUpdate does not switch textures again.
    /// </summary>
    bool typeTextureSet = false;

    /// <summary>
    /// Last visibility seen by UpdateGameEntityVisibility; work is done only when the state
    /// changes.
    /// </summary>
    bool isVisible = false;

    Renderer cachedEnemyRenderer;

    PulseUISpecialEffect pulseEffect;

    /// <summary>
    /// Absolute TimeManager time before which PlayAlertSound returns early; 0 means no alert has
    /// played yet.
    /// </summary>
    private float alertSoundCooldown = 0;

    /// <summary>
    /// Static block reused by all enemies for their DrawMesh calls; it is cleared before each use,
    /// and the first instance to start creates it.
    /// </summary>
    static MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Set by SetNewEnemyMaterial so start-up does not replace the supplied material; it only has
    /// an effect if set before start-up runs.
    /// </summary>
    bool skipMaterialSetup = false;
    #endregion

    #region Class Methods
    /// <summary>
    /// Called when the agent user interface object is started (wrapper around Start so the agent user interface object can have a disabled state)
    /// </summary>
    protected override void OnAgentUserInterfaceObjectStart()
    {
        if (!skipMaterialSetup)
        {
            // A copy is made so the "_Scale" below affects only this enemy and not others that
            // share the material.
            Material cachedMaterial = UnityEngine.Object.Instantiate(Renderer.sharedMaterial);
            float bodySizeScale = 1f;
            // Example: LARGE gives 1.2, and the jitter below makes it 1.15 to 1.25. Sizes not
            // listed keep 1.
            switch (Entity.GetGameModel<EnemyAgentGameModel>().bodySize.type)
            {
                case CharacteristicsManager.AgentSizes.TINY:
                case CharacteristicsManager.AgentSizes.SMALL:
                    bodySizeScale = 0.8f;
                    break;
                case CharacteristicsManager.AgentSizes.MEDIUM:
                    bodySizeScale = 1f;
                    break;
                case CharacteristicsManager.AgentSizes.LARGE:
                    bodySizeScale = 1.2f;
                    break;
                case CharacteristicsManager.AgentSizes.HUGE:
                    bodySizeScale = 1.4f;
                    break;
            }
            // Small random jitter so enemies of the same size differ slightly.
            bodySizeScale += UnityEngine.Random.Range(-0.05f, 0.05f);
            cachedMaterial.SetFloat("_Scale", bodySizeScale);
            this.Renderer.material = cachedMaterial;
        }

        // Kept so GetPulseValues can read it.
        this.pulseEffect = new PulseUISpecialEffect(0.05f);
        this.PlayUISpecialEffect(this.pulseEffect);

        var healthUIEffect = new AgentHealthUIEffect();
        PlayUISpecialEffect(healthUIEffect, true);

        this.cachedEnemyRenderer = this.Renderer;
        // Hidden until the first transition to Visible in UpdateGameEntityVisibility.
        this.cachedEnemyRenderer.enabled = false;

        if (propertyBlock == null)
        {
            propertyBlock = new UnityEngine.MaterialPropertyBlock();
        }

        StartSelfEnablingCoroutine(this.DoAmbientEnemySounds());
    }

    /// <summary>
    /// Builds the sound name from a variant prefix plus "Ambient" (GHOST gives "GhostAmbient";
    /// unlisted variants give just "Ambient"). If the emitter cannot play it, the coroutine ends.
    /// Otherwise it waits 25–45 s, then every 10–20 s checks the shared timestamp and plays when
    /// that time has passed.
    /// </summary>
    private IEnumerator DoAmbientEnemySounds()
    {
        SoundEmitter soundEmitter = this.GetComponent<SoundEmitter>();
        string soundToPlay = "";

        AgentTemplate.AgentVariants variantType = Entity.GetGameModel<EnemyAgentGameModel>().template.baseVariantType;
        if (variantType == AgentTemplate.AgentVariants.CRITTER)
        {
            soundToPlay = "Critter";
        }
        else if (variantType == AgentTemplate.AgentVariants.HORROR || variantType == AgentTemplate.AgentVariants.POSSESSED)
        {
            soundToPlay = "Horror";
        }
        else if (variantType == AgentTemplate.AgentVariants.DISEASED)
        {
            soundToPlay = "Zombie";
        }
        else if (variantType == AgentTemplate.AgentVariants.GHOST)
        {
            soundToPlay = "Ghost";
        }
        else if (variantType == AgentTemplate.AgentVariants.ENHANCED)
        {
            soundToPlay = "Super";
        }

        soundToPlay += "Ambient";

        if (soundEmitter.CanPlaySound(soundToPlay))
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(25f, 45f));

            // The implicit bool check catches a destroyed Unity object; the loop also stops once
            // the entity is dead.
            while (this != null && this && !Entity.IsDead)
            {
                if (TimeManager.Time >= lastAmbientSoundPlayedTime)
                {
                    // The shared time moves forward before playing, so other enemies checking in
                    // the same window skip their turn.
                    lastAmbientSoundPlayedTime = TimeManager.Time + UnityEngine.Random.Range(25f, 45f);
                    soundEmitter.PlaySound(soundToPlay, 0f, 0.75f);
                }

                yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 20f));
            }
        }
    }

    /// <summary>
    /// Uses the same prefix mapping with "Alert". The cooldown is set only when the sound can play,
    /// so an unplayable name never starts one.
    /// </summary>
    public void PlayAlertSound()
    {
        // Example: an alert played at time 100 with a roll of 10.2 sets 110.2, and a call at 105
        // returns here.
        if (alertSoundCooldown > 0 && TimeManager.Time < alertSoundCooldown)
        {
            return;
        }

        SoundEmitter soundEmitter = this.GetComponent<SoundEmitter>();
        string soundToPlay = "";

        AgentTemplate.AgentVariants variantType = Entity.GetGameModel<EnemyAgentGameModel>().template.baseVariantType;
        if (variantType == AgentTemplate.AgentVariants.CRITTER)
        {
            soundToPlay = "Critter";
        }
        else if (variantType == AgentTemplate.AgentVariants.HORROR || variantType == AgentTemplate.AgentVariants.POSSESSED)
        {
            soundToPlay = "Horror";
        }
        else if (variantType == AgentTemplate.AgentVariants.DISEASED)
        {
            soundToPlay = "Zombie";
        }
        else if (variantType == AgentTemplate.AgentVariants.GHOST)
        {
            soundToPlay = "Ghost";
        }
        else if (variantType == AgentTemplate.AgentVariants.ENHANCED)
        {
            soundToPlay = "Super";
        }

        soundToPlay += "Alert";

        if (!soundEmitter.CanPlaySound(soundToPlay))
        {
            return;
        }

        soundEmitter.PlaySound(soundToPlay, UnityEngine.Random.Range(0f, 0.1f), 1f);
        alertSoundCooldown = TimeManager.Time + UnityEngine.Random.Range(9.5f, 12.5f);
    }

    /// <summary>
    /// Called when the agent user interface object has mouse focus and the mouse goes down
    /// </summary>
    /// <param name="inputState"></param>
    protected override void OnAgentUserInterfaceObjectMouseDown(UserInterfaceObject.MouseInputState inputState)
    {
        
    }

    /// <summary>
    /// Runs the per-frame overlays: the one-time texture, the detection meter, and the grey copy at
    /// the last known position.
    /// </summary>
    protected override void OnAgentUserInterfaceObjectLateUpdate()
    {
        float detectionMeter = 0f;
        bool isFadingOut;

        // If the game model is not available yet, this is tried again next frame.
        if (!this.typeTextureSet)
        {
            EnemyAgentGameModel gm = this.Entity.GetGameModel<EnemyAgentGameModel>();
            if (gm != null)
            {
                Texture2D typeTexture = null;

                // Morphologies TYPE_A to TYPE_D map to indices 0–3. Any other morphology leaves
                // the texture null and the material unchanged, but still sets the flag.
                switch (gm.template.Morphology)
                {
                    case AgentTemplate.Morphologies.TYPE_A:
                        typeTexture = this.enemyTypeTextures[0];
                        break;
                    case AgentTemplate.Morphologies.TYPE_B:
                        typeTexture = this.enemyTypeTextures[1];
                        break;
                    case AgentTemplate.Morphologies.TYPE_C:
                        typeTexture = this.enemyTypeTextures[2];
                        break;
                    case AgentTemplate.Morphologies.TYPE_D:
                        typeTexture = this.enemyTypeTextures[3];
                        break;
                }
                if (typeTexture != null)
                {
                    // After start-up assigns Renderer.material, sharedMaterial is this enemy's own
                    // copy.
                    this.cachedEnemyRenderer.sharedMaterial.mainTexture = typeTexture;
                }
                this.typeTextureSet = true;
            }
        }

        if (this.Entity != null && this.Entity.Activities != null)
        {
            ScanForGameEntitiesActivity detectionActivity = this.Entity.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
            if (detectionActivity != null)
            {
                // Highest awareness this enemy has of any DeadnautAgentGameEntity; it stays 0 when
                // no scan activity is running.
                detectionMeter = detectionActivity.GetHighestAwarenessScoreForType<DeadnautAgentGameEntity>();
            }
        }

        if ((EnemyAgentUserInterfaceObject.ShowDetectionMeters || detectionMeter > 0f))
        {
            // At full awareness (1) the meter is hidden. It is also skipped while the renderer is
            // disabled or not seen by any camera.
            if (detectionMeter < 1f && this.cachedEnemyRenderer.enabled && this.cachedEnemyRenderer.isVisible )
            {
                Camera cachedCamera = CameraManager.Camera;
                Vector3 position = (this.transform.position);
                propertyBlock.Clear();
                propertyBlock.AddFloat("_Value", detectionMeter);
                Vector3 screenPosition = CameraManager.Camera.WorldToScreenPoint(position);
                // The point is moved 32 pixels left on screen and turned back into a world point
                // at the same depth. Only its direction is kept, so the meter sits 0.025 world
                // units from the enemy whatever the zoom.
                screenPosition.x -= 32f;
                screenPosition = CameraManager.Camera.ScreenToWorldPoint(screenPosition);
                Vector3 shiftDirection = (screenPosition - position).normalized;
                screenPosition = (this.transform.position) + (shiftDirection * 0.025f);
                // Faces the camera, with the camera's up axis keeping it upright.
                var lookAtRotation = Quaternion.LookRotation(screenPosition - cachedCamera.transform.position, cachedCamera.transform.up);
                // DrawMesh draws for this frame only, so it is issued every LateUpdate.
                Graphics.DrawMesh(this.detectionMeterMesh, screenPosition, lookAtRotation, this.detectionMeterMaterial, 0, cachedCamera, 0, propertyBlock);
            }
        }

        // While fading, the last known position follows the enemy, so the grey copy appears where
        // the fade ended.
        isFadingOut = this.IsUISpecialEffectPlaying<FadeOutUISpecialEffect>();
        if (isFadingOut)
        {
            this.Entity.SetLastKnownPosition(this.transform.position);
        }
        // The grey copy is drawn only after the fade has finished.
        if (this.showLastKnownPosition && !isFadingOut)
        {
            Vector3 modelPosition = Vector3.zero;
            // If no position is stored yet, the current one is used and stored.
            if (!this.Entity.GetLastKnownPosition(out modelPosition))
            {
                modelPosition = this.transform.position;
                this.Entity.SetLastKnownPosition(modelPosition);
            }
            Point goodForCacheFunction = LocationGameEntity.CurrentLocation.WorldToModelPosition(modelPosition);
            // A shrouded point removes the entity from the ping scan set.
            var isPointShrouded = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().IsPointShrouded(goodForCacheFunction);
            if (isPointShrouded)
            {
                PingSpecialEffect.RemoveScannedEntity(this.Entity);
            }

            // A point the player can see that is not scanned ends the grey copy until the next
            // NotVisible transition. So the copy is drawn while its point is shrouded, or while
            // unshrouded only if still scanned.
            if (!isPointShrouded && !PingSpecialEffect.IsScannedEntity(this.Entity))
            {
                this.showLastKnownPosition = false;
                return;
            }
            propertyBlock.Clear();
            var mesh = this.GetComponent<MeshFilter>().sharedMesh;
            var sharedMaterial = this.Renderer.sharedMaterial;
            // Red blended 40% toward grey, drawn at 0.35 alpha.
            Color grey = Color.Lerp(UserInterfaceManager.Colours.Red, UserInterfaceManager.Colours.Grey, 0.4f);
            grey.a = 0.35f;
            propertyBlock.AddColor("_Color", grey);

            // Uses the enemy's own mesh and material at the stored point with no rotation.
            Graphics.DrawMesh(mesh, modelPosition, Quaternion.identity, sharedMaterial, 0, CameraManager.Camera, 0, propertyBlock);
        }
    }

    /// <summary>
    /// Called when the user interface object needs to draw gizmos (only in the editor)
    /// </summary>
    protected override void OnUserInterfaceDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        Gizmos.DrawCube(this.transform.position, new Vector3(0.02f, 0.02f, 0.02f));
    }

    /// <summary>
    /// Updates the game entity's game visibility state
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {
        // Overrides the base renderer toggle and acts only on transitions, using isVisible.
        EnemyAgentGameEntity entity = this.Entity;
        
        if (entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible && !this.isVisible)
        {
            this.isVisible = true;
            this.showLastKnownPosition = false;
            // Stops any running fade so an enemy that reappears is not faded.
            this.StopUISpecialEffect<FadeOutUISpecialEffect>();
            
            this.BeginMaterialPropertyQueue();
            this.ApplyPerMaterialProperty("_Color", EnemyAgentUserInterfaceObject.enemyColor);
            this.ApplyPerMaterialProperty("_Alpha", 1f);
            this.EndMaterialPropertyQueue();
            this.cachedEnemyRenderer.enabled = true;
        }
        else if (entity.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible && this.isVisible)
        {
            this.isVisible = false;
            this.showLastKnownPosition = true;

            // The fade effect is only started when the GameObject is active.
            if (this.gameObject.activeSelf)
                this.PlayUISpecialEffect(new FadeOutUISpecialEffect());
        }
    }

    /// <summary>
    /// Destroys the current material, tints the supplied material in place with enemyColor, and
    /// assigns it. It also sets both flags, so neither the texture switch nor start-up setup
    /// replaces it.
    /// </summary>
    public void SetNewEnemyMaterial(Material material)
    {
        DestroyImmediate(this.Renderer.material);
        material.SetColor("_Color", EnemyAgentUserInterfaceObject.enemyColor);
        this.Renderer.material = material;
        this.typeTextureSet = true;
        this.skipMaterialSetup = true;
    }

    /// <summary>
    /// Returns alpha 1 and a zero offset until the pulse effect exists, which is before start-up.
    /// </summary>
    public void GetPulseValues(out float alpha, out Vector2 random)
    {
        alpha = 1f;
        random = Vector2.zero;

        if (this.pulseEffect != null)
        {
            this.pulseEffect.GetPulseValues(out alpha, out random);
        }
    }
    #endregion
}
