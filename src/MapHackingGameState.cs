/*
 * Runs a top-down hacking view of the map around an artifact for as long as a chosen deadnaut
 * stays beside it. Callers set the artifact, the deadnaut and an optional object to centre on
 * through the static setters before the state is activated. Activation backs up the camera and
 * network overlay settings and switches to the hacking view. Deactivation restores those settings
 * and clears all three static references. While the state is active, the deadnaut is rechecked
 * every tenth of a second, and the state backs itself out on Escape or when that check fails.
 */
using UnityEngine;

public class MapHackingGameState : GameState
{
    private static GameObject centreCameraOnObjectOnActivation;
    private static ArtifactGameEntity hackSourceArtifact;
    private static DeadnautAgentGameEntity hackingDeadnaut;

    /// <summary>
    /// Overlay visibility in force before hacking began. It is captured on activation and reapplied
    /// to the node graph and the watchers on deactivation.
    /// </summary>
    private static bool previousNetworkOverlayState = true;
    private Vector3 previousCameraPosition;
    private Quaternion previousCameraRotation;
    private float previousCameraFOV;
    private int previousCameraZoomState;
    /// <summary>
    /// Time at which the next deadnaut check runs. It starts at zero, so the first update after
    /// activation checks at once.
    /// </summary>
    private float checkHackerAliveTimer;

    public static ArtifactGameEntity HackSource { get { return hackSourceArtifact; } }
    public static DeadnautAgentGameEntity HackingDeadnaut { get { return hackingDeadnaut; } }

    public static void CentreCameraOnObjectPostActivation(GameObject go)
    {
        centreCameraOnObjectOnActivation = go;
    }

    public static void SetHackSource(ArtifactGameEntity hackSource)
    {
        hackSourceArtifact = hackSource;
    }

    public static void SetHackingDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
        hackingDeadnaut = deadnaut;
    }

    public override void OnPostGameStateActivation()
    {
        CameraManager.ClearValidCameraControls();
        CameraManager.SetValidCameraControls(CameraManager.CameraControls.PanKeyboard,
                                            CameraManager.CameraControls.RotateKeyboard,
                                            CameraManager.CameraControls.PanMouse,
                                            CameraManager.CameraControls.RotateWorld,
                                            CameraManager.CameraControls.SteppedZoom,
                                            CameraManager.CameraControls.WorldZoom);

        //backup current camera parameters
        previousCameraPosition = CameraManager.Camera.transform.position;
        previousCameraRotation = CameraManager.Camera.transform.rotation;
        previousCameraFOV = CameraManager.Camera.fieldOfView;
        previousCameraZoomState = CameraManager.ZoomLevel;

        //apply hacking camera parameters
        CameraManager.Camera.transform.localEulerAngles = new Vector3(90.0f, 0.0f, 0.0f);
        // Halving the field of view doubles the apparent magnification. The zoom step multiplier
        // of 2 set next is put back to 1 on deactivation.
        CameraManager.Camera.fieldOfView /= 2.0f;
        CameraManager.ZoomStepStateMultipler = 2.0f;
        CameraManager.ResetGameCamera();

        if (centreCameraOnObjectOnActivation != null)
        {
            // Only the horizontal position is copied, so the camera keeps its height. An object at
            // (10, 0, 5) with the camera at height 30 moves the camera to (10, 30, 5).
            Vector3 move = centreCameraOnObjectOnActivation.transform.position;
            move.y = CameraManager.Camera.transform.position.y;
            CameraManager.Camera.transform.position = move;
        }

        // This must be read before the overlay is forced visible below; otherwise the forced value
        // would be the one restored on exit.
        previousNetworkOverlayState = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();

        NetworkNodeUserInterfaceObject.ClearSourceNode();
        NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(true);
        EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(x => x.SetVisibleState(true));
    }

    public override void OnPreGameStateDeactivation()
    {
        //restore previous camera parameters
        CameraManager.Camera.transform.position = previousCameraPosition;
        CameraManager.Camera.transform.rotation = previousCameraRotation;
        CameraManager.Camera.fieldOfView = previousCameraFOV;
        CameraManager.SetZoomLevel(previousCameraZoomState);
        // Undoes the doubled zoom step set on activation.
        CameraManager.ZoomStepStateMultipler = 1.0f;

        hackingDeadnaut = null;
        centreCameraOnObjectOnActivation = null;
        hackSourceArtifact = null;
        NetworkNodeUserInterfaceObject.ClearSourceNode();
        NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(previousNetworkOverlayState);
        EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(x => x.SetVisibleState(previousNetworkOverlayState));
    }

    public override void OnInput()
    {
        // The state check stops Escape from backing out when a different state is the active one.
        if(Input.GetKeyDown(KeyCode.Escape) && GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            GameStateManager.BackUpGameState();
        }
    }

    public override void OnForegroundUpdate()
    {
        // Checks run only once the scheduled time has passed, and only while this state is the
        // active one.
        if(TimeManager.Time >= checkHackerAliveTimer && GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            //abort out of hacking ability mode if our deadnaut isn't in the same room as our artifact
            bool locked = hackingDeadnaut == null || hackingDeadnaut.IsDead || Vector3.Distance(hackingDeadnaut.transform.position, hackSourceArtifact.transform.position) > 0.3f;
            // The deadnaut counts as locked out when its reference is gone, when it is dead, or
            // when it is more than 0.3 units from the artifact; any of these backs out of the
            // state.
            if(locked == true)
            {
                GameStateManager.BackUpGameState();
            }
            else
            {
                // Schedules the next check 0.1 seconds ahead, so checks run at most ten times a
                // second rather than every frame.
                checkHackerAliveTimer = TimeManager.Time + 0.1f;
            }
        }
    }
}
