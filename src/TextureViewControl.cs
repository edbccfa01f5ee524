/*
 * Draws a texture on a quad mesh whose size comes from the control's Width and Height, or from the
 * parent's when FillMode says so, multiplied by BaseViewSizeIncrement. In the editor, each update
 * ensures the renderer, the filter and a private copy of BaseQuadMesh exist, applies
 * TextureMaterial and rescales the mesh. At runtime the texture arrives through SetTexture, often
 * from a registered data provider, and is applied as a per-material property. Fade values are
 * passed to the shader's _Alpha property.
 */
using UnityEngine;

public class TextureViewControl : ViewControl
{
    public Mesh BaseQuadMesh;
    public Material TextureMaterial;
    private MeshRenderer textureRenderer;
    private MeshFilter textureFilter;
    /// <summary>
    /// Last size applied to the mesh. UpdateSize rescales only when it changes, and RegenerateMesh
    /// sets both to NaN so the next call always rescales.
    /// </summary>
    private float oldWidth, oldHeight;
    private Texture2D currentTexture;

    public override void OnViewControlUpdate()
    {
        if (!Application.isPlaying)
        {
            Initialise();
            UpdateTexture();
            UpdateSize();
        }
    }

    protected override void RecalculateViewBounds()
    {
        float width = Width;
        float height = Height;

        // Fill modes take the matching dimension from the parent. For example,
        // FillModes.Horizontal with a parent Width of 4 and an own Height of 2 gives a 4 by 2 size
        // before scaling by BaseViewSizeIncrement.
        if (HasParent)
        {
            if (FillMode == FillModes.Both)
            {
                width = ParentViewControl.Width;
                height = ParentViewControl.Height;
            }
            else if (FillMode == FillModes.Vertical)
            {
                height = ParentViewControl.Height;
            }
            else if (FillMode == FillModes.Horizontal)
            {
                width = ParentViewControl.Width;
            }
        }

        viewBounds.size = new Vector3(width * BaseViewSizeIncrement, height * BaseViewSizeIncrement, 0);
        viewBounds.center = Vector3.zero;
    }

    protected override void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
    {
        // Layout is recomputed only when this control follows the parent's size or the parent is
        // animating.
        if ((FillMode != FillModes.None) || ParentViewControl.IsAnimating)
        {
            RecalculateViewPosition();
            RecalculateViewBounds();
            RecalculateCollider(viewBounds);
            ApplyPositioning(false);
        }
    }

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        ApplyPerMaterialProperty("_Alpha", currentFadeValue);
    }

    private void Initialise()
    {
        if (textureRenderer == null)
        {
            textureRenderer = (MeshRenderer)renderer;
        }

        if (textureFilter == null)
        {
            textureFilter = GetComponent<MeshFilter>();
        }

        if (textureFilter.sharedMesh == null)
        {
            // A copy is made so that resizing works on this object's own mesh rather than on
            // BaseQuadMesh.
            textureFilter.sharedMesh = Instantiate(BaseQuadMesh);
            textureFilter.sharedMesh.name = "Base quad";
        }
    }

    private void UpdateTexture()
    {
        if (textureRenderer == null)
        {
            return;
        }

        if (textureRenderer.sharedMaterial != TextureMaterial)
        {
            textureRenderer.sharedMaterial = TextureMaterial;
        }
    }

    public void UpdateSize()
    {
        if (textureFilter == null)
        {
            textureFilter = GetComponent<MeshFilter>();
        }

        float width = Width;
        float height = Height;

        if (HasParent)
        {
            if (FillMode == FillModes.Both)
            {
                width = ParentViewControl.Width;
                height = ParentViewControl.Height;
            }
            else if (FillMode == FillModes.Horizontal)
            {
                width = ParentViewControl.Width;
            }
            else if (FillMode == FillModes.Vertical)
            {
                height = ParentViewControl.Height;
            }
        }

        if ((width != oldWidth) || (height != oldHeight))
        {
            Mesh mesh = textureFilter.sharedMesh;
            // Scaling is given BaseQuadMesh's own vertices as the source, together with the target
            // size, with depth left at 1.
            MeshUtilities.ScaleMesh(ref mesh, BaseQuadMesh.vertices, new Vector3(width * BaseViewSizeIncrement, height * BaseViewSizeIncrement, 1));
            RecalculateViewBounds();
        }

        oldWidth = width;
        oldHeight = height;
    }

    public void RegenerateMesh()
    {
        if (textureFilter == null)
        {
            textureFilter = GetComponent<MeshFilter>();
        }

        if (textureFilter.sharedMesh != null)
        {
            // The previous copy is destroyed before a fresh one is made from BaseQuadMesh.
            Destroy(textureFilter.sharedMesh);
        }

        textureFilter.sharedMesh = Instantiate(BaseQuadMesh);
        textureFilter.sharedMesh.name = "Base quad";
        // NaN compares unequal to every value, so the next UpdateSize rescales the new mesh even
        // if the size has not changed.
        oldWidth = float.NaN;
        oldHeight = float.NaN;
    }

    public void SetTexture(Texture2D texture)
    {
        // Null removes the texture property and forgets the cached texture, so setting the same
        // texture again later applies it anew.
        if (texture == null)
        {
            RemovePerMaterialProperty("_MainTex");
            currentTexture = null;
            return;
        }

        if (currentTexture != texture)
        {
            currentTexture = texture;
            ApplyPerMaterialProperty("_MainTex", texture);

            // Assigning a new texture also activates the object if it was inactive.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }
    }

    public void SetColour(Color colour)
    {
        ApplyPerMaterialProperty("_Color", colour);
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        worldControl.RegisterViewControlForData<Texture2D>(dataName, x => SetTexture(x));
    }
}
