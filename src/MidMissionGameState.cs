/*
 * Sets up the between-missions equipment screen. Activation restarts time, limits the camera to
 * world rotation and zoom, makes sure a deadnaut is selected and, for a new campaign, plays the
 * introduction once. Static flags let other code request the introduction, or a one-off save-help
 * popup, before or during the state.
 */
using System.Linq;
using UnityEngine;

public class MidMissionGameState : GameState
{
    /// <summary>
    /// Paired with doneIntroduction: the introduction runs only when this flag is true and that one
    /// is false. Running the introduction sets doneIntroduction, so it does not repeat.
    /// </summary>
    private static bool doIntroduction;
    private static bool doneIntroduction;
    private static bool showSaveHelp = false;

    public static bool DoingIntroduction { get { return doIntroduction; } }

    public static void EnableNewCampaignIntroduction()
    {
        doIntroduction = true;
        doneIntroduction = false;
    }

    public static void DisableNewCampaignIntroduction()
    {
        doIntroduction = false;
        doneIntroduction = true;
    }

    public static void EnableSaveHelp()
    {
        showSaveHelp = true;
    }

    public override void OnPostGameStateActivation()
    {
        CameraManager.StopAllCameraMovement();
        TimeManager.StartTime();
        TransitionManager.FixCameras();
        float transitionTime = 2.5f;

        MFDWorldControl.SetOnMissionTabState(false);

        // A pending introduction shortens the distortion overlay transition from 2.5 seconds to 1
        // second.
        if(doIntroduction == true && doneIntroduction == false)
        {
            transitionTime = 1.0f;
            MFDWorldControl.FlashEquipButton(-1.0f);
        }

        DistortionOverlayWorldControl.SetDistortionOverlayState(true, transitionTime);
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MidMissionGameState));
        CameraManager.ClearValidCameraControls();
        CameraManager.ClearCameraPanningBounds();
        CameraManager.SetValidCameraControls(CameraManager.CameraControls.RotateWorld, CameraManager.CameraControls.RotateWorldMouse, CameraManager.CameraControls.WorldZoom);

        // When no deadnaut is selected, this selects the docked object of the card with the lowest
        // OrderID among objects tagged Cards. At least one such card must exist for the list index
        // to succeed.
        if(UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>() == null)
        {
            UserInterfaceManager.SelectGameObject(GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).OrderBy(x => x.OrderID).ToList()[0].DockedGameObject);
        }

        CharacterBezelWorldControl.ConfigureEquipScreenForMidMission();

        // The debug skip prepares the next mission and jumps straight to the map, ahead of any
        // introduction.
        if(DebugManager.SkipMainMenu == true)
        {
            LightingManager.SetLightingSetup(LightingManager.LightingSetups.InGame);
            MapGameState.PrepareNextMissionDuringActivation();
            GameStateManager.SetGameState<MapGameState>(true, false);
        }
        else if(doIntroduction == true && doneIntroduction == false)
        {
            TransitionManager.DoIntroText();
            doneIntroduction = true;
        }

        // The stored flag makes the help popup appear only on the first activation until the
        // preference is cleared. Save writes the flag to disk at once.
        if(PlayerPrefs.GetInt("ShowFirstPlayHelp", 0) == 0)
        {
            PlayerPrefs.SetInt("ShowFirstPlayHelp", 1);
            PlayerPrefs.Save();

            PopupGameState.SetPopupsToShow("QEHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }

    public override void OnInput()
    {
        // Escape is ignored while any transition runs. F1 help is ignored only during deployment
        // or extraction.
        if(TransitionManager.AreTransitionsRunning == false && Input.GetKeyDown(KeyCode.Escape) == true)
        {
            GameStateManager.SetGameState<EscapeMenuGameState>(true, true);
        }
        else if(Input.GetKeyDown(KeyCode.F1) == true && TransitionManager.DoingDeployment == false && TransitionManager.DoingExtraction == false)
        {
            PopupGameState.SetPopupsToShow("QEHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }

    public override void OnForegroundUpdate()
    {
        // The request is consumed on the first foreground update after EnableSaveHelp, so the
        // popup opens once per request.
        if(showSaveHelp == true)
        {
            showSaveHelp = false;
            PopupGameState.SetPopupsToShow("GameSavedHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }

}
