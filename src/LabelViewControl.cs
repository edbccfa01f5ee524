/*
 * Drives a TextMeshPro text object as a view control: assignments go through the Text setter,
 * which adds the prefix, rebuilds the mesh and refreshes view bounds, collider, position and fade
 * clipping. Bounds work runs only on an active object, so enabling queues a refresh that the next
 * update performs. In the editor, validation re-applies the serialized text, and fading writes
 * clip and alpha values through the base class's per-material properties.
 */
using UnityEngine;
using TMPro;

public class LabelViewControl : ViewControl
{
    [SerializeField]
    private string prefix;

    /// <summary>
    /// Width of the clip region in local units; zero or less turns clipping off.
    /// </summary>
    [SerializeField]
    private float maxLengthBeforeFade;

    [SerializeField]
    private bool fadeRightToLeft;

    [SerializeField]
    [TextArea(20, 20)]
    private string text;

    [SerializeField]
    private float clippingFade = 0.05f;

    /// <summary>
    /// When set, each bounds refresh restores the renderer's enabled state recorded at start.
    /// </summary>
    [SerializeField]
    private bool enforceRendererState;

    private TextMeshPro textMesh;
    private bool startingRendererState;
    private bool queueUpdate;

    public string Prefix { get { return prefix; } set { prefix = value; } }

    public string Text
    { 
        get
        {
            return text;
        }

        set
        {
            text = value;

            var trueValue = value;

            if (!string.IsNullOrEmpty(prefix))
            {
                trueValue = prefix + text;
            }

            // The mesh is only rewritten and the bounds refreshed when the combined string
            // differs, though the text field above is always stored.
            if (TextMesh.text != trueValue)
            {
                TextMesh.text = "";
                TextMesh.text = trueValue;
                UpdateBounds();
            }
        }
    }

    public void SetFontSize(float size)
    {
        TextMesh.fontSize = size;
    }

    private TextMeshPro TextMesh
    {
        get
        {
            // Cached lazily; Unity's null check also re-fetches if the cached component was
            // destroyed.
            if (textMesh == null)
            {
                textMesh = GetComponent<TextMeshPro>();
            }

            return textMesh;
        }
    }

    public void ResetTextMesh()
    {
        var textMesh = TextMesh;

        // Cycles enabled off and on only for a present, enabled text mesh; a disabled one is left
        // disabled.
        if (textMesh != null && textMesh.enabled)
        {
            textMesh.enabled = false;
            textMesh.enabled = true;
        }
    }

    public override void OnViewControlStart()
    {
        if (Application.isPlaying)
        {
            startingRendererState = Renderer.enabled;
            UpdateBounds();
        }
    }

    private void UpdateBounds()
    {
        if (TextMesh.gameObject.activeInHierarchy)
        {
            // The mesh is regenerated first so that the bounds read by RecalculateViewBounds match
            // the current text.
            TextMesh.ForceMeshUpdate();
            RecalculateViewBounds();
            RecalculateViewPosition();
            RecalculateCollider(ViewBounds);
            ApplyPositioning(false);

            if (enforceRendererState && Renderer.enabled != startingRendererState)
            {
                Renderer.enabled = startingRendererState;
            }

            UpdateTextFading();
        }
    }

    public override void OnViewControlValidate()
    {
        if (Application.isPlaying)
        {
            return;
        }

        UpdateTextFading();

        if (text != null)
        {
            Text = text;
        }
    }

    protected override void RecalculateViewBounds()
    {
        viewBounds = TextMesh.bounds;
        // Only the size is kept; centering at the origin matches the zero-centered clip rectangle.
        viewBounds.center = Vector3.zero;
    }

    public override void OnViewControlUpdate()
    {
        if (queueUpdate)
        {
            queueUpdate = false;
            UpdateBounds();

            // Blanking and then restoring the text makes the setter see a change, e.g. "abc" to ""
            // to "abc", so the mesh is rebuilt after the object was enabled.
            var baseText = text;
            Text = "";
            Text = baseText;
        }
    }

    private void UpdateTextFading()
    {
        if (maxLengthBeforeFade <= 0.0f)
        {
            return;
        }

        var startingPosition = Vector3.zero;
        var endPosition = Vector3.zero;
        var sy = TextMesh.bounds.size.y;

        if (!fadeRightToLeft)
        {
            // For a max length of 4 and a text height of 1, the clip becomes (2, -0.5, -2, 0.5), a
            // box centered on the origin.
            startingPosition.x = (maxLengthBeforeFade * 0.5f);
            startingPosition.y = -(sy * 0.5f);
            endPosition.x = -(startingPosition.x);
            endPosition.y = -(startingPosition.y);
        }
        else
        {
            startingPosition.x = (maxLengthBeforeFade * 0.5f);
            startingPosition.y = -(sy * 0.5f);
            endPosition.x = -(startingPosition.x);
            endPosition.y = -(startingPosition.y);
        }

        var clip = new Vector4(startingPosition.x, startingPosition.y, endPosition.x, endPosition.y);
        var localMatrix = transform.worldToLocalMatrix;

        BeginMaterialPropertyQueue();
        ApplyPerMaterialProperty("_Clip", clip);
        ApplyPerMaterialProperty("_Local", localMatrix);
        ApplyPerMaterialProperty("_FadeOffX", clippingFade);
        ApplyPerMaterialProperty("_FadeOffY", 0.0f);
        EndMaterialPropertyQueue();
    }

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        var faceColor = (Color)TextMesh.faceColor;
        // Keeps the face color's RGB and replaces only its alpha with the fade value.
        faceColor.a = currentFadeValue;

        ApplyPerMaterialProperty("_FaceColor", faceColor);
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        worldControl.RegisterViewControlForData<string>(dataName, (x) =>
        {
            Text = x;
        });
    }

    public override void OnViewControlEnable()
    {
        queueUpdate = true;
    }
}
