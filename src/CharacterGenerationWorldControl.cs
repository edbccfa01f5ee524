/*
 * Drives the character creation screen. It maps each creation phase to its frame, panel and option
 * list, highlights the active phase, and switches the screen between a dimmed blank slate and the
 * normal view. After delegate initialisation, four repeating coroutines poll the game state to
 * show the phase buttons, tint options, toggle stability buttons and show the crop button.
 * Portrait code picks unused built-in portraits by gender and age, and wraps crop editing so that
 * a cancel restores the edit data captured when editing began. Static members reach the scene
 * instance through Instance, and ConfigureDelegate must build phasesDict before SetActivePhase is
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterGenerationWorldControl : WorldControlDataDelegate<CharacterGenerationWorldControl, CharacterGenerationDataDelegate>
{
    public enum PortraitGender
    {
        Male,
        Female
    }
    public enum PortraitAge
    {
        Young,
        Old
    }
    [System.Serializable]
    public class InternalCharacterPortrait
    {
        [SerializeField]
        private PortraitGender gender;
        [SerializeField]
        private PortraitAge age;
        [SerializeField]
        public Texture2D portrait;

        public PortraitGender Gender
        {
            get { return gender; }
        }
        public PortraitAge Age
        {
            get { return age; }
        }
        public Texture2D Portrait
        {
            get { return portrait; }
        }
    }

    /// <summary>
    /// True while the file browser window is shown; BackOutFromFileBrowser hides it and shows the
    /// character window again.
    /// </summary>
    public static bool IsFileBrowserWindowVisible
    {
        get { return Instance.fileBrowserWindow.gameObject.activeSelf; }
    }

    public static void BackOutFromFileBrowser()
    {
        Instance.fileBrowserWindow.gameObject.SetActive(false);
        Instance.characterGenWindow.gameObject.SetActive(true);
    }

    public static CrewBoxContainerViewControl CrewBoxContainer
    {
        get { return Instance.crewBoxContainer; }
    }
    public static PortraitViewControl PortraitPreviewViewControl
    {
        get { return Instance.portraitPreview; }
    }

    public static Texture2D DefaultPortrait
    {
        get { return Instance.defaultPortrait; }
    }

    [SerializeField]
    private ViewControl fileBrowserWindow;
    [SerializeField]
    private ViewControl characterGenWindow;
    [SerializeField]
    private ButtonViewControl cropPortraitButton;
    [SerializeField]
    private InternalCharacterPortrait[] internalPortraits;
    [SerializeField]
    private ButtonViewControl previousPhaseButton;
    [SerializeField]
    private ButtonViewControl nextPhaseButton;
    [SerializeField]
    private FrameViewControl blankFrame;
    [SerializeField]
    private PortraitViewControl portraitPreview;
    [SerializeField]
    private CrewBoxViewControl selectedCrewBox;
    [SerializeField]
    private CrewBoxContainerViewControl crewBoxContainer;
    [SerializeField]
    private Texture2D defaultPortrait;
    [SerializeField]
    private ViewControl[] fadedForBlankSlate;
    [SerializeField]
    private ViewControl[] hiddenForBlankSlate;
    [SerializeField]
    private PhaseUserInterface[] phases;
    [SerializeField]
    private CharGenStabilityOption[] stabilityButtons;

    /// <summary>
    /// Static lookup from phase to its UI, filled in ConfigureDelegate; UpdateContainer skips its
    /// work while this is still null.
    /// </summary>
    private static Dictionary<CharacterGenerationGameState.Phases, PhaseUserInterface> phasesDict;
    /// <summary>
    /// Edit data captured when crop editing starts, restored if the edit is cancelled.
    /// </summary>
    private static Vector4 previousImageData = Vector4.zero;

    /// <summary>
    /// Built-in portraits already handed out, so later picks avoid repeats until ClearUsedPortraits
    /// empties the set.
    /// </summary>
    private HashSet<InternalCharacterPortrait> usedPortraits = new HashSet<InternalCharacterPortrait>();

    [System.Serializable]
    public class PhaseUserInterface
    {
        [SerializeField]
        private CharacterGenerationGameState.Phases phase;
        [SerializeField]
        private ViewControl phaseFrame;
        [SerializeField]
        private ViewControl phasePanel;
        [SerializeField]
        private ContainerViewControl optionContainer;

        public CharacterGenerationGameState.Phases Phase
        {
            get { return phase; }
        }
        public ViewControl PhaseFrame
        {
            get { return phaseFrame; }
        }
        public ViewControl PhasePanel
        {
            get { return phasePanel; }
        }
        public ContainerViewControl OptionContainer
        {
            get { return optionContainer; }
        }
    }
    /// <summary>
    /// Starts on the blank slate and registers the default portrait and every non-null built-in
    /// portrait with PortraitViewControl.
    /// </summary>
    protected override void OnWorldControlDataDelegateStart()
    {
        TransitionToBlankSlate();
        PortraitViewControl.AddInternalTextureAsset(defaultPortrait);
        if (internalPortraits != null && internalPortraits.Length > 0)
        {
            foreach (InternalCharacterPortrait iport in internalPortraits)
            {
                if (iport.Portrait != null)
                    PortraitViewControl.AddInternalTextureAsset(iport.Portrait);
            }
        }
    }

    public static void ClearUsedPortraits()
    {
        Instance.usedPortraits.Clear();
    }

    /// <summary>
    /// Age below 30 picks Young, above 40 picks Old, and 30 to 40 inclusive flips a coin, because
    /// Random.Range(0, 2) on ints returns 0 or 1. Any gender other than MALE maps to Female. For
    /// example, a 35-year-old female draws only from unused Female portraits of whichever age the
    /// coin gave. The chosen portrait is marked used. When none match, the default portrait is used
    /// and nothing is marked. The result is always a new copy made by Instantiate, not the asset
    /// itself.
    /// </summary>
    public static Texture2D GetUnusedPortraitForDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
        PortraitGender gender = PortraitGender.Male;
        PortraitAge age = PortraitAge.Young;
        DeadnautAgentGameModel deadnautGameModel = deadnaut.GetGameModel<DeadnautAgentGameModel>();
        gender = deadnautGameModel.gender == AgentTemplate.Genders.MALE ? PortraitGender.Male : PortraitGender.Female;
        if (deadnautGameModel.age < 30)
            age = PortraitAge.Young;
        else if (deadnautGameModel.age > 40)
            age = PortraitAge.Old;
        else
            age = UnityEngine.Random.Range(0, 2) == 0 ? PortraitAge.Young : PortraitAge.Old;
        List<InternalCharacterPortrait> potentialPortraits = Instance.internalPortraits.Where((x) => x.Age == age && x.Gender == gender && !Instance.usedPortraits.Contains(x)).ToList();
        Texture2D retVal = Instance.defaultPortrait;
        if (potentialPortraits.Count > 0)
        {
            InternalCharacterPortrait icp = NumericUtilities.Random(potentialPortraits);
            retVal = icp.Portrait;
            Instance.usedPortraits.Add(icp);
        }

        return Instantiate(retVal);
    }

    public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
    {
        // ToDictionary throws if two entries share a phase, so each phase may appear only once in
        // the phases array.
        phasesDict = phases.ToDictionary(x => x.Phase, x => x);
        foreach (KeyValuePair<CharacterGenerationGameState.Phases, PhaseUserInterface> kvp in phasesDict)
        {
            SetAlpha(kvp.Value.PhaseFrame, 0.5f);
            if (kvp.Value.PhasePanel != null)
                kvp.Value.PhasePanel.gameObject.SetActive(false);
        }
        // Every phase starts dimmed to half alpha with its panel hidden; SetActivePhase later
        // lights one of them.
        updateRate = 0.1f;
        initialiseAfterGameState = typeof(CharacterGenerationGameState);
        suspendOnGameState = null;
    }
    public override void OnPostDataDelegateInitialisation()
    {
        // The four loops poll state on their own timers instead of reacting to events, so the UI
        // can lag changes by up to 0.1 seconds.
        StartSelfEnablingCoroutine(UpdateOptionContainer());
        StartSelfEnablingCoroutine(UpdateButtonVisibility());
        StartSelfEnablingCoroutine(UpdateStabilityButtons());
        StartSelfEnablingCoroutine(UpdateCropButton());
    }

    /// <summary>
    /// An active blank frame marks the blank slate as already shown, which makes repeated calls
    /// no-ops.
    /// </summary>
    public static void TransitionToBlankSlate()
    {
        if (Instance.blankFrame.gameObject.activeInHierarchy)
            return;
        foreach (ViewControl control in Instance.fadedForBlankSlate)
            control.ApplyPerMaterialProperty("_Alpha", 0.5f);
        foreach (ViewControl control in Instance.hiddenForBlankSlate)
            control.gameObject.SetActive(false);
        Instance.blankFrame.gameObject.SetActive(true);
    }

    /// <summary>
    /// Restores each faded control to its own starting alpha rather than to 1, and repositions the
    /// hidden controls around reactivating them.
    /// </summary>
    public static void TransitionFromBlankSlate()
    {
        if (!Instance.blankFrame.gameObject.activeInHierarchy)
            return;
        Instance.blankFrame.gameObject.SetActive(false);
        foreach (ViewControl control in Instance.fadedForBlankSlate)
            control.ApplyPerMaterialProperty("_Alpha", control.StartingMaterialBlockAlpha);
        foreach (ViewControl control in Instance.hiddenForBlankSlate)
        {
            control.ApplyPositioning(false);
            control.gameObject.SetActive(true);
            control.ApplyPositioning(false);
        }
    }

    /// <summary>
    /// Dims every phase, then lights only the requested one. The phase must be in phasesDict and
    /// must have a non-null panel; the lookup and the panel access have no guard. The option tints
    /// are refreshed at once instead of waiting for the next poll.
    /// </summary>
    public static void SetActivePhase(CharacterGenerationGameState.Phases phase)
    {
        foreach (KeyValuePair<CharacterGenerationGameState.Phases, PhaseUserInterface> kvp in phasesDict)
        {
            SetAlpha(kvp.Value.PhaseFrame, 0.5f);
            if(kvp.Value.PhasePanel!=null)
                kvp.Value.PhasePanel.gameObject.SetActive(false);
        }

        SetAlpha(phasesDict[phase].PhaseFrame, 1.0f);
        phasesDict[phase].PhasePanel.gameObject.SetActive(true);
        phasesDict[phase].PhasePanel.ApplyPositioning(false);

        // ensure all world control dependant stuff is fine
        DataDelegate.Update();        
        UpdateContainer();
    }

    /// <summary>
    /// Applies the alpha to the parent and every ViewControl below it, since
    /// GetComponentsInChildren includes the parent itself.
    /// </summary>
    private static void SetAlpha(ViewControl parent, float alpha)
    {
        foreach (ViewControl vc in parent.GetComponentsInChildren<ViewControl>())
        {
            vc.ApplyPerMaterialProperty("_Alpha", alpha);
        }
    }

    /// <summary>
    /// Polls every 0.05 seconds and does nothing while no character is being created. Cropping is
    /// offered only when the preview shows a portrait that is not the default asset; the comparison
    /// is by object identity.
    /// </summary>
    private IEnumerator UpdateCropButton()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.05f);
        while (true)
        {
            if (CharacterGenerationGameState.CurrentCharacter != null)
            {
                if (portraitPreview.Portrait == null || portraitPreview.Portrait == DefaultPortrait)
                    cropPortraitButton.gameObject.SetActive(false);
                else
                    cropPortraitButton.gameObject.SetActive(true);
            }
            yield return wfs;
        }
    }

    public static bool IsEditingPortrait
    {
        get { return PortraitPreviewViewControl.IsEditInProgress; }
    }

    /// <summary>
    /// Saves the current edit data first so that EndPortraitEditing(true) can roll back. The label
    /// changes only while the crop button is shown.
    /// </summary>
    public static void StartPortraitEditing()
    {
        previousImageData = PortraitPreviewViewControl.GetImageEditData();
        PortraitPreviewViewControl.StartEditing();
        if (Instance.cropPortraitButton.gameObject.activeSelf && Instance.cropPortraitButton.gameObject.activeInHierarchy)
            Instance.cropPortraitButton.SetText("Finish");
    }

    /// <summary>
    /// Does nothing unless an edit is in progress. A commit pushes the final edit data to the
    /// current character's crew box and portrait file name, and a cancel restores the data saved at
    /// start.
    /// </summary>
    public static void EndPortraitEditing(bool cancel = false)
    {
        if (PortraitPreviewViewControl.IsEditInProgress)
        {           
            PortraitPreviewViewControl.EndEditing(cancel);
            if (Instance.cropPortraitButton.gameObject.activeSelf && Instance.cropPortraitButton.gameObject.activeInHierarchy)
                Instance.cropPortraitButton.SetText("Crop & Scale");

            if (!cancel)
            {
                CrewBoxContainerViewControl.UpdateCrewBox(CharacterGenerationGameState.CurrentCharacter, null, PortraitPreviewViewControl.GetImageEditData());
                CharacterGenerationGameState.UpdateCurrentCharacterPortraitFileNameWithEdit(PortraitPreviewViewControl.GetImageEditData());
            }
            else
                PortraitPreviewViewControl.SetImageEditData(previousImageData);
        }
    }

    /// <summary>
    /// Rebuilds a map of the five situation preferences on each poll. The stored values map -1 to
    /// Neutral, 0 to Negative and 1 to Positive, and any other value to None. Each button is
    /// toggled on only when its own setting matches. For example, a COMBAT value of 1 lights only
    /// the COMBAT button whose setting is Positive. Each button's EnvironmentFactor must be one of
    /// the five keys, or the lookup throws.
    /// </summary>
    private IEnumerator UpdateStabilityButtons()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        Dictionary<AgentManager.SituationFactors, int> stabilitySettings = new Dictionary<AgentManager.SituationFactors, int>();
        while (true)
        {
            if (CharacterGenerationGameState.CurrentCharacter != null)
            {
                stabilitySettings.Clear();
                stabilitySettings.Add(AgentManager.SituationFactors.ISOLATION, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
                stabilitySettings.Add(AgentManager.SituationFactors.COLLAPSE, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
                stabilitySettings.Add(AgentManager.SituationFactors.CONFINEMENT, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
                stabilitySettings.Add(AgentManager.SituationFactors.DEATH, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.DEATH]);
                stabilitySettings.Add(AgentManager.SituationFactors.COMBAT, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COMBAT]);
                for (int i = 0; i < stabilityButtons.Length; ++i)
                {
                    CharGenStabilityOption option = stabilityButtons[i];
                    int value = stabilitySettings[option.EnvironmentFactor];
                    CharGenStabilityOption.SituationSettings setting = CharGenStabilityOption.SituationSettings.None;
                    if (value == -1)
                        setting = CharGenStabilityOption.SituationSettings.Neutral;
                    else if (value == 0)
                        setting = CharGenStabilityOption.SituationSettings.Negative;
                    else if (value == 1)
                        setting = CharGenStabilityOption.SituationSettings.Positive;
                    option.SetToggleState(setting == option.SituationSetting);
                }
            }
            yield return wfs;
        }
    }

    private IEnumerator UpdateButtonVisibility()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        while (true)
        {
            nextPhaseButton.gameObject.SetActive(CharacterGenerationGameState.CanMoveToNextPhase);
            previousPhaseButton.gameObject.SetActive(CharacterGenerationGameState.CanMoveToPreviousPhase);
            yield return wfs;
        }
    }

    private IEnumerator UpdateOptionContainer()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        while (true)
        {
            UpdateContainer();
            yield return wfs;
        }
    }

    /// <summary>
    /// Tints each option in the current phase's list: white for Available, gray for Unavailable,
    /// yellow for Selected. Any other state leaves the colour unchanged. Values that are not a
    /// BackstoryOption are passed on as null because of the as cast.
    /// </summary>
    private static void UpdateContainer()
    {
        if (phasesDict != null)
        {
            ContainerViewControl container = phasesDict[CharacterGenerationGameState.CurrentPhase].OptionContainer;
            if (container != null)
            {
                foreach (KeyValuePair<ViewControl, object> kvp in container.ControlsToObjects)
                {
                    ViewControl vc = kvp.Key;
                    CharacterGenerationGameState.OptionStates state = CharacterGenerationGameState.GetOptionState(kvp.Value as BackstoryOption);
                    if (state == CharacterGenerationGameState.OptionStates.Available)
                        vc.ApplyPerMaterialProperty("_FaceColor", Color.white);
                    else if (state == CharacterGenerationGameState.OptionStates.Unavailable)
                        vc.ApplyPerMaterialProperty("_FaceColor", Color.gray);
                    else if (state == CharacterGenerationGameState.OptionStates.Selected)
                        vc.ApplyPerMaterialProperty("_FaceColor", Color.yellow);
                }
            }            
        }             
    }
}
