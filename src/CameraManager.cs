/*
 * Drives the game scene's cameras. It turns mouse and keyboard input into panning, orbiting and
 * zooming of the game camera around a look-at target, and it steps the world camera between three
 * fixed yaw angles with an optional Tab zoom. Start sets up Vectrosity, the resolution handling
 * and the camera array, then keeps the look-at target on the ground under the view. Each Update
 * reads input into speeds and deltas, gated by the validCameraControls flags, and starts
 * coroutines; LateUpdate applies those values to the game camera. The coroutines share guard flags
 * so that only one of each kind runs, and the nested Commands class drives the same state once
 * Start has registered the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Vectrosity;

/// <summary>
/// Static members reach the scene component through Instance. Static fields such as cameras and the
/// frustum cache are filled by Start and Update, so most queries need Start to have run.
/// </summary>
public class CameraManager : Singleton<CameraManager>
{
	/// <summary>
	/// Camera that renders the core 3D game scene.
	/// </summary>
	[SerializeField] private Camera defaultCamera;
	/// <summary>
	/// CameraMousePositionProvider returns this provider, and Start gives it the game camera when
	/// it is assigned. Update only applies wheel-driven stepped zoom while this provider reports
	/// that a mouse position is available.
	/// </summary>
	[SerializeField] private MousePositionProvider defaultCameraMousePositionProvider;

	/// <summary>
	/// Camera that renders the full-resolution user interface canvasss.
	/// </summary>
	[SerializeField] private Camera userInterfaceCamera;
	/// <summary>
	/// When assigned, Start sets this provider's default camera to the user interface camera.
	/// </summary>
	[SerializeField] private MousePositionProvider uiCameraMousePositionProvider;
	
	/// <summary>
	/// Camera that renders the colour-filtered world objects in the background. Intended to render
	/// in other aspect ratios than 16:9, to accommodate varying screen resolutions.
	/// </summary>
	[SerializeField] private Camera worldCamera;
	/// <summary>
	/// Start does not configure this provider; it is only exposed through
	/// WorldCameraMousePositionProvider.
	/// </summary>
	[SerializeField] private MousePositionProvider worldCameraMousePositionProvider;
	
	/// <summary>
	/// Camera that renders 16:9 letterbox on certain resolutions. Only useful if you are exclusively
	/// using the Game and World cameras to render the three layers of the game (core layer included in Game, Timelines in World).
	/// </summary>
	[SerializeField] private Camera letterboxCamera;

	/// <summary>
	/// The world UI camera, which renders the filtered overlay objects in the background
	/// to mimic the filtered game world. Intended to render in other aspect ratios
	/// than 16:9, to accommodate varying screen resolutions.
	/// </summary>
	[SerializeField] private Camera worldUserInterfaceOverlayCamera;

	/// <summary>
	/// Ground point that the game camera orbits, pans over and zooms toward. UpdateLookAtTarget
	/// moves it every 0.01 seconds. LateUpdate does nothing while it is null, but centring,
	/// resetting, stepped zoom and keyboard orbit all read its transform without a check.
	/// </summary>
	private GameObject lookAtTarget;

	/// <summary>
	/// Static caches that the Camera and UserInterfaceCamera getters fill on first read. Because
	/// Unity's null test is also true for a destroyed camera, the getters refill them from the
	/// instance fields in that case.
	/// </summary>
	private static Camera gameCam;
    private static Camera uiCam;

	/// <summary>
	/// LateUpdate only consults the bounds while this flag is true. The x components limit the
	/// look-at target's x, and the y components are compared against its z.
	/// </summary>
	private bool cameraPanningBoundsSet = false;
	private Vector2 minPanningBounds;
	private Vector2 maxPanningBounds;

	/// <summary>
	/// Built in Start in the same order as the Cameras enum, so (int)Cameras.World indexes both
	/// this array and cachedFrustumPlanes.
	/// </summary>
	private static Camera[] cameras;

	/// <summary>
	/// Raised with the old and new indices into worldCameraRotations each time a world rotation
	/// changes the index. It is invoked directly, so a subscriber must be attached before a
	/// rotation starts.
	/// </summary>
	public static event Action<int, int> OnWorldCameraRotation;

	#region Statics

    public static MousePositionProvider CameraMousePositionProvider
    {
        get { return Instance.defaultCameraMousePositionProvider; }
    }

    public static MousePositionProvider UserInterfaceCameraMousePositionProvider
    {
        get { return Instance.uiCameraMousePositionProvider; }
    }

    public static MousePositionProvider WorldCameraMousePositionProvider
    {
        get { return Instance.worldCameraMousePositionProvider; }
    }

    public static Camera LetterboxCamera
    {
        get { return Instance.letterboxCamera; }
    }

    public static Camera WorldUserInterfaceOverlayCamera
    {
        get { return Instance.worldUserInterfaceOverlayCamera; }
    }

    /// <summary>
    /// Holds the game camera, which LateUpdate moves and Update renders manually.
    /// </summary>
    public static Camera Camera
    {
        get
        {
            if (gameCam == null)
            {
                gameCam = Instance.defaultCamera;
            }

            return gameCam;
        }
    }

    public static Camera UserInterfaceCamera
    {
        get
        {
            if (uiCam == null)
            {
                uiCam = Instance.userInterfaceCamera;
            }

            return uiCam;
        }
    }

    public static Camera WorldCamera
    {
        get { return Instance.worldCamera; }
    }

	public static void SetLookAtTarget(GameObject target)
	{
		Instance.lookAtTarget = target;
	}

	public static void ClearLookAtTarget()
	{
		Instance.lookAtTarget = null;
	}

	public static GameObject LookAtTarget
	{
		get { return Instance.lookAtTarget; }
	}

	/// <summary>
	/// Keeps the camera's current viewing direction and zoom distance but centres the view on the
	/// given point. The point's height is replaced with the target's height, so the camera keeps
	/// its offset above the ground. For example, at zoom step 1 with multiplier 1, the camera ends
	/// 6 units from the position along the current target-to-camera direction.
	/// </summary>
	public static void CentreGameCameraOnPosition(Vector3 position)
	{
		position.y = LookAtTarget.transform.position.y;
		Camera.transform.position = position + ((Camera.transform.position - LookAtTarget.transform.position).normalized *
			(Instance.zoomStepStates[Instance.zoomStepState] * ZoomStepStateMultipler));
	}

	/// <summary>
	/// LateUpdate reverts x movement while the look-at target's x lies outside min.x..max.x. It
	/// reverts z movement while z is above min.y or below max.y, so min.y must be the larger z
	/// limit.
	/// </summary>
	public static void SetCameraPanningBounds(Vector2 min, Vector2 max)
	{
		Instance.minPanningBounds = min;
		Instance.maxPanningBounds = max;
		Instance.cameraPanningBoundsSet = true;
	}

	public static void ClearCameraPanningBounds()
	{
		Instance.cameraPanningBoundsSet = false;
	}

	public static int ZoomLevel
	{
		get { return Instance.zoomStepState; }
	}

	/// <summary>
	/// Changes only the index, without moving the camera or checking its range. The next stepped
	/// zoom, centring or CentreGameCameraOnPosition call reads zoomStepStates with it, so only 0 to
	/// 2 are valid.
	/// </summary>
	public static void SetZoomLevel(int level)
	{
		Instance.zoomStepState = level;
	}

	/// <summary>
	/// Scales every zoom step distance. For example, 2 makes the middle step 12 units.
	/// </summary>
	public static float ZoomStepStateMultipler
	{
		get { return Instance.zoomStepStateMultiplier; }
		set { Instance.zoomStepStateMultiplier = value; }
	}

	/// <summary>
	/// Uses += on the current flag set rather than replacing it, so ClearValidCameraControls is the
	/// way to remove controls.
	/// </summary>
	public static void SetValidCameraControls(params CameraControls[] cameraControls)
	{
		Instance.validCameraControls += cameraControls;
	}

	public static void ClearValidCameraControls()
	{
		Instance.validCameraControls.ClearFlags();
	}

	/// <summary>
	/// Returns a running keyboard orbit to its starting pose and zeroes the pan inputs and deltas,
	/// so the next LateUpdate adds no pan movement. zoomSpeed and rotateSpeed are left to decay in
	/// Update.
	/// </summary>
	public static void StopAllCameraMovement()
	{
		if (Instance.keyboardRotating)
			Instance.SnapCurrentKeyboardRotation();
		Instance.keyboardPanInputs = Vector2.zero;
		Instance.xDeltaPos = Vector3.zero;
		Instance.yDeltaPos = Vector3.zero;
		Instance.mouseXSpeed = 0f;
		Instance.mouseYSpeed = 0f;
		Instance.xAxisValue = 0f;
		Instance.yAxisValue = 0f;
	}

	public static int WorldCameraRotation
	{
		get { return Instance.worldCameraRotation; }
	}

	public static bool IsWorldCameraRotating
	{
		get { return Instance.worldCameraRotating; }
	}

    /// <summary>
    /// The frustum planes are computed lazily per camera and cached until Update clears them at the
    /// start of the next frame. Several queries in one frame therefore share one
    /// CalculateFrustumPlanes call, but they may see the camera as it was before that frame's
    /// LateUpdate.
    /// </summary>
    public static bool IsBoundsVisibleToCamera(Cameras cam, Bounds bounds)
    {
        int index = (int)cam;
        if (cachedFrustumPlanes[index] == null)
        {
            cachedFrustumPlanes[index] = GeometryUtility.CalculateFrustumPlanes(cameras[index]);
        }

        return GeometryUtility.TestPlanesAABB(cachedFrustumPlanes[index], bounds);
    }

    /// <summary>
    /// These blur and saturation helpers fetch the world camera's BlurSaturationEffect on first use
    /// and keep it in a static field.
    /// </summary>
    public static void GetWorldCameraBlurAndSaturation(out float blur, out float saturation)
    {
        if (worldCamBlurSaturationEffect == null)
        {
            worldCamBlurSaturationEffect = WorldCamera.GetComponent<BlurSaturationEffect>();
        }

        blur = worldCamBlurSaturationEffect.Blur;
        saturation = worldCamBlurSaturationEffect.Saturation;
    }

    public static void SetWorldCameraBlurAndSaturation(float blur, float saturation)
    {
        if (worldCamBlurSaturationEffect == null)
        {
            worldCamBlurSaturationEffect = WorldCamera.GetComponent<BlurSaturationEffect>();
        }

        // Clamps both values into 0..1, so a blur of 1.4 is stored as 1.
        worldCamBlurSaturationEffect.Blur = Mathf.Clamp01(blur);
        worldCamBlurSaturationEffect.Saturation = Mathf.Clamp01(saturation);
    }

    public static void ToggleWorldCameraBlurAndSaturation(bool enabled)
    {
        if (worldCamBlurSaturationEffect == null)
        {
            worldCamBlurSaturationEffect = WorldCamera.GetComponent<BlurSaturationEffect>();
        }

        worldCamBlurSaturationEffect.enabled = enabled;
    }

    /// <summary>
    /// When a transition is running, forceNew stops it and starts a new one from the effect's
    /// current values; without forceNew the call is ignored. The "blursat" entry tells
    /// TransitionManager that the effect is finished once the guard flag clears.
    /// </summary>
    public static void DoBlurAndSaturationEffect(float speed = 5f, float brightness = 1f, bool forceNew = false)
    {
        if (Instance.doingBlurSaturationTransition & forceNew)
        {
            Instance.StopCoroutine(Instance.blurCoroutine);
            Instance.doingBlurSaturationTransition = false;
        }

        if (Instance.doingBlurSaturationTransition)
        {
            return;
        }

        Instance.doingBlurSaturationTransition = true;
        Instance.blurCoroutine = Instance.DoBlurAndSaturationTransition(false, speed, brightness, forceNew);
        Instance.StartCoroutine(Instance.blurCoroutine);
        TransitionManager.AddRunningTransitionEffect("blursat", () => !Instance.doingBlurSaturationTransition);
    }

    /// <summary>
    /// Ignored while any blur transition runs. Otherwise it animates from blur 1 and saturation 0.5
    /// back to blur 0, saturation 1 and brightness 1.
    /// </summary>
    public static void UndoBlurAndSaturationEffect(float speed = 5f)
    {
        if (Instance.doingBlurSaturationTransition)
        {
            return;
        }

        Instance.doingBlurSaturationTransition = true;
        instance.blurCoroutine = Instance.DoBlurAndSaturationTransition(true, speed, 1f, false);
        Instance.StartCoroutine(Instance.blurCoroutine);
        TransitionManager.AddRunningTransitionEffect("blursat", () => !Instance.doingBlurSaturationTransition);
    }

    /// <summary>
    /// Returns the world view to the centre index 1 from either side, smoothing with the given
    /// time. No key callbacks are passed, so Q and E cannot reverse this turn.
    /// </summary>
    public static void MakeWorldCameraLookAhead(float speed)
    {
        if (Instance.worldCameraRotation == 1)
        {
            return;
        }

        if (Instance.worldCameraRotating)
        {
            return;
        }

        if (Instance.worldCameraRotation == 0)
        {
            Instance.StartCoroutine(Instance.DoWorldCameraRotate(left: false, snap: false, speed: speed));
        }
        else if (Instance.worldCameraRotation == 2)
        {
            Instance.StartCoroutine(Instance.DoWorldCameraRotate(left: true, snap: false, speed: speed));
        }
    }

    /// <summary>
    /// Sets the index to centre before starting, so the coroutine always targets index 0. From
    /// index 2 it swings straight to the left angle and reports (1, 0) to OnWorldCameraRotation. Q
    /// and E can still extend or reverse the turn while it runs.
    /// </summary>
    public static void MakeWorldCameraLookLeft(float speed)
    {
        if (Instance.worldCameraRotation == 0)
        {
            return;
        }

        if (Instance.worldCameraRotating)
        {
            return;
        }

        Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.E);
        Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.Q);
        Instance.worldCameraRotation = 1;
        Instance.StartCoroutine(Instance.DoWorldCameraRotate(left: true, snap: false, checkKey: checkKey, altCheckKey: altCheckKey, speed: speed));
    }

    /// <summary>
    /// Mirrors MakeWorldCameraLookLeft: it sets the index to centre first and always targets index
    /// 2.
    /// </summary>
    public static void MakeWorldCameraLookRight(float speed)
    {
        if (Instance.worldCameraRotation == 2)
        {
            return;
        }

        if (Instance.worldCameraRotating)
        {
            return;
        }

        Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.Q);
        Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.E);
        Instance.worldCameraRotation = 1;
        Instance.StartCoroutine(Instance.DoWorldCameraRotate(left: false, snap: false, checkKey: checkKey, altCheckKey: altCheckKey, speed: speed));
    }
    #endregion

	/// <summary>
	/// Camera distances from the look-at target for each zoom step, nearest first, each multiplied
	/// by zoomStepStateMultiplier. Scrolling the wheel down moves to a higher index, which is
	/// farther away.
	/// </summary>
	private float[] zoomStepStates = { 2.5f, 6f, 12.5f };
	private float zoomStepStateMultiplier = 1f;

	/// <summary>
	/// Free zoom in LateUpdate compares these limits against the camera's world height, not its
	/// distance to the target.
	/// </summary>
	private const float minZoomDistance = 2.5f;
	private const float maxZoomDistance = 12.5f;
	
	/// <summary>
	/// Each frame Update turns input into these values. The delta vectors are world-space pan
	/// offsets that LateUpdate adds, scaled by sensitivity, and the speeds decay toward zero when
	/// no input adds to them.
	/// </summary>
	private float xAxisValue, yAxisValue, zAxisValue;

	private Vector3 xDeltaPos, yDeltaPos, zDeltaPos;
	private float zoomSpeed, rotateSpeed, mouseXSpeed, mouseYSpeed;

	private GameObject mapAnchor;

	private Vector3 defaultCameraPosition;
	private Quaternion defaultCameraRotation;

	/// <summary>
	/// Each input block in Update runs only when its flag is present. In this class, only
	/// SetValidCameraControls adds flags.
	/// </summary>
	private EnumExtensions.EnumHelper<CameraControls> validCameraControls = new EnumExtensions.EnumHelper<CameraControls>();

	/// <summary>
	/// Scales pan, orbit and free zoom in LateUpdate. For example, the largest rotateSpeed of 4.5
	/// orbits 0.36 degrees per frame.
	/// </summary>
	private const float sensitivity = 0.08f;
	/// <summary>
	/// Starts at 0, the nearest step. performingSteppedZoom blocks new steps until
	/// DoCameraSteppedZoom reaches its target.
	/// </summary>
	private int zoomStepState;
	private bool performingSteppedZoom;

	private EdgeHighlightEffect edgeHighlightEffect;

	/// <summary>
	/// worldZoomCoroutineRunning makes sure DoWorldCameraZoom is started only once, since it loops
	/// for the life of the component. isZoomed stays true during any zoom transition, and rotations
	/// wait on it. forceUnzoom asks the zoom loop to return to the normal field of view.
	/// </summary>
	private bool worldZoomCoroutineRunning = false;
	private bool isZoomed = false;
	private bool forceUnzoom = false;

	private bool worldCameraRotating = false;
	/// <summary>
	/// Index into worldCameraRotations, where 0 is left, 1 is centre and 2 is right.
	/// </summary>
	private int worldCameraRotation = 1;
	/// <summary>
	/// Yaw angles in degrees for each index. UpdateForScreenResolution swaps in the 16:9 or 16:10
	/// table.
	/// </summary>
	private float[] worldCameraRotations = { -29.91f, 0f, 30.96f };

	// values for different ratios to fill 16:9 precisely
	private float[] worldCameraRotations16x9 = { -29.91f, 0f, 30.96f };
	private float[] worldCameraRotations16x10 = { -32.2f, 0f, 33.23f };

	/// <summary>
	/// SmoothDampAngle's velocity, carried between frames of a world rotation and not reset between
	/// rotations.
	/// </summary>
	private float worldCameraRotationVelocity;
	/// <summary>
	/// keyboardRotating guards DoKeyboardRotate. cancelKeyboardRotation tells its loop to quit. The
	/// pre-rotate pose is captured when each orbit starts, so SnapCurrentKeyboardRotation can
	/// restore it.
	/// </summary>
	private bool keyboardRotating;
	private Quaternion rotationTarget;
	private bool cancelKeyboardRotation;
	private Vector3 preRotateCameraPosition;
	private Quaternion preRotateCameraRotation;

	/// <summary>
	/// blurCoroutine keeps the running transition so that DoBlurAndSaturationEffect can stop it
	/// when forceNew is set.
	/// </summary>
	private static BlurSaturationEffect worldCamBlurSaturationEffect;
	private bool doingBlurSaturationTransition;
	private IEnumerator blurCoroutine;

    // camera input
    private Vector2 keyboardPanInputs = Vector2.zero;

    /// <summary>
    /// The order matters here. Commands needs its instance before any command runs, the cameras
    /// array must exist before the first Update clears the frustum cache, and
    /// OnPostCameraInitialisation fires only after the cameras and mouse providers are configured.
    /// </summary>
    private void Start()
	{
		// Vectrosity draws 2D lines with the user interface camera and 3D lines with the game
		// camera.
		VectorLine.SetCamera(UserInterfaceCamera);
		VectorLine.SetCamera3D(Camera);
		VectorLine.SetVectorCamDepth(1);

		VectorLine.GetCamera().gameObject.SetActive(false);

		CameraManager.Commands.SetInstance(this);

		UpdateForScreenResolution();

        // Orthographic sorting orders transparent objects by depth along the view direction
        // instead of by distance from the camera position.
        Camera.transparencySortMode = TransparencySortMode.Orthographic;

		cameras = new[] { Camera, UserInterfaceCamera, WorldCamera };

		if (CameraMousePositionProvider != null)
        {
            CameraMousePositionProvider.SetDefaultCamera(Camera);
        }

		if (UserInterfaceCameraMousePositionProvider != null)
        {
            UserInterfaceCameraMousePositionProvider.SetDefaultCamera(UserInterfaceCamera);
        }

		CameraManager.OnPostCameraInitialisation.Invoke();
		UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;

		// preemptively cancel any rotations, to maintain consistent camera control
		GameStateManager.OnPreGameStateDeactivation += GameStateManager_OnPreGameStateDeactivation;

		// Keeps the look-at target on a repeating 0.01 second invoke, starting at once, rather
		// than tying it to Update.
		InvokeRepeating("UpdateLookAtTarget", 0f, 0.01f);
	}

	/// <summary>
	/// Only exact MapGameState or MapHackingGameState types match, because GetType equality
	/// excludes subclasses. An orbit in progress is snapped back to its start pose before that
	/// state deactivates.
	/// </summary>
	private void GameStateManager_OnPreGameStateDeactivation(GameState gameState)
	{
		if (keyboardRotating)
		{
			if (gameState.GetType() == typeof(MapGameState) || gameState.GetType() == typeof(MapHackingGameState))
			{
				SnapCurrentKeyboardRotation();
			}
		}
	}

	private void UnityEvents_OnResolutionChangedEvent()
	{
		UpdateForScreenResolution();
    }

	/// <summary>
	/// The aspect ratio is read after the world camera is reset to full screen, so it reflects the
	/// whole screen. For example, 16:9 (about 1.78) keeps the 16:9 angles, while 16:10 (1.6) and
	/// 25:16 (1.5625) use the 16:10 angles. 3:2 (1.5) keeps the 16:9 angles at full size, and 4:3
	/// (1.33) gets a letterbox.
	/// </summary>
	private void UpdateForScreenResolution()
	{
		// full size default world camera, no letterboxing
		WorldCamera.rect = new Rect(0f, 0f, 1f, 1f);

		// stretch world overlay to fullscreen, no letterboxing
		WorldUserInterfaceOverlayCamera.rect = WorldCamera.rect;

		worldCameraRotations = worldCameraRotations16x9;

		var aspectRatio = WorldCamera.aspect;
		if (aspectRatio < 1.7f)
		{
			if (aspectRatio >= 1.6f || aspectRatio == (25f / 16f))
			{
				worldCameraRotations = worldCameraRotations16x10;
			}
			else if (aspectRatio < 1.4f)
			{
				// e.g. 4:3 aspect ratio
				WorldCamera.rect = new Rect(0f, 0.125f, 1f, 0.75f);
				// A rect height of 0.75 turns a 4:3 screen into 4:2.25, which is 16:9, with 0.125
				// left above and below.
				WorldUserInterfaceOverlayCamera.rect = WorldCamera.rect;
				Debug.Log("Letterboxing...");
            }
		}

		// Applies the angle for the current index again so that a new table takes effect
		// immediately.
		var localEulerAngles = WorldCamera.transform.localEulerAngles;
		localEulerAngles.y = worldCameraRotations[worldCameraRotation];
		WorldCamera.transform.localEulerAngles = localEulerAngles;
	}

	/// <summary>
	/// Moves the target to the point that PhysicsUtilities.GetWorldPlaneIntersection returns for
	/// the game camera's transform.
	/// </summary>
	private void UpdateLookAtTarget()
	{
		if (LookAtTarget != null)
			LookAtTarget.transform.position = PhysicsUtilities.GetWorldPlaneIntersection(Camera.transform);
	}

	// resetting function for alternate game loop
	public static void ResetGameCamera()
	{
		// Places the camera at the middle step distance (6 times the multiplier) along its current
		// direction from the target. The step index is set afterwards so that wheel steps continue
		// from the middle.
		Camera.transform.position = LookAtTarget.transform.position + ((Camera.transform.position - LookAtTarget.transform.position).normalized *
					(Instance.zoomStepStates[1] * ZoomStepStateMultipler));
		Instance.zoomStepState = 1;
	}

	private void Update()
	{
		// Clearing the cache each frame makes IsBoundsVisibleToCamera recompute the planes after
		// the cameras move.
		for (int i = 0; i < cameras.Length; i++)
		{
			cachedFrustumPlanes[i] = null;
		}

		// While a Commands pan is active, DoPan writes keyboardPanInputs, so the axes are not
		// read.
		if (!Commands.IsOverridingKeyboardPanInputs)
		{
			keyboardPanInputs.x = Input.GetAxis("Horizontal");
			keyboardPanInputs.y = Input.GetAxis("Vertical");
		}

		#region Camera Inputs

		// Free zoom speed decays by 1 per second. Shift plus the wheel adds the wheel value,
		// clamped to ±0.5. The wheel still drives stepped zoom without Shift when that flag is
		// set.
		if (validCameraControls.HasFlag(CameraControls.Zoom))
		{
			DecayInput(ref zoomSpeed, 1f * Time.deltaTime);

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				SmoothInput(ref zoomSpeed, UserInterfaceObject.MouseWheel * 1f, 0.5f);
			}	
		}

		// Wheel down moves one step farther and wheel up one step nearer, clamped to 0..2. For
		// example, at step 1 a negative wheel value selects step 2 (12.5 units). A coroutine
		// starts only when the index actually changes.
		if (validCameraControls.HasFlag(CameraControls.SteppedZoom) && !performingSteppedZoom 
		    && CameraMousePositionProvider.IsMousePositionAvailable)
		{
			var wheel = UserInterfaceObject.MouseWheel;

			var lastState = zoomStepState;

			if (wheel < 0f)
				zoomStepState = Mathf.Min(zoomStepState + 1, zoomStepStates.Length - 1);
			else if (wheel > 0f)
				zoomStepState = Mathf.Max(zoomStepState - 1, 0);

			if (zoomStepState != lastState)
				StartCoroutine(DoCameraSteppedZoom());
		}

		// Orbit speed decays by 15 per second. Holding the right mouse button adds Mouse X times
		// 0.8, clamped to ±4.5 degrees before sensitivity is applied.
		if (validCameraControls.HasFlag(CameraControls.Rotate))
		{
			DecayInput(ref rotateSpeed, 15f * Time.deltaTime);

			if (Input.GetMouseButton(1))
			{
				SmoothInput(ref rotateSpeed, Input.GetAxis("Mouse X") * 0.8f, 4.5f);
			}
		}

		// Mouse pan speeds decay by 1 per second. In the map hacking state, forward pan follows
		// the camera's up vector; otherwise it follows its forward vector.
		if (validCameraControls.HasFlag(CameraControls.PanMouse))
		{
			DecayInput(ref mouseXSpeed, 1f * Time.deltaTime);
			DecayInput(ref mouseYSpeed, 1f * Time.deltaTime);

			if (GameStateManager.IsGameStateActive<MapHackingGameState>())
				yDeltaPos = Camera.transform.up * mouseYSpeed;
			else
				yDeltaPos = Camera.transform.forward * mouseYSpeed;
			// Dropping the vertical part keeps panning on the horizontal plane even though the
			// camera is tilted.
			yDeltaPos.y = 0f;

			xDeltaPos = Camera.transform.right * mouseXSpeed;
		}

		// Full axis input at 60 fps gives 40/60 ≈ 0.67 per frame, about 0.053 units after
		// sensitivity. Any keyboard input zeroes the mouse pan speeds so that the keys take over.
		if (validCameraControls.HasFlag(CameraControls.PanKeyboard))
		{
			var dTime = Time.deltaTime;
			
			float inputPanSpeed = 40f;
			xAxisValue = keyboardPanInputs.x * dTime * inputPanSpeed;
			yAxisValue = keyboardPanInputs.y * dTime * inputPanSpeed;

			if (xAxisValue != 0f || yAxisValue != 0f) 
			{
				mouseXSpeed = 0f;
				mouseYSpeed = 0f;
				
				if (GameStateManager.IsGameStateActive<MapHackingGameState>())
					yDeltaPos = Camera.transform.up * yAxisValue;
				else
					yDeltaPos = Camera.transform.forward * yAxisValue;
				yDeltaPos.y = 0f;

				xDeltaPos = Camera.transform.right * xAxisValue;
			}
		}

		// Z and C are read with GetKey, so holding one starts a new 45 degree orbit as soon as the
		// last one ends.
		if (!keyboardRotating && validCameraControls.HasFlag(CameraControls.RotateKeyboard))
		{
			if (Input.GetKey(KeyCode.Z))
				StartCoroutine(DoKeyboardRotate(false));
			else if (Input.GetKey(KeyCode.C))
				StartCoroutine(DoKeyboardRotate(true));
		}

		// Each Q or E press passes the opposite key as checkKey, which reverses the turn, and the
		// same key as altCheckKey, which pushes one more step in the same direction.
		if (!worldCameraRotating && validCameraControls.HasFlag(CameraControls.RotateWorld))
		{
			if (Input.GetKeyDown(KeyCode.Q))
			{
				Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.E);
				Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.Q);

				StartCoroutine(DoWorldCameraRotate(left: true, snap: false, checkKey: checkKey,
					altCheckKey: altCheckKey));
			}
			else if (Input.GetKeyDown(KeyCode.E))
			{
				Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.Q);
				Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.E);

				StartCoroutine(DoWorldCameraRotate(left: false, snap: false, checkKey: checkKey,
					altCheckKey: altCheckKey));
			}
		}

		// A highlight shows when the cursor is inside the outer 4% of the world camera viewport on
		// a side the view can still turn toward. Clicking there starts a turn with a smoothing
		// time of 0.15 instead of the default 0.2.
		if (validCameraControls.HasFlag(CameraControls.RotateWorldMouse))
		{
			if (edgeHighlightEffect == null)
			{
				edgeHighlightEffect = WorldCamera.GetComponent<EdgeHighlightEffect>();
			}
			var wccPos = WorldCamera.ScreenToViewportPoint(Input.mousePosition);

			bool showLeftHighlight = !worldCameraRotating && worldCameraRotation != 0 && (wccPos.x > 0f && wccPos.x < 0.04f);
			edgeHighlightEffect.ShowLeftHighlight = showLeftHighlight;
			bool showRightHighlight = !worldCameraRotating && worldCameraRotation != 2 && (wccPos.x > 0.96f && wccPos.x < 1f);
			edgeHighlightEffect.ShowRightHighlight = showRightHighlight;

			if (showLeftHighlight && Input.GetMouseButtonDown(0))
			{
				// prioritise E for non-snap, in case of E + Q
				Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.E);
				Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.Q);

				StartCoroutine(DoWorldCameraRotate(left: true, snap: false, checkKey: checkKey,
					altCheckKey: altCheckKey, speed: 0.15f));
			}
			else if (showRightHighlight && Input.GetMouseButtonDown(0))
			{
				// prioritise Q for non-snap, in case of E + Q
				Func<bool> checkKey = () => Input.GetKeyDown(KeyCode.Q);
				Func<bool> altCheckKey = () => Input.GetKeyDown(KeyCode.E);

				StartCoroutine(DoWorldCameraRotate(left: false, snap: false, checkKey: checkKey,
					altCheckKey: altCheckKey, speed: 0.15f));
			}
		}

		// Started once; after that the coroutine watches the WorldZoom flag itself.
		if (validCameraControls[CameraControls.WorldZoom] && !worldZoomCoroutineRunning)
		{
			StartCoroutine(DoWorldCameraZoom());
        }

        #endregion

        // The game and user interface cameras are rendered manually here, once per Update.
        Camera.Render();
        UserInterfaceCamera.Render();
    }

	/// <summary>
	/// Runs for the life of the component and only reacts while the world view is centred and not
	/// rotating. Tab toggles between the field of view captured at start and 23.5 degrees. The
	/// rotation is blended by how far the field of view has travelled, so with a normal value of
	/// 60, a field of view of 41.75 gives halfway between the zoomed and normal rotation.
	/// </summary>
	private IEnumerator DoWorldCameraZoom()
	{
		this.worldZoomCoroutineRunning = true;

		var normalFoV = WorldCamera.fieldOfView;
		var zoomFoV = 23.5f;

		var normalRotation = WorldCamera.transform.rotation;
		// The zoomed view also tilts 1 degree in pitch and −2.85 degrees in yaw.
		var zoomRotation = Quaternion.Euler(normalRotation.eulerAngles + new Vector3(1.0f, -2.850f, 0f));

		var zoomVelocity = 0f;
		var fovDifference = Mathf.Abs(normalFoV - zoomFoV);

		bool zooming = false;

		while (true)
		{
			if (worldCameraRotation != 1 || worldCameraRotating)
			{
				yield return null;
				continue;
			}

			// wait for Tab key
			var tabPressed = Input.GetKeyDown(KeyCode.Tab);

			// Removing the WorldZoom control while zoomed forces the view back to normal.
			if (!validCameraControls[CameraControls.WorldZoom] && isZoomed)
			{
				forceUnzoom = true;
			}

			if (tabPressed || forceUnzoom)
			{
				// Set as soon as either direction starts, so rotations wait until the zoom loop
				// reports its final state.
				isZoomed = true;
				zooming = !zooming;

				// The Tab press that opened this loop is still reported by GetKeyDown in the same
				// frame, so the first pass skips it rather than toggling straight back.
				var skipKeyboard = true;

				while (true)
				{
					bool exitFlag = false;

					float dampTime = 0.25f;

					if (!validCameraControls[CameraControls.WorldZoom] || forceUnzoom)
					{
						zooming = false;
						// A forced return uses half the damping time, so it settles faster.
						dampTime = 0.125f;
					}
					else if (!skipKeyboard && Input.GetKeyDown(KeyCode.Tab))
					{
						zooming = !zooming;
					}
					skipKeyboard = false;

					var zoomValue = WorldCamera.fieldOfView;
					if (zooming)
					{
						zoomValue = Mathf.SmoothDamp(zoomValue, zoomFoV, ref zoomVelocity, dampTime);
					}
					else
					{
						zoomValue = Mathf.SmoothDamp(zoomValue, normalFoV, ref zoomVelocity, dampTime);
					}

					var zoomDifference = Mathf.Abs(zoomValue - zoomFoV);

					var rotation = Quaternion.Lerp(zoomRotation, normalRotation, zoomDifference / fovDifference);

					if (!zooming && (Mathf.Abs(zoomValue - normalFoV) <= 0.01f))
					{
						// exact final conditions
						zoomValue = normalFoV;
                        rotation = normalRotation;
						exitFlag = true;
					}
					else if (zooming && (zoomDifference <= 0.01f))
					{
						// exact final conditions
						zoomValue = zoomFoV;
                        rotation = zoomRotation;
						exitFlag = true;
					}

					WorldCamera.transform.rotation = rotation;
					WorldCamera.fieldOfView = zoomValue;

					if (exitFlag)
					{
						// Records whether the view ended zoomed in, and clears forceUnzoom so that
						// a rotation waiting on isZoomed can proceed.
						isZoomed = zooming;
						forceUnzoom = false;
						break;
					}

					yield return null;
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Waits for any Tab zoom to unwind, then moves the index one step, clamped to 0..2. At an edge
	/// it ends without setting the rotating flag. The speed parameter is SmoothDampAngle's
	/// smoothing time, so smaller values turn faster.
	/// </summary>
	private IEnumerator DoWorldCameraRotate(bool left, bool snap, Func<bool> checkKey = null, Func<bool> altCheckKey = null, float speed = 0.2f)
	{
		if (isZoomed)
		{
			forceUnzoom = true;
			while (isZoomed)
			{
				yield return null;
			}
		}

		var initialRotationIndex = worldCameraRotation;
		if (left)
			worldCameraRotation = Mathf.Max(0, worldCameraRotation - 1);
		else
			worldCameraRotation = Mathf.Min(worldCameraRotations.Length - 1, worldCameraRotation + 1);

		if (initialRotationIndex == worldCameraRotation)
		{
			yield break;
		}

		OnWorldCameraRotation.Invoke(initialRotationIndex, worldCameraRotation);

		worldCameraRotating = true;

		// TransitionManager sees this effect as finished once worldCameraRotating clears.
		TransitionManager.AddRunningTransitionEffect("worldCamRotate", () => !worldCameraRotating);

		var currentRotation = WorldCamera.transform.localEulerAngles;
		var targetRotation = currentRotation;
		targetRotation.y = worldCameraRotations[worldCameraRotation];

		if (snap)
		{
			speed *= 0.75f;
		}

		while (true)
		{
			currentRotation.y = Mathf.SmoothDampAngle(currentRotation.y, targetRotation.y,
				ref worldCameraRotationVelocity, speed);

			// snap to exact end rotation when close
			if (Mathf.Abs(Mathf.DeltaAngle(currentRotation.y, targetRotation.y)) <= 0.025f)
			{
				currentRotation.y = targetRotation.y;
            }

			WorldCamera.transform.localEulerAngles = currentRotation;
			yield return null;

			// Tested after the yield, so the final angle is rendered for one frame before the loop
			// ends.
			if (currentRotation.y == targetRotation.y)
			{
				break;
			}


			// The opposite key flips direction and retargets one step the other way. Swapping the
			// callbacks keeps checkKey as the opposite of the new direction. For example, a left
			// turn from 1 with E pressed returns the target to 1, and Q then becomes the reversing
			// key.
			if (checkKey != null && checkKey())
			{
				left = !left;

				var initialIndex = worldCameraRotation;

				if (left)
					worldCameraRotation = Mathf.Max(0, worldCameraRotation - 1);
				else
					worldCameraRotation = Mathf.Min(worldCameraRotations.Length - 1, worldCameraRotation + 1);

				targetRotation.y = worldCameraRotations[worldCameraRotation];

				GeneralUtilities.Swap(ref checkKey, ref altCheckKey);

				if (initialIndex != worldCameraRotation)
				{
					OnWorldCameraRotation.Invoke(initialIndex, worldCameraRotation);
				}
			}
			else if (altCheckKey != null)
            {
				// The same-direction key extends the turn by one more step, for example from
				// target 1 on to 2 while turning right.
				if (altCheckKey())
				{
					var initialIndex = worldCameraRotation;

					if (left)
						worldCameraRotation = Mathf.Max(0, worldCameraRotation - 1);
					else
						worldCameraRotation = Mathf.Min(worldCameraRotations.Length - 1, worldCameraRotation + 1);

					targetRotation.y = worldCameraRotations[worldCameraRotation];

					if (initialIndex != worldCameraRotation)
					{
						OnWorldCameraRotation.Invoke(initialIndex, worldCameraRotation);
					}
				}
            }
		}

		worldCameraRotating = false;
	}

	/// <summary>
	/// Restores the pose captured when the orbit started and signals the orbit loop to quit on its
	/// next step. The flag is cleared only by that loop, so callers check keyboardRotating first.
	/// </summary>
	private void SnapCurrentKeyboardRotation()
	{
		if (Camera == null)
		{
			return;
		}

		cancelKeyboardRotation = true;

		Camera.transform.position = preRotateCameraPosition;
		Camera.transform.rotation = preRotateCameraRotation;
	}

	/// <summary>
	/// Orbits 45 degrees around the look-at position captured at the start, over 0.45 seconds,
	/// eased by SmoothStep. Each frame rotates by the change in the eased value, so the pieces add
	/// up to 45. For example, at 60 fps the step grows by about 0.037 per frame.
	/// </summary>
	private IEnumerator DoKeyboardRotate(bool reverse)
	{
		keyboardRotating = true;

		preRotateCameraPosition = Camera.transform.position;
		preRotateCameraRotation = Camera.transform.rotation;

		var axis = reverse ? Vector3.down : Vector3.up;
		var rotation = 45f;

		var pivot = lookAtTarget.transform.position;

        // exactly 0.45s to complete rotation
        float transitionDuration = 0.45f;
        float step = 0f;
        float rate = 1.0f / transitionDuration;
        float smoothStep = 0f;
        float lastStep = 0f;

        var dirNormal = (Camera.transform.position - pivot);
        dirNormal = Quaternion.Euler(0f, reverse ? -45f : 45f, 0f) * dirNormal;

        while (step < 1.0f)
        {
			if (cancelKeyboardRotation)
			{
				keyboardRotating = false;
				cancelKeyboardRotation = false;
				yield break;
			}

            step += Time.deltaTime * rate;
            smoothStep = Mathf.SmoothStep(0f, 1f, step);

            Camera.transform.RotateAround(pivot, axis, rotation * (smoothStep - lastStep));
            lastStep = smoothStep;
            yield return null;
        }

        // When the step has passed 1, the remaining angle from lastStep to 1 is added so that the
        // total reaches 45 degrees.
        if (step > 1.0f)
        {
            // final correction
            Camera.transform.RotateAround(pivot, axis, rotation * (1f - lastStep));
        }

		keyboardRotating = false;
	}

	/// <summary>
	/// Rotates 45 degrees with a speed that ramps from the minimum speed times 8 up to 148 degrees
	/// per second during the first 12.5% of the turn, then ramps down again during the last 12.5%.
	/// </summary>
	private IEnumerator DoKeyboardRotateOld(bool reverse)
	{
		keyboardRotating = true;
		var minSpeed = minZoomDistance;
		var currentMinSpeed = minSpeed;
		var maxSpeed = 148f;

		var ease = 0.125f;
		var rotationAmount = 0f;
		var rotationCap = 45f;

		var finished = false;

		var rotationVector = reverse ? Vector3.down : Vector3.up;

		while (true)
		{
			var proportion = rotationAmount / rotationCap;

			var dTime = Time.deltaTime;

			if (proportion <= ease)
			{
				dTime *= Mathf.Lerp(currentMinSpeed * 8f, maxSpeed, proportion / ease);
			}
			else if (proportion >= 1f - ease)
			{
				dTime *= Mathf.Lerp(maxSpeed, currentMinSpeed, (proportion - (1f - ease)) / ease);
			}
			else
			{
				dTime *= maxSpeed;
			}

			dTime = Mathf.Min(dTime, rotationCap);
			rotationAmount += dTime;

			if (rotationAmount >= rotationCap)
			{
				dTime = rotationAmount - rotationCap;
				finished = true;
			}

			Camera.transform.RotateAround(lookAtTarget.transform.position, rotationVector, dTime);

			if (finished)
				break;

			yield return new WaitForEndOfFrame();
		}

		keyboardRotating = false;
	}

	/// <summary>
	/// Smoothly moves the camera to the selected step distance from the target along its current
	/// direction, with a smoothing time of 0.25. It finishes within 0.1 units. For example, step 2
	/// with multiplier 1 ends about 12.5 units away.
	/// </summary>
	private IEnumerator DoCameraSteppedZoom()
	{
		performingSteppedZoom = true;

		var zoomStepCameraTarget = lookAtTarget.transform.position + ((Camera.transform.position - LookAtTarget.transform.position).normalized *
					(zoomStepStates[zoomStepState] * zoomStepStateMultiplier));
		var zoomVelocity = Vector3.zero;

		do
		{
			// the actual effective LookAtTarget.transform.position has to be
			// evaluated in the UpdateLookAtTarget method: it cannot be re-evaluated here and
			// modifying the z position of the camera so SmoothDamp has no choice but to iterate
			// toward the given target (so setting it to always LookAtTarget.transform.position + something
			// will never reach its destination)
			zoomStepCameraTarget = lookAtTarget.transform.position + ((Camera.transform.position - LookAtTarget.transform.position).normalized *
					(zoomStepStates[zoomStepState] * zoomStepStateMultiplier));
			Camera.transform.position = Vector3.SmoothDamp(Camera.transform.position, zoomStepCameraTarget, ref zoomVelocity, 0.25f);
			yield return new WaitForEndOfFrame();

		} while (!(Vector3.Distance(Camera.transform.position, zoomStepCameraTarget) <= 0.1f));

		performingSteppedZoom = false;
	}

	/// <summary>
	/// Runs after Update has set the input values. It applies pan, then orbit, then free zoom to
	/// the game camera, and does nothing until a look-at target exists.
	/// </summary>
	private void LateUpdate()
	{
		if (LookAtTarget == null)
			return;

		// Pan

		var originalCameraPos = Camera.transform.position;
		var targetCameraPos = Camera.transform.position + yDeltaPos * sensitivity + xDeltaPos * sensitivity;

		Camera.transform.position = targetCameraPos;

		// The bounds test uses the target position from the last UpdateLookAtTarget, taken before
		// this frame's move. Each axis whose target lies outside the bounds gets its previous
		// camera coordinate back.
		if (cameraPanningBoundsSet)
		{
			var lookPos = lookAtTarget.transform.position;
			if (lookPos.x < minPanningBounds.x || lookPos.x > maxPanningBounds.x)
				targetCameraPos.x = originalCameraPos.x;
			
			if (lookPos.z > minPanningBounds.y || lookPos.z < maxPanningBounds.y)
				targetCameraPos.z = originalCameraPos.z;

			Camera.transform.position = targetCameraPos;
		}

		// Rotate
		Camera.transform.RotateAround(lookAtTarget.transform.position, lookAtTarget.transform.up, rotateSpeed * sensitivity);

		// Zoom

		// check that we're not already at the min or max distance if we're going to zoom further
		Vector3 lookAtTargetSansY = LookAtTarget.transform.position;
		lookAtTargetSansY.y = 0f;

		// Free zoom stops when zooming in at or below 2.5 units of height, or when zooming out at
		// or above 12.5.
		var currentCameraDistance = Camera.transform.position.y;
		if ((currentCameraDistance <= minZoomDistance && zoomSpeed > 0f) ||
			(currentCameraDistance >= maxZoomDistance && zoomSpeed < 0f))
		{
			zoomSpeed = 0f;
		}
		var translation = zoomSpeed * sensitivity;
		// Translate moves along the camera's local forward axis, so a positive zoomSpeed moves
		// toward the scene.
		Camera.transform.Translate(new Vector3(0f, 0f, translation));
	}

	/// <summary>
	/// Moves the value toward zero by decayValue without passing it. For example, 0.3 with a decay
	/// of 0.5 becomes 0, and −0.8 becomes −0.3.
	/// </summary>
	private void DecayInput(ref float inputValue, float decayValue)
	{
		if (inputValue > 0f)
		{
			inputValue = Mathf.Max(0f, inputValue - decayValue);
		}

		if (inputValue < 0f)
		{
			inputValue = Mathf.Min(0f, inputValue + decayValue);
		}
	}

	/// <summary>
	/// Adds the input and clamps the sum to ±range. For example, a rotateSpeed of 4 plus 1.2
	/// becomes 4.5.
	/// </summary>
	private void SmoothInput(ref float inputValue, float smoothValue, float range)
	{
		inputValue = Mathf.Clamp(inputValue + smoothValue, -range, range);
	}

	/// <summary>
	/// By default, blur goes from 0 to 1 and saturation from 1 to 0.5; reverse swaps the start and
	/// end. With useCurrentEffectValues it starts from the current values and heads for the forward
	/// targets. Brightness moves from its current value to the given brightness. All three move at
	/// speed per second, so the default of 5 covers a full blur change in 0.2 seconds.
	/// </summary>
	private IEnumerator DoBlurAndSaturationTransition(bool reverse, float speed, float brightness, bool useCurrentEffectValues)
	{
		// The component is looked up fresh here rather than taken from the static cache.
		var effect = WorldCamera.GetComponent<BlurSaturationEffect>();

		float startSaturation = 1f;
		float targetSaturation = 0.5f;
		float startBlur = 0f;
		float targetBlur = 1f;
		float targetBrightness = brightness;

		if (useCurrentEffectValues)
		{
			startBlur = effect.Blur;
			startSaturation = effect.Saturation;
		}
		else if (reverse)
		{
			GeneralUtilities.Swap(ref startSaturation, ref targetSaturation);
			GeneralUtilities.Swap(ref startBlur, ref targetBlur);
		}

		effect.Blur = startBlur;
		effect.Saturation = startSaturation;
		effect.enabled = true;

		while (true)
		{
			effect.Blur = Mathf.MoveTowards(effect.Blur, targetBlur, speed * Time.deltaTime);
			effect.Saturation = Mathf.MoveTowards(effect.Saturation, targetSaturation, speed * Time.deltaTime);
			effect.Brightness = Mathf.MoveTowards(effect.Brightness, targetBrightness, speed * Time.deltaTime);

			if (effect.Blur == targetBlur && effect.Saturation == targetSaturation && effect.Brightness == targetBrightness)
			{
				break;
			}

			yield return null;
		}

		// no visible effect left, so switch it off
		if (effect.Blur == 0f && effect.Saturation == 0f && effect.Brightness == 1f)
		{
			effect.enabled = false;
		}

		// Clearing the guard lets new transitions start, and it satisfies the "blursat" predicate
		// given to TransitionManager.
		doingBlurSaturationTransition = false;
	}

	/// <summary>
	/// Static entry points that act on the instance registered by Start through SetInstance. Calls
	/// made before then find that field null. The world view turns use Instance instead.
	/// </summary>
	public static class Commands
	{
		public static bool IsOverridingKeyboardPanInputs
		{	get { return overrideKeyboardPanInputs; } }
		public static void ClearKeyboardPanOverride()
		{
			overrideKeyboardPanInputs = false;
		}

		private static CameraManager instance;
		public static void SetInstance(CameraManager managerInstance)
		{
			instance = managerInstance;
		}

		/// <summary>
		/// Same direction as the Z key; OrbitRight matches C.
		/// </summary>
		public static void OrbitLeft()
		{
			if (!instance.keyboardRotating && instance.validCameraControls.HasFlag(CameraControls.RotateKeyboard))
				instance.StartCoroutine(instance.DoKeyboardRotate(false));
		}

		public static void OrbitRight()
		{
			if (!instance.keyboardRotating && instance.validCameraControls.HasFlag(CameraControls.RotateKeyboard))
				instance.StartCoroutine(instance.DoKeyboardRotate(true));
		}

		/// <summary>
		/// Moves one step nearer. Unlike the wheel path, it starts a zoom even at step 0, which
		/// then settles at the current step distance.
		/// </summary>
		public static void ZoomIn()
		{
			if (!instance.performingSteppedZoom && instance.validCameraControls.HasFlag(CameraControls.SteppedZoom))
			{
				instance.zoomStepState = Mathf.Max(instance.zoomStepState - 1, 0);
				instance.StartCoroutine(instance.DoCameraSteppedZoom());
			}
		}

		public static void ZoomOut()
		{
			if (!instance.performingSteppedZoom && instance.validCameraControls.HasFlag(CameraControls.SteppedZoom))
			{
				instance.zoomStepState = Mathf.Min(instance.zoomStepState + 1, instance.zoomStepStates.Length - 1);
				instance.StartCoroutine(instance.DoCameraSteppedZoom());
			}
		}

		private static bool overrideKeyboardPanInputs = false;
		/// <summary>
		/// Takes the requested input as the target, resets the live input to zero and eases toward
		/// the target with a smoothing time of 0.1, so the pan accelerates in. The loop ends once
		/// any End call clears the override, and Update reads the axes again on its next frame.
		/// </summary>
		private static IEnumerator DoPan()
		{
			var target = instance.keyboardPanInputs;
			instance.keyboardPanInputs = Vector2.zero;

			Vector2 velocity = Vector2.zero;
			while (true)
			{
				if (!overrideKeyboardPanInputs)
				{
					break;
				}

				instance.keyboardPanInputs.x = Mathf.SmoothDamp(instance.keyboardPanInputs.x, target.x, ref velocity.x, 0.1f);
				instance.keyboardPanInputs.y = Mathf.SmoothDamp(instance.keyboardPanInputs.y, target.y, ref velocity.y, 0.1f);

				yield return null;
			}
		}

		/// <summary>
		/// Larger than the full axis value of 1 that keys give, so command pans run 10% faster.
		/// </summary>
		private static float panSpeed = 1.1f;
		/// <summary>
		/// Ignored when keyboard panning is disabled or another command pan is already active, so a
		/// second Begin before an End is dropped.
		/// </summary>
		private static void DoKeyboardPan(float horizontal, float vertical)
		{
			if (!instance.validCameraControls.HasFlag(CameraControls.PanKeyboard))
				return;

			if (overrideKeyboardPanInputs)
				return;

			overrideKeyboardPanInputs = true;

			instance.keyboardPanInputs.x = horizontal;
			instance.keyboardPanInputs.y = vertical;

			instance.StartCoroutine(DoPan());
		}

		public static void BeginUp()
		{
			DoKeyboardPan(0f, panSpeed);
		}

		public static void EndUp()
		{
			// Every End clears the shared override, whichever direction began it.
			overrideKeyboardPanInputs = false;
		}

		public static void BeginLeft()
		{
			DoKeyboardPan(-panSpeed, 0f);
		}

		public static void EndLeft()
		{
			overrideKeyboardPanInputs = false;
		}

		public static void BeginRight()
		{
			DoKeyboardPan(panSpeed, 0f);
		}

		public static void EndRight()
		{
			overrideKeyboardPanInputs = false;
		}

		public static void BeginDown()
		{
			DoKeyboardPan(0f, -panSpeed);
		}

		public static void EndDown()
		{
			overrideKeyboardPanInputs = false;
		}

		/// <summary>
		/// No key callbacks are passed, so Q and E cannot reverse or extend this turn.
		/// </summary>
		public static void TurnWorldViewLeft(float speed)
		{
			if (!Instance.worldCameraRotating)
				Instance.StartCoroutine(Instance.DoWorldCameraRotate(true, false, speed: speed));
		}

		public static void TurnWorldViewRight(float speed)
		{
			if (!Instance.worldCameraRotating)
				Instance.StartCoroutine(Instance.DoWorldCameraRotate(false, false, speed: speed));
		}
	}

	/// <summary>
	/// Each value enables one input block in Update, or the world zoom loop.
	/// </summary>
	public enum CameraControls
	{
		Zoom,
		Rotate,
		PanMouse,
		PanKeyboard,
		RotateKeyboard,
		SteppedZoom,
		RotateWorld,
		WorldZoom,
		RotateWorldMouse
	}

	/// <summary>
	/// The order must match the cameras array built in Start, because values are cast to int to
	/// index it and cachedFrustumPlanes.
	/// </summary>
	public enum Cameras
	{
		Game,
        UserInterface,
        World
	}

    /// <summary>
    /// Starts with an empty delegate, so the Invoke in Start works with no subscribers.
    /// </summary>
    public static event UnityEvents.GenericUnityEventDelegate OnPostCameraInitialisation = delegate {};
    /// <summary>
    /// One slot per Cameras value; null means the planes have not been computed yet this frame.
    /// </summary>
    private static Plane[][] cachedFrustumPlanes = new Plane[Enum.GetValues(typeof(Cameras)).Length][];
}
