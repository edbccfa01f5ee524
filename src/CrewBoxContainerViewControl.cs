/*
 * Runs a scrolling column of crew boxes, one per CharacterGenerator, through a single static
 * instance taken from CharacterGenerationWorldControl.CrewBoxContainer. Static add, remove and
 * update calls look boxes up by generator. Removed boxes go onto a stack that the next add reuses
 * before cloning the template. At most five boxes are placed below the template from
 * currentCrewBoxIndex, which the up and down buttons and the mouse wheel move; layout is rebuilt
 * only when that index changes or a call forces it. Clicking a box marks it active and hands its
 * character, portrait and edit data to CharacterGenerationGameState.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class CrewBoxContainerViewControl : ViewControl
{
    #region Static Functions
    /// <summary>
    /// Number of boxes shown at once.
    /// </summary>
    private const int crewBoxSlots = 5;
    
    /// <summary>
    /// Set in Initialise; the other static methods reach the boxes through it.
    /// </summary>
    private static CrewBoxContainerViewControl instance;

    [SerializeField]
    private ButtonViewControl upButton;
    [SerializeField]
    private ButtonViewControl downButton;
    [SerializeField]
    private CrewBoxViewControl crewBoxTemplateControl;
       
    /// <summary>
    /// Returns a new set, so callers cannot change the container's map through it.
    /// </summary>
    public static HashSet<CharacterGenerator> LinkedGenerators { get { return new HashSet<CharacterGenerator>(instance.linkedCrewBoxes.Keys); } }

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
            return;

        Initialise();
    }
    

    /// <summary>
    /// Pool of hidden boxes waiting for reuse.
    /// </summary>
    private Stack<CrewBoxViewControl> availableCrewBoxes = new Stack<CrewBoxViewControl>(10);
    /// <summary>
    /// Display order: boxes are shown in this list's order.
    /// </summary>
    private List<CrewBoxViewControl> activeCrewBoxes = new List<CrewBoxViewControl>(10);
    /// <summary>
    /// One box per generator; adding a generator that already has a box throws on Add.
    /// </summary>
    private Dictionary<CharacterGenerator, CrewBoxViewControl> linkedCrewBoxes = new Dictionary<CharacterGenerator, CrewBoxViewControl>(10);
    /// <summary>
    /// Lets a click check cheaply that the clicked child is one of the live boxes.
    /// </summary>
    private HashSet<CrewBoxViewControl> crewBoxActiveSet = new HashSet<CrewBoxViewControl>();

    /// <summary>
    /// Compared with currentCrewBoxIndex each update to detect scrolling.
    /// </summary>
    private int previousCrewBoxIndex;
    private int currentCrewBoxIndex;
    private float boxHeight;

    /// <summary>
    /// Static guard so setup runs once.
    /// </summary>
    private static bool initialised;

    private static void Initialise()
    {
        if (initialised)
            return;

        if (instance == null)
            instance = CharacterGenerationWorldControl.CrewBoxContainer;

        instance.upButton.gameObject.SetActive(false);
        instance.downButton.gameObject.SetActive(false);
        // Refreshes the template's bounds before its height is read.
        instance.crewBoxTemplateControl.ForcePositionAndBoundsUpdate();
        // Row height is the template's view height plus its visual bounds adjustment, measured
        // once and used for every row.
        instance.boxHeight = instance.crewBoxTemplateControl.ViewBounds.size.y + instance.crewBoxTemplateControl.VisualBoundsModifier.y;
        instance.crewBoxTemplateControl.gameObject.SetActive(false);

        initialised = true;
    }

    public static void AddCrewBox(CharacterGenerator character, Texture2D originalPortrait, bool setAsActive = false, Vector4 imageData = default(Vector4))
    {
        //If they didn't supply an image data, they want default (this is the only way that args that aren't constant can have default values)
        if (imageData == default(Vector4))
        {
            imageData = new Vector4(1.0f, 1.0f, 0f, 0f);
        }

        Initialise();
        CrewBoxViewControl control;
        // Check if any cached to prevent creating a new one.
        if (instance.availableCrewBoxes.Count > 0)
        {
            control = instance.availableCrewBoxes.Pop();
        }
        else
        {
            GameObject copy = GameObject.Instantiate(instance.crewBoxTemplateControl.gameObject);
            // A new clone stays hidden until UpdateCrewBoxes places it.
            copy.SetActive(false);
            control = copy.GetComponent<CrewBoxViewControl>();
        }
        control.transform.parent = instance.transform;
        control.transform.localRotation = Quaternion.identity;
        control.ConfigureCrewBox(character, originalPortrait, imageData);
        instance.activeCrewBoxes.Add(control);
        instance.linkedCrewBoxes.Add(character, control);
        instance.crewBoxActiveSet.Add(control);
        if (setAsActive)
        {
            instance.SetActiveCrewBox(control);
        }
        // Forced layout; the new box is at the end of the list and shows only if it falls inside
        // the current window.
        instance.UpdateCrewBoxes(true);
    }

    public static void RemoveCrewBox(CharacterGenerator character)
    {
        CrewBoxViewControl control;
        if (instance.linkedCrewBoxes.TryGetValue(character, out control))
        {
            // Cleared before pooling so a reused box does not come back marked as selected.
            control.IsActive = false;
            control.gameObject.SetActive(false);
            instance.linkedCrewBoxes.Remove(character);
            instance.activeCrewBoxes.Remove(control);
            instance.availableCrewBoxes.Push(control);
            instance.crewBoxActiveSet.Remove(control);
            instance.UpdateCrewBoxes(true);
        }
    }

    public static void UpdateCrewBox(CharacterGenerator character, Texture2D originalPortrait, Vector4 imageData)
    {
        CrewBoxViewControl control;
        if (instance.linkedCrewBoxes.TryGetValue(character, out control))
        {
            // Reconfigures portrait and edit data; the overload below only refreshes the box's
            // text.
            control.ConfigureCrewBox(character, originalPortrait, imageData);
        }
    }

    public static void UpdateCrewBox(CharacterGenerator character)
    {
        CrewBoxViewControl control;
        if (instance.linkedCrewBoxes.TryGetValue(character, out control))
        {
            control.UpdateCharacter();
        }
    }

    #endregion

    public override void OnViewControlUpdate()
    {
        // Each frame lays out only if the scroll index moved.
        UpdateCrewBoxes();
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (child == null)
            return;

        CrewBoxViewControl crewBoxChild = child as CrewBoxViewControl;
        // Buttons are checked before boxes, and clicks on other children are ignored.
        if (child == upButton)
        {
            currentCrewBoxIndex = Mathf.Max(0, currentCrewBoxIndex - 1);
        }
        else if (child == downButton)
        {
            // The index is clamped to count minus five and not below 0; e.g. 7 boxes allow 0 to 2.
            currentCrewBoxIndex = Mathf.Min(Mathf.Max(0, activeCrewBoxes.Count - crewBoxSlots), currentCrewBoxIndex + 1);
        }
        else if (crewBoxChild != null && crewBoxActiveSet.Contains(crewBoxChild))
        {
            SetActiveCrewBox(crewBoxChild);
        }
    }

    public override void OnViewControlMouseOver(ViewControl child = null)
    {
        // A positive wheel value scrolls toward the first box.
        if (UserInterfaceObject.MouseWheel > 0f)
        {
            currentCrewBoxIndex = Mathf.Max(0, currentCrewBoxIndex - 1);
        }
        else if (UserInterfaceObject.MouseWheel < 0f)
        {
            currentCrewBoxIndex = Mathf.Min(Mathf.Max(0, activeCrewBoxes.Count - crewBoxSlots), currentCrewBoxIndex + 1);
        }
    }

    #region Update Logic
    /// <summary>
    /// Only one box is marked active; the others are cleared.
    /// </summary>
    private void SetActiveCrewBox(CrewBoxViewControl crewBox)
    {
        foreach (CrewBoxViewControl box in activeCrewBoxes)
        {
            if (crewBox == box)
                box.IsActive = true;
            else
                box.IsActive = false;
        }
        CharacterGenerationGameState.SetCurrentCharacter(crewBox.LinkedCharacterGenerator, crewBox.LinkedCharacterPortrait, crewBox.PortraitControl.GetImageEditData());
    }

    private void UpdateCrewBoxes(bool force = false)
    {
        // Boxes from the index to index + 4 are stacked down from the template's position one
        // boxHeight apart. E.g. index 2 with 8 boxes shows boxes 2 to 6 and hides 0, 1 and 7.
        if (force || currentCrewBoxIndex != previousCrewBoxIndex)
        {
            Vector3 position = crewBoxTemplateControl.transform.position;
            for (int index = 0; index < activeCrewBoxes.Count; index++)
            {
                CrewBoxViewControl crewBox = activeCrewBoxes[index];
                if (index >= currentCrewBoxIndex && index < currentCrewBoxIndex + crewBoxSlots)
                {
                    crewBox.transform.position = position;
                    position += -transform.up * boxHeight;
                    crewBox.gameObject.SetActive(true);
                }
                else
                {
                    crewBox.gameObject.SetActive(false);
                }
            }

            // Each button shows only when there are boxes beyond that end of the window.
            upButton.gameObject.SetActive(currentCrewBoxIndex > 0);
            downButton.gameObject.SetActive(currentCrewBoxIndex + crewBoxSlots < activeCrewBoxes.Count);

            previousCrewBoxIndex = currentCrewBoxIndex;
        }
    }
    #endregion
}
