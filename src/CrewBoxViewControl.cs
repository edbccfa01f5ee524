/*
 * Shows one crew member as a portrait, a formatted name and a roster toggle button, with other
 * child controls fading by selection and hover. The container calls ConfigureCrewBox or
 * UpdateCharacter, which set updateControl, and the next update rebuilds the name and button
 * label. Clicking the button flips the character's active state in the roster manager and queues
 * the same refresh.
 */
using UnityEngine;
using TMPro;

public class CrewBoxViewControl : ViewControl
{
    #region dependents
    /// <summary>
    /// Read only by OnViewControlValidate, to preview the name in the editor.
    /// </summary>
    [Multiline]
    public string Text = "Crew member";
    private CharacterGenerator linkedCharacterGenerator;
    private Texture2D linkedCharacterPortrait;
    [SerializeField]
    private PortraitViewControl portraitControl;
    [SerializeField]
    private LabelViewControl nameControl;
    [SerializeField]
    private FrameViewControl backgroundFrameViewControl;
    [SerializeField]
    private ButtonViewControl activeButton;

    private bool isActive;
    #endregion

    /// <summary>
    /// Dirty flag; the name and button label are rebuilt on the next update and the flag is
    /// cleared.
    /// </summary>
    private bool updateControl;

    public CharacterGenerator LinkedCharacterGenerator { get { return linkedCharacterGenerator; } }
    public Texture2D LinkedCharacterPortrait { get { return linkedCharacterPortrait; } }
    public PortraitViewControl PortraitControl { get { return portraitControl; } }

    public bool IsActive { get { return isActive; } set { isActive = value; } }

    public override void OnViewControlValidate()
    {
        if (nameControl != null)
        {
            nameControl.Text = Text;
        }
    }

    /// <summary>
    /// Collected on the first play-mode update; children added later are not seen.
    /// </summary>
    private ViewControl[] cachedChildren = null;

    public override void OnViewControlUpdate()
    {
        if (!Application.isPlaying)
            return;

        if(cachedChildren == null)
        {
            cachedChildren = GetComponentsInChildren<ViewControl>();
        }
        for (int i = 0; i < cachedChildren.Length; i++)
        {
            // Name, portrait and button never fade; only the remaining children do.
            if (cachedChildren[i] == nameControl || cachedChildren[i] == portraitControl || cachedChildren[i]==activeButton)
                continue;

            // An active box passes a step far larger than the hover rate of 3.5 per second;
            // otherwise hover fades in and no hover fades out.
            if (isActive)
                cachedChildren[i].Fade(float.MaxValue * Time.deltaTime, float.NaN, 0.9f);
            else
                if (IsMouseOver)
                    cachedChildren[i].Fade(3.5f * Time.deltaTime, float.NaN, 0.9f);
                else
                    cachedChildren[i].Fade(-3.5f * Time.deltaTime, float.NaN, 0.9f);
        }

        if (updateControl)
        {
            updateControl = false;

            // Try to guess at what they actually wanted for a name.
            string firstName = linkedCharacterGenerator.DeadnautInProgress.FirstName.Trim();
            string secondName = linkedCharacterGenerator.DeadnautInProgress.SecondName.Trim();
            // E.g. first "Ada" and second "Lane" give "Lane, A."; if the two match or one is
            // empty, whichever is non-empty is used.
            if (firstName != secondName && firstName.Length > 0 && secondName.Length > 0)
                nameControl.Text = string.Format("{0}, {1}.", secondName, firstName.Substring(0, 1));
            else
                nameControl.Text = firstName.Length > 0 ? firstName : secondName;
            // The name label is hidden when empty or when it reads "enter name" in any letter
            // case.
            if (string.IsNullOrEmpty(nameControl.Text) || nameControl.Text.ToLower() == "enter name")
                nameControl.gameObject.SetActive(false);
            else
                nameControl.gameObject.SetActive(true);

            // The button label reflects the roster state, not the box's IsActive selection.
            activeButton.SetText(IsActiveOnRoster() ? "Active" : "Inactive");
            
        }
    }

    private bool IsActiveOnRoster()
    {
        // A box with no character counts as inactive.
        if (linkedCharacterGenerator == null) return false;
        var rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;
        return rosterManager.IsActive(linkedCharacterGenerator.DeadnautInProgress);
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        // Only a left click on the toggle button changes roster state.
        if (inputState.LeftMouseButton && child == activeButton)
        {
            if (linkedCharacterGenerator == null) return;

            var rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;
            bool isNewActiveState = !IsActiveOnRoster();
            rosterManager.SetActive(linkedCharacterGenerator.DeadnautInProgress, isNewActiveState);
            
            // Refreshes the button label on the next update.
            updateControl = true;
        }
    }

    public void ConfigureCrewBox(CharacterGenerator character, Texture2D originalPortrait, Vector4 imageData)
    {
        UpdateCharacter(character);
        UpdatePortrait(originalPortrait, imageData);
    }

    public void UpdateCharacter(CharacterGenerator character)
    {
        linkedCharacterGenerator = character;
        updateControl = true;
    }

    public void UpdateCharacter()
    {
        // Does nothing until a character is linked.
        if(linkedCharacterGenerator != null)
            updateControl = true;
    }

    public void UpdatePortrait(Texture2D portrait, Vector4 imageData)
    {
        // A null portrait keeps the current image, but the edit data is still applied.
        if (portrait != null)
        {
            portraitControl.LoadImage(portrait);
            linkedCharacterPortrait = portrait;
        }
        portraitControl.SetImageEditData(imageData);
    }

    public override void OnViewControlEnable()
    {
        // Children are not collected before the first update, so there is nothing to fade yet.
        if (cachedChildren == null) return;

        for (int i = 0; i < cachedChildren.Length; i++)
        {
            if (cachedChildren[i] == nameControl || cachedChildren[i] == portraitControl || cachedChildren[i] == activeButton)
                continue;

            // On enable the fading children jump straight to the active or inactive look, using
            // huge positive or negative steps.
            if (isActive)
                cachedChildren[i].Fade(float.MaxValue * Time.deltaTime, float.NaN, 0.9f);
            else
                cachedChildren[i].Fade(float.MinValue * Time.deltaTime, float.NaN, 0.9f);
        }
    }
}
