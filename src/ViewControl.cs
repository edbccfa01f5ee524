/*
 * ViewControl is a Unity component for a user-interface element. It works out its view bounds,
 * either from its renderer or from Width and Height, and can dock itself to a parent ViewControl's
 * bounds or to the edges of the interface camera's viewport. It also sizes its BoxCollider, fades
 * itself and every descendant ViewControl, and passes mouse events to an input handler and, when
 * asked, to its parent. In play mode a polling coroutine compares inspector values with the values
 * it saw last. When they differ, it runs bounds, docking, position and collider updates in that
 * order and raises OnParentChanged. Child ViewControls subscribe to that event in Awake, so a
 * change moves down the hierarchy. Sealed overrides of the base lifecycle hooks call empty virtual
 * OnViewControl hooks, which subclasses extend.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class ViewControl : UserInterfaceObject
{
    /// <summary>
    /// Scale between Width/Height units and world size. Without a renderer, a Width of 5 gives a
    /// view width of 5 * 0.1 = 0.5. The fill modes divide by this value to write a docked size back
    /// into Width and Height.
    /// </summary>
    public const float BaseViewSizeIncrement = 0.1f;

    /// <summary>
    /// Read only in ApplyPositioning. With Fixed, AnchorOffset is ignored. With Snap or Manual,
    /// AnchorOffset is added to the docked local position.
    /// </summary>
    public enum AnchorOffsetTypes { Fixed, Snap, Manual }

    /// <summary>
    /// Each Dock value picks a point on the parent ViewControl's view bounds or, when there is no
    /// parent, on the interface camera viewport. None skips docking, and only then do
    /// PositionAtMouse and PositionAtPoint move the control.
    /// </summary>
    public enum AnchorTypes
    {
        None,
        DockTopLeft,
        DockTopCentre,
        DockTopRight,
        DockCentreLeft,
        DockCentre,
        DockCentreRight,
        DockBottomLeft,
        DockBottomCentre,
        DockBottomRight
    }

    /// <summary>
    /// This value is read on the parent, not on the child that got the event. MouseOver forwards
    /// over and exit events from children. MouseOverAndInputs also forwards button down and up.
    /// Ignore forwards nothing.
    /// </summary>
    public enum ChildInputHandlingTypes { Ignore, MouseOver, MouseOverAndInputs }

    /// <summary>
    /// RecalculateCollider maps these values to collider enabled, trigger and kinematic settings.
    /// The mouse button handlers also return at once for None and WorldOnly.
    /// </summary>
    public enum CollisionTypes { None, InputOnly, WorldOnly, InputAndWorld }

    /// <summary>
    /// Any value other than None makes ApplyPositioning fill dockedBounds. For a control without a
    /// renderer, RecalculateViewBounds then takes the chosen axis sizes from dockedBounds and
    /// writes them back into Width and Height.
    /// </summary>
    public enum FillModes { None, Vertical, Horizontal, Both }

    //! VC Properties (Editor Visible)
    public AnchorTypes Anchoring = AnchorTypes.None;
    public FillModes FillMode = FillModes.None;
    public AnchorOffsetTypes AnchorOffsetMode = AnchorOffsetTypes.Fixed;
    /// <summary>
    /// Added to the docked local position after mesh offsets and DepthOffset, but only when
    /// AnchorOffsetMode is not Fixed.
    /// </summary>
    public Vector3 AnchorOffset = Vector3.zero;
    [Range(0.1f, 1f)]
    public float SnapGridRatio = 1.0f;

    /// <summary>
    /// For docked controls this value is subtracted from the local z. PositionAtMouse and
    /// PositionAtPoint use it directly as the local z.
    /// </summary>
    [Range(-1f, 1f)]
    public float DepthOffset = 0.0f;

    /// <summary>
    /// Used only when there is no renderer, in BaseViewSizeIncrement units. The range 0.01 to 200
    /// gives 0.001 to 20 world units. Fill modes overwrite it from the docked bounds.
    /// </summary>
    [Range(0.01f, 200f)]
    public float Width = 1.0f;
    [Range(0.01f, 200f)]
    public float Height = 1.0f;

    public CollisionTypes CollisionType;
    /// <summary>
    /// Added to the view-bounds size when the BoxCollider is sized. CollisionOffset is added to the
    /// collider centre, and VisualBoundsModifier only enlarges the wire cube drawn for the selected
    /// gizmo.
    /// </summary>
    public Vector3 CollisionSizeModifier = Vector3.zero;
    public Vector3 CollisionOffset = Vector3.zero;
    public Vector3 VisualBoundsModifier = Vector3.zero;

    /// <summary>
    /// At Start this is passed to OnRegisterWorldControlDataProvider together with
    /// dataProviderName, but only if it implements IDataDelegateHandler.
    /// </summary>
    public WorldControl worldControlDataProvider;
    public string dataProviderName;

    /// <summary>
    /// When set, every update fades by plus or minus 3.5 per second while the mouse is over or
    /// away, limited by maxFadeUpAlpha.
    /// </summary>
    [SerializeField]
    bool fadeOnMouseOver;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    float maxFadeUpAlpha = 0.9f;

    public ChildInputHandlingTypes ChildInputHandling = ChildInputHandlingTypes.Ignore;

    public ViewControlInputHandler ControlInputHandler;

    /// <summary>
    /// Filled by GetComponent in Start. It receives this control's mouse events and also the events
    /// that children forward when the parent's ChildInputHandling allows them.
    /// </summary>
    private ViewControlInputHandler InputHandler;

    private ViewControl parentViewControl;

    /// <summary>
    /// When set in play mode, a coroutine polls this transform's position every frame and flags
    /// OnParentChangedLateUpdate when it moves.
    /// </summary>
    [SerializeField]
    private Transform alternateParentTransform;

    [SerializeField]
    private bool isWorldOverlayViewControl = false; // If true, VC will be
    // initialized in all game scenarios.

    [SerializeField]
    private int renderQueueOffset = 0;

    /// <summary>
    /// When null, RenderingCamera fills this field with the interface camera on first read and
    /// keeps that value from then on.
    /// </summary>
    [SerializeField]
    private Camera renderingCameraOverride;

    protected Transform AlternateParentTransform
    {
        get { return alternateParentTransform; }
    }

    protected int RenderQueueOffset
    {
        get { return renderQueueOffset; }
    }

    public Camera RenderingCamera
    {
        get
        {
            if (renderingCameraOverride == null)
            {
                renderingCameraOverride = CameraManager.UserInterfaceCamera;
            }

            return renderingCameraOverride;
        }
    }

    /// <summary>
    /// Holds the parent Transform last used for a ViewControl lookup in ParentViewControl.
    /// </summary>
    private Transform parentTransform;
    private Transform cachedSelfTransform;

    private bool parentChecked;
    private bool hasParent;

    /// <summary>
    /// Caches the transform on first read so the hot paths below do not fetch it again.
    /// </summary>
    private Transform selfTransform
    {
        get
        {
            if (cachedSelfTransform == null)
            {
                cachedSelfTransform = this.transform;
            }

            return cachedSelfTransform;
        }
    }

    protected static bool IsGamePlaying
    {
        get { return UnityEvents.IsApplicationPlaying; }
    }

    /// <summary>
    /// The lookup runs when nothing is cached. In edit mode the cached component is compared with
    /// the parent Transform, so the lookup runs on every read there. In play mode a found parent is
    /// kept until UpdateParentViewControl clears it. The result is null when there is no parent or
    /// when the parent has no ViewControl.
    /// </summary>
    public ViewControl ParentViewControl
    {
        get
        {
            if (parentViewControl == null ||
                (!IsGamePlaying && parentViewControl != this.transform.parent))
            {
                if (this.transform.parent == null)
                { // No parent view control set.
                    parentViewControl = null;
                }
                else if ((parentViewControl == null && this.transform.parent != null) ||
                         (parentViewControl != this.transform.parent))
                {
                    parentTransform = this.transform.parent;
                    parentViewControl = parentTransform.GetComponent<ViewControl>();
                }
            }
            
            return parentViewControl;
        }
    }

    /// <summary>
    /// Call this after reparenting at runtime, because in play mode ParentViewControl keeps its
    /// cached parent. Clearing the field forces a fresh lookup on the next read.
    /// </summary>
    public void UpdateParentViewControl()
    {
        if (parentViewControl != null)
        {
            parentViewControl.OnParentChanged -= OnParentChangedEvent;
        }

        parentViewControl = null;

        // Reading the property refills parentViewControl from transform.parent. This method
        // unsubscribes from the old parent and subscribes to the new one.
        var lookAtParent = ParentViewControl;
        if (lookAtParent != null)
        {
            lookAtParent.OnParentChanged += OnParentChangedEvent;
        }
        parentChecked = false;
    }

    /// <summary>
    /// Subscribed to the parent's OnParentChanged event. Controls that are not anchored ignore it.
    /// Anchored controls recompute their view position and then re-dock against the parent's latest
    /// bounds.
    /// </summary>
    protected virtual void OnParentChangedEvent(Vector3 newPosition, Bounds newBounds)
    {
        if (Anchoring != AnchorTypes.None)
        {
            RecalculateViewPosition();
            ApplyPositioning();
        }
    }

    public bool HasParent
    {
        get { return ParentViewControl != null; }
    }

    /// <summary>
    /// PlayAnimation matches entries here by Name. The first match wins.
    /// </summary>
    public ViewControlAnimationState[] AnimationStates;

    private ViewControlAnimationState currentAnimation;

    /// <summary>
    /// Returns an empty string until an animation has been played. After that it keeps returning
    /// the last one started, even once it has finished.
    /// </summary>
    public string GetNameOfLastPlayedAnimation()
    {
        if (currentAnimation != null) { return currentAnimation.Name; }
        return "";
    }

    public bool IsAnimating
    {
        get
        {
            if (currentAnimation != null && currentAnimation.IsAnimating) { return true; }

            return false;
        }
    }

    /// <summary>
    /// A request made while the current animation is still running is dropped, not queued. An
    /// unknown name leaves currentAnimation unchanged.
    /// </summary>
    public void PlayAnimation(string animationName)
    {
        if (currentAnimation == null ||
           (currentAnimation != null && currentAnimation.IsAnimating == false))
        {
            var anim = AnimationStates.FirstOrDefault(x => x.Name == animationName);

            if (anim != null)
            {
                currentAnimation = anim;
                anim.PlayAnimation(this);
            }
        }
    }
    
    public enum VisibilityStates { HideImmediate, ShowImmediate, FadeIn, FadeOut }

    /// <summary>
    /// A delay is waited once before the fade loop starts. Speeds are in fade units per second, so
    /// a speed of 1.5 takes a full fade from 0 to 1 in about 0.67 s.
    /// </summary>
    public float FadeInDelay = 0.0f;
    public float FadeOutDelay = 0.0f;

    public float FadeInSpeed = 1.5f;
    public float FadeOutSpeed = 1.5f;
    public bool StartHidden = false;

    /// <summary>
    /// Fade level in the range 0 to 1. IsVisible is true for any value above zero, so a half-faded
    /// control still counts as visible and still takes clicks.
    /// </summary>
    private float fadingValue = 1.0f;
    public bool IsVisible
    {
        get
        {
            return fadingValue > 0.0f ? true : false;
        }
    }

    /// <summary>
    /// A FadeIn or FadeOut request made while no fade is running always starts a coroutine. If the
    /// value is already at its target, the coroutine ends after its first step.
    /// </summary>
    public void SetVisibility(VisibilityStates visState)
    {
        // While a fade is running, the fade requests only change the running coroutine's speed.
        // The immediate states set the value at once and point newFadeSpeed the same way, so the
        // running loop then ends at that value.
        if (fading == true)
        {
            if (visState == VisibilityStates.FadeIn)
            {
                newFadeSpeed = FadeInSpeed;
            }
            else if (visState == VisibilityStates.FadeOut)
            {
                newFadeSpeed = -FadeOutSpeed;
            }
            else if (visState == VisibilityStates.ShowImmediate)
            {
                DoRecursiveFade(1.0f);
                newFadeSpeed = FadeInSpeed;
            }
            else if (visState == VisibilityStates.HideImmediate)
            {
                DoRecursiveFade(0.0f);
                newFadeSpeed = -FadeOutSpeed;
            }

            // The running coroutine reads this flag on its next step, then takes newFadeSpeed and
            // a new target.
            updateFadeValues = true;
        }
        else
        {
            if (visState == VisibilityStates.FadeIn)
            {
                StartCoroutine(Animation_Fade(FadeInSpeed));
            }
            else if (visState == VisibilityStates.FadeOut)
            {
                StartCoroutine(Animation_Fade(-FadeOutSpeed));
            }
            else if (visState == VisibilityStates.ShowImmediate)
            {
                DoRecursiveFade(1.0f);
            }
            else if (visState == VisibilityStates.HideImmediate)
            {
                DoRecursiveFade(0.0f);
            }
        }
    }

    /// <summary>
    /// The hook runs before fadingValue is stored, so a subclass can still read the old level
    /// through IsVisible. The collider is rebuilt only at exactly 0 or 1, which disables it when
    /// fully hidden and restores it when fully shown. Intermediate steps leave it as it is.
    /// </summary>
    protected void DoRecursiveFade(float value)
    {
        OnViewControlFadingValueChanged(value);

        fadingValue = value;

        if (fadingValue == 1 || fadingValue == 0)
        {
            RecalculateCollider(viewBounds);
        }


        // The cache holds every active descendant ViewControl, not only direct children, plus this
        // object itself, which the loop skips. Each fade start marks the cache for refresh, so
        // controls added since the last fade are picked up.
        if (refreshChildCache || viewControlChildCache == null)
        {
            viewControlChildCache = selfTransform.GetComponentsInChildren<ViewControl>();
            refreshChildCache = false;
        }

        for(int i = 0; i < viewControlChildCache.Length; i++)
        {
            ViewControl child = viewControlChildCache[i];
            if (child != this)
            {
                child.DoRecursiveFade(value);
            }
        }
    }

    /// <summary>
    /// Set for the life of an Animation_Fade coroutine. SetVisibility uses it to decide whether to
    /// redirect the running fade or start a new one.
    /// </summary>
    private bool fading = false;
    private bool updateFadeValues = false;
    private float newFadeSpeed = 0.0f;
    private bool refreshChildCache = true;

    private ViewControl[] viewControlChildCache;

    /// <summary>
    /// The sign of speed picks the target (1 or 0) and the delay. Each frame the value moves by
    /// speed * deltaTime and is clamped. For example, at speed 1.5 with deltaTime 0.02, a value of
    /// 0.4 becomes 0.43. Because of the clamp the value lands exactly on 0 or 1, and the loop then
    /// ends.
    /// </summary>
    private IEnumerator Animation_Fade(float speed)
    {
        fading = true;

        float target = 1.0f;
        float d = FadeInDelay;

        if (speed < 0.0f)
        {
            target = 0.0f;
            d = FadeOutDelay;
        }

        refreshChildCache = true;

        yield return new WaitForSeconds(d);

        while (true)
        {
            // A redirect from SetVisibility replaces both the speed and the target. A fade-out can
            // therefore turn into a fade-in partway through without a second coroutine.
            if (updateFadeValues)
            {
                updateFadeValues = false;

                speed = newFadeSpeed;

                target = 1.0f;

                if (speed < 0.0f)
                {
                    target = 0.0f;
                }
            }


            fadingValue = Mathf.Clamp01(fadingValue + (speed * Time.deltaTime));

            DoRecursiveFade(fadingValue);

            if ((target == 1.0f && fadingValue >= target) ||
                (target == 0.0f && fadingValue <= target))
            {
                fading = false;
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called with the new fade level before it is stored. Subclasses override it to apply the
    /// level to their visuals.
    /// </summary>
    protected virtual void OnViewControlFadingValueChanged(float currentFadeValue)
    {
    }

    /// <summary>
    /// Local position computed by the last ApplyPositioning, including mesh offsets and DepthOffset
    /// but not AnchorOffset.
    /// </summary>
    public Vector3 DockedPosition
    {
        get { return dockedPosition; }
    }

    private Vector3 dockedPosition = Vector3.zero;

    /// <summary>
    /// Source size for the fill modes. It is set only when FillMode is not None: a copy of the
    /// parent's view bounds, or the viewport size when there is no parent.
    /// </summary>
    private Bounds dockedBounds;

    public Bounds DockedBounds
    {
        get { return dockedBounds; }
    }

    /// <summary>
    /// Snapshot taken by RecalculateViewPosition. The base version stores the world position of the
    /// transform.
    /// </summary>
    protected Vector3 viewPosition = Vector3.zero;

    public Vector3 ViewPosition
    {
        get { return viewPosition; }
    }

    /// <summary>
    /// Always centred on zero. Children dock against these bounds, and RecalculateCollider sizes
    /// the box from them.
    /// </summary>
    protected Bounds viewBounds;

    public Bounds ViewBounds
    {
        get { return viewBounds; }
    }

    protected virtual void RecalculateViewPosition()
    {
        viewPosition = selfTransform.position;
    }

    /// <summary>
    /// The renderer is looked up once, so a renderer added to the object later is not seen here.
    /// </summary>
    bool checkedForRenderer = false;
    bool isMeshRenderer = false;

    Renderer baseRenderer;

    /// <summary>
    /// With a renderer, the size comes from the mesh bounds or the renderer bounds. Without one, it
    /// comes from Width and Height. For example, Width 10 and Height 4 give 1 x 0.4. With FillMode
    /// Horizontal and a docked width of 8, x becomes 8 and Width becomes 80. The z size is 0 in the
    /// manual case.
    /// </summary>
    protected virtual void RecalculateViewBounds()
    {
        if (checkedForRenderer == false)
        {
            checkedForRenderer = true;

            baseRenderer = renderer;
            if(baseRenderer is MeshRenderer)
            {
                isMeshRenderer = true;
            }
        }

        if (baseRenderer != null)
        {
            if (isMeshRenderer == false && baseRenderer is SkinnedMeshRenderer)
            {
                // For a SkinnedMeshRenderer the mesh's local bounds are used. For other renderers
                // the world-space bounds are used. In both cases the centre is set to zero, so
                // bounds are treated as centred on the object.
                viewBounds = ((SkinnedMeshRenderer)baseRenderer).sharedMesh.bounds;
                viewBounds.center = Vector3.zero;
            }
            else
            {
                viewBounds = baseRenderer.bounds;
                viewBounds.center = Vector3.zero;
            }
            
        }

        // NO RENDERER, WE MUST CALCULATE SIZE MANUALLY.
        else
        {
            float x = Width * BaseViewSizeIncrement;
            float y = Height * BaseViewSizeIncrement;
            // Docked Mode.
            if (FillMode == FillModes.Both)
            {
                x = dockedBounds.size.x;
                y = dockedBounds.size.y;
                Width = dockedBounds.size.x / BaseViewSizeIncrement;
                Height = dockedBounds.size.y / BaseViewSizeIncrement;
            }
            else if (FillMode == FillModes.Horizontal)
            {
                x = dockedBounds.size.x;
                Width = dockedBounds.size.x / BaseViewSizeIncrement;
            }
            else if (FillMode == FillModes.Vertical)
            {
                y = dockedBounds.size.y;
                Height = dockedBounds.size.y / BaseViewSizeIncrement;
            }

            viewBounds.size = new Vector3(x, y, 0f);
            viewBounds.center = Vector3.zero;
        }
    }

    /// <summary>
    /// Bounds are worked out first because the collider is sized from viewBounds.
    /// </summary>
    public void ForcePositionAndBoundsUpdate()
    {
        RecalculateViewBounds();
        RecalculateViewPosition();
        RecalculateCollider(viewBounds);
    }

    /// <summary>
    /// Subclasses return where their mesh sits relative to the pivot. ApplyPositioning adds this
    /// control's offset and subtracts the parent's offset, and RecalculateCollider subtracts it
    /// from the box centre.
    /// </summary>
    protected virtual Vector3 GetMeshOffset()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Only a BoxCollider is handled. A hidden control gets its box disabled and returns before the
    /// centre and size are updated. For visible controls, the collision type decides enabled,
    /// trigger and kinematic, and any anchoring forces kinematic on. Each property is written only
    /// when it differs from the current value.
    /// </summary>
    protected void RecalculateCollider(Bounds newBounds)
    {
        BoxCollider box = this.collider as BoxCollider;
        Rigidbody rigidbody = this.rigidbody;

        if (box != null)
        {
            if (IsVisible == false)
            {
                box.enabled = false;
                return;
            }

            bool colliderEnabled = false;
            bool colliderTrigger = false;
            bool useKinematicRigidbody = false;

            switch(CollisionType)
            {
                case CollisionTypes.None:
                    colliderEnabled = false;
                    break;

                case CollisionTypes.InputOnly:
                    colliderEnabled = true;
                    colliderTrigger = true;
                    useKinematicRigidbody = true;
                    break;

                case CollisionTypes.WorldOnly:
                case CollisionTypes.InputAndWorld:
                    colliderEnabled = true;
                    colliderTrigger = false;
                    useKinematicRigidbody = false;
                    break;
            }

            if (Anchoring != AnchorTypes.None)
            {
                useKinematicRigidbody = true;
            }

            if (box.enabled != colliderEnabled)
            {
                box.enabled = colliderEnabled;
            }

            if (box.isTrigger != colliderTrigger)
            {
                box.isTrigger = colliderTrigger;
            }

            // The kinematic flag is changed only when the box reports an attached rigidbody and
            // this object has its own Rigidbody.
            if (box.attachedRigidbody != null &&
                rigidbody != null &&
                rigidbody.isKinematic != useKinematicRigidbody)
            {
                rigidbody.isKinematic = useKinematicRigidbody;
            }

            // For example, bounds centred on zero with a mesh offset of (0, 0.1, 0) and a
            // CollisionOffset of (0, 0, 0.2) give a centre of (0, -0.1, 0.2). A size of (1, 0.4,
            // 0) plus a CollisionSizeModifier of (0, 0, 0.1) gives (1, 0.4, 0.1).
            box.center = newBounds.center - GetMeshOffset() + CollisionOffset;
            box.size = newBounds.size + CollisionSizeModifier;
        }
    }

    /// <summary>
    /// Only unanchored controls move. The mouse screen point is turned into an interface-camera
    /// world point, then the local z is replaced with DepthOffset so the depth stays relative to
    /// the parent.
    /// </summary>
    public void PositionAtMouse()
    {
        if (Anchoring == AnchorTypes.None)
        {
            Vector3 worldPoint = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(Input.mousePosition);
            selfTransform.position = worldPoint;

            selfTransform.localPosition = new Vector3(
                selfTransform.localPosition.x,
                selfTransform.localPosition.y,
                DepthOffset);
        }
    }

    /// <summary>
    /// The point goes from the game camera's world to screen space, then from screen space to the
    /// interface camera's world. An anchored control ignores the call.
    /// </summary>
    public void PositionAtPoint(Vector3 position)
    {
        if (Anchoring == AnchorTypes.None)
        {
            Vector3 screenPoint = CameraManager.Camera.WorldToScreenPoint(position);
            Vector3 worldPoint = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPoint);

            selfTransform.position = worldPoint;

            selfTransform.localPosition = new Vector3(
                selfTransform.localPosition.x,
                selfTransform.localPosition.y,
                DepthOffset);
        }
    }

    /// <summary>
    /// Same conversion as PositionAtPoint, but nothing is moved and the world z is set to 0.
    /// </summary>
    public static Vector3 GameToUserInterfacePosition(Vector3 position)
    {
        Vector3 screenPoint = CameraManager.Camera.WorldToScreenPoint(position);
        Vector3 worldPoint = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPoint);
        return new Vector3(worldPoint.x, worldPoint.y, 0.0f);
    }

    /// <summary>
    /// With a parent, dock points are taken from the parent's view bounds, which are centred on
    /// zero, and used as the local position. For DockTopLeft with parent bounds 4 x 2 and a child
    /// of 1 x 0.5, the result is (-2 + 0.5, 1 - 0.25) = (-1.5, 0.75). Without a parent, a viewport
    /// corner is turned into a world point, and InverseTransformPoint then measures it from the
    /// parent origin in this object's own axes and scale.
    /// </summary>
    public void ApplyPositioning(bool force = false)
    {
        if (Anchoring == AnchorTypes.None) { return; }

        Bounds modifiedViewBounds = ViewBounds;
        Bounds parentViewBounds = default(Bounds);

        bool hasParent = HasParent;

        if (hasParent)
        {
            parentViewBounds = ParentViewControl.ViewBounds;
        }

        Vector3 meshOffset = GetMeshOffset();

        // Used as the viewport depth for ViewportToWorldPoint, which treats z as the distance from
        // the camera.
        float z = UserInterfaceManager.UserInterfaceAnchor.transform.localPosition.z;

        bool validAnchor = true;

        // The local position is reset before docking, so the InverseTransformPoint
        // calls below measure from the parent origin and not from the last docked spot. Without
        // the reset, each call would add onto the previous result.
        if (Anchoring != AnchorTypes.None)
        {
            selfTransform.localPosition = Vector3.zero;
        }

        switch (Anchoring)
        {
            case AnchorTypes.None: validAnchor = false; break;

            case AnchorTypes.DockTopLeft:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.min.x,
                        parentViewBounds.max.y) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0, 1, z)) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockTopRight:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.max.x,
                        parentViewBounds.max.y) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(1, 1, z)) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockTopCentre:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.center.x,
                        parentViewBounds.max.y) +
                        new Vector3(
                        0,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, z)) +
                        new Vector3(
                        0,
                        -modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockCentreLeft:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.min.x,
                        parentViewBounds.center.y) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        0f,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, z)) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        0,
                        modifiedViewBounds.size.z / 2);

                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            // DockCentre adds no half-size shift, so the child's centre sits on the parent's
            // centre. The z also stays at the parent's centre z instead of gaining half the
            // child's depth.
            case AnchorTypes.DockCentre:
                if (hasParent)
                    dockedPosition = parentViewBounds.center;
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, z));
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockCentreRight:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.max.x,
                        parentViewBounds.center.y) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        0,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, z)) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        0,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockBottomLeft:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.min.x,
                        parentViewBounds.min.y) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0, 0, z)) +
                        new Vector3(
                        modifiedViewBounds.size.x / 2,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockBottomCentre:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.center.x,
                        parentViewBounds.min.y) +
                        new Vector3(
                        0,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, z)) +
                        new Vector3(
                        0,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;

            case AnchorTypes.DockBottomRight:
                if (hasParent)
                    dockedPosition = new Vector3(
                        parentViewBounds.max.x,
                        parentViewBounds.min.y) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                else
                {
                    Vector3 newDockPosition =
                        CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(1, 0, z)) +
                        new Vector3(
                        -modifiedViewBounds.size.x / 2,
                        modifiedViewBounds.size.y / 2,
                        modifiedViewBounds.size.z / 2);
                    dockedPosition = selfTransform.InverseTransformPoint(newDockPosition);
                }
                break;
        }

        // When there is no parent, the bounds cover the whole viewport at depth z. For example,
        // corners at (-8, 4.5) and (8, -4.5) give a size of 16 x 9, and dockedPosition is reset to
        // zero, replacing the anchor result. RecalculateViewBounds reads dockedBounds on its next
        // run.
        if (FillMode != FillModes.None)
        {
            // Are we parented?
            if (hasParent)
            {
                dockedBounds = parentViewBounds;
            }
            else
            {
                Vector3 topLeftView =
                    CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(0, 1, z));
                Vector3 bottomRightView =
                    CameraManager.UserInterfaceCamera.ViewportToWorldPoint(new Vector3(1, 0, z));

                dockedPosition = Vector3.zero;

                dockedBounds = new Bounds(
                    Vector3.zero,
                    new Vector3(
                    Mathf.Abs(topLeftView.x - bottomRightView.x),
                    Mathf.Abs(bottomRightView.y - topLeftView.y),
                    0));
            }
        }

        if (validAnchor)
        {
            // Adding this control's mesh offset and subtracting the parent's offset keeps
            // mesh-centred alignment when either pivot is not at its mesh centre.
            dockedPosition = dockedPosition + meshOffset;

            if (hasParent)
            {
                dockedPosition = dockedPosition - ParentViewControl.GetMeshOffset();
            }

            Vector3 offset = Vector3.zero;

            if (AnchorOffsetMode != AnchorOffsetTypes.Fixed)
            {
                offset = AnchorOffset;
            }

            // A DepthOffset of 0.5 moves the docked local z from 0 to -0.5.
            dockedPosition.z -= DepthOffset;

            // The position is written only when it changed.
            if (selfTransform.localPosition != dockedPosition + offset)
            {
                selfTransform.localPosition = dockedPosition + offset;
            }
        }
    }

    /// <summary>
    /// Returns only direct child transforms that carry a ViewControl and are active in the
    /// hierarchy. Deeper descendants are not included.
    /// </summary>
    public List<ViewControl> GetChildViewControls()
    {
        List<ViewControl> children = new List<ViewControl>();

        foreach(Transform child in transform)
        {
            var vc = child.GetComponent<ViewControl>();
            if(vc != null && child.gameObject.activeInHierarchy)
            {
                children.Add(vc);
            }
        }

        return children;
    }

    /// <summary>
    /// Play mode only. The handler is removed from any earlier parent before it is added to the new
    /// one, so it is never subscribed twice. A parent without a ViewControl leaves
    /// parentViewControl null.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectAwake()
    {
        if (Application.isPlaying == true)
        {
            if (parentViewControl != null)
            {
                parentViewControl.OnParentChanged -= OnParentChangedEvent;
            }

            parentViewControl = null;
            Transform parent = this.transform.parent;

            if (parent != null)
            {
                parentViewControl = parent.GetComponent<ViewControl>();

                if (parentViewControl != null)
                {
                    parentViewControl.OnParentChanged += OnParentChangedEvent;
                }
            }
        }
    }

    /// <summary>
    /// The handler is removed so that a parent which outlives this control stops calling it.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectDestroy()
    {
        // A destroyed child stops listening to a parent that lives on.
        if (parentViewControl != null)
        {
            parentViewControl.OnParentChanged -= OnParentChangedEvent;
        }
    }

    /// <summary>
    /// In Start, the material is created and docking runs, then the input handler is found and the
    /// subclass hook runs, in that order. StartHidden sets the level to 0 and then applies
    /// HideImmediate, which passes 0 to every descendant and disables the collider. The polling
    /// coroutines start only in play mode.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectStart()
    {
        if (renderQueueOffset != 0)
        {
            CreateOwnMaterial(RenderQueues.Default, renderQueueOffset);
        }

        ApplyPositioning();

        InputHandler = this.GetComponent<ViewControlInputHandler>();

        OnViewControlStart();

        if (Application.isPlaying == true)
        {
            if (StartHidden == true)
            {
                fadingValue = 0.0f;
                SetVisibility(VisibilityStates.HideImmediate);
            }

            if (isWorldOverlayViewControl == true)
            {
                UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(this);
            }

            if (alternateParentTransform != null)
            {
                StartSelfEnablingCoroutine(MonitorAlternateTransform());
            }

            StartSelfEnablingCoroutine(CheckForViewControlUpdates());
        }

        if (worldControlDataProvider != null &&
            worldControlDataProvider is IDataDelegateHandler)
        {
            OnRegisterWorldControlDataProvider(dataProviderName, worldControlDataProvider as IDataDelegateHandler);
        }
    }

    /// <summary>
    /// Compares the position each frame and keeps running until the coroutine is stopped. The flag
    /// it sets is cleared in OnUserInterfaceObjectLateUpdate after OnParentChangedLateUpdate runs.
    /// </summary>
    private IEnumerator MonitorAlternateTransform()
    {
        Vector3 currentPosition = alternateParentTransform.position;

        while (true)
        {
            Vector3 pos = alternateParentTransform.position;

            if (pos != currentPosition)
            {
                currentPosition = pos;
                doParentChangedLateUpdate = true;
            }

            yield return null;
        }
    }

    /// <summary>
    /// One shared WaitForSeconds instance paces the polling, with 0.01 s between passes.
    /// </summary>
    private WaitForSeconds viewControlUpdateWFS = new WaitForSeconds(0.01f);

    /// <summary>
    /// The previous values start at defaults, so the first pass catches anything already set.
    /// Because Width is at least 0.01, the first pass always recalculates bounds. A non-zero
    /// position or any anchoring also forces docking. While an animation runs, every step runs each
    /// frame.
    /// </summary>
    private IEnumerator CheckForViewControlUpdates()
    {
        Vector3 previousPosition = Vector3.zero;

        float previousWidth = 0.0f;
        float previousHeight = 0.0f;
        AnchorTypes previousAnchoring = AnchorTypes.None;
        ViewControl.FillModes previousFillMode = FillModes.None;
        AnchorOffsetTypes previousAnchorOffsetMode = AnchorOffsetTypes.Fixed;
        Vector3 previousAnchorOffset = Vector3.zero;
        Vector3 previousCollisionSizeModifier = Vector3.zero;

        while (true)
        {
            bool recalculateViewPosition = false;
            bool recalculateBounds = false;
            bool recalculateCollider = false;
            bool recalculateAnchoring = false;

            Vector3 position = selfTransform.position;

            if (IsAnimating)
            {
                recalculateViewPosition = true;
                recalculateBounds = true;
                recalculateCollider = true;
                recalculateAnchoring = true;
            }
            else
            {
                if (previousAnchoring != Anchoring ||
                    previousAnchorOffsetMode != AnchorOffsetMode ||
                    previousAnchorOffset != AnchorOffset ||
                    previousPosition != position)
                {
                    recalculateViewPosition = true;
                    recalculateAnchoring = true;
                }

                if (Height != previousHeight ||
                    Width != previousWidth)
                {
                    recalculateBounds = true;
                }

                if (previousCollisionSizeModifier != CollisionSizeModifier)
                {
                    recalculateCollider = true;
                }

                if (previousFillMode != FillMode)
                {
                    recalculateBounds = true;
                    recalculateCollider = true;
                    recalculateAnchoring = true;
                }
            }

            // When docking runs, the position is recomputed after ApplyPositioning, so the
            // separate call here is skipped to avoid doing it twice.
            if (recalculateViewPosition && !recalculateAnchoring)
            {
                RecalculateViewPosition();
            }


            // Bounds come before docking because ApplyPositioning uses this control's own size.
            if (recalculateBounds)
            {
                RecalculateViewBounds();
            }
            if (recalculateAnchoring)
            {
                ApplyPositioning();
                RecalculateViewPosition();
            }


            if (recalculateCollider)
            {
                RecalculateCollider(viewBounds);
            }


            if (recalculateViewPosition || recalculateAnchoring || recalculateAnchoring || recalculateCollider)
            {
                // Children subscribed to this event re-dock against the new bounds. Each child's
                // own polling then raises the event for its children in turn.
                OnParentChanged(viewPosition, viewBounds);
            }


            previousPosition = position;

            previousWidth = Width;
            previousHeight = Height;
            previousFillMode = FillMode;
            previousAnchoring = Anchoring;

            previousAnchorOffset = AnchorOffset;
            previousAnchorOffsetMode = AnchorOffsetMode;

            previousCollisionSizeModifier = CollisionSizeModifier;

            if (IsAnimating)
            {
                yield return null;
            }
            else
            {
                yield return viewControlUpdateWFS;
            }
        }
    }

    /// <summary>
    /// A subclass calls this from an OnViewControl mouse hook to keep the current event from
    /// reaching both this control's InputHandler and the parent's. The flag is cleared at the end
    /// of the down, up and over handlers. The exit handler neither checks nor clears it.
    /// </summary>
    protected void SuppressInputHandler()
    {
        inputHandlerSuppressed = true;
    }

    /// <summary>
    /// A hidden control skips its own hook and handler. The event can still reach the parent when
    /// the parent's ChildInputHandling is MouseOverAndInputs, and the parent's hook then receives
    /// this control as its child argument.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
    {
        if (CollisionType == CollisionTypes.WorldOnly ||
            CollisionType == CollisionTypes.None) { return; }

        if (IsVisible)
        {
            OnViewControlMouseButtonDown(inputState);
            if (InputHandler != null)
            {
                if (inputHandlerSuppressed == false)
                {
                    InputHandler.ProcessMouseDownInput(inputState);
                }
            }
        }


        if (HasParent)
        {
            if (ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOverAndInputs &&
                HasParent)
            {
                ParentViewControl.OnViewControlMouseButtonDown(inputState, this);
                if (ParentViewControl.InputHandler != null)
                {
                    if (inputHandlerSuppressed == false)
                    {
                        ParentViewControl.InputHandler.ProcessMouseDownInput(inputState);
                    }
                }
            }
        }

        inputHandlerSuppressed = false;
        return;
    }

    /// <summary>
    /// Same flow as the button-down handler, routed to the up hooks and to ProcessMouseUpInput.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
    {
        if (CollisionType == CollisionTypes.WorldOnly ||
            CollisionType == CollisionTypes.None) { return; }

        if (IsVisible)
        {
            OnViewControlMouseButtonUp(inputState);
            if (InputHandler != null)
            {
                if (inputHandlerSuppressed == false)
                {
                    InputHandler.ProcessMouseUpInput(inputState);
                }
            }
        }

        if (HasParent)
        {
            if (ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOverAndInputs &&
                HasParent)
            {
                ParentViewControl.OnViewControlMouseButtonUp(inputState, this);
                if (ParentViewControl.InputHandler != null)
                {
                    if (inputHandlerSuppressed == false)
                    {
                        ParentViewControl.InputHandler.ProcessMouseUpInput(inputState);
                    }
                }
            }
        }

        inputHandlerSuppressed = false;
    }

    /// <summary>
    /// Static flag shared by all ViewControls. It is set by any control's mouse over and cleared by
    /// any control's mouse exit or disable, so it shows the latest of those events across all
    /// controls.
    /// </summary>
    public static bool IsMouseOverViewControl
    {
        get { return isMouseOverViewControl; }
    }

    private static bool isMouseOverViewControl = false;

    private bool inputHandlerSuppressed = false;

    /// <summary>
    /// Unlike the button handlers, this is not filtered by CollisionType or IsVisible.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectMouseOver()
    {
        isMouseOverViewControl = true;

        OnViewControlMouseOver();
        if (InputHandler != null)
        {
            if (inputHandlerSuppressed == false)
            {
                InputHandler.ProcessMouseOver();
            }
        }

        if (HasParent)
        {
            if (ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOver ||
                ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOverAndInputs)
            {
                ParentViewControl.OnViewControlMouseOver(this);
                if (ParentViewControl.InputHandler != null)
                {
                    if (inputHandlerSuppressed == false)
                    {
                        ParentViewControl.InputHandler.ProcessMouseOver();
                    }
                }
            }
        }

        inputHandlerSuppressed = false;
    }

    protected sealed override void OnUserInterfaceObjectMouseExit()
    {
        isMouseOverViewControl = false;

        OnViewControlMouseExit();
        if (InputHandler != null)
        {
            InputHandler.ProcessMouseExit();
        }

        if (HasParent)
        {
            if (ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOver ||
                ParentViewControl.ChildInputHandling == ChildInputHandlingTypes.MouseOverAndInputs)
            {
                ParentViewControl.OnViewControlMouseExit(this);
                if (ParentViewControl.InputHandler != null)
                {
                    ParentViewControl.InputHandler.ProcessMouseExit();
                }
            }
        }
    }

    /// <summary>
    /// The first active update in play mode sets this once, raises OnParentChanged, flags the late
    /// update and turns the renderer back on. OnUserInterfaceEnable keeps the renderer off until
    /// then.
    /// </summary>
    private bool doForcedParentUpdate = false;
    private bool doParentChangedLateUpdate = false;

    protected sealed override void OnUserInterfaceObjectUpdate()
    {
        if (doForcedParentUpdate == false &&
            gameObject.activeInHierarchy == true &&
            Application.isPlaying == true)
        {
            doForcedParentUpdate = true;
            doParentChangedLateUpdate = true;
            OnParentChanged(viewPosition, viewBounds);

            if (renderer != null)
                renderer.enabled = true;
        }

        // At 60 frames per second each step is about 3.5 / 60, or 0.058.
        if (fadeOnMouseOver == true)
        {
            if (IsMouseOver)
            {
                this.Fade(3.5f * Time.deltaTime, maxAlpha: maxFadeUpAlpha);
            }
            else
            {
                this.Fade(-3.5f * Time.deltaTime, maxAlpha: maxFadeUpAlpha);
            }
        }

        OnViewControlUpdate();
    }

    /// <summary>
    /// In edit mode the view position and bounds are recomputed on every render, so the scene view
    /// follows inspector edits.
    /// </summary>
    protected sealed override void OnUserInterfaceRenderObject()
    {
        if (IsGamePlaying == false)
        {
            RecalculateViewPosition();
            RecalculateViewBounds();
        }

        OnViewControlRenderObject();
    }

    /// <summary>
    /// Draws the view bounds with the object's local matrix, shifted by the gap between the stored
    /// view position and the current transform position.
    /// </summary>
    protected sealed override void OnUserInterfaceDrawGizmos()
    {
        Vector3 viewPosition = ViewPosition;
        Bounds viewBounds = ViewBounds;
        Vector3 positionOffset = Vector3.zero;

        if (transform.position != viewPosition)
        {
            positionOffset = viewPosition - transform.position;
        }

        Gizmos.matrix = this.transform.localToWorldMatrix;
        Gizmos.DrawWireCube(positionOffset + viewBounds.center, viewBounds.size);

        OnViewControlDrawGizmos();
    }

    /// <summary>
    /// Adds each animation state's debug drawing and a red cube sized with VisualBoundsModifier.
    /// </summary>
    protected sealed override void OnUserInterfaceDrawGizmosSelected()
    {
        if (AnimationStates != null)
        {
            foreach (ViewControlAnimationState animation in AnimationStates)
            {
                animation.DrawAnimationDebug(this);
            }
        }

        Vector3 viewPosition = ViewPosition;
        Bounds viewBounds = ViewBounds;
        Vector3 positionOffset = Vector3.zero;

        if (transform.position != viewPosition)
        {
            positionOffset = viewPosition - transform.position;
        }

        Gizmos.matrix = this.transform.localToWorldMatrix;
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(positionOffset + viewBounds.center, viewBounds.size + VisualBoundsModifier);
    }

    /// <summary>
    /// Edit mode only. Bounds are computed before docking so ApplyPositioning uses the current
    /// size, and the collider is rebuilt last from the result.
    /// </summary>
    protected sealed override void OnUserInterfaceObjectValidate()
    {
        if (Application.isPlaying == false)
        {
            RecalculateViewPosition();
            RecalculateViewBounds();

            ApplyPositioning();
            RecalculateCollider(viewBounds);

            OnViewControlValidate();
        }
    }

    /// <summary>
    /// Until the first forced update has run, the renderer is turned off in play mode.
    /// </summary>
    protected sealed override void OnUserInterfaceEnable()
    {
        if (doForcedParentUpdate == false)
        {
            if (Application.isPlaying == true)
            {
                if (renderer != null)
                    renderer.enabled = false;
            }
        }

        if (fadeOnMouseOver == true)
        {
            this.Fade(float.MinValue * Time.deltaTime, maxAlpha: maxFadeUpAlpha);
        }

        OnViewControlEnable();
    }

    /// <summary>
    /// Unity stops coroutines when the GameObject is deactivated. Clearing the fade flags then
    /// makes the next SetVisibility start a new fade instead of redirecting one that no longer
    /// runs. Disabling only the component leaves them set.
    /// </summary>
    protected sealed override void OnUserInterfaceDisable()
    {
        isMouseOverViewControl = false;

        if (gameObject.activeInHierarchy == false)
        {
            fading = false;
            updateFadeValues = false;
            if (currentAnimation != null)
                currentAnimation.StopAnimation();
        }

        OnViewControlDisable();
    }

    /// <summary>
    /// Re-docks against the new viewport size. Fill bounds follow on the next bounds pass.
    /// </summary>
    protected sealed override void OnResolutionChange()
    {
        ApplyPositioning();
    }

    protected sealed override void OnUserInterfaceObjectLateUpdate()
    {
        if (doParentChangedLateUpdate == true)
        {
            OnParentChangedLateUpdate();
            doParentChangedLateUpdate = false;
        }

        OnViewControlLateUpdate();
    }

    protected sealed override void OnUserInterfaceObjectDeselection()
    {

    }

    protected sealed override void OnUserInterfaceObjectSelection()
    {

    }

    /// <summary>
    /// The event starts with an empty delegate, so raising it with no subscribers needs no null
    /// check.
    /// </summary>
    public delegate void OnParentChangedDelegate(Vector3 newPosition, Bounds newBounds);
    public event OnParentChangedDelegate OnParentChanged = delegate { };

    /// <summary>
    /// The hooks from here on are empty by default and are called from the sealed lifecycle
    /// overrides above.
    /// </summary>
    public virtual void OnViewControlDrawGizmos()
    {

    }

    public virtual void OnViewControlRenderObject()
    {

    }

    public virtual void OnViewControlUpdate()
    {

    }

    public virtual void OnViewControlStart()
    {

    }

    public virtual void OnViewControlValidate()
    {

    }

    public virtual void OnViewControlFixedUpdate()
    {

    }

    /// <summary>
    /// The child argument is null for this control's own event and is set to the source child when
    /// the event is forwarded from one.
    /// </summary>
    public virtual void OnViewControlMouseButtonDown(MouseInputState inputState, ViewControl child = null)
    {

    }

    public virtual void OnViewControlMouseButtonUp(MouseInputState inputState, ViewControl child = null)
    {

    }

    public virtual void OnViewControlMouseOver(ViewControl child = null)
    {

    }

    public virtual void OnViewControlMouseExit(ViewControl child = null)
    {

    }

    public virtual void OnViewControlEnable()
    {

    }

    public virtual void OnViewControlDisable()
    {

    }

    public virtual void OnViewControlLateUpdate()
    {

    }

    /// <summary>
    /// Called once from Start when worldControlDataProvider implements IDataDelegateHandler.
    /// </summary>
    public virtual void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {

    }

    /// <summary>
    /// Runs in LateUpdate after the first forced update, and again after each move of
    /// alternateParentTransform.
    /// </summary>
    public virtual void OnParentChangedLateUpdate()
    {

    }
}
