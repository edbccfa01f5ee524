/*
 * Starts the game by loading databases, templates and saved options, and connects to Steam on
 * Steam builds. It then waits for template loading to finish before moving to the main menu or, in
 * check-test mode, to the test state.
 */
using UnityEngine;

public class StartupGameState : GameState
{
    // Placeholder for the Steam app id.
    private const uint SteamAppId = 0u;

    private bool templatesLoaded;

    public override void OnInitialisation()
    {
        // Set the number of frames per second to unlimited.
        Application.targetFrameRate = -1;

        // Load databases and settings.
        DatabaseManager.Initialise();

        // The handler is attached before Initialise, so a completion raised during that call is
        // not missed.
        Singleton<RootTemplateManager>.Instance.OnTemplateInitialisationComplete += Instance_OnTemplateInitialisationComplete;
        Singleton<RootTemplateManager>.Instance.Initialise(1); // eng

        // Runs after the unlimited frame rate is set above, so a saved frame-rate limit replaces
        // it.
        OptionsMenuGameState.LoadSettings();

        if(Game.Build == Game.Builds.Steam)
        {
            if(Steam.Initialise(SteamAppId))
            {
                Debug.LogWarning("Steam connection successful.");
            }
            else
            {
                Debug.LogWarning("Steam could not be initialised: " + Steam.LastError);
            }
        }
    }

    private void Instance_OnTemplateInitialisationComplete()
    {
        this.templatesLoaded = true;
    }

    public override void OnForegroundUpdate()
    {
        // Polled every frame. The flag is set only by the completion event, after which user data
        // is loaded and the state switches away.
        if(templatesLoaded == true)
        {
            DomainGameEntity.SetAllUserStateData(Singleton<RootTemplateManager>.Instance.LoadMiscUserData());

            CameraManager.ClearValidCameraControls();

            if (DebugManager.PerformCheckTests == true)
            {
                GameStateManager.SetGameState<CheckTestGameState>();
            }
            else
            {
                GameStateManager.SetGameState<MainMenuGameState>();
            }
        }
    }
}
