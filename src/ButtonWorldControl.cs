/*
 * Drives a physical button in the 3D world that acts as a momentary, toggle or radio button. A
 * left mouse-down, or a call to SendButtonDown, starts the ButtonPressAnimation coroutine. That
 * coroutine picks the on animation, the off animation or both from the button type and current
 * state, and keeps isButtonOn in step. The two animation coroutines slide the transform 0.025
 * units along its forward axis and drive the material's "_Lerp" property, with a smaller value
 * used as a hover tint. Radio buttons share arrays through a static name-keyed registry, and
 * pressing one turns its lit peers off through TurnButtonOff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(BoxCollider))]
public class ButtonWorldControl : WorldControl
{
    public enum ButtonTypes
    {
        Default,
        Toggle,
        Radio,
    }

    /// <summary>
    /// Hidden from the inspector; outside play mode OnUserInterfaceObjectValidate keeps it equal to
    /// buttonStartsOn.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    bool isButtonOn;

    [SerializeField]
    bool buttonStartsOn;

    [SerializeField]
    ButtonTypes buttonType;

    [SerializeField]
    string buttonGroupName;

    /// <summary>
    /// Members of this button's radio set; it may be left empty and filled from the registry by
    /// name on the first update.
    /// </summary>
    [SerializeField]
    ButtonWorldControl[] buttonGroup;

    [SerializeField]
    WorldControlInteractionScript onInteractionHandler;

    /// <summary>
    /// Material "_Lerp" value used while the pointer is over an unlit button; the on animation also
    /// starts its tint from this offset.
    /// </summary>
    float hoverLerp = 0.15f;

    /// <summary>
    /// Set on the first update so the registry lookup happens only once.
    /// </summary>
    bool configuredButtonGroup;

    /// <summary>
    /// True between a left press and its release or a mouse exit; a Default button stays pressed in
    /// while it is set.
    /// </summary>
    bool mouseButtonDown;
    /// <summary>
    /// True while either movement coroutine runs; presses that arrive then start no new sequence.
    /// </summary>
    bool animating;
    /// <summary>
    /// Marks a pending switch-off requested through TurnButtonOff rather than by this button's own
    /// press.
    /// </summary>
    bool isInternalOff;
    /// <summary>
    /// True while ButtonPressAnimation runs a sequence, so a second sequence cannot start alongside
    /// it.
    /// </summary>
    bool processingAnimations;
    /// <summary>
    /// Lets only one TurnButtonOff request at a time spin until the button is idle.
    /// </summary>
    bool waiting;


    /// <summary>
    /// Static registry shared by every button: the first radio button to start with a non-empty
    /// group claims the name (replacing an entry whose buttons have been destroyed), and later
    /// buttons with the same name reuse that array.
    /// </summary>
    static Dictionary<string, ButtonWorldControl[]> buttonGroups = new Dictionary<string, ButtonWorldControl[]>();


    public static ButtonWorldControl[] GetButtonGroup(string groupName)
    {
        ButtonWorldControl[] group = new ButtonWorldControl[0];

        // TryGetValue sets the out value to null on a miss, so an empty array is put back and
        // callers get a non-null result for unknown names.
        if (!buttonGroups.TryGetValue(groupName, out group))
        {
            group = new ButtonWorldControl[0];
        }

        return group;
    }


    public ButtonTypes ButtonType
    {
        get
        {
            return buttonType;
        }
    }

    public bool IsButtonOn
    {
        get
        {
            return isButtonOn;
        }
    }

    public void SetButtonState(bool isOn)
    {
        isButtonOn = isOn;
    }

    protected override void OnWorldControlStart()
    {
        if (rigidbody == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }

        // The button is moved by writing transform.position each frame, so the body is kinematic
        // with no gravity and the object is not marked static.
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;

        gameObject.isStatic = false;

        if (collider == null)
        {
            gameObject.AddComponent<BoxCollider>();
        }

        ButtonWorldControl[] registeredGroup;

        // Registers this radio button's own array when the name is free or the stored entry is
        // stale, e.g. an array whose first button has been destroyed (destroyed Unity objects
        // compare equal to null). When several buttons carry arrays for one name, the first to
        // start keeps it.
        if (buttonType == ButtonTypes.Radio &&
            !string.IsNullOrEmpty(buttonGroupName) &&
            buttonGroup != null &&
            buttonGroup.Length > 0 &&
            (!buttonGroups.TryGetValue(buttonGroupName, out registeredGroup) ||
             registeredGroup.Length == 0 || registeredGroup[0] == null))
        {
            buttonGroups[buttonGroupName] = buttonGroup;
        }

        // Replaces any serialised handler with the one found on this object, which may be null.
        onInteractionHandler = GetComponent<WorldControlInteractionScript>();

        // Only the tint reflects a button that starts on; its position is not pressed in here.
        if (isButtonOn)
        {
            ApplyPerMaterialProperty("_Lerp", 1f);
        }
    }
    protected override void OnUserInterfaceObjectUpdate()
    {
        // Runs only once. A button with a group name but no array of its own takes the array
        // registered under that name, so its radio presses can switch peers off; if no entry
        // exists at that moment it stays ungrouped, since the lookup is not retried.
        if (configuredButtonGroup == false)
        {
            configuredButtonGroup = true;

            if (string.IsNullOrEmpty(buttonGroupName) == false)
            {
                if (buttonGroup == null || (buttonGroup != null && buttonGroup.Length == 0))
                {
                    if (buttonGroups.ContainsKey(buttonGroupName))
                    {
                        buttonGroup = buttonGroups[buttonGroupName];
                    }
                }
            }
        }
    }

    protected bool IsMouseButtonDown
    {
        get
        {
            return mouseButtonDown;
        }
    }

    /// <summary>
    /// Simulates a left press from code. No mouse-up will follow, so the flag is cleared at once,
    /// and a Default button does not wait for a release in ButtonPressAnimation but springs back on
    /// its own.
    /// </summary>
    public void SendButtonDown()
    {
        OnUserInterfaceObjectMouseButtonDown(new MouseInputState { LeftMouseButton = true });
        mouseButtonDown = false;
    }
    protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
    {
        // The handler can veto the press; with no handler every left press is accepted.
        if (onInteractionHandler != null && onInteractionHandler.IsInteractionValid() == false)
        {
            return;
        }

        if (!inputState.LeftMouseButton)
        {
            return;
        }

        mouseButtonDown = true;

        // The handler is notified even when an animation is already running and no new sequence
        // starts.
        if (onInteractionHandler != null)
        {
            onInteractionHandler.OnInteraction(this, inputState, null);
        }

        if (animating == false)
        {
            StartCoroutine(ButtonPressAnimation(false));
        }
    }

    protected override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
    {
        if (onInteractionHandler != null && onInteractionHandler.IsInteractionValid() == false)
        {
            return;
        }

        if (!inputState.LeftMouseButton)
        {
            return;
        }

        // Clearing this lets a held Default button run its off animation.
        mouseButtonDown = false;

        if (onInteractionHandler != null)
        {
            onInteractionHandler.OnInteractionMouseUp(this, inputState);
        }
    }

    protected override void OnUserInterfaceObjectValidate()
    {
        // Editor-only sync. When buttonStartsOn is edited, the state follows it with an immediate
        // animation, and the tint is set directly.
        if (Application.isPlaying == false)
        {
            if (rigidbody != null)
            {
                rigidbody.useGravity = false;
                rigidbody.isKinematic = true;
            }

            gameObject.isStatic = false;

            if (buttonStartsOn == true && isButtonOn == false)
            {
                // With immediate true the lerp starts at 1, so the do-while body runs once and the
                // transform jumps the full 0.025 units each time the state flips.
                StartCoroutine(RunButtonOnAnimation(true));

                isButtonOn = true;
            }
            else if (buttonStartsOn == false && isButtonOn == true)
            {
                StartCoroutine(RunButtonOffAnimation(true));

                isButtonOn = false;
            }

            if (isButtonOn == true)
            {
                ApplyPerMaterialProperty("_Lerp", 1f);
            }
            else
            {
                ApplyPerMaterialProperty("_Lerp", 0f);
            }
        }
    }

    protected override void OnUserInterfaceObjectMouseOver()
    {
        if (isButtonOn == false && animating == false)
        {
            if (buttonType == ButtonTypes.Toggle && isButtonOn == false || buttonType != ButtonTypes.Toggle)
            {
                ApplyPerMaterialProperty("_Lerp", hoverLerp);
            }
        }
    }

    protected override void OnUserInterfaceObjectMouseExit()
    {
        // Leaving the button counts as a release: the flag is cleared and the handler gets a
        // synthetic left mouse-up, so a held Default button springs back.
        mouseButtonDown = false;

        if (onInteractionHandler != null)
        {
            onInteractionHandler.OnInteractionMouseUp(this, new MouseInputState { LeftMouseButton = true });
        }

        // Resets the tint for an unlit non-Toggle button that is not animating, and for an unlit
        // Toggle button even mid-animation.
        if (isButtonOn == false && animating == false && buttonType != ButtonTypes.Toggle && isButtonOn == false ||
            buttonType == ButtonTypes.Toggle && isButtonOn == false)
        {
            ApplyPerMaterialProperty("_Lerp", 0f);
        }
    }
    /// <summary>
    /// Called on radio peers. The request waits until this button's current sequence and animation
    /// finish before switching it off.
    /// </summary>
    public void TurnButtonOff()
    {
        isInternalOff = true;

        StartCoroutine(ButtonPressAnimation(true));
    }

    IEnumerator RunButtonOnAnimation(bool immediate = false)
    {
        animating = true;

        // Starting at 0 plays the full animation; starting at 1 finishes after one pass.
        float lerp = immediate == false ? 0f : 1f;

        Vector3 startPosition = transform.position;
        // The pressed position is 0.025 units behind the start along the forward axis; the off
        // animation moves the same distance back.
        Vector3 endPosition = startPosition + (-transform.forward * 0.025f);

        float speed = 10f;

        isButtonOn = true;

        UserInterfaceManager.PlayWorldButtonDownSoundEffect();

        do
        {
            transform.position = Vector3.Slerp(startPosition, endPosition, lerp);
            // The lerp gains deltaTime × 10 per frame, about 0.167 at 60 frames per second, so the
            // press takes about six frames. Mathf.Min clamps it to exactly 1 so the loop's
            // equality test ends.
            lerp = Mathf.Min(lerp + Time.deltaTime * speed, 1f);

            // The tint starts from the hover level: at lerp 0.5 it is min(1, 0.65) = 0.65.
            ApplyPerMaterialProperty("_Lerp", Mathf.Min(1f, lerp + hoverLerp));

            yield return null;
        }
        while (lerp != 1);

        ApplyPerMaterialProperty("_Lerp", 1f);

        // Each frame's position used the lerp from before that frame's step, so the end position
        // is set here.
        transform.position = endPosition;

        animating = false;
    }

    IEnumerator RunButtonOffAnimation(bool immediate = false)
    {
        animating = true;

        float lerp = immediate == false ? 0f : 1f;

        Vector3 startPosition = transform.position;
        Vector3 endPosition = startPosition + (transform.forward * 0.025f);

        float speed = 10f;

        // Radio buttons play no release sound, including when a peer switches them off.
        if (buttonType != ButtonTypes.Radio)
        {
            UserInterfaceManager.PlayWorldButtonUpSoundEffect();
        }

        do
        {
            transform.position = Vector3.Slerp(startPosition, endPosition, lerp);
            lerp = Mathf.Min(lerp + Time.deltaTime * speed, 1f);

            float hoverLerpVal = IsMouseOver == true ? hoverLerp : 0f;

            // The tint fades down from 1 but stays at the hover level while the pointer is over
            // the button; at lerp 0.9 with hover it is max(0.1, 0.15) = 0.15.
            ApplyPerMaterialProperty("_Lerp", Mathf.Max(1f - lerp, hoverLerpVal));

            yield return null;
        }
        while (lerp != 1);

        if (IsMouseOver == true)
        {
            ApplyPerMaterialProperty("_Lerp", hoverLerp);
        }
        else
        {
            ApplyPerMaterialProperty("_Lerp", 0f);
        }

        transform.position = endPosition;

        animating = false;
    }

    IEnumerator ButtonPressAnimation(bool waitForIdle = false)
    {
        // A request with waitForIdle, from TurnButtonOff, first spins until idle. A second such
        // request arriving meanwhile skips the wait.
        if (waitForIdle == true && waiting == false)
        {
            waiting = true;

            // Block this press while either a sequence or an animation is running; once both
            // flags clear, fall through to the checks below.
            while (processingAnimations == true || animating == true)
            {
                yield return null;
            }

            waiting = false;
        }

        // Another sequence started in the meantime, so this request is dropped.
        if (processingAnimations == true)
        {
            yield break;
        }

        if (animating == false)
        {
            processingAnimations = true;

            // A pending internal switch-off is served first; its flag is cleared before the
            // animation starts.
            if (isButtonOn == true && isInternalOff == true)
            {
                isInternalOff = false;

                StartCoroutine(RunButtonOffAnimation());

                while (animating == true)
                {
                    yield return null;
                }

                isButtonOn = false;
            }
            else if (isInternalOff == false)
            {

                switch (buttonType)
                {
                    // Momentary: the button goes on, holds while the left button stays down, then
                    // comes back up and turns off.
                    case ButtonTypes.Default:
                        if (isButtonOn == false)
                        {
                            isButtonOn = true;

                            StartCoroutine(RunButtonOnAnimation());

                            while (animating == true)
                            {
                                yield return null;
                            }

                            while (mouseButtonDown == true)
                            {
                                yield return null;
                            }

                            StartCoroutine(RunButtonOffAnimation());

                            while (animating == true)
                            {
                                yield return null;
                            }

                            isButtonOn = false;
                        }
                        break;

                    // Each press flips the state; isButtonOn is cleared only after the off
                    // animation ends.
                    case ButtonTypes.Toggle:
                        if (isButtonOn == false)
                        {
                            isButtonOn = true;

                            StartCoroutine(RunButtonOnAnimation());

                            while (animating == true)
                            {
                                yield return null;
                            }
                        }
                        else
                        {
                            StartCoroutine(RunButtonOffAnimation());

                            while (animating == true)
                            {
                                yield return null;
                            }

                            isButtonOn = false;
                        }
                        break;

                    case ButtonTypes.Radio:
                        // A lit radio button ignores presses. An unlit one switches every other
                        // lit member of its array off, then turns on; without an array nothing
                        // happens.
                        if (isButtonOn == false && buttonGroup != null && buttonGroup.Length > 0)
                        {
                            foreach (ButtonWorldControl button in buttonGroup)
                            {
                                if (button != this && button.IsButtonOn == true)
                                {
                                    button.TurnButtonOff();
                                }
                            }

                            isButtonOn = true;

                            StartCoroutine(RunButtonOnAnimation());

                            while (animating == true)
                            {
                                yield return null;
                            }
                        }
                        break;
                }
            }

            // Cleared after any branch, which lets waiting TurnButtonOff requests proceed.
            processingAnimations = false;
        }
    }
}
