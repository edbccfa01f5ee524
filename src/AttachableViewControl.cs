using UnityEngine;

//<summary>
//          An attachable view control is a view control that can
//                be attached to any game objects.
//
// The attachable view control offers 3D and 2D attachment
// capabilities to monitor and display screen and world coordinates.
//</summary>
public abstract class AttachableViewControl:ViewControl
{
	/// <summary>
	/// Returns true if the attachable view control is
	/// attached to a game object.
	/// </summary>
	public bool IsAttached
	{
		get
		{
			return isAttached;
		}
	}
	
	/// <summary>
	/// Returns the attachment offset of the attachable 
	/// view control relative to the gameobject center
	/// to which the attachable object is attached to.
	/// </summary>
	public Vector3 AttachmentOffset
	{
		get
		{
			return attachmentOffset;
		}
	}

    /// <summary>
    /// Sets the world offset of the attachment.
    /// </summary>
    public void SetAttachmentOffset(Vector3 offset)
    {
        attachmentOffset = offset;
    }

	/// <summary>
	/// Returns the game object to which the attachable
	/// view control is being attached to.
	/// </summary>
	public GameObject AttachedGameObject
	{
		get
		{
			return attachedGameObject;
		}
	}
	
	/// <summary>
	/// Returns or sets a bool value indicating weather
	/// this view control should be automatically positioned
	/// every frame.
	/// </summary>
	public bool AutomaticPositioning
	{
		get
		{
			return automaticPositioning;
		}
		set
		{
			automaticPositioning = value;
		}
	}

	/// <summary>
	/// Returns the calculated world space coordinate of the
	/// attachment offset of this attachable view control
	/// relative to the game object to which it is attached.
	/// </summary>
	public Vector3 AttachedGameObjectWorldPosition
	{
		get
		{
			return attachedGameObjectWorldPosition;
		}
	}

	/// <summary>
	/// Returns the calculated screen space coordinate of the
	/// attachment offset of this attachable view control
	/// relative to the game object to which it is attached.
	/// </summary>
	public Vector3 AttachedGameObjectScreenPosition
	{
		get
		{
			return attachedGameObjectScreenPosition;
		}
	}

    /// <summary>
    /// Returns the screen space coordinate of the offset of this attachable view control
    /// using the current camera.
    /// 
    /// If the attachment has no offset, this will return Vector3.zero
    /// </summary>
    public Vector3 OffsetScreenPosition
    {
        get
        {
            return offsetScreenPosition;
        }
    }

    /// <summary>
    /// Sealed so subclasses cannot bypass the playing check; they override the attachable start
    /// hook instead.
    /// </summary>
    public sealed override void OnViewControlStart()
    {
        if (!IsGamePlaying) return;
        OnAttachableViewControlStart();
    }

    protected virtual void OnAttachableViewControlStart()
    {

    }

    /// <summary>
    /// Sealed for the same reason as start; per-frame subclass work goes in the attachable update
    /// hook.
    /// </summary>
    public sealed override void OnViewControlUpdate()
    {
        if (!IsGamePlaying) return;
        OnAttachableViewControlUpdate();
    }

    protected virtual void OnAttachableViewControlUpdate()
    {
        
    }

    public override void OnViewControlLateUpdate()
    {
        if (!IsGamePlaying) return;
		// A destroyed game object compares equal to null in Unity, so a control whose target was
		// destroyed detaches itself here and skips the subclass late update for this frame.
		if(isAttached==true && attachedGameObject == null)
		{
            DetachFromGameObject();
            return;
		}
		
		if(isAttached==true)
		{
            if (AttachmentOffset != Vector3.zero)
            {
                // The offset alone is projected as a world point, not added to the object
                // position, so this is the screen point of the offset vector measured from the
                // world origin.
                offsetScreenPosition = CameraManager.Camera.WorldToScreenPoint(attachmentOffset);
            }

			// The object's world position plus the offset goes through the game camera, then back
			// through the interface camera at the same screen depth, so the control lands over the
			// object in interface space.
			attachedGameObjectScreenPosition = CameraManager.Camera.WorldToScreenPoint(cachedTransform.position + attachmentOffset);
			attachedGameObjectWorldPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(attachedGameObjectScreenPosition);
			
			if(automaticPositioning == true)
			{
				// This runs in late update so the control moves after objects have moved this
				// frame and does not trail a frame behind.
				transform.position = attachedGameObjectWorldPosition;
			}
		}

        OnAttachableViewControlLateUpdate();
    }

    protected virtual void OnAttachableViewControlLateUpdate()
    {


    }

	/// <summary>
	/// Attaches this attachable view control to a game object.
	/// </summary>
	/// <param name="go">
	/// The game object to which this view control will be attached.
	/// </param>
	public void AttachToGameObject(GameObject go)
	{		
		// Detaching first gives the previous target its detachment callback before the new one is
		// stored, so subclasses see detach then attach in order.
		DetachFromGameObject();
		
		attachedGameObject=go;
		// A null game object throws here, after the old target has already been detached.
		cachedTransform=go.transform;
		isAttached=true;
		
		// The renderer is cached only when present; otherwise the flag and cache stay as the
		// detach left them, false and null.
		if(attachedGameObject.renderer != null)
		{
			cachedRenderer=attachedGameObject.renderer;
			hasRenderer=true;
		}

        OnGameObjectAttachment();
	}

    /// <summary>
    /// Called after the View Control is attached to a GameObject.
    /// </summary>
    protected virtual void OnGameObjectAttachment()
    {

    }
	
	/// <summary>
	/// Detaches this attachable view control from a 
	/// game object.
	/// </summary>
	public void DetachFromGameObject()
	{
		// A second detach, or one with nothing attached, does nothing and raises no callback.
		if(isAttached==true || attachedGameObject != null)
		{
			// The reference is kept before the fields are cleared so the callback still receives
			// the object that was detached.
			GameObject tmp=attachedGameObject;
			
			isAttached=false;
			hasRenderer=false;
			attachedGameObject=null;
			cachedTransform=null;
			cachedRenderer=null;

            OnGameObjectDeattachment(tmp);
		}
	}

    /// <summary>
    /// Called after the View Control is detached from a game object.
    /// </summary>
    protected virtual void OnGameObjectDeattachment(GameObject go)
    {

    }
	
	//Boolean value indicating weather this 
	//view control is attached to a game object.
	private bool 		isAttached;
    
    //Boolean value indicating weather the attached 
	//game object has a renderer.
	private bool 		hasRenderer;
	
	//Hold a reference to the renderer of
	//the attached game object. This helps
	//to increase performance.
	private Renderer 	cachedRenderer;
	
	//Hold a reference to the transform of
	//the attached game object. This helps
	//to increase performance.
	private Transform 	cachedTransform;
	
	//The attachment offset of the view control.
	private Vector3 	attachmentOffset;
	
	//The game object to which this attachable 
	//view control is attached too.
	[SerializeField]
	private GameObject 	attachedGameObject;
	
	//Boolean value that if true, this
	//view control will be moved to follow
	//the world space position of the game object
	//to which it is attached too.
	[SerializeField]
	private bool 		automaticPositioning;

	//Holds the world space position of the game object
	//to which this view control is attached to
	//plus any attachment offset if any.
	private Vector3 	attachedGameObjectWorldPosition;
	
	//Holds the screen space position of the game object
	//to which this view control is attached to
	//plus any attachment offset if any.
	private Vector3         attachedGameObjectScreenPosition;

    //The offset position of the worldspace attachment as seen from the screen.
    private Vector3		offsetScreenPosition;
	
}
