using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Deadnauts.Missions;

/// <summary>
/// Manages the act of drawing and sizing any on-screen
/// objects to keep a clear UI layout.
/// </summary>
public sealed class UserInterfaceManager : Singleton<UserInterfaceManager>
{
	/// <summary>
	/// The inspector-assigned mouse position provider objects. These objects are
	/// queried by the UI system to determine which camera it should use to update
	/// UI elements. Make sure that objects located in earlier indices have a higher
	/// priority of being selected over the objects in later indices.
	/// </summary>
	[SerializeField]
	private MousePositionProvider[] mousePositionProviders;

	/// <summary>
	/// The inspector-assigned game object that represents the exact
	/// upper-left corner of the user interface.
	/// </summary>
	[SerializeField]
	private GameObject userInterfaceAnchor;

	/// <summary>
	/// The selection rectangle rendering material. This material determines how the selection
	/// rectangle is rendered on-screen.
	/// </summary>
	[SerializeField]
	private Material SelectionRectangleMaterial;

	/// <summary>
	/// The inspector-assigned audioclip to use when the user clicks on UI elements.
	/// </summary>
	[SerializeField]
	private AudioClip clickSoundEffect;

	/// <summary>
	/// The inspector-assigned audioclips to use when the user presses 
	/// buttons in the game world.
	/// </summary>
	[SerializeField]
	private AudioClip[] worldButtonUpSounds;

	/// <summary>
	/// The inspector-assigned audioclips to use when the user presses 
	/// buttons in the game world.
	/// </summary>
	[SerializeField]
	private AudioClip[] worldButtonDownSounds;

	/// <summary>
	/// The inspector-assigned audioclips to use when the user uses a dial
	/// in the game world.
	/// </summary>
	[SerializeField]
	private AudioClip[] worldDialSounds;

	/// <summary>
	/// The inspector-assigned audioclips for the failed comms sound effect.
	/// </summary>
	[SerializeField]
	private AudioClip[] failedCommsEffects;

	/// <summary>
	/// The inspector-assigned audioclips for the structural alarm sound effect.
	/// </summary>
	[SerializeField]
	private AudioClip structureAlarm;

	/// <summary>
	/// The inspector-assigned audioclips for the environment damage alarm sound effect.
	/// </summary>
	[SerializeField]
	private AudioClip environmentDamageAlarm;

	/// <summary>
	/// The inspector-assigned audioclip of the game over sound.
	/// </summary>
	[SerializeField]
	private AudioClip gameOverSound;

	/// <summary>
	/// The inspector-assigned audioclip of the game win sound.
	/// </summary>
	[SerializeField]
	private AudioClip gameWinSound;

	/// <summary>
	/// The inspector-assigned audioclip of the docking clamp sound.
	/// </summary>
	[SerializeField]
	private AudioClip dockingClampSound;

	/// <summary>
	/// The inspector-assigned audioclip of the ship shake jump start sound.
	/// </summary>
	[SerializeField]
	private AudioClip shipShakeJump;

	/// <summary>
	/// The inspector-assigned audioclip of the ship shake jump exit sound.
	/// </summary>
	[SerializeField]
	private AudioClip shipShakeJumpExit;

	/// <summary>
	/// The inspector-assigned audioclip of the use stim item sound.
	/// </summary>
	[SerializeField]
	private AudioClip useStimSound;

	/// <summary>
	/// The inspector-assigned audioclip of the intercepting a hack sound.
	/// </summary>
	[SerializeField]
	private AudioClip hackInterceptSound;

	/// <summary>
	/// The inspector-assigned audioclip of the horror screen sound.
	/// </summary>
	[SerializeField]
	private AudioClip horrorScreenSound;

	/// <summary>
	/// The delegate type for the event that occurs when the mouse
	/// button is clicked, regardless of anything.
	/// </summary>
	/// <param name="inputState">The input state for the mouse.</param>
	public delegate void GlobalMouseEventDelegate(UserInterfaceObject.MouseInputState inputState);

	/// <summary>
	/// The event that is triggered when the left mouse button is clicked
	/// regardless of anything it hovers over.
	/// </summary>
	public static event GlobalMouseEventDelegate OnGlobalMouseUp = inputState => { };

	/// <summary>
	/// Constant for the delay before user input can be accepted while
	/// transitioning states. This prevents the user from drag-selecting
	/// objects while loading the game world location. In seconds.
	/// </summary>
	private float selectionDelay = 0f;

	/// <summary>
	/// All <see cref="GameState"/> types that exist in the game.
	/// </summary>
	private static System.Type[] allGameStates;

	/// <summary>
	/// Collection of types that are to be excluded.
	/// </summary>
	private static HashSet<System.Type> toExclude;

	/// <summary>
	/// The collection of currently selected game objects.
	/// </summary>
	private HashList<GameObject> selectedGameObjects = new HashList<GameObject>();

	/// <summary>
	/// Hash table for storing the association for <see cref="UserInterfaceObject"/>s
	/// and the <see cref="GameState"/> the exist in for input processing.
	/// </summary>
	private Dictionary<UserInterfaceObject, HashSet<System.Type>> gameStateUserInterfaceObjects = new Dictionary<UserInterfaceObject, HashSet<System.Type>>();

	/// <summary>
	/// Flag that is true if the user interface is being interacted with through either
	/// the pointer or keyboard.
	/// </summary>
	private bool overUIElement = false;

	/// <summary>
	/// Tells whether the mouse has moved between GUI events or not.
	/// </summary>
	private static Vector2 mouseDelta;

	/// <summary>
	/// The amount of mouse wheel movement between GUI events.
	/// </summary>
	private static float mouseWheel;

	/// <summary>
	/// Container for all the UI objects that the mouse is currently over.
	/// This container is starting to hold on to stale data when more than
	/// one UI element is overlapping.
	/// </summary>
	private HashSet<UserInterfaceObject> currentUIObjectsUnderMouse = new HashSet<UserInterfaceObject>();

	/// <summary>
	/// Container for all the UI objects that the mouse WAS over last frame.
	/// This container is starting to hold on to stale data when more than
	/// one UI element is overlapping.
	/// </summary>
	private HashSet<UserInterfaceObject> previousUIObjectsUnderMouse = new HashSet<UserInterfaceObject>();

	/// <summary>
	/// Wait for seconds timer object for the selection rectangle to
	/// throttle how often the actual selection occurs.
	/// </summary>
	private WaitForSeconds selectionUpdateWFS = new WaitForSeconds(0.025f);

	/// <summary>
	/// The user interface render layer.
	/// </summary>
	private readonly int uiLayer = 8;

	/// <summary>
	/// The cached pixel size from the user interface camera to save on recalcuations.
	///
	/// If this is a negative value, then the pixel size was never calculated.
	/// </summary>
	private static float cachedPixelSize = -1f;

	/// <summary>
	/// The key codes for the main QWERTY-board number keys.
	/// </summary>
	private static readonly KeyCode[] AlphaNumericKeyCodes = new KeyCode[] {
		KeyCode.Alpha0,
		KeyCode.Alpha1,
		KeyCode.Alpha2,
		KeyCode.Alpha3,
		KeyCode.Alpha4,
		KeyCode.Alpha5,
	};

	/// <summary>
	/// The key codes for the numpad number keys.
	/// </summary>
	private static readonly KeyCode[] NumpadKeyCodes = new KeyCode[] {
		KeyCode.Keypad0,
		KeyCode.Keypad1,
		KeyCode.Keypad2,
		KeyCode.Keypad3,
		KeyCode.Keypad4,
		KeyCode.Keypad5,
	};

	/// <summary>
	/// Contains some common <see cref="Color"/> definitions to use for UI.
	/// </summary>
	public static class Colours
	{
		/// <summary>
		/// Represents cyan.
		/// </summary>
		public static readonly Color Cyan = new Color(0.313f, 1.0f, 1.0f);

		/// <summary>
		/// Represents orange.
		/// </summary>
		public static readonly Color Orange = new Color(1.0f, 0.5f, 0.0f);

		/// <summary>
		/// Represents pale orange.
		/// </summary>
		public static readonly Color PaleOrange = new Color(1.0f, 0.784f, 0.0f);

		/// <summary>
		/// Represents white.
		/// </summary>
		public static readonly Color White = Color.white;

		/// <summary>
		/// Represents the color black.
		/// </summary>
		public static readonly Color Black = Color.black;

		/// <summary>
		/// Represents the color grey.
		/// </summary>
		public static readonly Color Grey = Color.gray;

		/// <summary>
		/// Represents the color green.
		/// </summary>
		public static readonly Color Green = new Color(0.31f, 1.0f, 0.26f);

		/// <summary>
		/// Represents the color red.
		/// </summary>
		public static readonly Color Red = new Color(1.0f, 0.258f, 0.258f);
	}

	/// <summary>
	/// Gets the array of <see cref="MousePositionProvider"/>s to
	/// use to update the user interface objects with their current
	/// mouse positions.
	///
	/// <remarks>
	/// If the instance doesn't have any providers, this method will
	/// return an empty array.
	/// </remarks>
	/// </summary>
	/// <returns>An array of all mouse position providers.</returns>
	public static MousePositionProvider[] GetMousePositionProviders()
	{
		// ToArray returns a copy, so callers can reorder or overwrite the result without touching
		// the inspector-assigned array; a null array here throws rather than returning an empty
		// one.
		return Singleton<UserInterfaceManager>.Instance.mousePositionProviders.ToArray();
	}

	/// <summary>
	/// Gets the inspector-assigned game object that represents the exact
	/// upper-left corner of the user interface.
	/// </summary>
	public static GameObject UserInterfaceAnchor
	{
		get
		{
			return Singleton<UserInterfaceManager>.Instance.userInterfaceAnchor;
		}
	}

	/// <summary>
	/// Gets one of the selected game objects.
	/// </summary>
	public static GameObject SelectedGameObject
	{
		get
		{
			// The selection is a hash list, so "first" is whichever object is first in its own
			// ordering; with several selected agents this is just one of them, and null when
			// nothing is selected.
			return Instance.selectedGameObjects.FirstOrDefault();
		}
	}

	/// <summary>
	/// Checks to see if a game object is selected.
	/// </summary>
	/// <param name="obj">The game object to check.</param>
	/// <returns>True if the game object is selected. False otherwise.</returns>
	public static bool IsGameObjectSelected(GameObject obj)
	{
		return Singleton<UserInterfaceManager>.Instance.selectedGameObjects.Contains(obj);
	}

	/// <summary>
	/// Checks to see if the selected game object is of a certain entity type.
	/// </summary>
	/// <typeparam name="T">The type of game entity to check for.</typeparam>
	/// <returns>True if the selected game object is of the specified type. False otherwise.</returns>
	public static bool IsSelectedObjectOfEntityType<T>()
		where T : GameEntity
	{
		GameObject gameObject = SelectedGameObject;
		if (gameObject == null)
		{
			return false;
		}

		// GetComponent uses Unity's overloaded null check, so a destroyed component also counts as
		// absent.
		if (gameObject.GetComponent<T>() != null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Gets the selected game object's entity type.
	/// </summary>
	/// <typeparam name="T">The type to get from the selected object.</typeparam>
	/// <returns>The game entity or null if not found or not a valid type.</returns>
	public static T GetSelectedObjectGameEntity<T>()
		where T : GameEntity
	{
		GameObject gameObject = SelectedGameObject;
		if (gameObject != null)
		{
			T result = gameObject.GetComponent<T>();
			if (result != null)
			{
				return result;
			}
		}

		return null;
	}

	/// <summary>
	/// Helper method to run the registerion on an object type.
	/// </summary>
	/// <param name="gameStateType">The game state to register the object for.</param>
	/// <param name="uiObject">The UI Object to register.</param>
	private void Register(System.Type gameStateType, UserInterfaceObject uiObject)
	{
		// Each UI object owns a single set of game state types, created the first time the object
		// is registered for any state.
		if (!this.gameStateUserInterfaceObjects.TryGetValue(uiObject, out HashSet<System.Type> gameStates))
		{
			gameStates = new HashSet<System.Type>();
			this.gameStateUserInterfaceObjects.Add(uiObject, gameStates);
		}

		// HashSet.Add already ignores duplicates, so registering the same state twice leaves one
		// entry.
		if (!gameStates.Contains(gameStateType))
		{
			gameStates.Add(gameStateType);
		}
	}

	/// <summary>
	/// Registers a <see cref="UserInterfaceObject"/> with a <see cref="GameState"/> so
	/// that the UI object's inputs are processed but only when the specified game state is active.
	/// </summary>
	/// <param name="state">The game state that the UI object belongs to.</param>
	/// <param name="uiObject">The UI object to register.</param>
	public static void RegisterUserInterfaceObjectForGameState(GameState gameState, UserInterfaceObject uiObject)
	{
		// The runtime type of the instance is stored, so a derived state only matches
		// registrations made for that exact type, not for its base.
		Instance.Register(gameState.GetType(), uiObject);
	}

	/// <summary>
	/// Registers a <see cref="UserInterfaceObject"/> with a <see cref="GameState"/> so
	/// that the UI object's inputs are processed but only when the specified game state is active.
	/// </summary>
	/// <param name="type">The type of the game state that the UI object belongs to.</param>
	/// <param name="uiObject">The UI object to register.</param>
	public static void RegisterUserInterfaceObjectForGameState(System.Type gameStateType, UserInterfaceObject uiObject)
	{
		Instance.Register(gameStateType, uiObject);
	}

	/// <summary>
	/// Registers a <see cref="UserInterfaceObject"/> with a <see cref="GameState"/> so
	/// that the UI object's inputs are processed but only when the specified game state is active.
	/// </summary>
	/// <typeparam name="T">The type of the game state that the UI object belongs to.</typeparam>
	/// <param name="uiObject">The UI object to register.</param>
	public static void RegisterUserInterfaceObjectForGameState<T>(UserInterfaceObject uiObject)
		where T : GameState
	{
		Instance.Register(typeof(T), uiObject);
	}

	/// <summary>
	/// Registers a <see cref="UserInterfaceObject"/> with all <see cref="GameState"/> types.
	/// </summary>
	/// <remarks>
	/// This method will un-register the user interface object with all game states
	/// to ensure that the only registered game state is each one being iterated.
	/// <para/>
	/// Note that game states must inherit from the base game state type and
	/// cannot be the base type itself.
	/// </remarks>
	/// <param name="uiObject">The UI object to register.</param>
	/// <param name="excludedStates">The game states to exclude from registering with. Can be null or empty to include all game states.</param>
	public static void RegisterUserInterfaceObjectForAllGameStates(UserInterfaceObject uiObject, params System.Type[] excludedStates)
	{
		// The list of state types is built once by reflection and shared by every later call.
		if (allGameStates == null)
		{
			allGameStates = ReflectionUtilities
				.GetGameAssembly()
				.GetTypes()
				.Where(x => x.BaseType == typeof(GameState) && x != typeof(GameState))
				.ToArray();
		}

		if (toExclude == null)
		{
			toExclude = new HashSet<System.Type>();
		}
		// The exclusion set is static and reused, so it has to be cleared before each call;
		// otherwise exclusions from an earlier object would carry over.
		toExclude.Clear();
		// UnionWith throws on a null array, so passing an explicit null instead of no arguments
		// fails here.
		toExclude.UnionWith(excludedStates);

		// Dropping the old entry first means the object ends up registered for exactly the
		// non-excluded states, with no leftovers from earlier registrations.
		UnregisterUserInterfaceObject(uiObject);
		for (int i = 0; i < allGameStates.Length; i++)
		{
			if (toExclude.Contains(allGameStates[i]))
			{
				continue;
			}

			Instance.Register(allGameStates[i], uiObject);
		}
	}

	/// <summary>
	/// Checks to see if a UI object is valid for its UI events to be run for the current
	/// game state.
	/// </summary>
	/// <param name="uiObject">The object to check for.</param>
	/// <returns>True if the object should run its UI events for the current game state.</returns>
	public static bool IsUserInterfaceObjectValidForGameState(UserInterfaceObject uiObject)
	{
		// The state is looked up before the registration, so this throws if no game state is
		// active, even for an unregistered object.
		System.Type currentGameState = GameStateManager.GetActiveGameState().GetType();

		// Objects that were never registered, or were unregistered, get no input in any state.
		if (!Instance.gameStateUserInterfaceObjects.TryGetValue(uiObject, out HashSet<System.Type> gameStates))
		{
			// Unknown UI object. Disallow.
			return false;
		}

		if (!gameStates.Contains(currentGameState))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Removes a user interface object from the game state buckets
	/// it was added into.
	/// 
	/// Typically this method is called from the object
	/// directly because it only checks if it exists or not.
	/// </summary>
	/// <param name="uiObject">The UI object to unregister.</param>
	public static void UnregisterUserInterfaceObject(UserInterfaceObject uiObject)
	{
		// Removing an object that was never registered does nothing.
		Instance.gameStateUserInterfaceObjects.Remove(uiObject);
	}

	/// <summary>
	/// Gets whether the user interface is being interacted with through
	/// the pointer or keyboard.
	/// </summary>
	public static bool IsMouseOverUserInterfaceElement
	{
		get
		{
			return Instance.overUIElement;
		}
	}

	/// <summary>
	/// Sets whether the user interface is being interacted with through
	/// the pointer or keyboard.
	/// </summary>
	/// <param name="state">True to indicate the user is interacting with an element or false otherwise.</param>
	public static void SetOverUserInterfaceElementState(bool state)
	{
		Instance.overUIElement = state;
	}

	/// <summary>
	/// Unity's start event function that is triggered before Update.
	/// </summary>
	private void Start()
	{
		UnityEvents.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;

		// This is where the timer to trigger the input delay is instantiated.
		// InvokeRepeating() is used instead of Update() as the latter is too
		// much of a waste of resources.
		InvokeRepeating("ResetInputDelay", 0.1f, 0.1f);

		// These coroutines run for the lifetime of this component and stop only when it is
		// disabled or destroyed.
		StartCoroutine(ProcessMouseEvents());
		StartCoroutine(StructureAlarm());
		StartCoroutine(EnvironmentAlarm());
	}

	/// <summary>
	/// Flag that tells whether the selection rectangle should be rendered.
	/// </summary>
	private bool renderSelectionRectangle = false;

	/// <summary>
	/// Unity's render event function that is used to draw the UI objects to the screen.
	/// </summary>
	private void OnRenderObject()
	{
		// OnRenderObject is called once per camera, so the rectangle is drawn only in the UI
		// camera's pass to avoid drawing it once for every camera.
		if (renderSelectionRectangle && Camera.current == CameraManager.UserInterfaceCamera)
		{
			GL.PushMatrix();
			// The pixel matrix makes the selection rectangle's screen pixel coordinates map
			// straight to drawing positions.
			GL.LoadPixelMatrix();
			// The 2-pixel borders on each side keep the frame edges of the texture from stretching
			// as the rectangle grows.
			Graphics.DrawTexture(selectionRectangle, SelectionRectangleMaterial.mainTexture, 2, 2, 2, 2, SelectionRectangleMaterial);
			GL.PopMatrix();
		}
	}

	/// <summary>
	/// Unity's Graphical User Interface event function.
	/// </summary>
	private void OnGUI()
	{
		// Resets the mouse wheel delta
		if (Event.current.type == EventType.ScrollWheel)
		{
			// Only the direction of the scroll is kept, with its sign flipped, as a fixed step of
			// 0.1; for example a delta.y of 3 gives -0.1 and -3 gives 0.1.
			mouseWheel = -Event.current.delta.y < 0 ? -0.1f : 0.1f;
		}
		else
		{
			// Every GUI event that is not a scroll sets the value back to zero, so a reader sees a
			// non-zero value only until the next GUI event.
			mouseWheel = 0f;
		}

		// Updates the mouse location delta
		if (Event.current.type == EventType.MouseDrag)
		{
			Vector2 delta = Event.current.delta;
			// Each axis becomes plus or minus 0.1 by sign alone, and a zero delta counts as
			// positive; for example a drag of (-5, 0) gives (-0.1, 0.1).
			mouseDelta.x = delta.x < 0 ? -0.1f : 0.1f;
			mouseDelta.y = delta.y < 0 ? -0.1f : 0.1f;
		}
		else
		{
			mouseDelta = Vector2.zero;
		}
	}

	/// <summary>
	/// Gets the amount of mouse movement since the last GUI event.
	/// </summary>
	public static Vector2 MouseDelta
	{
		get { return mouseDelta; }
	}

	/// <summary>
	/// Gets the amount of mouse wheel movement since the last GUI event.
	/// </summary>
	public static float MouseWheel
	{
		get { return mouseWheel; }
	}

	/// <summary>
	/// Handles the mouse event coroutine.
	/// 
	/// This method is called every Update frame to 
	/// check for the mouse-up and mouse-over events.
	/// </summary>
	private IEnumerator ProcessMouseEvents()
	{
		// The order of cameras sets the priority of the hover checks, and each camera is paired by
		// index with the provider at the same position in the next array.
		Camera[] cameras = new Camera[] {
			CameraManager.UserInterfaceCamera,
			CameraManager.Camera,
			CameraManager.WorldCamera
		};
		MousePositionProvider[] mouseProviders = new MousePositionProvider[] {
			CameraManager.UserInterfaceCameraMousePositionProvider,
			CameraManager.CameraMousePositionProvider,
			CameraManager.WorldCameraMousePositionProvider
		};
		int cameraCount = cameras.Length;

		while (true)
		{
			UserInterfaceObject.MouseInputState mouseUpdate = new UserInterfaceObject.MouseInputState()
			{
				LeftMouseButton = Input.GetMouseButtonUp(0),
				RightMouseButton = Input.GetMouseButtonUp(1),
				MiddleMouseButton = Input.GetMouseButtonUp(2)
			};

			// Mouse-up listeners fire before the hover pass, so they see this frame's release
			// before any UI object handles hover.
			if (mouseUpdate.HasInput)
			{
				OnGlobalMouseUp(mouseUpdate);
			}

			// Objects hit on more than one camera are added once because the collection is a set.
			currentUIObjectsUnderMouse.Clear();
			for (int i = 0; i < cameraCount; i++)
			{
				Camera camera = cameras[i];
				MousePositionProvider provider = mouseProviders[i];

				if (camera == null || provider == null || !provider.IsMousePositionAvailable)
				{
					continue;
				}

				Vector3 mousepos = provider.GetMousePositionFromCamera(camera);
				// Only the nearest collider within 2048 units is checked per camera, so a UI
				// object behind another collider on the same ray is not hovered.
				if (Physics.Raycast(camera.ScreenPointToRay(mousepos), out RaycastHit hitInfo, 2048f))
				{
					UserInterfaceObject uiObject = hitInfo.collider.GetComponent<UserInterfaceObject>();
					if (uiObject != null)
					{
						// Hover is sent every frame the object stays under the mouse, not only
						// when the mouse first enters it.
						uiObject.ProcessOnMouseOver(mousepos);

						currentUIObjectsUnderMouse.Add(uiObject);
					}
				}
			}

			// Going through the user interface objects that the mouse was over
			// last frame and check to see if they are still under the mouse.
			// If not, then the mouse has exited them.
			foreach (UserInterfaceObject ui in previousUIObjectsUnderMouse)
			{
				if (!currentUIObjectsUnderMouse.Contains(ui))
				{
					ui.ProcessOnMouseExit();
				}
			}

			// Capturing the user interface objects that the mouse is currently
			// over for comparison against next frame to see which UI objects
			// the mouse has left.
			previousUIObjectsUnderMouse.Clear();
			// This copies the current set rather than swapping references, because the current set
			// is cleared at the start of the next frame.
			previousUIObjectsUnderMouse.UnionWith(currentUIObjectsUnderMouse);

			yield return null;
		}
	}

	/// <summary>
	/// The point that the mouse down event occurred.
	/// Used to draw the selection rectangle.
	/// </summary>
	private Vector2 selectionRectangleStartPoint;

	/// <summary>
	/// The current point that the mouse is at while
	/// drawing the selection rectangle.
	/// </summary>
	private Rect selectionRectangle;

	/// <summary>
	/// Flag to tell whether the left mouse button is currently down.
	/// </summary>
	private bool leftMouseButtonDown = false;

	/// <summary>
	/// Flag to tell whether the mouse chagned positions since tbe
	/// left mouse button was pressed.
	/// </summary>
	private bool startSelectionUpdates = false;

	/// <summary>
	/// Flag checked to see if the player is adding to the current
	/// selection.
	/// </summary>
	private bool isAddingToSelection = false;

	/// <summary>
	/// Used to track if a deadnaut is under the cursor at the time of
	/// the selection rectangle being activated.
	/// </summary>
	private DeadnautAgentGameEntity deadnautUnderCursor;

	/// <summary>
	/// Draws and updates the selection rectangle used to select
	/// entities in the game world.
	/// </summary>
	public void DrawSelectionRectangle()
	{
		// The mouse position is read before the button-down check, so on the press frame the
		// position and the start point match and no rectangle starts yet.
		Vector3 mousePosition = CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);

		// Check if the mouse has moved since last frame and if
		// we need to start drawing the selection rectangle.
		if (leftMouseButtonDown && !renderSelectionRectangle)
		{
			// Any movement at all, even a single pixel, turns the click into a drag selection.
			if (mousePosition.x != selectionRectangleStartPoint.x || mousePosition.y != selectionRectangleStartPoint.y)
			{
				renderSelectionRectangle = true;
				startSelectionUpdates = true;
			}
		}

		// Processes input updates
		if (Input.GetMouseButtonDown(0) && !ViewControl.IsMouseOverViewControl && CameraManager.CameraMousePositionProvider.IsMousePositionAvailable)
		{
			leftMouseButtonDown = true;
			selectionRectangleStartPoint = CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);

			// This is used to check for if the user intentionally selects a
			// deadnaut only.
			Point clickPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(GameEntityInteractionsRenderer.InteractionCursorPosition);
			deadnautUnderCursor = LocationGameEntity.CurrentLocation.GetGameEntityAtPosition<DeadnautAgentGameEntity, PartitionGameEntity>(clickPosition);
			// Shift is only read on the press, so pressing or releasing it during the drag does
			// not change how the selection behaves.
			isAddingToSelection = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}

		// This must be used instead of GetButtonUp() to make sure that the UI system
		// can catch when the user releases the mouse cursor even when
		// outside the game window.
		if (Input.GetMouseButtonUp(0))
		{
			leftMouseButtonDown = false;
			renderSelectionRectangle = false;
			deadnautUnderCursor = null;
			StopCoroutine("UpdateSelectionRectangleObjects");
		}

		// If this needs started, then create the rectangle to display
		// and update it.
		if (renderSelectionRectangle)
		{
			// A drag up or to the left gives a negative size, so the corner moves to the mouse and
			// the size is flipped; for example start (100, 50) with the mouse at (60, 80) gives a
			// rectangle at (60, 50) of size 40 x 30.
			float left = selectionRectangleStartPoint.x;
			float top = selectionRectangleStartPoint.y;

			float width = mousePosition.x - selectionRectangleStartPoint.x;
			float height = mousePosition.y - selectionRectangleStartPoint.y;

			if (width < 0f)
			{
				left = mousePosition.x;
				width = -width;
			}

			if (height < 0f)
			{
				top = mousePosition.y;
				height = -height;
			}

			selectionRectangle = new Rect(left, top, width, height);
		}

		// This flag is set only on the frame the drag starts, so one selection coroutine is
		// started for each drag.
		if (startSelectionUpdates)
		{
			startSelectionUpdates = false;
			StartCoroutine(UpdateSelectionRectangleObjects());
		}
	}

	/// <summary>
	/// Updates the entities to select while the selection rectangle
	/// is active.
	/// </summary>
	/// <returns></returns>
	private IEnumerator UpdateSelectionRectangleObjects()
	{
		// The selection is copied once at the start of the drag, so shift-adding keeps what was
		// selected before the drag even when later passes change it.
		HashSet<GameObject> previousSelection = Instance.selectedGameObjects.ToHashSet();
		while (renderSelectionRectangle)
		{
			HashSet<GameEntity> entities = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
			int entityCount = entities.Count();
			// The pooled lists are handed back at the end of each pass, so the update call must
			// not keep references to them.
			PooledList<GameObject> objectsToSelect = PooledList<GameObject>.GetFreeCollection(entityCount);
			PooledList<GameObject> objectsToRemoveFromSelection = PooledList<GameObject>.GetFreeCollection(entityCount);

			foreach (GameEntity entity in entities)
			{
				Vector3 cameraPosition = CameraManager.Camera.WorldToScreenPoint(entity.transform.position);
				// Objects inside the rectangle, objects kept by shift, and the agent under the
				// cursor go in the first list, which is passed as the objects to select; all other
				// agents are passed as the objects to unselect.
				if (selectionRectangle.Contains(cameraPosition)
					|| (Instance.isAddingToSelection && previousSelection.Contains(entity.gameObject))
					|| deadnautUnderCursor == entity)
				{
					objectsToRemoveFromSelection.Add(entity.gameObject);
				}
				else
				{
					// An agent that leaves the rectangle during the drag is deselected on the next
					// pass unless shift kept it.
					objectsToSelect.Add(entity.gameObject);
				}
			}
			UpdateSelectedGameObjects(objectsToRemoveFromSelection, objectsToSelect);
			objectsToSelect.Dispose();
			objectsToRemoveFromSelection.Dispose();

			// The selection is refreshed every 0.025 s while dragging, not on every frame.
			yield return selectionUpdateWFS;
		}
	}

	/// <summary>
	/// Draws the selection rectangle if it's active.
	/// </summary>
	public static void DrawEntitySelectionRectangle()
	{
		Instance.DrawSelectionRectangle();
	}

	/// <summary>
	/// The event "OnResolutionChangedEvent" callback for dealing
	/// with resetting certain UI state values after changing resolutions.
	/// </summary>
	private void UnityEvents_OnResolutionChangedEvent()
	{
		// A negative value makes the next call work out the pixel size again for the new
		// resolution.
		cachedPixelSize = -1f;
	}

	/// <summary>
	/// Gets how many game units is equal to a single pixel's width.
	/// </summary>
	/// <returns>A floating point number that indicates how many game units is equal to a single pixel.</returns>
	public static float GetUserInterfacePixelSize()
	{
		// Zero also counts as not yet worked out, so a zero-width result is computed again on
		// every call.
		if (cachedPixelSize <= 0f)
		{
			Vector3 imageLeft = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(
				new Vector3(0f, 0f, UserInterfaceAnchor.transform.localPosition.z));
			Vector3 imageRight = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(
				new Vector3(1f, 0f, UserInterfaceAnchor.transform.localPosition.z));
			// One screen pixel apart at the anchor's depth gives world units per pixel; for
			// example if the points land at x = 0 and x = 0.005, the size is 0.005.
			cachedPixelSize = Mathf.Abs(imageLeft.x - imageRight.x);
		}
		return cachedPixelSize;
	}

	/// <summary>
	/// Gets how render layer that the user interface is currently using.
	/// </summary>
	public static int UserInterfaceLayer
	{
		get
		{
			return Instance.uiLayer;
		}
	}

	/// <summary>
	/// Selects a single game object.
	/// </summary>
	/// <param name="slectedObject">The game object to select.</param>
	public static void SelectGameObject(GameObject selectedObject)
	{
		Instance.SetSelectedGameObjects(new GameObject[] { selectedObject });
	}

	/// <summary>
	/// Selects multiple game objects.
	/// </summary>
	/// <param name="selectedObjects">The game object to select.</param>
	public static void SelectGameObjects(IEnumerable<GameObject> selectedObjects)
	{
		Instance.SetSelectedGameObjects(selectedObjects);
	}

	/// <summary>
	/// Unselects a single game object.
	/// </summary>
	/// <param name="slectedObject">The game object to unselect.</param>
	public static void UnselectGameObject(GameObject selectedObject)
	{
		Instance.SetUnselectedGameObject(new GameObject[] { selectedObject });
	}

	/// <summary>
	/// Unselects multiple game objects.
	/// </summary>
	/// <param name="selectedObjects">The game object to unselect.</param>
	public static void UnselectGameObjects(IEnumerable<GameObject> selectedObjects)
	{
		Instance.SetUnselectedGameObject(selectedObjects);
	}

	/// <summary>
	/// Selects and unselects multiple game objects.
	/// </summary>
	/// <param name="selectedObjects">The game objects to select.</param>
	/// <param name="unselectedObjects">The game objects to unselect.</param>
	public static void UpdateSelectedGameObjects(IEnumerable<GameObject> selectedObjects, IEnumerable<GameObject> unselectedObjects)
	{
		HashList<GameObject> previouslySelected = Instance.selectedGameObjects;
		// Only objects not already selected are selected, so Select is never called twice on the
		// same object.
		GameObject[] selected = selectedObjects.Except(previouslySelected).ToArray();
		// Only objects that are currently selected are unselected, so Deselect is not called on
		// objects that were never selected.
		GameObject[] unselected = previouslySelected.Intersect(unselectedObjects).ToArray();

		// Removals come before additions; an object in both lists is unselected only if it was
		// already selected, and is then selected again because it is missing from the earlier set.
		previouslySelected.PerformActionsAndRemoveRange(unselected, x => x.GetComponent<UserInterfaceObject>(), y => { y.Deselect(); });
		previouslySelected.PerformActionsAndAddRange(selected, x => x.GetComponent<UserInterfaceObject>(), y => { y.Select(); });
	}

	/// <summary>
	/// Updates selected game objects. If any of the objects are all ready selected, they are deselected. Otherwise, they are selected.
	/// </summary>
	/// <param name="affectedObjects">The game objects to try to select.</param>
	public static void UpdateSelectedGameObjects(IEnumerable<GameObject> affectedObjects)
	{
		HashList<GameObject> currentlySelected = Instance.selectedGameObjects;
		// Both lists are built before any change, so each object is toggled once against the
		// selection as it was when the call began.
		GameObject[] selected = affectedObjects.Where(x => !currentlySelected.Contains(x)).ToArray();
		GameObject[] unselected = affectedObjects.Where(x => currentlySelected.Contains(x)).ToArray();

		currentlySelected.PerformActionsAndRemoveRange(unselected, x => x.GetComponent<UserInterfaceObject>(), y => { y.Deselect(); });
		currentlySelected.PerformActionsAndAddRange(selected, x => x.GetComponent<UserInterfaceObject>(), y => { y.Select(); });
	}

	/// <summary>
	/// Gets the selected game objects.
	/// </summary>
	/// <remarks>
	/// This method copies the object references to a local collection.
	/// </remarks>
	/// <returns>The currently selected game objects.</returns>
	public static List<GameObject> GetSelectedGameObjects()
	{
		return new List<GameObject>(Instance.selectedGameObjects);
	}

	/// <summary>
	/// Gets all the currently selected game entities if
	/// any.
	/// </summary>
	/// <typeparam name="T">The entity type to look for.</typeparam>
	/// <returns>The currently selected entities, if any.</returns>
	public static List<T> GetSelectedGameEntities<T>()
		where T : GameEntity
	{
		List<T> entities = new List<T>(Instance.selectedGameObjects.Count);
		foreach (GameObject gameObject in Instance.selectedGameObjects)
		{
			if (gameObject)
			{
				T entity = gameObject.GetComponent<T>();
				if (entity != null)
				{
					entities.Add(entity);
				}
			}
		}

		return entities;
	}

	/// <summary>
	/// Clears the game object selection buffer.
	/// </summary>
	public static void ClearGameObjectSelection()
	{
		Instance.ClearSelectedGameObjects();
	}

	/// <summary>
	/// Sets the selected game object.
	/// </summary>
	/// <param name="selectedObject">The selected game object.</param>
	public void SetSelectedGameObjects(IEnumerable<GameObject> selectedObjects)
	{
		// A null list is ignored and keeps the current selection, while an empty list clears it.
		if (selectedObjects == null) { return; }
		ClearSelectedGameObjects();

		foreach (GameObject gameObject in selectedObjects)
		{
			// Destroyed or null objects are skipped and never added to the selection.
			if (!gameObject)
				continue;

			UserInterfaceObject uiObject = gameObject.GetComponent<UserInterfaceObject>();
			if (uiObject != null)
			{
				uiObject.Select();
			}

			// Objects without a UserInterfaceObject are still selected; they just get no Select
			// call.
			selectedGameObjects.Add(gameObject);
		}
	}

	/// <summary>
	/// Sets an unselected game object (to clear it).
	/// </summary>
	/// <param name="selectedObject">The unselected game object.</param>
	public void SetUnselectedGameObject(IEnumerable<GameObject> selectedObjects)
	{
		foreach (GameObject gameObject in selectedObjects
			.Where(x => selectedGameObjects.Contains(x)))
		{
			if (gameObject)
			{
				// Tells the UI object that it was deselected.
				UserInterfaceObject uiObject = gameObject.GetComponent<UserInterfaceObject>();
				if (uiObject != null)
				{
					uiObject.Deselect();
				}
			}

			// Destroyed objects still in the selection are removed as well, only without a
			// Deselect call.
			selectedGameObjects.Remove(gameObject);
		}
	}

	/// <summary>
	/// Clears the selection buffer of the selected game objects.
	/// </summary>
	public void ClearSelectedGameObjects()
	{
		if (selectedGameObjects.Count > 0)
		{
			foreach (GameObject selectedGameObject in selectedGameObjects)
			{
				// Empty objects get ignored.
				if (!selectedGameObject)
					continue;

				// Informs the UI object that it was deselected so it can go back to hover state.
				UserInterfaceObject uiObject = selectedGameObject.GetComponent<UserInterfaceObject>();
				if (uiObject != null)
				{
					uiObject.Deselect();
				}
			}

			selectedGameObjects.Clear();
		}
	}

	/// <summary>
	/// This method is called to start the timer that delays receiving user input while
	/// transitioning states. 
	/// </summary>
	public static void StartInputDelay()
	{
		// Any positive value blocks selection until the next ResetInputDelay tick, which is 0.1 s
		// or less later.
		Instance.selectionDelay = 1f;
	}

	/// <summary>
	/// This method is called every set period of seconds (InvokeRepeating()) to
	/// reset the input delay. 
	/// </summary>
	private void ResetInputDelay()
	{
		selectionDelay = 0f;
	}

	/// <summary>
	/// Reports whether the user is allowed to select units/entities.
	/// </summary>
	/// <returns>True if the selection delay has reset, making it possible to select objects.</returns>
	public static bool IsSelectionPossible()
	{
		if (Instance.selectionDelay > 0f)
			return false;

		return true;
	}

	/// <summary>
	/// Checks if the user pressed the number key provided.
	/// </summary>
	/// <remarks>When checking to see if the main QWERTY number keys were pressed.
	/// number: [0-5] only!
	/// </remarks>
	/// <param name="number">The number to check for. Must be between 0-5.</param>
	/// <returns>True if the number key was pressed.</returns>
	public static bool IsNumberKeyDown(int number)
	{
		// Only 0 to 5 are valid; any other number is outside both key arrays and throws.
		return
			Input.GetKeyDown(AlphaNumericKeyCodes[number]) ||
			Input.GetKeyDown(NumpadKeyCodes[number]);
	}

	/// <summary>
	/// Plays the user interface click sound effect.
	/// </summary>
	public static void PlayUserInterfaceClickSoundEffect()
	{
		// Every volume is the clip's base level times the sound-effect volume times the master
		// volume; for example 0.15 at 0.8 and 0.5 gives 0.06.
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.clickSoundEffect, 0.15f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the world button sound effect.
	/// </summary>
	public static void PlayWorldButtonUpSoundEffect()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();
		// Random.Range with integers excludes the upper bound, so every index is valid; an empty
		// array still fails when it is indexed.
		int clipIndex = UnityEngine.Random.Range(0, Instance.worldButtonUpSounds.Length);
		audio.PlayOneShot(Instance.worldButtonUpSounds[clipIndex], 0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the world button sound effect.
	/// </summary>
	public static void PlayWorldButtonDownSoundEffect()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();
		int clipIndex = UnityEngine.Random.Range(0, Instance.worldButtonDownSounds.Length);
		audio.PlayOneShot(Instance.worldButtonDownSounds[clipIndex], 0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the world dial sound effect.
	/// </summary>
	public static void PlayWorldDialSoundEffect()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();
		int clipIndex = UnityEngine.Random.Range(0, Instance.worldDialSounds.Length);
		audio.PlayOneShot(Instance.worldDialSounds[clipIndex], 0.4f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the audio down sound effect.
	/// </summary>
	public static void PlayAudioDownSoundEffect()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();
		int clipIndex = UnityEngine.Random.Range(0, Instance.failedCommsEffects.Length);
		audio.PlayOneShot(Instance.failedCommsEffects[clipIndex], 0.1f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the game over sound effect.
	/// </summary>
	public static void PlayGameOverSound()
	{
		// The game over clip is scaled by the music volume, not by the sound-effect volume.
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.gameOverSound, 0.75f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// A flag to check to see if the game win sound object is active
	/// and playing sound.
	/// </summary>
	private static bool isWinSoundPlayerActive = false;

	/// <summary>
	/// A game object for the game win music.
	/// </summary>
	private static GameObject playWinSoundObject = null;

	/// <summary>
	/// Plays the game win music sound clip and fades in/out the win screen.
	/// </summary>
	public static void PlayGameWinSound()
	{
		// Only one win player coroutine runs at a time; further calls do nothing until it ends.
		if (isWinSoundPlayerActive)
		{
			return;
		}

		isWinSoundPlayerActive = true;
		Instance.StartCoroutine(Instance.GameWinSoundPlayer());
	}

	/// <summary>
	/// The coroutine used to process the game win music and win screen.
	/// </summary>
	/// <returns>An instance of <see cref="IEnumerator"/> for the processing.</returns>
	private IEnumerator GameWinSoundPlayer()
	{
		AudioSource audio;
		// The player object is created once and kept for later wins; it is hidden and not editable
		// in the editor.
		if (playWinSoundObject == null)
		{
			playWinSoundObject = new GameObject("Win Music Player");
			audio = playWinSoundObject.AddComponent<AudioSource>();
			audio.clip = gameWinSound;

			playWinSoundObject.transform.parent = CameraManager.Camera.transform;
			playWinSoundObject.transform.localPosition = Vector3.zero;
			playWinSoundObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
		}
		else
		{
			audio = playWinSoundObject.GetComponent<AudioSource>();
		}

		float realVolume = 0f;
		bool gameWinStateActive = false;

		// The camera's own audio source is muted while the win music plays and turned back on once
		// the win state ends.
		CameraManager.Camera.GetComponent<AudioSource>().enabled = false;
		while (true)
		{
			if (GameStateManager.IsGameStateActive<GameWinGameState>())
			{
				// The music restarts from silence only when the win state turns on, not on every
				// frame it stays active.
				if (!gameWinStateActive)
				{
					gameWinStateActive = true;

					audio.Stop();
					audio.time = 0f;
					realVolume = 0f;
					audio.volume = realVolume;
					audio.Play();
				}

				// The fade-in takes about 1 / 0.45, or 2.2 s, to reach full volume.
				realVolume = Mathf.MoveTowards(realVolume, 1f, 0.45f * Time.deltaTime);
			}
			else
			{
				gameWinStateActive = false;

				CameraManager.Camera.GetComponent<AudioSource>().enabled = true;
				// Exit only happens once the fade-out has reached zero, so leaving the win state
				// always fades the music out before stopping it.
				if (realVolume == 0)
				{
					audio.Stop();
					audio.time = 0f;
					break;
				}

				// The fade-out takes about 1 / 0.4, or 2.5 s, from full volume.
				realVolume = Mathf.MoveTowards(realVolume, 0f, 0.4f * Time.deltaTime);
			}

			// The volume settings are read on every frame, so changes made during the music take
			// effect at once.
			audio.volume = 0.45f * realVolume * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume;
			yield return null;
		}
		// The flag is cleared only after the loop ends, so a new win during the fade-out is
		// ignored.
		isWinSoundPlayerActive = false;
	}

	/// <summary>
	/// Plays the docking clamp sound effect.
	/// </summary>
	public static void PlayDockingClampSound()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.dockingClampSound, 0.75f * OptionsMenuGameState.AudioSettings.MusicVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the ship shake jump sound effect.
	/// </summary>
	public static void PlayShipShake()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.shipShakeJump, 0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the ship shake jump exit sound effect.
	/// </summary>
	public static void PlayShipShakeJumpExit()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.shipShakeJumpExit, 0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the use stim item sound effect.
	/// </summary>
	public static void PlayUseStimSound()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.useStimSound, 0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the intercepting a hack sound effect.
	/// </summary>
	public static void PlayHackInterceptSound()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.hackInterceptSound, 0.75f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Plays the horror screen sound effect.
	/// </summary>
	public static void PlayHorrorScreenSound()
	{
		CameraManager.Camera.GetComponent<AudioSource>().PlayOneShot(Instance.horrorScreenSound, 0.25f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
	}

	/// <summary>
	/// Flag for the structure alarm to begin playing its sound effect.
	/// </summary>
	private bool playStuctureAlarm = false;

	/// <summary>
	/// Begins the structure alarm sound to play.
	/// This method is O(1) "Constant" time complexity.
	/// </summary>
	public static void StartStructureAlarm()
	{
		Instance.playStuctureAlarm = true;
	}

	/// <summary>
	/// Stops the structure alarm sound from playing.
	/// This method is O(1) "Constant" time complexity.
	/// </summary>
	public static void StopStructureAlarm()
	{
		Instance.playStuctureAlarm = false;
	}

	/// <summary>
	/// Coroutine for the structure alarm sound after the structure alarm has been started.
	/// </summary>
	/// <returns>An <see cref="IEnumerator"/> instance that contains a reference to the state of execution in this method.</returns>
	private IEnumerator StructureAlarm()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();

		while (true)
		{
			// The flag is checked once per alarm cycle, so starting the alarm can take up to one
			// clip length plus 1 s to be heard.
			if (playStuctureAlarm && LocationGameEntity.IsLocationLoaded)
			{
				audio.PlayOneShot(structureAlarm, 0.25f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);
			}

			// The wait is one clip length plus a 1 s gap whether or not the alarm played.
			yield return new WaitForSeconds(structureAlarm.length + 1f);
		}
	}

	/// <summary>
	/// Coroutine for the environment alarm to process for playing the environment damaage
	/// alarm sound effect.
	/// </summary>
	/// <returns>An <see cref="IEnumerator"/> instance that contains a reference to the state of execution in this method.</returns>
	private IEnumerator EnvironmentAlarm()
	{
		AudioSource audio = CameraManager.Camera.GetComponent<AudioSource>();
		WaitForSeconds longWfs = new WaitForSeconds(1f);

		while (true)
		{
			if (!LocationGameEntity.IsLocationLoaded)
			{
				// Avoiding checks while game isn't even loaded.
				yield return longWfs;
				continue;
			}

			// Entities that are not DeadnautAgentGameEntity would throw in the cast of the foreach
			// below.
			HashSet<GameEntity> deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
			bool playAlarm = false;
			// Infinity stands for no agent being hurt; it is only used when an agent took damage,
			// which also lowers it.
			float lessestHealth = float.PositiveInfinity;

			foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
			{
				if (deadnaut.Activities == null)
				{
					continue;
				}

				AgentEnvironmentDamageActivity testActivity = deadnaut.Activities.GetPerformingActivity<AgentEnvironmentDamageActivity>();
				if (testActivity == null)
				{
					continue;
				}

				if (testActivity.TookDamage)
				{
					// Mathf.Min() is for capturing the least healthy agent
					// for adjusting the alarm pace.
					lessestHealth = Mathf.Min(lessestHealth, deadnaut.HealthAsPercentage);

					playAlarm = true;
				}
			}

			if (playAlarm)
			{
				audio.PlayOneShot(environmentDamageAlarm, 0.7f * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume);

				// The gap grows with the health of the least healthy agent: for example at 0
				// health the next alarm starts 0.15 s before the clip ends, and at full health 0.6
				// s after it; Lerp clamps the health to 0 to 1.
				yield return new WaitForSeconds(environmentDamageAlarm.length + Mathf.Lerp(-0.15f, 0.6f, lessestHealth));
			}
			else
			{
				// With no damage the check runs again once per second.
				yield return longWfs;
			}
		}
	}
}
