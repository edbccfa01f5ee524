using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Tags are text labels rendered with TextMeshPro on the user interface camera, positioned next to a tagged game object
/// or a screen position. Each tag draws a background behind its text and an attachment line from the tagged point to the tag.
/// 
/// Tags are taken from a pool of pre-generated tags and returned to it when no longer in use. They can either be attached to
/// a game object or drawn on a per frame basis.
/// 
/// Tags can also be given a click handler that returns options, which are shown as option tags below the tag,
/// as well as mouse over and mouse exit handlers.
/// </summary>
public class TagViewControl : AttachableViewControl
{
	/// <summary>
	/// This is the amount of pre-generated tags we keep on the pool. If a request comes in for more.
	/// a new tag will be generated automagically and re-enter the pool when no longer in use.
	/// </summary>
	private const int pregeneratedTags = 128;

	/// <summary>
	/// This is multiplied by 4 to create a the lines needed for tag line attachments
	/// </summary>
	private const int maximumAttachmentLines = 512;

	/// <summary>
	/// The number of line points each tag uses on the attachment line.
	/// </summary>
	private const int lineIndexIncrement = 4;

	/// <summary>
	/// The padding around the tag text, in pixels.
	/// </summary>
	private const float padding = 12f;

	/// <summary>
	/// Used to disable all tags from being rendered, useful for debugging or when we just want a clean screenshot
	/// </summary>
	private static bool hideAllTags;

	/// <summary>
	/// Sets visibility for all generated tags
	/// </summary>
	/// <param name="visible">If set to <c>true</c> visible.</param>
	public static void SetGlobalTagVisibility(bool visible)
	{
		hideAllTags = !visible;
	}

	/// <summary>
	/// Holds the singlular line we use to render the attachment lines associated with each tag.
	/// </summary>
	private static VectorLine attachmentLines;

	/// <summary>
	/// Shared tag background material, being used on all tags.
	/// The material its self is used to draw directly on the screen.
	/// </summary>
	private static Material sharedTagBackgroundMaterial;

	/// <summary>
	/// This is the shared material we assign to the attachment line used by all tags.
	/// </summary>
	private static Material sharedAttachmentLineMaterial;

	/// <summary>
	/// Flag to specify that the tag text itself should be changed.
	/// </summary>
	private bool textChanged = false;

	/// <summary>
	/// Gets or sets the tag text.
	/// </summary>
	/// <value>The text.</value>
	public string Text
	{
		get { return tagText ? tagText.text : ""; }
		set
		{
			if (!tagText)
			{
				return;
			}

			if (tagText.text != value)
			{
				tagText.text = value;
				textChanged = true;
			}
		}
	}

	/// <summary>
	/// Holds the line index where this tag's particular line draws can be found on the VectorLine object.
	/// </summary>
	private int lineStartIndex = 0;

	/// <summary>
	/// The screen position the tag background is drawn from, the end of the attachment line.
	/// </summary>
	private Vector3 tagBackgroundOffset;

	#region TAGS

	/// <summary>
	/// Called when attachable game object is initialised.
	/// </summary>
	protected override void OnAttachableViewControlStart()
	{
		if (!isInitialising && !isTagSystemInitialised)
		{
			InitialiseTagViewControls();
		}
		UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;
	}

	/// <summary>
	/// Events the on resolution change event thrown by unity event manager.
	/// </summary>
	private void UnityEvents_OnResolutionChangedEvent()
	{
		// Force tags to be re-drawn
		if (cachedTagRenderer != null)
		{
			cachedTagRenderer.enabled = true;
			UpdateTagText();
		}
	}

	/// <summary>
	/// Called when control is being updated.
	/// </summary>
	protected override void OnAttachableViewControlUpdate()
	{
		// Force disable the origin object
		if (this == originViewControl)
		{
			gameObject.SetActive(false);
		}

		// Also, check to see if we need to update the attachment line
		UpdateTagAttachmentLine();
	}

	/// <summary>
	/// Called when control had all updates called.
	/// </summary>
	protected override void OnAttachableViewControlLateUpdate()
	{
		// Manual hide check
		if (wasHidden && isOptionTag)
		{
			wasHidden = false;

			// One hidden, they're all hidden
			for (int i = 0; i < parentTag.childTags.Count; i++)
			{
				wasHidden = false;
			}

			CleanupOptionTags(parentTag);
			return;
		}

		// Also, check to see if we need to update the attachment line
		UpdateTagAttachmentLine();
		// Check to see if we need to update the position of the tag
		UpdateTagText();
	}

	/// <summary>
	/// Mouse is over tag
	/// </summary>
	/// <param name="child">Child.</param>
	public override void OnViewControlMouseOver(ViewControl child = null)
	{
		if (onMouseOver != null)
		{
			onMouseOver();
		}
	}

	/// <summary>
	/// Mouse has exited tag
	/// </summary>
	/// <param name="child">Child.</param>
	public override void OnViewControlMouseExit(ViewControl child = null)
	{
		if (onMouseExit != null)
		{
			onMouseExit();
		}
	}

	/// <summary>
	/// Called when [view control draw gizmos].
	/// </summary>
	public override void OnViewControlDrawGizmos()
	{

	}

	/// <summary>
	/// We need to draw the background if it's defined, so detect this here.
	/// </summary>
	public override void OnViewControlRenderObject()
	{
		isCurrentlyVisible = false;

		// Not attached? No point
		if (!IsAttached)
		{
			return;
		}

		// Only the camera who calls this and only if we're within the camera's bounds
		if (
			Camera.current != RenderingCamera
			||
			(!isPerFrameTag && !IsTagVisible()))
		{
			return;
		}

		bool isVisibleForGameState = IsTagVisibleForCurrentGameState();
		bool visibilityHandlerPassed = visibilityFunction();
		// Ignore this call if we're supposed to be hidden
		if (!isVisibleForGameState || hideTag || !visibilityHandlerPassed || hideAllTags)
		{
			wasHidden = true;

			// We'd better disable the collider too, if the object is intractable or interactive
			if (CollisionType != CollisionTypes.None && cachedCollider.enabled)
			{
				cachedCollider.enabled = false;
			}
			return;
		}
		else if (
			!hideTag
			&&
			visibilityHandlerPassed
			&&
			!hideAllTags
			&&
			isVisibleForGameState
			&&
			(onClick != null || onMouseOver != null || onMouseExit != null))
		{
			// If we're not hidden, and have a click, mouseover or mouseout handler, but have a collider disabled, enable it
			if (CollisionType != CollisionTypes.None && !cachedCollider.enabled)
			{
				cachedCollider.enabled = true;
			}
		}

		// Draw the background
		GL.PushMatrix();
		GL.LoadPixelMatrix();

		// Calculate size
		Vector2 currentTagSize = CalculateTagTextPixelDimensions();

		Color newColour = backgroundColour;
		if (onClick != null)
		{
			if (UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>() != null)
			{
				if (IsMouseOver)
				{
					// Ok, just mouse over
					if (!Input.GetMouseButton(0))
					{
						newColour *= hoverColour;
					}
					else
					{
						newColour *= clickColour;
					}
				}
			}
			// Set the background colour
			else
			{
				newColour *= inActiveColour;
			}
		}

		sharedTagBackgroundMaterial.color = newColour;

		if (lastTagBackgroundColour != newColour)
		{
			lastTagBackgroundColour = newColour;
			updateBackgroundColour = true;
		}

		// Draw the tag background rectangle
		Graphics.DrawTexture(new Rect(optionTagOffset.x + tagBackgroundOffset.x, optionTagOffset.y + tagBackgroundOffset.y - currentTagSize.y * 0.5f, currentTagSize.x, currentTagSize.y), sharedTagBackgroundMaterial.mainTexture, 2, 2, 2, 2, sharedTagBackgroundMaterial);
		sharedTagBackgroundMaterial.color = originViewControl.backgroundColour;

		GL.PopMatrix();

		// Draw this object
		isCurrentlyVisible = true;

		if (cachedTagRenderer.sharedMaterial.SetPass(0))
		{
			Graphics.DrawMeshNow(
				cachedMeshFilter.sharedMesh,
				transform.position,
				transform.rotation,
				0);
		}

		if (isPerFrameTag && !keepAlive)
		{
			RecycleTag(this);
		}

		keepAlive = false;
	}

	/// <summary>
	/// Mouses the state of the button down with.
	/// </summary>
	/// <param name="inputState">Input state.</param>
	/// <param name="child">Child.</param>
	public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		// Only allow clicking events if we've got a handler method
		if (onClick == null)
		{
			return;
		}

		if (inputState.LeftMouseButton)
		{
			var options = onClick(this, AttachedGameObject, tagText.text);
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			// If this is a child tag clicking on it will destroy and cleanup
			if (isOptionTag)
			{
				CleanupOptionTags(parentTag);
				return;
			}
			// If already showing the options, destroy
			else if (childTags != null && childTags.Count > 0)
			{
				CleanupOptionTags(this);
				return;
			}
			// If not showing options show them
			else if (childTags == null || childTags.Count == 0)
			{
				GenerateOptionTags(options);
			}
		}
	}

	/// <summary>
	/// Cleanups the child tags.
	/// </summary>
	private static void CleanupOptionTags(TagViewControl parent)
	{
		for (int i = 0; i < parent.childTags.Count; i++)
		{
			RecycleTag(parent.childTags[i]);
		}
		parent.childTags.Clear();
	}

	/// <summary>
	/// Holds the option tags we render while the options are shown. Check the click handler to see
	/// where they're generated.
	/// </summary>
	private List<TagViewControl> childTags;

	/// <summary>
	/// Generates the new options tags.
	/// </summary>
	private void GenerateOptionTags(string[] options)
	{
		// No options
		if (options == null || options.Length == 0)
		{
			return;
		}

		// We haven't generated the tags yet, do it for this one
		if (childTags == null)
		{
			childTags = new List<TagViewControl>(options.Length);
		}

		// Create a new set of tags for each option.
		for (int i = 0; i < options.Length; i++)
		{
			string option = options[i];
			var newOptionTag = GetOptionTag(this, option);

			newOptionTag.optionTagOffset = new Vector3(0f, -8f + (i + 1) * -28f, 0f);

			childTags.Add(newOptionTag);
		}
	}

	/// <summary>
	/// Updates the tags attachment line.
	/// </summary>
	private void UpdateTagAttachmentLine()
	{
		if (!IsAttached)
		{
			return;
		}

		// Hide when the active game state isn't one this tag is visible for
		if (!isOptionTag && visibleForGameStates.Count > 0 && !visibleForGameStates.Contains(GameStateManager.GetActiveGameState().GetType()))
		{
			attachmentLines.ZeroPoints(lineStartIndex, lineStartIndex + lineIndexIncrement);
			return;
		}
		// Hide tags (or if they're option tags, just this one) if the origin is no longer in camera bounds
		else if ((!isPerFrameTag && !IsTagVisible()) || hideTag || hideAllTags || !visibilityFunction())
		{
			attachmentLines.ZeroPoints(lineStartIndex, lineStartIndex + lineIndexIncrement);
			return;
		}


		if (!isOptionTag)
		{
			// Attachment points
			Vector3[] linePoints = new Vector3[4];

			// Per frame we're attached to a point, for attached objects we travel from the top left corner basically
			if (isPerFrameTag)
			{
				linePoints[0] = OffsetScreenPosition;
			}
			else
			{
				linePoints[0] = AttachedGameObjectScreenPosition;
			}

			linePoints[1] = linePoints[0] + new Vector3(32f, 16f, 0f);
			linePoints[2] = linePoints[1];
			linePoints[3] = linePoints[2] + new Vector3(24f, 0f, 0f);
			tagBackgroundOffset = linePoints[3];

			float userInterfaceAnchorZ = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
			// Correct the line points to be in world space, not 2D models
			for (int i = 0; i < 4; i++)
			{
				attachmentLines.points3[lineStartIndex + i] = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(linePoints[i]);
				// Make sure we match our exact UI depth
				attachmentLines.points3[lineStartIndex + i].z = userInterfaceAnchorZ;
			}

			// Update the attachment line colour if required
			int lineIndex = lineStartIndex / 2;
			if (updateBackgroundColour)
			{
				attachmentLines.SetColor(lastTagBackgroundColour, lineIndex);
				attachmentLines.SetColor(lastTagBackgroundColour, lineIndex + 1);
				updateBackgroundColour = false;
			}
		}
		else
		{
			tagBackgroundOffset = parentTag.tagBackgroundOffset;
			// Don't draw an attachment line for option tags
			attachmentLines.ZeroPoints(lineStartIndex, lineStartIndex + lineIndexIncrement);
		}
	}

	/// <summary>
	/// Updates the tags text.
	/// </summary>
	private void UpdateTagText()
	{
		if (!IsAttached)
		{
			return;
		}

		// Calculate tag text position on screen
		Vector3 newTagPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(
		    optionTagOffset
		    + tagBackgroundOffset
		    + new Vector3(padding, 0f, 0f));

		// Match the user interface's Z axis
		newTagPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

		// Keep the tag text positioned correctly
		transform.position = newTagPosition;

		if (cachedTagRenderer.enabled || textChanged)
		{
			textChanged = false;
			// We need to update this now
			tagText.ForceMeshUpdate();

			// Ensure we're using the latest dimensions
			CalculateTagTextPixelDimensions(true);

			// Re-build the collider shape
			Vector3 size = cachedTagRenderer.bounds.size;
			BoxCollider myCollider = (collider as BoxCollider);
			myCollider.center = new Vector3(size.x * 0.5f, 0f, 0f);
			myCollider.size = new Vector3(size.x + 0.075f, size.y + 0.05f, 0.01f);

			// And invalidate the bounds cache
			isCachedBoundsInvalid = true;

			// Disable rendering until after all the draw calls and update routines are called, this
			// prevents the first frame where the 3D tag sometimes draws before it's been calculated
			cachedTagRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Periodically refreshes the tag text from the dynamic tag text function, while one is set.
	/// </summary>
	private IEnumerator DynamicTextUpdater()
	{
		WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);
		while (true)
		{
			if (dynamicTagTextFunction == null)
			{
				break;
			}

			string newText = dynamicTagTextFunction();
			if (tagText.text != newText)
			{
				tagText.text = newText;
				cachedTagRenderer.enabled = true;
				UpdateTagText();
			}
			yield return wfs;
		}
	}

	/// <summary>
	/// Holds the last attachment line colour.
	/// </summary>
	private Color lastTagBackgroundColour = Color.clear;

	/// <summary>
	/// Calculates the tags ideal size based on the pixel dimensions on screen.
	/// By using this method we can keep the tag clean in all resolutions without any weird scaling.
	/// </summary>
	/// <returns>The tag text pixel dimensions.</returns>
	private Vector2 CalculateTagTextPixelDimensions(bool refresh = false)
	{
		if (refresh)
		{
			Vector3 tagPosition = transform.position;
			float paddingMargin = padding * 2f;
			Vector3 lowerLeft = CameraManager.UserInterfaceCamera.WorldToScreenPoint(tagPosition);
			Vector3 lowerRight = CameraManager.UserInterfaceCamera.WorldToScreenPoint(tagPosition + new Vector3(cachedTagRenderer.bounds.size.x, 0f, 0f));
			Vector3 upperLeft = lowerLeft;
			Vector3 upperRight = CameraManager.UserInterfaceCamera.WorldToScreenPoint(tagPosition + new Vector3(0f, cachedTagRenderer.bounds.size.y, 0f));
			float width = lowerRight.x - lowerLeft.x + paddingMargin;
			float height = upperRight.y - upperLeft.y + padding;
			// +1 here, just to give a little bit of extra justification over the GUI so we dont get jaggies
			// expect the actual background and text to match up, particularly atop the resource sliders
			cachedTagDimensions = new Vector2(width, height + 1f);
		}
		return cachedTagDimensions;
	}

	/// <summary>
	/// Provides a measure of what the current dimensions of the tag are, screen wise
	/// </summary>
	private Vector2 cachedTagDimensions;

	/// <summary>
	/// Gets the tag bounds. Useful for checking to see if tag is visible, but cached so that we're not
	/// calculating all the time, performance.
	/// </summary>
	/// <returns>The tag bounds.</returns>
	private Bounds GetTagBounds()
	{
		// Positional bounds are dynamic, but relative to the screen
		Vector3 tagPosition = AttachedGameObjectWorldPosition;
		tagPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
		tagPosition += cachedCollider.center;

		// Calculate the tag bounds if we require it
		if (isCachedBoundsInvalid)
		{
			isCachedBoundsInvalid = false;
			cachedBounds = new Bounds(tagPosition, new Vector3(0.75f, 0.3f, 0.01f));
		}
		// Just update the position
		cachedBounds.center = tagPosition;
		return (cachedBounds);
	}

	/// <summary>
	/// Indicates whether the cached bounds are no longer valid.
	/// This is primarily used to check the re-calculation of the collider size.
	/// </summary>
	private bool isCachedBoundsInvalid = true;

	/// <summary>
	/// Cached tag bounds, refreshed when the tag text changes.
	/// </summary>
	private Bounds cachedBounds;

	/// <summary>
	/// Gets a value indicating whether this <see cref="TagViewControl"/> is currently visible.
	/// </summary>
	/// <value><c>true</c> if is visible; otherwise, <c>false</c>.</value>
	private bool IsTagVisible()
	{
		// Check to see if the main rectangle is within the display camera bounds, return if we are
		Bounds tagRenderedArea = GetTagBounds();
		return CameraManager.IsBoundsVisibleToCamera(CameraManager.Cameras.UserInterface, tagRenderedArea);
	}

	/// <summary>
	/// Holds the tag background material, shared by all tags once the tag system is initialised.
	/// </summary>
	[SerializeField]
	private Material tagBackgroundMaterial;

	/// <summary>
	/// Holds the attachment line material, shared by the attachment line of all tags once the tag system is initialised.
	/// </summary>
	[SerializeField]
	private Material attachmentLineMaterial;

	/// <summary>
	/// Gets or sets the text color.
	/// </summary>
	/// <value>The color of the text.</value>
	private Color textColour;

	/// <summary>
	/// The background colour of the tag.
	/// </summary>
	private Color backgroundColour;

	/// <summary>
	/// Indicates if the background colour has been changed, as we can't set vertex colours on the 
	/// sharedAttachmentLineMaterial.
	/// </summary>
	private bool updateBackgroundColour;

	/// <summary>
	/// The original tag that all pooled tags are cloned from.
	/// </summary>
	private static TagViewControl originViewControl;

	/// <summary>
	/// Indicates whether this is an option tag associated with a main tag.
	/// </summary>
	private bool isOptionTag;

	/// <summary>
	/// A reference to the main tag.
	/// </summary>
	private TagViewControl parentTag;

	/// <summary>
	/// The offset of the option tag, relative to the parent.
	/// </summary>
	private Vector3 optionTagOffset;

	/// <summary>
	/// A normal function that returns a boolean indicating that the tag SHOULD be visible.
	/// </summary>
	private System.Func<bool> visibilityFunction = () =>
	{
		return true;
	};

	/// <summary>
	/// Holds the base offset from the tag's planar position on the user interface to actually render it.
	/// </summary>
	private Vector3 tagBaseOffset;

	/// <summary>
	/// Indicates whether this tag is drawn on a per frame basis.
	/// </summary>
	private bool isPerFrameTag;

	/// <summary>
	/// The slot this tag holds among the per frame tags, -1 when it holds none.
	/// </summary>
	private int perTagID;

	/// <summary>
	/// When set to <c>true</c> a per frame tag survives its next render, otherwise it is recycled
	/// after being rendered.
	/// </summary>
	private bool keepAlive;

	/// <summary>
	/// Whether the tag has been recently hidden
	/// </summary>
	private bool wasHidden = false;

	/// <summary>
	/// Keeps track of whether this tag is currently visible on screen (hence not hidden, etc)
	/// </summary>
	private bool isCurrentlyVisible;

	/// <summary>
	/// Holds a collection of game states that this tag is visible for
	/// </summary>
	private HashSet<System.Type> visibleForGameStates = new HashSet<System.Type>();

	/// <summary>
	/// The on click handler triggered when the tag is clicked and not when hidden. Returns a string array containing options
	/// </summary>
	private System.Func<TagViewControl, GameObject, string, string[]> onClick;

	/// <summary>
	/// The action that gets triggered when mousing over the iitem
	/// </summary>
	private System.Action onMouseOver;

	/// <summary>
	/// What to call when the mouse is no longer over this control
	/// </summary>
	private System.Action onMouseExit;

	/// <summary>
	/// A function that updates text per request, useful if the tag text is constantly changing
	/// </summary>
	private System.Func<string> dynamicTagTextFunction = null;

	/// <summary>
	/// Keeps a handle on the tag collider
	/// </summary>
	private BoxCollider cachedCollider = null;

	/// <summary>
	/// Cache the mesh filter for mouse over tags
	/// </summary>
	private MeshFilter cachedMeshFilter = null;

	/// <summary>
	/// Cache the tag renderer for turning on and off
	/// </summary>
	private MeshRenderer cachedTagRenderer = null;

	/// <summary>
	/// Hides this individual set of tags for this object
	/// </summary>
	private bool hideTag = false;

	/// <summary>
	/// Holds a flag that is set to true when performing a recycling tag process, so that clean down events
	/// such as <see cref="OnGameObjectDeattachment"/> don't get caught in a loop of calls.
	/// When set to true, only the processing that's really needed is performed.
	/// </summary>
	private bool isRecycling = false;

	/// <summary>
	/// Gets a value indicating whether this <see cref="TagViewControl"/> is currently visible.
	/// This method checks to see if the game state we're in matches the current visibility configuration.
	/// </summary>
	/// <value><c>true</c> if is visible; otherwise, <c>false</c>.</value>
	private bool IsTagVisibleForCurrentGameState()
	{
		// Empty means we're showing everywhere.
		if (visibleForGameStates.Count == 0)
		{
			return true;
		}
		// Otherwise the current game state type must match those types defined.
		else if (visibleForGameStates.Contains(GameStateManager.GetActiveGameState().GetType()))
		{
			return true;
		}
		return (false);
	}

	/// <summary>
	/// Recycles the tag when it's detached from its game object.
	/// </summary>
	protected override void OnGameObjectDeattachment(GameObject go)
	{
		if (!isRecycling)
		{
			TagViewControl taggedControl;
			if (!ReferenceEquals(go, null) && currentTaggedGameObjects.TryGetValue(go, out taggedControl) && taggedControl == this)
			{
				currentTaggedGameObjects.Remove(go);
			}
			RecycleTag(this);
		}
	}

	#endregion

	#region TAGS SYSTEM

	/// <summary>
	/// Indicates whether the tagging system has been initialised.
	/// Set to true when tags are complete.
	/// </summary>
	private static bool isTagSystemInitialised = false;

	/// <summary>
	/// Indicates whether the tagging system is being initialised.
	/// </summary>
	private static bool isInitialising = false;

	/// <summary>
	/// Holds the next available line index so that each tag has its own dedicated line drawing segment
	/// rather than recreating the vector line object every time.
	/// </summary>
	private static int nextAvailableLineIndex = 0;

	/// <summary>
	/// Provides a quick lookup for tagged objects
	/// </summary>
	private static Dictionary<GameObject, TagViewControl> currentTaggedGameObjects = new Dictionary<GameObject, TagViewControl>();

	/// <summary>
	/// Holds a list of available tags. These tags are prepared in the initialise phase then disabled so that they
	/// don't do anything. Then as the tagged game element requires tagging, they are activated and given content
	/// and attached to a tagged game object, and returned to the pool when no longer in use.
	/// When the pool runs empty a new tag is cloned from the origin tag.
	/// </summary>
	private static Stack<TagViewControl> availableTags = new Stack<TagViewControl>(pregeneratedTags);

	/// <summary>
	/// Holds an array of the tags specifically prepared on a per frame basis.
	/// Each element should match the last requested per frame tag.
	/// </summary>
	private static TagViewControl[] currentPerFrameTags = new TagViewControl[pregeneratedTags];

	/// <summary>
	/// Holds the slots of <see cref="currentPerFrameTags"/> that are free for use.
	/// </summary>
	private static Stack<int> availablePerFrameTagSlots = new Stack<int>(Enumerable.Range(0, pregeneratedTags - 1));

	/// <summary>
	/// This is just a quick colour we use for drawing, as it's a quick way to change the colour of the tag while this isn't pretty, keeps things fast.
	/// We could equally create a new material here, but rendering speed is more important than it looking nice.
	/// </summary>
	private static readonly Color hoverColour = new Color(0.85f, 0.85f, 0.85f, 1f);

	/// <summary>
	/// Used for colouring tags for mouse clicks, again this is to keep things fast and we're not bothered if it's ugly.
	/// </summary>
	private static readonly Color clickColour = new Color(0.75f, 0.75f, 0.75f, 1f);

	/// <summary>
	/// This is another colour we use specifically to dim tags
	/// </summary>
	private static readonly Color inActiveColour = new Color(0.7f, 0.7f, 0.7f, 1f);

	/// <summary>
	/// Gets the next available tag from the pool.
	/// </summary>
	/// <returns>The next available tag.</returns>
	private static TagViewControl GetAvailableTag()
	{
		if (availableTags.Count == 0)
		{
			GenerateNewTag();
		}
		return (availableTags.Pop());
	}

	/// <summary>
	/// Holds the text mesh we use for drawing, drawn in front of the tag background.
	/// </summary>
	[SerializeField]
	private TMPro.TextMeshPro tagText;

	/// <summary>
	/// Generates a new tag so there's the minimum available in the tag pool system.
	/// </summary>
	private static void GenerateNewTag()
	{
		// Get this control instance
		TagViewControl viewControl = Instantiate(originViewControl);
		viewControl.name = "TagViewControl";
		viewControl.transform.parent = originViewControl.transform.parent;
		viewControl.AutomaticPositioning = false;
		viewControl.lineStartIndex = nextAvailableLineIndex;
		viewControl.cachedTagRenderer = viewControl.gameObject.GetComponent<MeshRenderer>();
		viewControl.cachedMeshFilter = viewControl.gameObject.GetComponent<MeshFilter>();
		viewControl.gameObject.hideFlags = HideFlags.HideInHierarchy;
		viewControl.gameObject.SetActive(false);
		nextAvailableLineIndex += lineIndexIncrement;

		// We need to resize the main Vector Line internal array, then increase its preallocated segment size (drawEnd) to match that of 4 * number of tags
		if (nextAvailableLineIndex > maximumAttachmentLines * 4)
		{
			attachmentLines.Resize(nextAvailableLineIndex);
		}
		attachmentLines.drawEnd = nextAvailableLineIndex;
		attachmentLines.maxDrawIndex = nextAvailableLineIndex;

		// Register with the user interface manager to ensure it's rendered in the gui
		// and receives mouse events in every game state.
		UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(viewControl, new System.Type[0]);

		// Push the new tag onto the stack
		availableTags.Push(viewControl);
	}

	/// <summary>
	/// Prepares the tag for use, sets the text, colour and attachment offset
	/// It is also given a reference to the game object its attached to
	/// </summary>
	private static void PrepareTagForUse(TagViewControl tag, string text, Vector3 offset)
	{
		// Set the text to track the origin tag
		tag.Text = text;

		// Drawing properties
		tag.dynamicTagTextFunction = null;
		tag.SetAttachmentOffset(offset);

		// Behaviour properties
		tag.onClick = null;
		tag.onMouseOver = null;
		tag.onMouseExit = null;
		tag.visibilityFunction = () => { return true; };
		tag.isOptionTag = false;
		tag.parentTag = null;
		tag.optionTagOffset = Vector3.zero;
		tag.tagBaseOffset = Vector3.zero;
		tag.textColour = originViewControl.textColour;
		tag.tagText.color = originViewControl.textColour;
		tag.backgroundColour = originViewControl.backgroundColour;
		tag.updateBackgroundColour = true;
		tag.visibleForGameStates.Clear();

		// Enable the tag so it can get rendered whenever
		tag.gameObject.SetActive(true);
		tag.gameObject.hideFlags = HideFlags.None;

		// Set the description tag drawing data
		tag.hideTag = false;
		tag.isCurrentlyVisible = false;
		tag.wasHidden = false;
		tag.isPerFrameTag = false;
		tag.keepAlive = false;
		tag.perTagID = -1;
		tag.CollisionType = CollisionTypes.None;
		tag.cachedCollider = tag.collider as BoxCollider;
		tag.cachedTagRenderer.enabled = true;
	}

	/// <summary>
	/// Recycles the tag by disabling it ready for re-use.
	/// </summary>
	private static void RecycleTag(TagViewControl tag)
	{
		if (tag.isRecycling)
		{
			return;
		}
		
		tag.isRecycling = true;

		tag.DetachFromGameObject();
		tag.gameObject.hideFlags = HideFlags.HideInHierarchy;
		tag.gameObject.SetActive(false);
		attachmentLines.ZeroPoints(tag.lineStartIndex, tag.lineStartIndex + lineIndexIncrement);
		tag.SetAttachmentOffset(Vector3.zero);

		if (tag.isPerFrameTag)
		{
			currentPerFrameTags[tag.perTagID] = null;
			availablePerFrameTagSlots.Push(tag.perTagID);
		}
		availableTags.Push(tag);

		tag.isRecycling = false;
	}

	/// <summary>
	/// Holds our initialisation assets, referenced before anything is allowed to take place to ensure everything is configured correctly.
	/// Prepares all tags, as clones of this one, along with establishing the other attributes such as the VectorLine and text mesh object.
	/// </summary>
	private void InitialiseTagViewControls()
	{
		#if UNITY_EDITOR
		#pragma warning disable 0162
		#endif 
		// Only allow this to be initialised once
		if (isTagSystemInitialised)
		{
			return;
		}
		// Need text for this to actually draw
		if (tagText == null)
		{
			return;
		}
		// Need material for the background too
		if (tagBackgroundMaterial == null)
		{
			return;
		}

		// Flag that we're currently in the tag initialise phase
		isInitialising = true;

		sharedTagBackgroundMaterial = tagBackgroundMaterial;
		tagBackgroundMaterial = null;
		sharedAttachmentLineMaterial = attachmentLineMaterial;
		attachmentLineMaterial = null;

		// Create the vector line that'll draw the attachment lines
		attachmentLines = new VectorLine("Tag attachment line", new Vector3[maximumAttachmentLines * 4], sharedAttachmentLineMaterial, 8f, LineType.Discrete, Joins.Weld);
		attachmentLines.renderCamera = CameraManager.UserInterfaceCamera;
		attachmentLines.layer = gameObject.layer;
		attachmentLines.AttachToVectorLineHolder();

		// Assign this control instance as the 'instance root' so that we can get cloned tags etc
		originViewControl = this;

		// Set some other properties too
		textColour = tagText.color;
		backgroundColour = sharedTagBackgroundMaterial.color;
		updateBackgroundColour = true;

		// Configure the master line
		attachmentLines.SetColor(backgroundColour);

		// Pre generate the pool of tags
		for (int i = 0; i < pregeneratedTags; i++)
		{
			GenerateNewTag();
		}

		UnityEvents.StartAsCoroutine(DrawAttachmentLines());

		isTagSystemInitialised = true;
		isInitialising = false;
	}

	/// <summary>
	/// Draws the attachment lines as part of a coroutine. We do this in one set so that we can cut down
	/// the number of render and screen update calls, which are quite expensive.
	/// </summary>
	/// <returns>The attachment lines.</returns>
	private IEnumerator DrawAttachmentLines()
	{
		while (true)
		{
			attachmentLines.DrawFixed3D(Vector3.back, UserInterfaceManager.GetUserInterfacePixelSize());
			yield return new WaitForEndOfFrame();
		}
	}

	#endregion

	#region TAGS PUBLIC METHODS

	/// <summary>
	/// Sets the visibility for game state for the specified game state type T (can include inherited versions)
	/// Tags are visible for all game states by default
	/// </summary>
	/// <param name="isVisible">If set to <c>true</c> is visible.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public void SetVisibleForGameState<T>(bool isVisible = true)
	{
		SetVisibleForGameState(typeof(T), isVisible);
	}
	
	/// <summary>
	/// Sets the visibility for game state. To clear game states just call it again with the type to clear.
	/// </summary>
	/// <param name="gameStateType">Game state type.</param>
	/// <param name="isVisible">If set to <c>true</c> is visible.</param>
	public void SetVisibleForGameState(System.Type gameStateType, bool isVisible = true)
	{
		// Remove the game state we're no longer visible for
		if (!isVisible)
		{
			visibleForGameStates.Remove(gameStateType);
			return;
		}

		// Add this game state to the list (since it doesn't care for duplicates which we could get if
		// we call this multiple times)
		if (isVisible)
		{
			visibleForGameStates.Add(gameStateType);
		}
	}

	/// <summary>
	/// Sets the tag on a per frame basis at the world position which you simply pass.
	/// This overload allows us to store the tag ID suggested for re-use in the future so you don't have to keep making new tags all the time.
	/// 
	/// If the tagID is -1 or no longer refers to a tag, a new tag is prepared and its slot is returned as the new ID.
	/// </summary>
	public static int DrawTagAtPositionThisFrame(Vector3 position, string text, int tagID = -1)
	{
		// Check to see if this tag exists, if it doesn't, clean up and make a reset to ensure
		// one will be made for us to return
		if (tagID >= 0 && tagID < currentPerFrameTags.Length && currentPerFrameTags[tagID] == null)
		{
			tagID = -1;
		}

		TagViewControl tag;
		if (tagID == -1)
		{
			tag = GetAvailableTag();
			PrepareTagForUse(tag, text, Vector3.zero);

			// Pop a new slot
			tagID = availablePerFrameTagSlots.Pop();
			currentPerFrameTags[tagID] = tag;
			tag.perTagID = tagID;

			// Position appropriately
			tag.isPerFrameTag = true;
			tag.keepAlive = true;
			tag.AttachToGameObject(GameStateManager.GetActiveGameState().UserInterfaceNode);
			tag.SetAttachmentOffset(position);
		}
		else
		{
			// Get the tag at the index specified
			tag = currentPerFrameTags[tagID];
			if (tag != null)
			{
				tag.SetAttachmentOffset(position);
				tag.Text = text;
				tag.keepAlive = true;
			}
		}

		// Return the tag ID we used
		return (tagID);
	}

	/// <summary>
	/// Determines whether the tag for the specified GameObject is visible or not,
	/// using the quick lookup of tagged game objects.
	/// </summary>
	public static bool IsTagForGameObjectVisible(GameObject go)
	{
		// If we don't have this tag assigned
		TagViewControl tag;
		if (!currentTaggedGameObjects.TryGetValue(go, out tag))
		{
			return (false);
		}
		if (!tag.IsAttached)
		{
			return (false);
		}
		return tag.isCurrentlyVisible;
	}

	/// <summary>
	/// Sets the per frame tag colour for the tag at position specified.
	/// </summary>
	public static void SetPerFrameTagColour(int tagID, Color text, Color background)
	{
		TagViewControl tag = currentPerFrameTags[tagID];
		tag.textColour = text;
		tag.tagText.color = text;

		// Update background colour too
		if (tag.backgroundColour != background)
		{
			tag.backgroundColour = background;
			tag.updateBackgroundColour = true;
		}

		tag.textChanged = true;
	}

	/// <summary>
	/// Tags the game object with the text string provided, setting the position to update the offset from the origin game object.
	/// </summary>
	public static void TagGameObject(GameObject go, string text, Vector3 offset)
	{
		TagViewControl tag = null;
		if (!currentTaggedGameObjects.TryGetValue(go, out tag))
		{
			tag = GetAvailableTag();
			tag.AttachToGameObject(go);
			// Add to the list
			currentTaggedGameObjects.Add(go, tag);
		}
		PrepareTagForUse(tag, text, offset);
	}

	/// <summary>
	/// Tags the game object with a lot of extra options.
	/// </summary>
	public static void TagGameObject(
		GameObject go, 
		System.Func<string> text, 
		Vector3 offset, 
		System.Func<TagViewControl, GameObject, string, string[]> clickHandler, 
		System.Action mouseOver, 
		System.Action mouseExit, 
		System.Type[] visibleGameStates, 
		System.Func<bool> tagVisibilityHandler)
	{
		TagGameObject(go, text(), offset);
		var tag = currentTaggedGameObjects[go];
		tag.onClick = clickHandler;
		tag.onMouseOver = mouseOver;
		tag.onMouseExit = mouseExit;
		tag.visibilityFunction = tagVisibilityHandler;
		tag.dynamicTagTextFunction = text;

		// If this is a game specific to a type, *NOT* generic game, then we need to ensure it gets rendered only 
		// in specific game states. If we do this with Dead Nauts we'll get tags for lights, cameras etc on the menu
		// screen, so I'm grabbing the assigned array here (if one exists set to be visible for all)	
		if (visibleGameStates != null)
		{
			for (int i = 0; i < visibleGameStates.Length; i++)
			{
				tag.SetVisibleForGameState(visibleGameStates[i]);
				// Register the user interface object for this game state, for mouse event
				// dispatching etc
				UserInterfaceManager.RegisterUserInterfaceObjectForGameState(visibleGameStates[i], tag);
			}
		}

		// Make sure it's clickable
		if (clickHandler != null)
		{
			tag.CollisionType = CollisionTypes.InputOnly;
		}

		tag.StartCoroutine(tag.DynamicTextUpdater());
	}

	/// <summary>
	/// Gets the option tag from the tag pool
	/// </summary>
	/// <returns>The option tag.</returns>
	/// <param name="parent">Parent.</param>
	/// <param name="text">Text.</param>
	private static TagViewControl GetOptionTag(TagViewControl parent, string text)
	{
		TagViewControl tag = GetAvailableTag();
		PrepareTagForUse(tag, text, Vector3.zero);
		tag.isOptionTag = true;

		// Pass the handlers from parent tag
		tag.onClick = parent.onClick;
		tag.onMouseOver = parent.onMouseOver;
		tag.onMouseExit = parent.onMouseExit;

		// Just copy the whole visibility set
		tag.visibleForGameStates.UnionWith(parent.visibleForGameStates);
		tag.visibilityFunction = parent.visibilityFunction;
		tag.parentTag = parent;
		tag.AttachToGameObject(parent.AttachedGameObject);
		tag.SetAttachmentOffset(parent.AttachmentOffset);

		// Make sure it's clickable
		if (tag.onClick != null)
		{
			tag.CollisionType = CollisionTypes.InputOnly;
		}

		return (tag);
	}

	/// <summary>
	/// Hides or shows the tag for a specified game object
	/// </summary>
	/// <param name="go">Go.</param>
	public static void SetTagOnGameObjectVisibility(GameObject go, bool isHidden)
	{
		// If we don't have this tag assigned
		TagViewControl tag;
		if (currentTaggedGameObjects.TryGetValue(go, out tag))
		{
			tag.hideTag = isHidden;
		}
	}

	/// <summary>
	/// Unlinks the specified game object from having the tag added. Recycles the tag and destroys this key value pair from the
	/// currentGameObjects Dictionary collection
	/// </summary>
	public static void UntagGameObject(GameObject go)
	{
		// If we don't have this tag assigned
		TagViewControl tag;
		if (currentTaggedGameObjects.TryGetValue(go, out tag))
		{
			RecycleTag(tag);
			currentTaggedGameObjects.Remove(go);
		}
	}

	/// <summary>
	/// Cleans up all options.
	/// </summary>
	public static void CleanupAllTagOptions()
	{
		foreach (var entry in currentTaggedGameObjects.Values)
		{
			if (entry.childTags != null && entry.childTags.Count > 0)
			{
				CleanupOptionTags(entry);
			}
		}
	}

	/// <summary>
	/// Recycles all the tags, both those attached to game objects and the per frame tags.
	/// </summary>
	public static void ClearAllTags()
	{
		CleanupAllTagOptions();

		// Cache to avoid error about collection being modified (we're recycling so don't need to update the entry)
		GameObject[] gos = currentTaggedGameObjects.Keys.ToArray();
		foreach (GameObject go in gos)
		{
			UntagGameObject(go);
		}

		TagViewControl[] perFrameTags = currentPerFrameTags.ToArray();
		for (int i = 0; i < perFrameTags.Length; i++)
		{
			var tag = perFrameTags[i];
			if (tag != null)
			{
				RecycleTag(tag);
			}
		}
	}

	#endregion
}
