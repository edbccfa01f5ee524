/*
 * Drives a squad member's status card: once a game object is docked, the card re-runs a status
 * check every 0.05 seconds while the agent lives, updating the portrait tint, heart and brain
 * traces, suit icon and buff text, and playing the low-health alarm and flatline sounds. A static
 * set of started cards lets the static helpers find a card by its agent model, silence every
 * alarm, and flip every card between its trace side and its buff-text side by majority vote.
 * SetDockedGameObject relies on OnViewControlStart having run first, because the status checks use
 * the emitter it fetches. Docking starts the Invoke loops and a damage-flash decay coroutine. A
 * separate cinematic path drains the agent's health in random steps and then fades the distortion
 * signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardViewControl : ViewControl
{
    /// <summary>
    /// Every card adds itself here in OnViewControlStart, and GetCardViewControlForDeadnautModel,
    /// StopAllAlarms, FlipCards and AreCardsFlipped iterate it.
    /// </summary>
    private static HashSet<CardViewControl> cardViewControls = new HashSet<CardViewControl>();
    /// <summary>
    /// The first card that has a suit icon creates this material, and every icon then shares it, so
    /// all of them draw with render queue 3001.
    /// </summary>
    private static Material suitIconMaterial;

    /// <summary>
    /// This is the first non-null bioSwitch seen by any card. A right click on any card drives this
    /// one dial, so cards without their own switch still work.
    /// </summary>
    private static DialWorldControl sharedBioSwitch;
    [SerializeField]
    private DialWorldControl bioSwitch;

    private SoundEmitter emitter;
    /// <summary>
    /// When true, the card shows buff text in place of the ECG, EEG and suit icon, and the portrait
    /// keeps only a quarter of its alpha.
    /// </summary>
    private bool alternateState;

    private GameObject dockedGameObject;

    public bool DrawDockingLine;
    public Material DockingLineMaterial;

    [SerializeField]
    private int orderID;

    [SerializeField]
    private FrameViewControl frameViewControl;
    [SerializeField]
    private PortraitViewControl portraitViewControl;
    [SerializeField]
    private LabelViewControl surnameLabelViewControl;
    [SerializeField]
    private LabelViewControl suitTypeViewControl;
    [SerializeField]
    private LabelViewControl primaryItemViewControl;
    [SerializeField]
    private LabelViewControl sidearmItemViewControl;
    [SerializeField]
    private LabelViewControl passiveItemViewControl;
    [SerializeField]
    private ECGViewControl ecgViewControl;
    [SerializeField]
    private EEGViewControl eegViewControl;
    [SerializeField]
    private IconViewControl stanceIconViewControl;
    [SerializeField]
    private IconViewControl reactionIconViewControl;
    [SerializeField]
    private ScrollingTextViewControl buffsAndDebuffsText;

    [SerializeField]
    private TextureViewControl suitIconViewControl;

    [SerializeField]
    private ButtonViewControl squelchButton;

    private Vectrosity.VectorLine dockingLine;

    [SerializeField]
    private DistortionOverlayWorldControl distortionOverlay;

    [SerializeField]
    private LightWorldControl chatLight;

    private float horizontalLineSpread;
    private float verticalLineSpread;

    private Camera uiCam;
    private Camera gameCam;
    private Vector3 uiAnchorLocalPosition;

    private Bounds cachedBounds;

    private DeadnautAgentGameEntity deadnautAgent;
    private DeadnautAgentUserInterfaceObject deadnautUI;
    /// <summary>
    /// This field is kept after the agent references are cleared on death, so
    /// GetCardViewControlForDeadnautModel can still find the card.
    /// </summary>
    private DeadnautAgentGameModel mostRecentDeadnautModel;

    private Color selectedColour;

    /// <summary>
    /// A health change sets this to 1, and DecayDamageFlash drains it at one unit per second. It
    /// lerps the portrait tint toward white.
    /// </summary>
    private float damageFlashAmount;

    private bool flaggedAsDead;
    /// <summary>
    /// playingFlatlineEffect stops PlayFlatline from starting twice while it runs.
    /// playedFlatlineEffect limits the flatline to once per death until the agent is seen alive or
    /// is re-docked.
    /// </summary>
    private bool playingFlatlineEffect;
    private bool playedFlatlineEffect;

    /// <summary>
    /// alertSquelched makes the PlayHealthAlert loop stop. playedAlert keeps the alert from
    /// restarting until health is back to full. playingAlert marks the loop as running.
    /// </summary>
    private bool alertSquelched;
    private bool playedAlert;
    private bool playingAlert;

    /// <summary>
    /// doingCinematic changes how the status and chat-light checks behave once DoCinematicDeath
    /// starts. cinemaDeath is set at the scripted final hit and greys the portrait.
    /// </summary>
    private bool doingCinematic;
    private bool cinemaDeath;

    /// <summary>
    /// This holds the time of the last left click, so a second click within half a second counts as
    /// a double click.
    /// </summary>
    private float lastClickedTime;

    public static CardViewControl GetCardViewControlForDeadnautModel(DeadnautAgentGameModel model)
    {
        // SingleOrDefault throws if two cards hold the same model and returns null when no card
        // does.
        return CardViewControl.cardViewControls.SingleOrDefault((CardViewControl x) => x.mostRecentDeadnautModel == model);
    }

    public static void StopAllAlarms()
    {
        CardViewControl.cardViewControls.ForEach((CardViewControl x) => x.SquelchAlert());
    }

    /// <summary>
    /// All cards flip to one shared side, chosen by majority among docked cards only. If at most
    /// half of them show buff text, every card switches to buff text; otherwise every card switches
    /// back. Example: 1 flipped and 2 unflipped gives 1 &lt;= 2, so the state is true. Undocked
    /// cards are left out of the count, and SetCardState ignores them.
    /// </summary>
    public static void FlipCards()
    {
        int num = 0;
        int num2 = 0;
        // A pooled list copy of the set lets both passes index it. The using block releases the
        // list afterwards.
        using (PooledList<CardViewControl> freeCollection = PooledList<CardViewControl>.GetFreeCollection(CardViewControl.cardViewControls))
        {
            for (int i = 0; i < freeCollection.Count; i++)
            {
                CardViewControl cardViewControl = freeCollection[i];
                if (!(cardViewControl.DockedGameObject == null))
                {
                    if (cardViewControl.alternateState)
                    {
                        num++;
                    }
                    else
                    {
                        num2++;
                    }
                }
            }
            // A tie goes to true. With 0 flipped and 0 unflipped docked cards, every docked card
            // flips to buff text.
            bool state = num <= num2;
            for (int j = 0; j < freeCollection.Count; j++)
            {
                freeCollection[j].SetCardState(state);
            }
        }
    }

    /// <summary>
    /// The count matches FlipCards, but the result is true only when flipped docked cards strictly
    /// outnumber unflipped ones, so a tie reads as not flipped.
    /// </summary>
    public static bool AreCardsFlipped()
    {
        int num = 0;
        int num2 = 0;
        using (PooledList<CardViewControl> freeCollection = PooledList<CardViewControl>.GetFreeCollection(CardViewControl.cardViewControls))
        {
            for (int i = 0; i < freeCollection.Count; i++)
            {
                CardViewControl cardViewControl = freeCollection[i];
                if (!(cardViewControl.DockedGameObject == null))
                {
                    if (cardViewControl.alternateState)
                    {
                        num++;
                    }
                    else
                    {
                        num2++;
                    }
                }
            }
        }
        return num > num2;
    }

    /// <summary>
    /// Nothing happens when the state is unchanged or nothing is docked, so the distortion spike at
    /// the end marks only real changes.
    /// </summary>
    public void SetCardState(bool state)
    {
        if (this.alternateState == state)
        {
            return;
        }
        if (this.DockedGameObject == null)
        {
            return;
        }
        this.alternateState = state;
        if (this.alternateState)
        {
            // Hiding the ECG also turns off its visibility checks, and the other branch turns them
            // back on. The suit icon and buff text are optional and are null-checked.
            this.ecgViewControl.gameObject.SetActive(false);
            this.ecgViewControl.DisableVisibilityChecks();
            this.eegViewControl.gameObject.SetActive(false);
            if (this.suitIconViewControl != null)
            {
                this.suitIconViewControl.gameObject.SetActive(false);
            }
            if (this.buffsAndDebuffsText != null)
            {
                this.buffsAndDebuffsText.gameObject.SetActive(true);
            }
        }
        else
        {
            this.ecgViewControl.gameObject.SetActive(true);
            this.ecgViewControl.EnableVisibilityChecks();
            this.eegViewControl.gameObject.SetActive(true);
            if (this.suitIconViewControl != null)
            {
                this.suitIconViewControl.gameObject.SetActive(true);
            }
            if (this.buffsAndDebuffsText != null)
            {
                this.buffsAndDebuffsText.gameObject.SetActive(false);
            }
        }
        this.distortionOverlay.DoQuickSpike();
    }

    public GameObject DockedGameObject
    {
        get
        {
            return this.dockedGameObject;
        }
    }

    /// <summary>
    /// Starts outside play mode are ignored. At runtime, the card and every child view control,
    /// inactive ones included, are registered with the user interface manager for the listed
    /// game-state types.
    /// </summary>
    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(this, new Type[]
        {
            typeof(CharacterGenerationGameState),
            typeof(OptionsMenuGameState),
            typeof(MainMenuGameState),
            typeof(EscapeMenuGameState)
        });
        foreach (ViewControl viewControl in base.GetComponentsInChildren<ViewControl>(true))
        {
            UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(viewControl, new Type[]
            {
                typeof(CharacterGenerationGameState),
                typeof(OptionsMenuGameState),
                typeof(MainMenuGameState),
                typeof(EscapeMenuGameState)
            });
        }
        CardViewControl.cardViewControls.Add(this);
        if (this.buffsAndDebuffsText != null)
        {
            this.buffsAndDebuffsText.gameObject.SetActive(false);
        }
        // The first card that has a bio switch becomes the shared one. Right clicks in
        // OnViewControlMouseButtonDown rely on it being set.
        if (CardViewControl.sharedBioSwitch == null && this.bioSwitch != null)
        {
            CardViewControl.sharedBioSwitch = this.bioSwitch;
        }
        // The material is copied once and then shared by all icons. Render queue 3001 draws them
        // after Unity's default transparent queue of 3000.
        if (this.suitIconViewControl != null && CardViewControl.suitIconMaterial == null)
        {
            CardViewControl.suitIconMaterial = UnityEngine.Object.Instantiate(this.suitIconViewControl.Renderer.sharedMaterial);
            CardViewControl.suitIconMaterial.renderQueue = 3001;
        }
        if (this.suitIconViewControl != null)
        {
            this.suitIconViewControl.Renderer.sharedMaterial = CardViewControl.suitIconMaterial;
        }
        // The surname stays blank until SetDockedGameObject fills it.
        this.surnameLabelViewControl.Text = "";
        this.emitter = base.GetComponent<SoundEmitter>();
    }

    /// <summary>
    /// dockedObject must not be null. Only an object with a DeadnautAgentGameEntity gets the alert
    /// and flatline flags reset, the surname set and a signal source wired. Any object still starts
    /// the status loop, the chat-light loop and the flash decay.
    /// </summary>
    public void SetDockedGameObject(GameObject dockedObject)
    {
        this.dockedGameObject = dockedObject;
        DeadnautAgentGameEntity deadnautAgentGameEntity = dockedObject.GetComponent<DeadnautAgentGameEntity>();
        if (deadnautAgentGameEntity != null)
        {
            this.alternateState = false;
            // Zero arms the one-time horror check in CheckAgentStatus. The field's initial value
            // of -1 keeps that check off.
            this.checkForHorrorTime = 0f;
            deadnautAgentGameEntity.GetComponent<DeadnautAgentUserInterfaceObject>().SetLinkedPortraitViewControl(this.portraitViewControl);
            DeadnautAgentGameModel gameModel = deadnautAgentGameEntity.GetGameModel<DeadnautAgentGameModel>();
            this.mostRecentDeadnautModel = gameModel;
            this.surnameLabelViewControl.Text = deadnautAgentGameEntity.Surname;
            // On the map screens the distortion follows this agent's own audio signal, and
            // elsewhere it follows the global audio signal. The delegate captures the entity, not
            // the card's fields.
            this.distortionOverlay.SetAlternateSignalSource(delegate
            {
                if (GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>())
                {
                    return GlitchManager.GetSignalStrengthForDeadnaut(deadnautAgentGameEntity, GlitchManager.SignalTypes.Audio, true);
                }
                return GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio);
            });
            this.playedFlatlineEffect = false;
            this.playingFlatlineEffect = false;
            this.playedAlert = false;
            this.playingAlert = false;
            this.alertSquelched = false;
            this.squelchButton.gameObject.SetActive(false);
        }
        // Both methods reschedule themselves with Invoke, so these calls start repeating loops.
        this.Invoke("CheckAgentStatus", 0f);
        this.Invoke("CheckChatLight", 0f);
        this.StartSelfEnablingCoroutine(this.DecayDamageFlash());
    }

    public int OrderID
    {
        get
        {
            return this.orderID;
        }
    }

    /// <summary>
    /// The loop never ends. Each frame it subtracts the elapsed time, so a flash of 1 fades out in
    /// one second and the value never drops below 0.
    /// </summary>
    private IEnumerator DecayDamageFlash()
    {
        for (;;)
        {
            this.damageFlashAmount = Mathf.Max(0f, this.damageFlashAmount - Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// The alarm sound stops at once, and the flag makes PlayHealthAlert exit on its next pass.
    /// </summary>
    public void SquelchAlert()
    {
        this.emitter.StopPlayingSound("HealthAlert");
        this.alertSquelched = true;
    }

    /// <summary>
    /// The first branch handles death or an empty dock. It greys and strips the card, drops the
    /// agent references, plays the flatline once, and returns without rescheduling, so updates stop
    /// until SetDockedGameObject starts the loop again.
    /// </summary>
    private void CheckAgentStatus()
    {
        // In cinematic mode a dead agent does not enter this branch, so the scripted sequence
        // keeps the card while the agent is marked dead.
        if ((!this.doingCinematic && this.deadnautAgent != null && this.deadnautAgent.IsDead) || this.DockedGameObject == null)
        {
            this.alternateState = false;
            this.portraitViewControl.Tint = UserInterfaceManager.Colours.Grey;
            this.ecgViewControl.Health = 0f;
            this.eegViewControl.gameObject.SetActive(false);
            // As in SetCardState, the suit icon and buffs text are optional.
            if (this.suitIconViewControl != null)
            {
                this.suitIconViewControl.gameObject.SetActive(false);
            }
            if (this.buffsAndDebuffsText != null)
            {
                this.buffsAndDebuffsText.gameObject.SetActive(false);
            }
            this.chatLight.ResetLight(0.01f);
            this.chatLight.TurnLightOff(1f);
            this.deadnautAgent = null;
            this.deadnautUI = null;
            this.distortionOverlay.SetAlternateSignalSource(null);
            this.squelchButton.gameObject.SetActive(false);
            if (!this.playedFlatlineEffect && !this.playingFlatlineEffect)
            {
                this.playedFlatlineEffect = true;
                this.playingFlatlineEffect = true;
                base.StartCoroutine(this.PlayFlatline());
            }
            return;
        }
        // The agent and its UI object are looked up on the first pass and again after a death has
        // cleared them.
        if (this.deadnautAgent == null)
        {
            this.deadnautAgent = this.DockedGameObject.GetComponent<DeadnautAgentGameEntity>();
            this.deadnautUI = this.deadnautAgent.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
            this.selectedColour = UserInterfaceManager.Colours.Orange;
        }
        if (!MonoBehaviourBase.IsNullOrDestroyed(this.deadnautAgent) && !this.deadnautAgent.IsDead)
        {
            this.playedFlatlineEffect = false;
            this.playingFlatlineEffect = false;
            // Full health (exactly 1) resets the alert. Otherwise, on the map with a location
            // loaded, the alert starts once when health falls below 15%, for example 14 of 100. It
            // cannot start again until health returns to full.
            if (this.deadnautAgent.HealthAsPercentage == 1f)
            {
                this.alertSquelched = false;
                this.playedAlert = false;
                this.playingAlert = false;
                this.emitter.StopPlayingSound("HealthAlert");
                this.squelchButton.gameObject.SetActive(false);
            }
            else if (GameStateManager.IsGameStateActive<MapGameState>() && LocationGameEntity.IsLocationLoaded && !this.playingAlert && !this.playedAlert && this.deadnautAgent.HealthAsPercentage < 0.15f)
            {
                this.playingAlert = true;
                this.playedAlert = true;
                this.alertSquelched = false;
                base.StartCoroutine(this.PlayHealthAlert());
                this.squelchButton.gameObject.SetActive(true);
                this.squelchButton.FlashButton(-1f);
            }
        }
        // Whether the docked object is selected decides the suit icon and portrait colours below.
        bool flag = UserInterfaceManager.IsGameObjectSelected(this.DockedGameObject);
        if (!this.doingCinematic && !this.deadnautAgent.IsDead && this.deadnautAgent.GameModel != null)
        {
            if (!this.alternateState)
            {
                this.surnameLabelViewControl.Text = this.deadnautAgent.Surname;
                // While the portrait shows its alternate image, the traces show fixed values
                // instead of the agent's: 10 of 100 health and 0.2 stability.
                if (this.portraitViewControl != null && this.portraitViewControl.DoingAlternatePortrait)
                {
                    this.ecgViewControl.Health = 10f;
                    this.ecgViewControl.MaximumHealth = 100f;
                    this.eegViewControl.Stability = 0.2f;
                }
                else
                {
                    this.ecgViewControl.Health = this.deadnautAgent.Health;
                    this.ecgViewControl.MaximumHealth = this.deadnautAgent.MaximumHealth;
                    // Stability is read at most once a second and cached. refreshStabilityTime
                    // starts at 1, so the first read waits until Time.time reaches one second, and
                    // 1 is shown until then.
                    if (Time.time >= this.refreshStabilityTime)
                    {
                        this.refreshStabilityTime = Time.time + 1f;
                        this.cachedStability = this.deadnautAgent.GetStability();
                    }
                    this.eegViewControl.Stability = this.cachedStability;
                }
                if (this.suitIconViewControl != null)
                {
                    Texture2D currentSuitTexture = this.deadnautUI.GetCurrentSuitTexture();
                    // A missing suit texture hides the icon through alpha 0 rather than
                    // deactivating it.
                    if (currentSuitTexture == null)
                    {
                        this.suitIconViewControl.ApplyPerMaterialProperty("_Alpha", 0f);
                    }
                    else
                    {
                        this.suitIconViewControl.ApplyPerMaterialProperty("_MainTex", currentSuitTexture);
                        this.suitIconViewControl.ApplyPerMaterialProperty("_Alpha", 1f);
                    }
                    // A selected card's icon blends 65% toward the selection orange, and an
                    // unselected one blends 50% toward cyan.
                    if (flag)
                    {
                        this.suitIconViewControl.ApplyPerMaterialProperty("_Color", Color.Lerp(Color.white, this.selectedColour, 0.65f));
                    }
                    else
                    {
                        this.suitIconViewControl.ApplyPerMaterialProperty("_Color", Color.Lerp(Color.white, UserInterfaceManager.Colours.Cyan, 0.5f));
                    }
                }
            }
            if (this.buffsAndDebuffsText != null && this.alternateState)
            {
                this.buffsAndDebuffsText.Text = this.deadnautAgent.GetBuffsText();
            }
            // A flash fires only on a change after a positive reading. previousHealth starts at
            // -1, so the first reading never flashes, and neither does a change that follows a
            // reading of 0.
            if (this.deadnautAgent.Health != this.previousHealth && this.previousHealth > 0f)
            {
                this.damageFlashAmount = 1f;
            }
            this.previousHealth = this.deadnautAgent.Health;
        }
        if (!this.doingCinematic)
        {
            // At zero health outside a cinematic, the traces and icon are hidden. On the map,
            // hacking or mid-mission states, distortion noise is also set to full.
            if (this.distortionOverlay != null && this.deadnautAgent != null && this.deadnautAgent.Health <= 0f)
            {
                this.ecgViewControl.gameObject.SetActive(false);
                this.eegViewControl.gameObject.SetActive(false);
                if (this.suitIconViewControl != null)
                {
                    this.suitIconViewControl.gameObject.SetActive(false);
                }
                if (GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>() || GameStateManager.IsGameStateActive<MidMissionGameState>())
                {
                    this.distortionOverlay.NoiseStrength = 1f;
                }
            }
            else if (!this.alternateState)
            {
                this.ecgViewControl.gameObject.SetActive(true);
                this.eegViewControl.gameObject.SetActive(true);
                if (this.suitIconViewControl != null)
                {
                    this.suitIconViewControl.gameObject.SetActive(true);
                }
            }
        }
        if (this.portraitViewControl != null)
        {
            bool flag2 = GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>();
            // This block runs once per docking, because the -1 written first blocks a repeat even
            // when no qualifying enemy exists. Only the first enemy returned is inspected. If it
            // is possessed or a horror, the first scare check is set 2 to 4 minutes of TimeManager
            // time ahead.
            if (this.checkForHorrorTime == 0f && LocationGameEntity.IsLocationLoaded && flag2)
            {
                this.checkForHorrorTime = -1f;
                EnemyAgentGameEntity enemyAgentGameEntity = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().FirstOrDefault<EnemyAgentGameEntity>();
                if (enemyAgentGameEntity != null)
                {
                    EnemyAgentGameModel gameModel = enemyAgentGameEntity.GetGameModel<EnemyAgentGameModel>();
                    if (gameModel.template.baseVariantType == AgentTemplate.AgentVariants.POSSESSED || gameModel.template.baseVariantType == AgentTemplate.AgentVariants.HORROR)
                    {
                        this.checkForHorrorTime = TimeManager.Time + UnityEngine.Random.Range(2f, 4f) * 60f;
                    }
                }
            }
            // At each scheduled time, if a map screen is active, there is a 25% chance of a horror
            // sound and a 0.75 to 2.5 second alternate portrait. The next check is set 2 to 4
            // minutes ahead either way.
            if (this.checkForHorrorTime > 0f && TimeManager.Time >= this.checkForHorrorTime)
            {
                if (UnityEngine.Random.Range(0f, 1f) <= 0.25f && flag2)
                {
                    UserInterfaceManager.PlayHorrorScreenSound();
                    this.portraitViewControl.DoAlternatePortraitForSeconds(UnityEngine.Random.Range(0.75f, 2.5f));
                }
                this.checkForHorrorTime = TimeManager.Time + UnityEngine.Random.Range(2f, 4f) * 60f;
            }
            // The tint starts from the portrait's original colour and alpha. Death or cinema death
            // gives grey. Otherwise, selection swaps in orange and raises alpha by 25%, capped at
            // 1, and hovering over the card or the agent sets alpha to 1. A flipped card then
            // keeps a quarter of that alpha. Example: alpha 0.6 selected gives 0.75, and flipped
            // gives 0.1875.
            Color color = this.portraitViewControl.OriginalTint;
            float num = this.portraitViewControl.OriginalTint.a;
            if (this.cinemaDeath || this.deadnautAgent.Health <= 0f)
            {
                color = UserInterfaceManager.Colours.Grey;
            }
            else
            {
                if (flag)
                {
                    color = this.selectedColour;
                    num = Mathf.Clamp01(num * 1.25f);
                }
                if (this.deadnautUI.IsMouseOver || this.IsMouseOver)
                {
                    num = 1f;
                }
            }
            if (this.alternateState)
            {
                num *= 0.25f;
            }
            color.a = num;
            if (this.damageFlashAmount > 0f)
            {
                // Color.Lerp moves alpha toward 1 too, so a flash of 0.5 gives a colour and alpha
                // halfway to white.
                color = Color.Lerp(color, Color.white, this.damageFlashAmount);
            }
            this.portraitViewControl.Tint = color;
        }
        // The method reschedules itself here. The death branch above is its only early exit.
        this.Invoke("CheckAgentStatus", 0.05f);
    }

    /// <summary>
    /// Map screens only: silences the alarm, marks it squelched and plays the flatline sound unless
    /// an extraction is running. Then it clears playingFlatlineEffect and ends in the same frame.
    /// </summary>
    private IEnumerator PlayFlatline()
    {
        if (GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            this.emitter.StopPlayingSound("HealthAlert");
            this.alertSquelched = true;
            this.playingAlert = false;
            if (!TransitionManager.DoingExtraction && this.emitter.CanPlaySound("HealthFlatline"))
            {
                this.emitter.PlaySound("HealthFlatline", 0f, 0.25f);
            }
        }
        this.playingFlatlineEffect = false;
        yield break;
    }

    /// <summary>
    /// The alarm repeats about every 1.145 seconds while the agent is alive, below full health and
    /// unsquelched, and the map screen is active. When the emitter can't play, the loop waits a
    /// frame. Any failed condition stops the sound and clears playingAlert, while playedAlert stays
    /// set.
    /// </summary>
    private IEnumerator PlayHealthAlert()
    {
        for (;;)
        {
            if (this.alertSquelched || MonoBehaviourBase.IsNullOrDestroyed(this.deadnautAgent) || this.deadnautAgent.IsDead || this.deadnautAgent.HealthAsPercentage == 1f || !GameStateManager.IsGameStateActive<MapGameState>())
            {
                this.emitter.StopPlayingSound("HealthAlert");
                break;
            }
            if (this.emitter.CanPlaySound("HealthAlert"))
            {
                this.emitter.PlaySound("HealthAlert", 0f, 0.075f, CameraManager.Camera.transform, false);
                yield return new WaitForSeconds(1.145f);
            }
            else
            {
                yield return null;
            }
        }
        this.playingAlert = false;
        yield break;
    }

    /// <summary>
    /// Once doingCinematic is set, CheckAgentStatus skips its normal death handling and
    /// CheckChatLight starts updating the light. Nothing in this class clears the flag.
    /// </summary>
    public void DoCinematicDeath()
    {
        base.StartCoroutine(this.CinemaDeath());
        this.doingCinematic = true;
    }

    private IEnumerator CinemaDeath()
    {
        // Damage goes through the combat target interface. Each hit is a random 8 to 14. When
        // remaining health is at or below that roll, the hit is cut to health minus 1, and the
        // agent is marked cinema-dead instead. Example: health 20 and a roll of 10 leaves 10; a
        // next roll of 12 deals 9 and leaves 1.
        Combat.ICombatTarget deadnaut = this.deadnautAgent;
        for (;;)
        {
            float num = UnityEngine.Random.Range(8f, 14f);
            bool killDeadnaut = false;
            if (deadnaut.Health <= num)
            {
                deadnaut.TakeDamage(deadnaut.Health - 1f);
                killDeadnaut = true;
            }
            else
            {
                deadnaut.TakeDamage(num);
            }
            this.damageFlashAmount = 1f;
            if (killDeadnaut)
            {
                this.cinemaDeath = true;
                this.deadnautAgent.MarkAsCinemaDead();
                this.eegViewControl.gameObject.SetActive(false);
                this.ecgViewControl.ForceCinematicFlatLine();
                yield return new WaitForSeconds(1f);
                break;
            }
            this.ecgViewControl.Health = this.deadnautAgent.Health;
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.75f, 1.25f));
        // After the death, the overlay signal fades from 1 at 0.5 per second to a floor of 0.025,
        // which takes about two seconds. The loop never ends, and each frame it sets a delegate
        // that reads the captured local.
        float signal = 1f;
        this.distortionOverlay.DisableSignalSpiking = true;
        for (;;)
        {
            this.distortionOverlay.SetAlternateSignalSource(delegate
            {
                return signal;
            });
            signal = Mathf.Max(0.025f, signal - Time.deltaTime * 0.5f);
            yield return null;
        }
    }

    /// <summary>
    /// Outside a cinematic, the method turns the light off and returns without rescheduling. The
    /// loop started on docking therefore ends on its first run unless a cinematic is already under
    /// way.
    /// </summary>
    private void CheckChatLight()
    {
        if (!this.doingCinematic)
        {
            if (this.chatLight.IsOn)
            {
                this.chatLight.TurnLightOff(1f);
            }
            return;
        }
        if (this.DockedGameObject == null)
        {
            return;
        }
        if (this.deadnautAgent == null)
        {
            return;
        }
        if (this.deadnautAgent.IsDead && this.chatLight.IsOn)
        {
            this.chatLight.TurnLightOff(1f);
            return;
        }
        // An agent that accepts chat makes the light blink. Otherwise the light turns on or off to
        // follow selection.
        if (this.deadnautAgent.AcceptChat())
        {
            this.chatLight.BlinkLight(0.085f);
        }
        else
        {
            bool flag = UserInterfaceManager.IsGameObjectSelected(this.DockedGameObject);
            if (flag && !this.chatLight.IsOn)
            {
                this.chatLight.ResetLight(ViewControl.BaseViewSizeIncrement);
                this.chatLight.TurnLightOn(ViewControl.BaseViewSizeIncrement);
            }
            else if (!flag && this.chatLight.IsOn)
            {
                this.chatLight.ResetLight(ViewControl.BaseViewSizeIncrement);
                this.chatLight.TurnLightOff(ViewControl.BaseViewSizeIncrement);
            }
        }
        // The signal plus the audio boost, capped at 1, sets the flicker. Values from 0 to 0.95
        // map linearly to 0 to 1, and anything above 0.95 gives none. Example: 0.475 gives 0.5.
        float num = Mathf.Min(1f, GlitchManager.GetSignalStrengthForDeadnaut(this.deadnautAgent, GlitchManager.SignalTypes.Audio, false) + GlitchManager.GetBoostModifierForSignalType(GlitchManager.SignalTypes.Audio));
        if (num <= 0.95f)
        {
            this.chatLight.FlickerIntensity = Mathf.Lerp(0f, 1f, num / 0.95f);
        }
        else
        {
            this.chatLight.FlickerIntensity = 0f;
        }
        this.Invoke("CheckChatLight", ViewControl.BaseViewSizeIncrement);
    }

    /// <summary>
    /// A left click selects the docked object, through UpdateSelectedGameObjects with shift held
    /// and SelectGameObject otherwise. Two left clicks within 0.5 seconds also centre the game
    /// camera on it on the map screens. A right click flips every card unless the shared dial is
    /// animating, then sets the dial to 0 or 1 to match this card's new side.
    /// </summary>
    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (inputState.LeftMouseButton && this.DockedGameObject != null)
        {
            if (Time.time - this.lastClickedTime <= 0.5f)
            {
                if (GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>())
                {
                    CameraManager.CentreGameCameraOnPosition(this.DockedGameObject.transform.position);
                }
            }
            // The time is stored after the check, so a third click can pair with the second.
            this.lastClickedTime = Time.time;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                UserInterfaceManager.UpdateSelectedGameObjects(new GameObject[]
                {
                    this.DockedGameObject
                });
            }
            else
            {
                UserInterfaceManager.SelectGameObject(this.DockedGameObject);
            }
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            CharacterBezelWorldControl.UpdateEquipmentView();
        }
        else
        {
            if (inputState.RightMouseButton && this.DockedGameObject != null)
            {
                if (!CardViewControl.sharedBioSwitch.IsAnimating)
                {
                    CardViewControl.FlipCards();
                    if (!this.alternateState)
                    {
                        CardViewControl.sharedBioSwitch.SetDialPosition(0);
                    }
                    else
                    {
                        CardViewControl.sharedBioSwitch.SetDialPosition(1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws a three-segment elbow: from the card, vertically to the height halfway between the
    /// card and the docked object, across, then to the object's screen position. All points sit at
    /// the UI anchor depth, are converted to UI world space and are offset by 0.025 in z.
    /// </summary>
    private void UpdateDockingLine()
    {
        if (!this.DrawDockingLine || this.DockedGameObject == null)
        {
            return;
        }
        // The line and the cameras are created or fetched on first use and reused afterwards.
        if (this.dockingLine == null)
        {
            this.dockingLine = new Vectrosity.VectorLine("Docked line", new Vector3[4], this.DockingLineMaterial, 2f, Vectrosity.LineType.Continuous, Vectrosity.Joins.Fill);
            this.dockingLine.layer = UserInterfaceManager.UserInterfaceLayer;
            this.dockingLine.AttachToVectorLineHolder();
        }
        if (this.uiCam == null)
        {
            this.uiCam = CameraManager.UserInterfaceCamera;
            this.uiAnchorLocalPosition = UserInterfaceManager.UserInterfaceAnchor.transform.localPosition;
        }
        if (this.gameCam == null)
        {
            this.gameCam = CameraManager.Camera;
        }
        if (this.cachedBounds.size == Vector3.zero || base.IsAnimating)
        {
            this.cachedBounds = base.ViewBounds;
        }
        Vector3 position = base.ViewPosition;
        float screenWidth = this.uiCam.pixelWidth;
        float screenHeight = this.uiCam.pixelHeight;
        float z = this.uiAnchorLocalPosition.z;
        Vector3 vector = this.gameCam.WorldToScreenPoint(this.DockedGameObject.transform.position);
        Vector3 vector2 = new Vector3(vector.x, vector.y, vector.z);
        vector2.x = Mathf.Clamp(vector2.x, 0f, screenWidth);
        vector2.y = Mathf.Clamp(vector2.y + 96f, 0f, screenHeight);
        vector2.z = z;
        Vector3 vector3 = this.uiCam.WorldToScreenPoint(position);
        vector3.z = 0f;
        this.verticalLineSpread = vector3.y - vector.y;
        this.horizontalLineSpread = vector3.x - vector.x;
        Vector3[] array = new Vector3[4];
        Vector3 item = new Vector3(vector3.x, vector3.y, z);
        // The two middle points share the midpoint height. Example: card y 800 and object y 200
        // give 500.
        Vector3 item2 = new Vector3(vector3.x, vector.y + (vector3.y - vector.y) / 2f, z);
        Vector3 item3 = new Vector3(vector.x, vector.y + (vector3.y - vector.y) / 2f, z);
        Vector3 item4 = new Vector3(vector.x, vector.y, z);
        array[0] = item;
        array[1] = item2;
        array[2] = item3;
        array[3] = item4;
        for (int i = 0; i < array.Length; i++)
        {
            Vector3 position2 = array[i];
            this.dockingLine.points3[i] = this.uiCam.ScreenToWorldPoint(position2);
            this.dockingLine.points3[i].z += 0.025f;
        }
        this.dockingLine.Draw3D(this.uiCam, false);
    }

    public override void OnViewControlLateUpdate()
    {
    }

    /// <summary>
    /// previousHealth -1 suppresses the first damage flash. cachedStability 1 is shown until the
    /// first read, and refreshStabilityTime 1 delays that read. checkForHorrorTime -1 keeps the
    /// horror check off until docking sets it to 0.
    /// </summary>
    private float previousHealth = -1f;
    private float cachedStability = 1f;
    private float refreshStabilityTime = 1f;
    private float checkForHorrorTime = -1f;
}
