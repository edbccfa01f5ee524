/*
 * Draws a portrait on a quad mesh with Graphics.DrawMesh on every update, using per-instance
 * copies of the portrait material and quad. A MaterialPropertyBlock supplies the texture, scale
 * and offset, alpha and tint. An assigned Portrait is copied into currentTexture, stretched to a
 * square power of two unless it already is one. Scale and offset are then computed from the
 * image's aspect and adjusted by stored zoom and offset, or by live mouse-driven values while
 * editing. A static reference set per loaded image destroys images that no control uses any more,
 * unless they are registered as internal assets.
 */
using UnityEngine;
using System.Collections.Generic;

public class PortraitViewControl : ViewControl
{
	public Texture2D Portrait;

	public float TextureScale = 1.0f;

	/// <summary>
	/// Pixel size of the assigned portrait, set by UpdateTexture or zeroed when there is none;
	/// UpdateTextureScale uses it for the aspect fit.
	/// </summary>
	public Vector2 TextureSize = new Vector2(512.0f, 512.0f);

	[SerializeField]
	private Material basePortraitMaterial;

	[SerializeField]
	private Texture2D backingTexture;

	/// <summary>
	/// The texture actually drawn. When it is generated here, it is a copy that is destroyed on
	/// replacement.
	/// </summary>
	[SerializeField]
	private Texture2D currentTexture;

	[SerializeField]
	private Texture2D[] alternatePortraits;

	public Mesh BaseQuadMesh;

	[SerializeField]
	private Mesh portraitMesh;

	[SerializeField]
	[HideInInspector]
	private Vector3[] originalVerticies;

    /// <summary>
    /// Outside play mode, setting this regenerates the texture once and the flag clears itself.
    /// </summary>
    public bool RefreshCurrentTexture = false;

	[SerializeField]
	private bool updateTextureOnDeadnautSelection = false;

    /// <summary>
    /// Sent to the shader as _Scale with x, y holding the scale and z, w holding currentOffset.
    /// </summary>
    private Vector2 currentScale = Vector2.one;

    private Vector2 currentOffset = Vector2.zero;

    /// <summary>
    /// Last size the mesh was scaled to; the mesh is only rescaled when the size changes.
    /// </summary>
    [SerializeField]
    private float oldWidth;

    [SerializeField]
    private float oldHeight;

	/// <summary>
	/// UpdateTextureScale returns immediately unless this is set; size, image, edit-data and
	/// edit-mode changes set it.
	/// </summary>
	private bool textureScaleUpdateRequired = false;

    private bool doingAltPortrait = false;

    private Texture2D currentAltPortrait;

	/// <summary>
	/// Controls currently using each loaded image; LoadImage destroys an image once its last
	/// control lets go of it.
	/// </summary>
	private static Dictionary<Texture2D, HashSet<PortraitViewControl>> imageReferences = new Dictionary<Texture2D, HashSet<PortraitViewControl>>(64);

	/// <summary>
	/// Images listed here are never counted or destroyed by LoadImage.
	/// </summary>
	private static HashSet<Texture2D> internalAssets = new HashSet<Texture2D>();

	public static void AddInternalTextureAsset(Texture2D asset)
	{
		internalAssets.Add(asset);
	}

	public Texture2D CurrentTexture
	{
		get
		{
			return currentTexture;
		}
	}

	/// <summary>
	/// In play mode Initialise runs first so the material and mesh exist before UpdateSize scales
	/// the mesh. UpdateTexture fills TextureSize before UpdateTextureScale reads it. The tint is
	/// read from the material last, and originalTint keeps that starting value.
	/// </summary>
	public override void OnViewControlStart()
	{
		if (Application.isPlaying)
		{
			Initialise();
			UpdateTexture();
			UpdateSize();
			UpdateTextureScale();
			ApplyPositioning(false);

			if (updateTextureOnDeadnautSelection)
			{
				StartSelfEnablingCoroutine(UpdateOnDeadnautSelection());
			}

            tint = basePortraitMaterial.GetColor("_Tint");
            originalTint = tint;
		}
	}

    public bool DoingAlternatePortrait => doingAltPortrait;

    /// <summary>
    /// Ignored while an alternate is already showing or when no alternates are set.
    /// </summary>
    public void DoAlternatePortraitForSeconds( float seconds )
    {
        if ( doingAltPortrait )
	    {
            return;
	    }
        if ( alternatePortraits == null || alternatePortraits.Length == 0 )
        {
            return; 
        }
        
        doingAltPortrait = true;
		StartCoroutine( ShowAltPortrait( seconds ));
    }

    /// <summary>
    /// DrawPortrait shows the randomly chosen alternate instead of the portrait until the wait ends
    /// and the field is cleared.
    /// </summary>
    private System.Collections.IEnumerator ShowAltPortrait( float seconds )
    {
        currentAltPortrait = alternatePortraits.Random();
        yield return new WaitForSeconds( seconds );
        currentAltPortrait = null;
        doingAltPortrait = false;
    }

	/// <summary>
	/// Outside play mode the setup reruns on every update so inspector changes show immediately.
	/// While editing, the scale is recomputed every frame.
	/// </summary>
	public override void OnViewControlUpdate()
	{
		if (!Application.isPlaying)
		{
			Initialise();
			UpdateTexture();
			UpdateSize();
			UpdateTextureScale();
			ApplyPositioning(false);

			if (RefreshCurrentTexture)
			{
				RefreshCurrentTexture = false;
				UpdateTexture(true);
			}
		}

		if (editInProgress)
		{
			if (isMouseDown)
			{
				// The drag offset is the saved offset plus the drag distance times 0.005. Moving
				// the mouse 100 pixels right gives (start - current).x = -100, shifting the x
				// offset by -0.5.
				editImageOffset = (Vector2)((Vector3)oldEditImageOffset + (mouseDragStartPosition - Input.mousePosition) * 0.005f);
			}

			textureScaleUpdateRequired = true;
			UpdateTextureScale();
		}

		DrawPortrait();
	}

	/// <summary>
	/// Polls every BaseViewSizeIncrement seconds. On a newly selected object with a deadnaut
	/// interface component, it takes that deadnaut's portrait texture reference, sizes and edit
	/// data. A cleared selection drops the texture so nothing is drawn, while selecting another
	/// kind of object leaves the current portrait in place.
	/// </summary>
	private System.Collections.IEnumerator UpdateOnDeadnautSelection()
	{
		GameObject lastSelectedObject = null;
		WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);

        while (true)
		{
			GameObject selectedGORef = UserInterfaceManager.SelectedGameObject;

			if (selectedGORef != null && lastSelectedObject != selectedGORef)
			{
				lastSelectedObject = selectedGORef;

				DeadnautAgentUserInterfaceObject selectedDeadnaut = selectedGORef.GetComponent<DeadnautAgentUserInterfaceObject>();

				if (selectedDeadnaut != null)
				{
					currentTexture = selectedDeadnaut.LinkPortraitViewControl.CurrentTexture;
					TextureScale = selectedDeadnaut.LinkPortraitViewControl.TextureScale;
					TextureSize = selectedDeadnaut.LinkPortraitViewControl.TextureSize;

					imageEditData = selectedDeadnaut.LinkPortraitViewControl.GetImageEditData();

					textureScaleUpdateRequired = true;
					UpdateTextureScale();
				}
			}
			else if (selectedGORef == null)
			{
				lastSelectedObject = null;
				currentTexture = null;
			}

			yield return wfs;
		}
	}

	private System.Collections.IEnumerator EditorViewUpdater()
	{
		while (true)
		{
			DrawPortrait();
			yield return null;
		}
	}

    public Color Tint
    {
        get { return tint; }
        set { tint = value; }
    }

    public float PortraitAlpha
    {
        get { return portraitAlpha; }
        set { portraitAlpha = value; }
    }

    public Color OriginalTint
    {
        get
        {
            return originalTint;
        }
    }
	private MaterialPropertyBlock portraitMaterialBlock;

	private Transform cachedTransform;

    /// <summary>
    /// A negative value means _Alpha is left out of the block, so the material's own alpha applies.
    /// </summary>
    private float portraitAlpha = -1.0f;

    private Color originalTint;

    private Color tint;

	/// <summary>
	/// Draws nothing without a texture. The block is cleared and refilled on every call, and the
	/// tint is white while editing so the image shows untinted.
	/// </summary>
	private void DrawPortrait()
	{
		if (currentTexture == null) return;

		if (cachedTransform == null)
		{
			cachedTransform = gameObject.transform;
		}

		if (portraitMaterialBlock == null)
        {
        	portraitMaterialBlock = new MaterialPropertyBlock();
		}

		portraitMaterialBlock.Clear();

        portraitMaterialBlock.AddTexture("_MainTex", currentTexture);
        if ( portraitAlpha >= 0)
        {
        	portraitMaterialBlock.AddFloat("_Alpha", portraitAlpha);
        }
        portraitMaterialBlock.AddVector("_Scale", new Vector4(currentScale.x, currentScale.y, currentOffset.x, currentOffset.y));
        if ( editInProgress )
        {
            portraitMaterialBlock.AddColor("_Tint", Color.white);
        }
        else
        {
            portraitMaterialBlock.AddColor("_Tint", tint);
        }

        // An alternate portrait replaces the block without _Scale. Its tint is picked each frame
        // between red and halfway to white, so it flickers while shown.
        if ( currentAltPortrait != null )
        {
            portraitMaterialBlock.Clear();
            portraitMaterialBlock.AddTexture("_MainTex", currentAltPortrait);
            if ( portraitAlpha >= 0)
            {
            	portraitMaterialBlock.AddFloat("_Alpha", portraitAlpha);
            }
            portraitMaterialBlock.AddColor("_Tint",Color.Lerp(Color.red, Color.white, UnityEngine.Random.Range(0.0f,0.5f)));
			Graphics.DrawMesh(portraitMesh, cachedTransform.position, cachedTransform.rotation, basePortraitMaterial, gameObject.layer, RenderingCamera, 0, portraitMaterialBlock);
			return;
        }

		Graphics.DrawMesh(portraitMesh, cachedTransform.position, cachedTransform.rotation, basePortraitMaterial, gameObject.layer, RenderingCamera, 0, portraitMaterialBlock);
	}

	/// <summary>
	/// Loads a material copy from Resources when none is assigned; the mesh is copied once, and its
	/// vertices are kept as the unscaled reference.
	/// </summary>
	private void Initialise()
	{
		if (basePortraitMaterial == null)
		{
			basePortraitMaterial = Instantiate(Resources.Load("Materials/PortraitMaterial")) as Material;
		}

		// The queue is set from the shader's queue plus the offset, so running Initialise on
		// every update outside play mode gives the same value each time.
		basePortraitMaterial.renderQueue = basePortraitMaterial.shader.renderQueue + RenderQueueOffset;

		if (portraitMesh == null)
		{
			portraitMesh = Instantiate(BaseQuadMesh);
			portraitMesh.name = "Base quad";
			originalVerticies = portraitMesh.vertices;
		}
	}

	/// <summary>
	/// Regenerates only when Portrait has changed or when forced. A null Portrait zeroes
	/// TextureSize but leaves currentTexture as it was.
	/// </summary>
	private void UpdateTexture(bool force = false)
	{
		if (backingTexture != Portrait || force)
		{
			backingTexture = Portrait;

			if (backingTexture != null)
			{
				TextureSize.x = backingTexture.width;
                TextureSize.y = backingTexture.height;
				GeneratePortrait();
            }
			else
			{
				TextureSize = Vector2.zero;
			}
		}
	}

	protected override void RecalculateViewBounds()
	{
		// View units times BaseViewSizeIncrement gives world size, centred on the local origin.
		viewBounds.size = new Vector3(Width * BaseViewSizeIncrement, Height * BaseViewSizeIncrement, 0.0f);
		viewBounds.center = Vector3.zero;
	}

	/// <summary>
	/// When filling its parent the control takes the parent's width, height or both. The mesh is
	/// scaled by size times BaseViewSizeIncrement, so a width of 4 with an increment of 0.5 gives a
	/// quad 2 units wide.
	/// </summary>
	private void UpdateSize()
	{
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

		if ( width != oldWidth || height != oldHeight )
		{
			MeshUtilities.ScaleMesh(ref portraitMesh, originalVerticies, new Vector3(width * BaseViewSizeIncrement, height * BaseViewSizeIncrement, 1.0f));
			textureScaleUpdateRequired = true;
		}

 		oldWidth = width;
        oldHeight = height;
	}

	/// <summary>
	/// Stretches the scale along the shorter side by the aspect ratio, then applies edit zoom and
	/// offset. A 1024 by 512 image gives fitScale (1, 2) and offset (0, -0.5).
	/// </summary>
	private void UpdateTextureScale()
	{
		if (!textureScaleUpdateRequired) return;

		textureScaleUpdateRequired = false;

		Vector2 fitScale = new Vector2(1.0f, 1.0f);
		if (TextureSize.x > TextureSize.y)
		{
			fitScale.x = 1.0f;

			fitScale.y = TextureSize.x / TextureSize.y;
		}
		else
		{
			fitScale.x = TextureSize.y / TextureSize.x;

			fitScale.y = 1.0f;
		}

		Vector2 scale = fitScale;
		if (editInProgress)
		{
			scale *= editZoomFactor;
		}
		else
		{
			scale.x *= imageEditData.x;
			scale.y *= imageEditData.y;
		}

		// -(s - 1) / 2 keeps the coordinate 0.5 fixed under u * s + offset, so zooming stays
		// centred before the edit offset is added.
		Vector2 offset = new Vector2(-(scale.x - 1.0f) * 0.5f, -(scale.y - 1.0f) * 0.5f);

		currentScale = scale;
		currentOffset = offset;

		if (editInProgress)
		{
			currentOffset += editImageOffset;
		}
		else
		{
			currentOffset.x += imageEditData.z;
			currentOffset.y += imageEditData.w;
		}
	}

	protected override void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
	{
		// Repositions only when filling the parent or while the parent animates.
		if (FillMode != FillModes.None || ParentViewControl.IsAnimating)
		{
			ApplyPositioning(false);
		}
	}

	protected override void OnViewControlFadingValueChanged(float currentFadeValue)
	{
        // Fading drives _Alpha through the material rather than the property block.
        ApplyPerMaterialProperty("_Alpha", currentFadeValue);
	}

	public override void OnViewControlRenderObject()
	{
	}

	/// <summary>
	/// Releases the old image only if it is non-null, not internal and not the new image. If no
	/// other control still uses it, the image is destroyed. The new image is then registered, edit
	/// data resets to zoom 1 with no offset, and the texture, size and scale are rebuilt.
	/// </summary>
	public void LoadImage(Texture2D image)
	{
		if (!internalAssets.Contains(Portrait) && Portrait != null && Portrait != image)
		{
			if (imageReferences.TryGetValue(Portrait, out HashSet<PortraitViewControl> viewControls))
			{
				viewControls.Remove(this);
				if (viewControls.Count == 0)
				{
					imageReferences.Remove(Portrait);
					Destroy(Portrait);
				}
			}
		}

		if (!internalAssets.Contains(image))
		{
			if (!imageReferences.TryGetValue(image, out HashSet<PortraitViewControl> viewControls))
			{
				viewControls = new HashSet<PortraitViewControl>();
				imageReferences.Add(image, viewControls);
			}
			viewControls.Add(this);
		}

		Portrait = image;
		imageEditData = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);
		UpdateTexture(true);

		textureScaleUpdateRequired = true;

		UpdateSize();
		UpdateTextureScale();
	}

	/// <summary>
	/// A square power-of-two image is copied as-is. Anything else is blitted into a square of the
	/// larger next power of two, capped at 1024: 600 by 400 gives 1024, 300 by 200 gives 512, and
	/// 1500 by 900 is capped at 1024.
	/// </summary>
	private void GeneratePortrait()
	{
		if (backingTexture == null)
		{
			return;
		}

		if (Mathf.IsPowerOfTwo(backingTexture.width) && backingTexture.width == backingTexture.height)
		{
			// No need to anything if already just a power of two texture
            Texture2D copy = Instantiate(backingTexture);
            if ( currentTexture != null )
            {
                DestroyImmediate( currentTexture );
            }
            currentTexture = copy;
			return;
		}

		// Resize the image so it's a power of two, makes all the maths easier
		int npowwidth = Mathf.NextPowerOfTwo(backingTexture.width);
		int npowheight = Mathf.NextPowerOfTwo(backingTexture.height);
		int size = npowwidth > npowheight ? npowwidth : npowheight;
		size = Mathf.Min(1024, size);

		Texture2D copiedTexture = new Texture2D(size, size, TextureFormat.ARGB32, false);
		copiedTexture.anisoLevel = 9;
		copiedTexture.filterMode = FilterMode.Trilinear;

		RenderTexture temporaryRenderTexture = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		Graphics.Blit(backingTexture, temporaryRenderTexture);

		// ReadPixels reads from RenderTexture.active, so the temporary target is made active and
		// the previous one is restored afterwards.
		RenderTexture backupRenderTexture = RenderTexture.active;
		RenderTexture.active = temporaryRenderTexture;
		copiedTexture.ReadPixels(new Rect(0.0f, 0.0f, size, size), 0, 0);
		RenderTexture.active = backupRenderTexture;

		RenderTexture.ReleaseTemporary(temporaryRenderTexture);

		copiedTexture.Compress(true);

        if ( currentTexture != null )
        {
            DestroyImmediate( currentTexture );
        }
        currentTexture = copiedTexture;
	}

	private bool editInProgress;

	private float editZoomFactor = 1.0f;

	private Vector2 oldEditImageOffset = Vector2.zero;

	private Vector2 editImageOffset = Vector2.zero;

	private Vector3 mouseDragStartPosition;

	private bool isMouseDown;

	/// <summary>
	/// Stored zoom x and y in x, y and extra offset in z, w; used whenever no edit is in progress.
	/// </summary>
	private Vector4 imageEditData = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);

	public bool IsEditInProgress
	{
		get
		{
			return editInProgress;
		}
	}

	public void SetImageEditData(Vector4 data)
	{
		imageEditData = data;
		textureScaleUpdateRequired = true;
		UpdateTextureScale();
	}

	public Vector4 GetImageEditData()
	{
		return imageEditData;
	}

	/// <summary>
	/// Editing always starts from zoom 1 and no offset, not from the stored edit data.
	/// </summary>
	public void StartEditing()
	{
		editZoomFactor = 1.0f;
		editImageOffset = Vector2.zero;
		mouseDragStartPosition = Vector3.zero;
		editInProgress = true;
	}

	/// <summary>
	/// Cancelling keeps the previous edit data. Otherwise the uniform zoom and the dragged offset
	/// become the stored values.
	/// </summary>
	public void EndEditing(bool cancelled = false)
	{
		editInProgress = false;
		if (cancelled)
		{
			return;
		}
		imageEditData = new Vector4(editZoomFactor, editZoomFactor, editImageOffset.x, editImageOffset.y);
	}

	/// <summary>
	/// The drag start is recorded once per press, along with the offset at that moment.
	/// </summary>
	public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if (editInProgress && inputState.LeftMouseButton && !isMouseDown)
		{
			oldEditImageOffset = editImageOffset;
			mouseDragStartPosition = Input.mousePosition;
			isMouseDown = true;
		}
	}

	public override void OnViewControlMouseButtonUp(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if (editInProgress && inputState.LeftMouseButton)
		{
			isMouseDown = false;
		}
	}

	/// <summary>
	/// Each mouse-wheel unit changes the zoom by 0.5 while hovering during an edit, with no clamp.
	/// </summary>
	public override void OnViewControlMouseOver(ViewControl child = null)
	{
		if (editInProgress)
		{
			editZoomFactor += UserInterfaceObject.MouseWheel * 0.5f;
		}
	}
}
