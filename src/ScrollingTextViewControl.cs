/*
 * Scrolls a label vertically inside this control by shifting the label's anchor offset between its
 * starting top offset and a computed maximum. Up and down arrow children are shown only when there
 * is room to move that way. Input comes from three sources, and each feeds an offset into
 * DoScrollUpdate: the mouse wheel while hovering, a held left click on an arrow, or a right-button
 * drag that lasts until any mouse-up. Every DoScrollUpdate call also pushes the clip rectangle and
 * fade values to the label's material.
 */
using UnityEngine;

public class ScrollingTextViewControl : ViewControl
{
    enum ScrollButtonModes
    {
        None,
        Down,
        Up
    }

    [SerializeField]
    LabelViewControl textControl;
    [SerializeField]
    TextureViewControl upArrow;
    [SerializeField]
    TextureViewControl downArrow;

    [SerializeField]
    Vector2 clippingFadeoff;

    /// <summary>
    /// Distance scrolled from the top, kept between 0 and the current maximum; -1 asks the next
    /// DoScrollUpdate to jump to the end.
    /// </summary>
    [SerializeField]
    float scrollPosition;
    [SerializeField]
    float textTopOffset;
    [SerializeField]
    float maxScrollOffset;

    [SerializeField]
    bool goToEndOnUpdate;

    bool initialised;

    bool dragging;
    ScrollButtonModes scrollButtonMode;

    public string Text
    {
        get { return textControl.Text; }
        set
        {
            if (value != textControl.Text)
            {
                textControl.Text = value;

                if (goToEndOnUpdate)
                {
                    scrollPosition = -1.0f;
                }
                else
                {
                    scrollPosition = 0.0f;
                }

                DoScrollUpdate(true);
            }
        }
    }

    public void ResetTextMesh()
    {
        textControl.ResetTextMesh();
    }

    public override void OnViewControlStart()
    {
        // Every scroll position is added to this baseline, so a scroll of 0 puts the text back
        // where it was laid out.
        textTopOffset = textControl.AnchorOffset.y;
        UserInterfaceManager.OnGlobalMouseUp += UserInterfaceManager_OnGlobalMouseUp;
    }

    void UserInterfaceManager_OnGlobalMouseUp(UserInterfaceObject.MouseInputState inputState)
    {
        dragging = false;
    }

    public override void OnViewControlUpdate()
    {
        if (initialised && dragging)
        {
            float offset = -UserInterfaceObject.MouseDelta.y * 0.6f;
            DoScrollUpdate(false, offset);
        }
    }

    public override void OnViewControlLateUpdate()
    {
        // In edit mode this runs on every late update; in play mode it runs once, which enables
        // drag scrolling in OnViewControlUpdate.
        if (!Application.isPlaying || !initialised)
        {
            DoScrollUpdate(true);
            initialised = true;
        }
    }

    public override void OnViewControlMouseOver(ViewControl child = null)
    {
        float offset = -UserInterfaceObject.MouseWheel;

        // A held arrow overrides the wheel and moves 1 unit per second of frame time, with up
        // lowering the scroll position and down raising it.
        if (scrollButtonMode == ScrollButtonModes.Up)
        {
            offset = -1.0f * Time.deltaTime;
        }
        else if (scrollButtonMode == ScrollButtonModes.Down)
        {
            offset = 1.0f * Time.deltaTime;
        }

        DoScrollUpdate(false, offset);
    }

    public override void OnViewControlMouseExit(ViewControl child = null)
    {
        // Dragging stays set here, so a right-drag that leaves the control keeps scrolling until
        // the global mouse-up handler clears it.
        scrollButtonMode = ScrollButtonModes.None;
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (inputState.LeftMouseButton && child != null)
        {
            if (child == upArrow)
            {
                scrollButtonMode = ScrollButtonModes.Up;
            }
            else if (child == downArrow)
            {
                scrollButtonMode = ScrollButtonModes.Down;
            }
        }
        else if (inputState.RightMouseButton && IsMouseOver)
        {
            dragging = true;
        }
    }

    public override void OnViewControlMouseButtonUp(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        scrollButtonMode = ScrollButtonModes.None;

        dragging = false;
    }

    public override void OnViewControlValidate()
    {
        if (Application.isPlaying)
        {
            return;
        }

        DoScrollUpdate(true);
    }

    void DoScrollUpdate(bool force = false, float offset = 0.0f)
    {
        // We are enabling scroll to the end
        bool scrollEndActive = false;
        // The -1 request resets to 0 and forces an update; once maxScroll is known below, the
        // position jumps straight to it.
        if (scrollPosition == -1.0f)
        {
            scrollPosition = 0.0f;
            force = true;
            scrollEndActive = true;
        }

        float newScrollPosition = scrollPosition + offset;
        float maxScroll = 0.0f;

        // Without force, an offset of 0 skips layout, but the material values at the end are still
        // refreshed.
        if (force || newScrollPosition != scrollPosition)
        {
            Vector3 newTextAnchorOffset = textControl.AnchorOffset;
            float topOffsetMax = Mathf.Abs(AnchorOffset.y + clippingFadeoff.y);
            // Negative when the text, less its top offset, is taller than this control. Example:
            // view 10, text 14 and top offset 0 give -4; with anchor y 0, fade y 1 and
            // maxScrollOffset 0, maxScroll is 4 + 1 + 0 = 5.
            float clippingExtents = ViewBounds.size.y - (textControl.ViewBounds.size.y - textTopOffset);

            if (clippingExtents < 0.0f)
            {
                maxScroll = Mathf.Abs(clippingExtents) + topOffsetMax + maxScrollOffset;
            }

            if (scrollEndActive)
            {
                newScrollPosition = maxScroll;
                newTextAnchorOffset.y = textTopOffset + maxScroll;
            }
            else
            {
                // Text that fits has maxScroll 0, so this clamp pins it at textTopOffset.
                newTextAnchorOffset.y = Mathf.Clamp(textTopOffset + newScrollPosition, textTopOffset, textTopOffset + maxScroll);
            }

            textControl.AnchorOffset = newTextAnchorOffset;
            textControl.ApplyPositioning(false);

            scrollPosition = Mathf.Clamp(newScrollPosition, 0, maxScroll);

            // Reaching an end hides that arrow and cancels a held button for that direction.
            if (scrollPosition == 0.0f)
            {
                upArrow.gameObject.SetActive(false);

                if (scrollButtonMode == ScrollButtonModes.Up)
                {
                    scrollButtonMode = ScrollButtonModes.None;
                }
            }
            else
            {
                upArrow.gameObject.SetActive(true);
            }

            // If the max scroll is not exactly equal to 0 we need to update the down arrow
            if (maxScroll > 0 && scrollPosition != maxScroll)
            {
                downArrow.gameObject.SetActive(true);
            }
            else
            {
                downArrow.gameObject.SetActive(false);

                if (scrollButtonMode == ScrollButtonModes.Down)
                {
                    scrollButtonMode = ScrollButtonModes.None;
                }
            }

            // Empty text handling
            if (string.IsNullOrEmpty(textControl.Text))
            {
                // This runs after the arrows were set, so empty text always ends with both arrows
                // hidden and no scroll.
                downArrow.gameObject.SetActive(false);
                upArrow.gameObject.SetActive(false);

                scrollPosition = 0.0f;
                maxScroll = 0.0f;
                scrollButtonMode = ScrollButtonModes.None;
            }
        }

        // Update our clipping uniform values
        Vector3 topLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;
        // Half of Width and Height, scaled by BaseViewSizeIncrement, give a rectangle centred on
        // this control's origin.
        topLeft.x = Width * BaseViewSizeIncrement * 0.5f;
        topLeft.y = -(Height * BaseViewSizeIncrement) * 0.5f;
        bottomRight.x = -topLeft.x;
        bottomRight.y = -topLeft.y;

        // Pass these into our label control
        Vector4 clippingRectUniform = new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
        Matrix4x4 local = transform.worldToLocalMatrix;

        // Update our clipping rect uniform
        textControl.BeginMaterialPropertyQueue();
        textControl.ApplyPerMaterialProperty("_Clip", clippingRectUniform);
        textControl.ApplyPerMaterialProperty("_Local", local);
        textControl.ApplyPerMaterialProperty("_FadeOffX", clippingFadeoff.x);
        textControl.ApplyPerMaterialProperty("_FadeOffY", clippingFadeoff.y);
        textControl.EndMaterialPropertyQueue();
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // Incoming strings go through the Text setter, so each change resets the scroll, while a
        // repeated identical string does nothing.
        worldControl.RegisterViewControlForData(dataName, new System.Action<string>(x => Text = x));
    }
}
