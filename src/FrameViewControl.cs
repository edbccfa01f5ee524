using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FrameViewControl : ViewControl
{
	#region Private Members
	
	// These are the default edge types supported
	private enum EdgeTypes : int
	{
		Top,
		Right,
		Bottom,
		Left,
	}
		
	// Describes the edges and their game objects
	private Dictionary<EdgeTypes, GameObject> Edges = new Dictionary<EdgeTypes, GameObject>();
	
	// Describes the initial localPosition of an edge
	private Dictionary<EdgeTypes, Vector3> EdgeInitialPositions = new Dictionary<EdgeTypes, Vector3>();
		
	[SerializeField]
	private Vector2 sizeModifier = Vector3.zero;
	
	// The right edge game object of this frame
	private GameObject rightEdge;
	
	// The bottom edge game object of this frame
	private GameObject bottomEdge;
	
	// Used to cache the frame's bounds
	private Bounds baseBounds = new Bounds();
	
	// The cached clipping scale value
	private Vector3 previousClippingScale = Vector3.zero;
	
	// The skinned renderer of this frame
	private SkinnedMeshRenderer skinRenderer;
	
	// The cached mesh offset computed by the last frame update
	private Vector3 cachedMeshOffset;
	
	// The last right and bottom edge positions
	private Vector3 lastRightVector;
	private Vector3 lastBottomVector;
	#endregion
	#region Public Members
	
	/// <summary>
	/// Whether or not this frame should clip its children
	/// that are parented to it.
	/// </summary>
	public bool EnableClipping = false;
	
	/// <summary>
	/// The game object that is used to handle the clipping
	/// by the frame.  This object is a 'cube' created
	/// by Unity and depending on the viewType property of this
	/// ViewControl, it's scale size (clipping object's scale values)
	/// determine how it can clip leftvoer child ViewControl objects 
	/// as directed by this frame.
	/// </summary>
	public GameObject ClippingObject = null;
	
	/// <summary>
	/// Modifies the size of the clipping object.
	/// </summary>
	public Vector3 ClippingSizeModifier = Vector3.zero;

	#endregion
	
	public override void OnViewControlStart ()
	{
		if (Application.isPlaying)
		{
			// Ensure we have valid edges
			UpdateEdges();
			skinRenderer.updateWhenOffscreen = true;
		}
	}
	
	public void SetSizeModifier(float x, float y)
	{
		this.sizeModifier.x = x;
		this.sizeModifier.y = y;
		
		UpdateEdges();
		UpdateFrame();
		UpdateClipping();
		RecalculateViewPosition();
        RecalculateViewBounds();
        RecalculateCollider(viewBounds);
		ApplyPositioning(false);
	}
	
	public override void OnViewControlUpdate()
	{
		if (!Application.isPlaying)
		{
			UpdateEdges();
	        UpdateFrame();
			UpdateClipping();
			RecalculateViewPosition();
            RecalculateViewBounds();
		}
	}
	
	public override void OnViewControlDrawGizmos()
	{
		if(null != ClippingObject && EnableClipping)
		{
			// Render the clipping object
			Gizmos.color = new Color(0.0f, 0.0f, 0.0f, BaseViewSizeIncrement);
			Vector3 drawPosition = ClippingObject.transform.position;
			drawPosition.z -= 0.01f;
			Gizmos.DrawCube(drawPosition, ClippingObject.transform.localScale);
		}
	}

    protected override void OnViewControlFadingValueChanged(float currentFadeValue)
    {
        UpdateEdges();
		ApplyPerMaterialProperty("_Alpha", currentFadeValue);
        if(currentFadeValue == 0 || currentFadeValue == 1)
		{
			UpdateClipping();
		}
    }
	
	/// <summary>
	/// Called when a ViewControl is being moved as a result
	/// of its parent's property changes.  We catch this event
	/// to update the frame parts when this situation happens.
	/// </summary>
	protected override void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
	{
		if(FillMode != FillModes.None)
		{
			UpdateEdges();
		    UpdateFrame();
			UpdateClipping();
			RecalculateViewPosition();
	        RecalculateViewBounds();
	        RecalculateCollider(viewBounds);
			ApplyPositioning(false);
		}
	}
	
	protected override void RecalculateViewPosition()
	{
		UpdateEdges();
		// Update the frame and view position
		Vector3 pos = transform.position;
		// View position is offset by a quarter of each edge's local offset, so a right edge at x =
		// 2 moves the view centre 0.5 to the right.
		viewPosition = pos + new Vector3(rightEdge.transform.localPosition.x / 4, bottomEdge.transform.localPosition.y / 4, 0);
	}
	
	protected override void RecalculateViewBounds()
	{
		UpdateEdges();
        // A zero-size cache is read as "not yet measured", so the mesh bounds are sampled once and
        // reused afterwards.
        if(baseBounds.size == Vector3.zero)
		{
			baseBounds = skinRenderer.sharedMesh.bounds;
		}
        // Bounds grow by half the edge offsets; the bottom edge moves down (negative y), so its
        // sign is flipped to add height.
        Vector3 size = baseBounds.size + new Vector3(rightEdge.transform.localPosition.x / 2, -bottomEdge.transform.localPosition.y / 2, 0);
        viewBounds.size = size;
		viewBounds.center = Vector3.zero;
        RecalculateCollider(viewBounds);
        UpdateClipping();
	}
	
	protected override Vector3 GetMeshOffset()
	{
		// Edges may not be located yet when the base class asks for the offset, so resolving them
		// here keeps the cached offset valid.
		if(rightEdge == null || bottomEdge == null)
		{
			UpdateEdges();
			UpdateFrame();
		}
		
		return cachedMeshOffset;
	}
	
	/// <summary>
	/// Updates the clipping object's scale and visibility.
	/// </summary>
	private void UpdateClipping()
	{
		if(null != ClippingObject)
		{
			// The clipping cube is kept out of the hierarchy view even while it is active.
			ClippingObject.hideFlags = HideFlags.HideInHierarchy;
			if(!IsVisible)
			{
				ClippingObject.SetActive(false);
				return;
			}
			if(EnableClipping)
			{
				if(!ClippingObject.activeSelf)
				{
					ClippingObject.SetActive(true);
				}

				Vector3 currentClippingScale = viewBounds.size + ClippingSizeModifier;
				// Scale is only written when it changes, but the position is refreshed every call
				// because the view can move without resizing.
				if(previousClippingScale != currentClippingScale)
				{
					ClippingObject.transform.localScale = currentClippingScale;
				}
				ClippingObject.transform.position = ViewPosition;
				previousClippingScale = currentClippingScale;
			}
			else
			{
				ClippingObject.SetActive(false);
			}
		}
	}
	
	// The real interesting method of this class.  This method handles the resizing
	// of the frame based on the width and height values passed to it.
	private void UpdateFrame()
	{
		UpdateEdges();
		
		// The size of the unit that the extent frame is based on
		// is 0.25 in size in Unity inspector or local scaling.
		// As a result, to make an accurate drawing of the frame
		// this multiplier must be used to accurately position
		// the edges to be against each other.
		float currentHeight = (Height - 1) * BaseViewSizeIncrement;
		float currentWidth = (Width - 1) * BaseViewSizeIncrement;
		currentWidth += sizeModifier.x;
		currentHeight += sizeModifier.y;
		
		
		// If we're a child control and a fill mode is set
		// we need to calculate our width/height based on our parent's
		// width and height.
		if(HasParent)
		{
			Vector3 parentSize = ParentViewControl.ViewBounds.size;
			if(FillMode == FillModes.Both)
			{
				// Fill modes override the unit-based size and the size modifier, so
				// SetSizeModifier has no effect on a filled axis.
				currentWidth = parentSize.x - (baseBounds.size.x - parentSize.x - 0.5f);
				currentHeight = parentSize.y - (baseBounds.size.y - parentSize.y - 0.5f);
			}
			else if(FillMode == FillModes.Horizontal)
			{
				currentWidth = parentSize.x - (baseBounds.size.x - parentSize.x - 0.5f);
			}
			else if(FillMode == FillModes.Vertical)
			{
				currentHeight = parentSize.y - (baseBounds.size.y - parentSize.y - 0.5f);
			}
		}
		
		// Only the right and bottom edges move; the top and left edges stay at their initial
		// positions as the anchor corner.
		Vector3 vecLeftRightTop = EdgeInitialPositions[EdgeTypes.Right] + 
			new Vector3(currentWidth, 0, 0);
		
		Vector3 vecTopBottomDown = EdgeInitialPositions[EdgeTypes.Bottom] + 
			new Vector3(0, -currentHeight, 0);
		
		rightEdge.transform.localPosition = vecLeftRightTop;

		bottomEdge.transform.localPosition = vecTopBottomDown;
		lastRightVector.x = vecLeftRightTop.x;
		lastBottomVector.y = vecTopBottomDown.y;
		// Offset is a quarter of each edge position, negated, matching the quarter factor used in
		// RecalculateViewPosition.
		cachedMeshOffset = new Vector3(-vecLeftRightTop.x / 4, -vecTopBottomDown.y / 4, 0.0f);
	}
	
	private void UpdateEdges()
	{
		if(skinRenderer == null)
		{
			skinRenderer = renderer as SkinnedMeshRenderer;
		}
		
		// Update the edges, but only if we have a new sized frame and one of the edges is missing
		if(Edges.Count == 0 || rightEdge == null || bottomEdge == null)
		{
			// EdgeInitialPositions is not cleared here, so a second rebuild that meets the same
			// edge names throws on Add with a duplicate key.
			Edges.Clear();

			// Edges are found by exact child name; a child with any other name is ignored, and a
			// missing RightEdge or BottomEdge leaves that field null.
			foreach(Transform t in transform)
			{
				switch(t.name)
				{
				case "TopEdge":
					Edges.Add(EdgeTypes.Top, t.gameObject);
					EdgeInitialPositions.Add(EdgeTypes.Top, Vector3.zero);
					break;
				case "BottomEdge":
					Edges.Add(EdgeTypes.Bottom, t.gameObject);
					bottomEdge = t.gameObject;
					EdgeInitialPositions.Add(EdgeTypes.Bottom, new Vector3(0, 2, 0));
					break;
				case "LeftEdge":
					Edges.Add(EdgeTypes.Left, t.gameObject);
					EdgeInitialPositions.Add(EdgeTypes.Left, Vector3.zero);
					break;
				case "RightEdge":
					Edges.Add(EdgeTypes.Right, t.gameObject);
					rightEdge = t.gameObject;
					EdgeInitialPositions.Add(EdgeTypes.Right, new Vector3(-2, 0, 0));
					break;
				default:
					break;
				}
			}
			
			// Initial setup
			foreach(EdgeTypes e in Edges.Keys)
			{
				Edges[e].transform.localPosition = EdgeInitialPositions[e];
				Edges[e].hideFlags = HideFlags.HideInHierarchy;
			}
		}
	}
}
