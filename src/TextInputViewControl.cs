/*
 * Turns a TextMeshPro label into a single-line text field that is edited by reading Unity's
 * keyboard input each frame. A left click calls EnableEditing, which loads the current or default
 * text into a StringBuilder with a trailing underscore as the cursor. OnViewControlUpdate then
 * strips that cursor, applies this frame's typed characters, adds the cursor back and pushes the
 * buffer through the Text property. Enter or return commits the text. Escape or a click outside
 * the control restores the text saved when editing began, and both outcomes raise
 * OnTextEditComplete. Every real change to the text reruns the mesh and view-bounds recalculation,
 * so the layout follows the rendered text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class TextInputViewControl : ViewControl
{
    public delegate void OnTextEditCompleteDelegate(string text);
    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check. It is raised on
    /// commit, on cancel and from DisableEditing.
    /// </summary>
    public event OnTextEditCompleteDelegate OnTextEditComplete = x => { };

    private bool editable;

    /// <summary>
    /// Static, so it is shared by every instance: it reports whether any text field is being
    /// edited, and whichever instance stops editing clears it.
    /// </summary>
    private static bool editInProgress;
    public static bool EditInProgress
    {
        get
        {
            return editInProgress;
        }
    }

    /// <summary>
    /// Filled once with printable ASCII, codes 32 to 126, on the first play-mode start. Typed
    /// characters outside this set are dropped.
    /// </summary>
    private static HashSet<char> permittedCharacters = new HashSet<char>();

    [SerializeField]
    [TextArea(20, 20)]
    private string text;

    /// <summary>
    /// Width limit, in the units of the text mesh's bounds, past which typing stops appending
    /// characters.
    /// </summary>
    [SerializeField]
    private float maximumTextMeshLength = 2;

    /// <summary>
    /// Edit buffer. While editing, it ends with the underscore cursor.
    /// </summary>
    private StringBuilder sb = new StringBuilder(128);

    private TMPro.TextMeshPro textMesh;
    private bool queueUpdate;

    [SerializeField]
    private bool enforceRendererState;

    /// <summary>
    /// Renderer enabled state captured at start. UpdateBounds restores it when enforceRendererState
    /// is set.
    /// </summary>
    private bool startingRendererState;

    private string originalText;

    /// <summary>
    /// Seconds left before a click outside the control can cancel editing. EnableEditing sets it to
    /// 0.5 and each update counts it down to zero.
    /// </summary>
    private float inputCheckDelay;

    public void SetEditableState(bool enabled)
    {
        editable = enabled;
    }

    public string Text
    {
        get
        {
            return text;
        }

        set
        {
            text = value;

            string newText = value;
            // Only an actual change reaches the mesh, so setting the same text again skips the
            // bounds recalculation. The backing field is stored either way.
            if (TextMesh.text != newText)
            {
                TextMesh.text = "";
                TextMesh.text = newText;
                UpdateBounds();
            }
        }
    }

    public void SetFontSize(float size)
    {
        TextMesh.fontSize = size;
    }

    private TMPro.TextMeshPro TextMesh
    {
        get
        {
            if (textMesh == null)
            {
                textMesh = GetComponent<TMPro.TextMeshPro>();
            }

            return textMesh;
        }
    }

    public override void OnViewControlStart()
    {
        if (Application.isPlaying)
        {
            if (permittedCharacters.Count == 0)
            {
                for (int i = 32; i < 127; i++)
                {
                    permittedCharacters.Add((char)i);
                }
            }

            startingRendererState = Renderer.enabled;
            UpdateBounds();
        }
    }

    private void UpdateBounds()
    {
        // Skipped while the object is inactive. OnViewControlEnable queues a refresh for the next
        // update instead.
        if (TextMesh.gameObject.activeInHierarchy)
        {
            // Forces TextMeshPro to rebuild now, so the bounds read in RecalculateViewBounds match
            // the new text and not the old mesh.
            TextMesh.ForceMeshUpdate();
            RecalculateViewBounds();
            RecalculateViewPosition();
            RecalculateCollider(ViewBounds);
            ApplyPositioning(false);

            if (enforceRendererState)
            {
                if (Renderer.enabled != startingRendererState)
                {
                    Renderer.enabled = startingRendererState;
                }
            }
        }
    }

    public override void OnViewControlValidate()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (text != null)
        {
            // In the editor only, this reassigns the serialized text so that inspector edits show
            // on the mesh.
            Text = text;
        }
    }

    protected override void RecalculateViewBounds()
    {
        viewBounds = TextMesh.bounds;
        // Only the size of the text bounds is kept; the centre is reset to the local origin.
        viewBounds.center = Vector3.zero;
    }

    public override void OnViewControlUpdate()
    {
        if(queueUpdate)
        {
            queueUpdate = false;

            UpdateBounds();

            // Clearing the text and then restoring it makes both assignments differ from the
            // mesh's current text. This way the setter rebuilds the mesh and bounds even when the
            // text itself has not changed.
            string currentText = text;
            Text = "";
            Text = currentText;
        }

        if (editable)
        {
            bool cancelled = false;
            Bounds previousBounds = TextMesh.bounds;

            if (sb.Length > 0)
            {
                // Removes last frame's cursor before input is applied. It is appended again below
                // if editing continues.
                --sb.Length;
            }

            // The delay stops a click outside the control from cancelling during the first 0.5
            // seconds after editing starts. Cancelling restores originalText and skips writing the
            // buffer.
            if (Input.GetKey(KeyCode.Escape) || (inputCheckDelay == 0 && Input.GetMouseButtonDown(0) && !IsMouseOver))
            {
                editable = false;
                editInProgress = false;
                Text = originalText;
                cancelled = true;
            }
            else
            {
                string input = Input.inputString;

                // While Backspace or Delete is held, input is ignored once the buffer is empty.
                if ((!Input.GetKey(KeyCode.Backspace) && !Input.GetKey(KeyCode.Delete)) || sb.Length > 0)
                {
                    for (int i = 0; i < input.Length; i++)
                    {
                        char character = input[i];

                        if (character == "\b"[0] && sb.Length > 0 && sb[0] != '_')
                        {
                            --sb.Length;
                        }
                        else if (character == "\n"[0] || character == "\r"[0])
                        {
                            // Enter or return ends editing, and any remaining characters in this
                            // frame's input are discarded.
                            editable = false;
                            editInProgress = false;
                            break;
                        }
                        else
                        {
                            // Uses the bounds from before this frame's input. Several characters
                            // typed in one frame can therefore all be added even if they push the
                            // text past the limit.
                            if (previousBounds.size.x < maximumTextMeshLength)
                            {
                                if (permittedCharacters.Contains(character))
                                {
                                    sb.Append(character);
                                }
                            }
                        }
                    }
                }

                if (editable)
                {
                    sb.Append("_");
                }
            }

            inputCheckDelay = Mathf.Max(0, inputCheckDelay - Time.deltaTime);

            if (!cancelled)
            {
                Text = sb.ToString();
            }

            // A cancel also reaches this point with editable false, so OnTextEditComplete fires
            // with the restored original text too.
            if (!editable)
            {
                OnTextEditComplete(Text);
            }
        }
    }

    public void EnableEditing(string defaultText = null)
    {
        if (!editable)
        {
            sb.Length = 0;

            if (!string.IsNullOrEmpty(defaultText))
            {
                // A non-empty default replaces the stored text and also becomes originalText.
                // Cancelling afterwards therefore restores the default, not the text shown before.
                text = defaultText;
                sb.Append(defaultText);
            }
            else
            {
                sb.Append(text);
            }

            originalText = text;
            sb.Append("_");

            inputCheckDelay = 0.5f;

            editable = true;
            editInProgress = true;
        }
    }

    public void DisableEditing()
    {
        if (editable)
        {
            // Drops the trailing cursor before committing the buffer.
            if (sb.Length > 0)
            {
                --sb.Length;
            }

            Text = sb.ToString();
            editable = false;
            editInProgress = false;

            OnTextEditComplete(Text);
        }
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        if (inputState.LeftMouseButton)
        {
            EnableEditing();
        }
    }

    public override void OnViewControlDisable()
    {
        // Commits any edit in progress when the control is disabled.
        DisableEditing();
    }

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        Color faceColor = TextMesh.faceColor;
        faceColor.a = currentFadeValue;
        // Only the alpha of the face colour follows the fade value, written as a per-material
        // property.
        ApplyPerMaterialProperty("_FaceColor", faceColor);
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // Data pushed under dataName goes through the Text setter, so it updates the mesh and
        // bounds just like a local change.
        worldControl.RegisterViewControlForData<string>(dataName, x => Text = x);
    }

    public override void OnViewControlEnable()
    {
        // Bounds are refreshed on the next update rather than here.
        queueUpdate = true;
    }
}
