/*
 * Draws an agent's on-screen markers. These are an upper-case surname label, a suit-type icon to
 * the left of the label, and a power ring on the ground under the agent. The first instance to
 * start moves its serialized ring mesh and power-bar material into statics that every agent then
 * draws with. Start creates the pulse, buff and disconnect effects, then schedules the name lookup
 * and a repeating shield check. Each LateUpdate positions the label first, because measuring it
 * gives the width the suit icon uses. The suit icon and power ring are drawn directly with
 * Graphics.DrawMesh rather than through scene objects.
 */
using UnityEngine;
using Vectrosity;

public class DeadnautAgentUserInterfaceObject : AgentUserInterfaceObject<DeadnautAgentGameEntity>
{
    /// <summary>
    /// Held so that a portrait control linked after the texture arrives can still be loaded with
    /// it.
    /// </summary>
    private Texture2D linkedPortraitTexture;

    [SerializeField()]
    private TMPro.TextMeshPro floatingNameText;

    /// <summary>
    /// Shared by every agent and by both PositionFloatingText and RenderPowerRing, so each use
    /// clears it before adding values.
    /// </summary>
    static MaterialPropertyBlock sharedPropertyBlock;
    MeshRenderer floatingTextRenderer;

    /// <summary>
    /// The label's face colour read once at start; faceAlphaColour keeps its RGB and takes a new
    /// alpha every frame.
    /// </summary>
    Color startingFaceColour;
    Color faceAlphaColour;

    [SerializeField()]
    private Mesh ringMesh;
    /// <summary>
    /// Filled from the first instance whose start runs; later instances' own serialized meshes are
    /// not used for drawing.
    /// </summary>
    static Mesh sharedRingMesh;

    [SerializeField()]
    private Material powerBarMaterial;
    static Material sharedPowerBarMaterial;

    [SerializeField()]
    private Material suitTypeMaterial;

    [SerializeField()]
    private Texture2D weaponSuitTexture;

    [SerializeField()]
    private Texture2D shieldSuitTexture;

    [SerializeField()]
    private Texture2D techSuitTexture;

    [SerializeField()]
    private Texture2D sensorSuitTexture;

    private PulseUISpecialEffect pulseEffect;
    private ShieldSpecialEffect shieldEffect;
    private PingSpecialEffect pingEffect;
    private AgentDisconnectUISpecialEffect disconnectEffect;
    private BuffDebuffUISpecialEffect buffEffect;
    private VectorLine orderPathLine;
    private PortraitViewControl linkedPortratViewControl;

    public Texture2D LinkedPortraitTexture { get { return linkedPortraitTexture; } }

    /// <summary>
    /// Pushes the texture and edit data to a linked control right away; if none is linked yet,
    /// SetLinkedPortraitViewControl loads it later but takes edit data from the model's portrait
    /// file name, not from this argument.
    /// </summary>
    public void AssignPortraitTexture(Texture2D texture, Vector4 imageData)
    {
        linkedPortraitTexture = texture;

        if (linkedPortratViewControl != null)
        {
            linkedPortratViewControl.LoadImage(linkedPortraitTexture);
            linkedPortratViewControl.SetImageEditData(imageData);
        }
    }

    /// <summary>
    /// Returns null when there is no agent model, no SUIT slot entry (TryGetValue leaves suit
    /// null), or a label other than the four handled.
    /// </summary>
    public Texture2D GetCurrentSuitTexture()
    {
        DeadnautAgentGameModel dagm = Entity.GetGameModel<DeadnautAgentGameModel>();

        Texture2D suitTexture = null;
        if (dagm != null)
        {
            ArtifactGameModel suit = null;
            dagm.EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.SUIT, out suit);
            if (suit != null)
            {
                if (suit.EquipmentLabel == EquipmentLabels.WPN_SUIT)
                {
                    suitTexture = weaponSuitTexture;
                }
                else if (suit.EquipmentLabel == EquipmentLabels.TECH_SUIT)
                {
                    suitTexture = techSuitTexture;
                }
                else if (suit.EquipmentLabel == EquipmentLabels.SENS_SUIT)
                {
                    suitTexture = sensorSuitTexture;
                }
                else if (suit.EquipmentLabel == EquipmentLabels.SHIELD_SUIT)
                {
                    suitTexture = shieldSuitTexture;
                }
            }
        }

        return suitTexture;
    }

    /// <summary>
    /// Falls back to full alpha and a zero offset when no pulse effect exists yet.
    /// </summary>
    public void GetPulseValues(out float alpha, out Vector2 random)
    {
        alpha = 1;
        random = Vector2.zero;
        if (pulseEffect != null)
        {
            pulseEffect.GetPulseValues(out alpha, out random);
        }
    }

    public PortraitViewControl LinkPortraitViewControl
    {
        get
        {
            return linkedPortratViewControl;
        }
    }

    /// <summary>
    /// The portrait must be non-null whenever a texture is already held, since it is used without a
    /// check. Edit data comes from parsing the model's PortraitFileName, and the parsed name is
    /// discarded.
    /// </summary>
    public void SetLinkedPortraitViewControl(PortraitViewControl portrait)
    {
        linkedPortratViewControl = portrait;
        if (linkedPortraitTexture != null)
        {
            linkedPortratViewControl.LoadImage(linkedPortraitTexture);
            string r1 = "";
            Vector4 p = new Vector4(1f, 1f, 0, 0);
            CharacterGenerationGameState.ParsePortraitFilename(Entity.GetGameModel<DeadnautAgentGameModel>().PortraitFileName, out r1, out p);
            linkedPortratViewControl.SetImageEditData(p);
        }
    }

    /// <summary>
    /// The first agent hands its serialized material and mesh to the statics and clears its own
    /// fields. Later agents skip both branches.
    /// </summary>
    protected override void OnAgentUserInterfaceObjectStart()
    {
        if (sharedPowerBarMaterial == null)
        {
            sharedPowerBarMaterial = powerBarMaterial;
            powerBarMaterial = null;
        }

        if (sharedRingMesh == null)
        {
            sharedRingMesh = ringMesh;
            ringMesh = null;
        }

        if(sharedPropertyBlock == null)
        {
            sharedPropertyBlock = new MaterialPropertyBlock();
        }

        // Gives this agent its own copy of the material, so changes made through Renderer.material
        // do not reach other agents.
        Renderer.material = Instantiate(Renderer.sharedMaterial);

        // RenderSuitTexture and GetPulseValues both read this effect for the icon's alpha.
        pulseEffect = new PulseUISpecialEffect(0.05f);
        PlayUISpecialEffect(pulseEffect);

        buffEffect = new BuffDebuffUISpecialEffect();
        PlayUISpecialEffect(buffEffect, true);

        disconnectEffect = new AgentDisconnectUISpecialEffect();
        PlayUISpecialEffect(disconnectEffect, true);


        // floatingNameText must be assigned, or this cast and every later label update fail.
        floatingTextRenderer = (MeshRenderer)floatingNameText.renderer;
        startingFaceColour = floatingNameText.faceColor;
        faceAlphaColour = startingFaceColour;

        // Cached ID used by PositionFloatingText to set the label's face colour through the
        // property block.
        colourID = Shader.PropertyToID("_FaceColor");

        // Delayed so the entity can supply a surname; SetFloatingName keeps retrying until it
        // does.
        Invoke("SetFloatingName", 0.1f);

        // Polls every 0.1 s, starting 0.1 s after start, to attach a shield effect once a shield
        // is equipped.
        InvokeRepeating("CheckForItemVisualsEffect", 0.1f, 0.1f);
    }

    private int colourID = -1;

    /// <summary>
    /// Order matters: PositionFloatingText stores nameLength, and RenderSuitTexture reads it to
    /// offset the icon, so swapping them would use the previous frame's width.
    /// </summary>
    protected override void OnAgentUserInterfaceObjectLateUpdate()
    {
        PositionFloatingText();
        RenderSuitTexture();
        RenderPowerRing();
    }

    void RenderSuitTexture()
    {
        // `!this` is Unity's destroyed-object test; nothing is drawn for dead agents or while time
        // is paused.
        if (!this || Entity.IsDead || TimeManager.IsTimePaused)
        {
            return;
        }

        // The static block and quad mesh are created once and shared by all agents; the quad is
        // scaled to 0.18 of its size.
        if (agentMaterialBlock == null)
        {
            agentMaterialBlock = new MaterialPropertyBlock();
        }

        if (suitMesh == null)
        {
            suitMesh = SpecialEffectsManager.GetQuadMesh();
            MeshUtilities.ScaleMesh(ref suitMesh, null, 0.18f);
        }

        // Cleared first so a texture set for another agent is not drawn when this agent has no
        // suit texture.
        agentMaterialBlock.Clear();

        float alpha;
        Vector2 random;

        if (pulseEffect == null)
            return;

        pulseEffect.GetPulseValues(out alpha, out random);

        agentMaterialBlock.AddFloat("_Alpha", alpha);

        Texture2D suitTexture = GetCurrentSuitTexture();
        if(suitTexture != null)
        {
            agentMaterialBlock.AddTexture("_MainTex", suitTexture);
        }

        // Converts the agent's world position to the game camera's screen point, then into
        // UI-camera world space, and flattens z onto the UI anchor plane.
        Vector3 position = CameraManager.Camera.WorldToScreenPoint(this.transform.position);
        position = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(position);
        position.y += 0.13f;
        // Moves left by half the label width plus a 0.07 gap; for example, a label 0.4 wide puts
        // the icon 0.27 left of the label's anchor point.
        position.x -= nameLength * 0.5f + 0.07f;

        position.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        Graphics.DrawMesh(suitMesh, position, Quaternion.identity, suitTypeMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera, 0, agentMaterialBlock);
    }

    /// <summary>
    /// Packed for the ring shader's _Values: x passive power, y smoothed reserve, z recharge rate,
    /// w active power.
    /// </summary>
    Vector4 powerValues;
    Vector4 powerValueVelocity;
    static MaterialPropertyBlock agentMaterialBlock;
    static Mesh suitMesh;

    /// <summary>
    /// Draws the ring at the agent's x and z with y set to 0, turned 90° about x so it lies flat,
    /// using the game camera on layer 0.
    /// </summary>
    void RenderPowerRing()
    {
        //Render ring

        Vector3 wp = this.transform.position;
        wp.y = 0;

        sharedPropertyBlock.Clear();

        // Divides by 100, so a PassivePower of 40 becomes 0.4; only x and y of the target are set.
        Vector4 powerTarget = new Vector4(Entity.PassivePower / 100f, Entity.CurrentReserve / 100f);
        powerValues.x = powerTarget.x;
        // Only the reserve eases, over about 0.25 s; passive power snaps straight to its target.
        powerValues.y = Mathf.SmoothDamp(powerValues.y, powerTarget.y, ref powerValueVelocity.y, 0.25f);
        if (Entity.Activities != null)
        {
            // When Activities is null, z keeps the last recharge rate it was given.
            powerValues.z = Entity.Activities.GetPerformingActivity<SuitRechargeActivity>().RealRechargeRate;
        }
        powerValues.w = Entity.ActivePower / 100f;

        // Snaps once within 0.01, so SmoothDamp's slow final approach ends; 0.495 against a target
        // of 0.5 becomes 0.5.
        if (Mathf.Abs(powerValues.y - powerTarget.y) <= 0.01f)
        {
            powerValues.y = powerTarget.y;
        }

        sharedPropertyBlock.AddVector("_Values", powerValues);

        Graphics.DrawMesh(sharedRingMesh, wp, Quaternion.Euler(90, 0, 0), sharedPowerBarMaterial, 0, CameraManager.Camera, 0, sharedPropertyBlock);
    }

    /// <summary>
    /// Destroys the effect only if it is still playing, then drops the reference so the periodic
    /// check can create a new one while a shield stays equipped.
    /// </summary>
    public void ClearShieldEffect()
    {
        if (shieldEffect != null)
        {
            if (shieldEffect.IsPlaying)
            {
                shieldEffect.Destroy();
            }
            shieldEffect = null;
        }
    }

    private void CheckForItemVisualsEffect()
    {
        // Creates at most one shield effect at a time; this check never removes it, which only
        // ClearShieldEffect does.
        if (Entity.GetEquippedShield() != null && shieldEffect == null)
        {
            shieldEffect = new ShieldSpecialEffect(Entity, Entity, "ShieldAlternateMaterial");
            shieldEffect.ShieldStrength = 0.4f;
            shieldEffect.Play();
        }
    }

    public void DoPassivePing()
    {
        // Plays a ping only for a living agent that has a passive item for the PING action.
        if (Entity.IsDead)
        {
            return;
        }

        if (Entity.GetPassiveItemUsedForAction(ActionManager.ACTIONS.PING) != null)
        {
            // Only create a ping effect if there isn't one currently playing
            if (pingEffect == null || pingEffect.IsDestroyed)
            {
                pingEffect = new PingSpecialEffect(this.transform.position, Entity, LocationGameEntity.CurrentLocation, true);
                pingEffect.Play();
            }
        }
    }

    /// <summary>
    /// Puts the label at the agent's point in UI space, raised 0.13, sets its alpha through the
    /// shared block, then records its width for the suit icon.
    /// </summary>
    void PositionFloatingText()
    {
        Vector3 wp = CameraManager.Camera.WorldToScreenPoint(this.transform.position);
        wp = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(wp);

        wp.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
        wp.y += 0.13f;
        floatingNameText.transform.position = wp;

        sharedPropertyBlock.Clear();
        // MaterialBlockAlpha is applied with the label's starting RGB.
        faceAlphaColour.a = MaterialBlockAlpha;
        sharedPropertyBlock.AddColor(colourID, faceAlphaColour);
        floatingTextRenderer.SetPropertyBlock(sharedPropertyBlock);

        nameLength = floatingNameText.bounds.size.x;
    }

    void SetFloatingName()
    {
        string sn;
        // Until a surname is available, it retries every 0.05 s.
        if (!Entity.TryGetSurname(out sn))
        {
            Invoke("SetFloatingName", 0.05f);
            return;
        }

        floatingNameText.text = sn.ToUpper();
    }

    float nameLength;
    WorldCircleBarUserInterfaceObject ringBar;

    public void ShowRingProgressBarForSeconds(float timeToComplete)
    {
    
    }

    public float Health
    {
        get
        {
            return Entity.Health;
        }
    }

    public float MaximumHealth
    {
        get
        {
            return Entity.MaximumHealth;
        }
    }

    /// <summary>
    /// Reports 1 when no location is loaded, without asking the entity.
    /// </summary>
    public float Stability
    {
        get
        {
            if (!LocationGameEntity.IsLocationLoaded)
            {
                return 1f;
            }
            return Entity.GetStability();
        }
    }
}
