/*
 * Drives the main menu. Initialisation shows or hides the update-available button, the server news
 * and a Steam status warning. Each activation finds the continue, roster and new/abandon buttons
 * by object name and sets them from the save-game state. With a campaign in progress, Continue is
 * enabled, the roster is disabled and the third button reads "Abandon Campaign"; every other state
 * gives the reverse with "New Campaign". Activation also gives "GameLogo" objects a noise effect
 * once per run, transitions lighting, resets the mission clock, and jumps to the universe state
 * when the debug skip flag is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainMenuGameState : GameState
{
    /// <summary>
    /// These references are filled in OnPostGameStateActivation, so
    /// ResetButtonsAfterCampaignAbandon needs at least one activation to have run first.
    /// </summary>
    ButtonViewControl continueButtonEnabled;
    ButtonViewControl continueButtonDisabled;

    ButtonViewControl rosterButtonEnabled;
    ButtonViewControl rosterButtonDisabled;

    ButtonViewControl startNewButton;

    public override void OnInitialisation()
    {
        MissionClock.PauseMissionClock();

        MainMenuUIHolder uiHolder = UserInterfaceNode.GetComponent<MainMenuUIHolder>();

        if (Game.IsUpdateAvailable())
        {
            uiHolder.UpdateAvailableButton.gameObject.SetActive(true);
            // The flash starts from a coroutine, which delays it by 0.1 seconds.
            UnityEvents.StartAsCoroutine(DoUpdateFlash());
        }
        else
        {
			uiHolder.UpdateAvailableButton.gameObject.SetActive(false);
        }

        if (Game.IsNewsAvailable())
        {
            uiHolder.NewsTextLabel.Text = Game.ServerMessage;
            uiHolder.NewsFrame.gameObject.SetActive(true);
        }
        else
        {
            uiHolder.NewsFrame.gameObject.SetActive(false);
        }

        if (Game.Build == Game.Builds.Steam)
        {
            // The warning frame appears only when Steam reports a state other than OK, tinted red
            // at 0.6 alpha.
            if (Steam.SteamState != Steam.SteamStates.OK)
            {
                Color frameColor = UserInterfaceManager.Colours.Red;
                frameColor.a = 0.6f;

                uiHolder.SteamFrame.ApplyPerMaterialProperty("_Color", frameColor);
                uiHolder.SteamFrame.gameObject.SetActive(true);

                // UNKNOWN_ERROR appends Steam.LastError; any other non-OK state leaves the text
                // unchanged but still shows it.
                if (Steam.SteamState == Steam.SteamStates.NOT_CONNECTED)
                    uiHolder.SteamText.Text = "Could not connect to Steam. Achievements may not be recorded properly.\n\nPlease try restarting the game with Steam.";
				else if (Steam.SteamState == Steam.SteamStates.NOT_RUNNING)
					uiHolder.SteamText.Text = "Steam is not running. Achievements may not be recorded properly.\n\nPlease try restarting the game with Steam.";
                else if (Steam.SteamState == Steam.SteamStates.UNKNOWN_ERROR)
                    uiHolder.SteamText.Text = "A problem was encountered while initialising Steam: " + Steam.LastError;
                
                uiHolder.SteamText.gameObject.SetActive(true);
            }
            else
            {
                uiHolder.SteamFrame.gameObject.SetActive(false);
            }
        }
        else
        {
            uiHolder.SteamFrame.gameObject.SetActive(false);
        }
    }

    IEnumerator DoUpdateFlash()
    {
        yield return new WaitForSeconds(0.1f);
        // The holder is fetched again because the one in OnInitialisation was a local variable.
        UserInterfaceNode.GetComponent<MainMenuUIHolder>().UpdateAvailableButton.FlashButton(-1f);
    }
  
    /// <summary>
    /// Gives the same layout as the no-campaign case, without reading the save state.
    /// </summary>
    public void ResetButtonsAfterCampaignAbandon()
    {
        continueButtonEnabled.gameObject.SetActive(false);
        continueButtonDisabled.gameObject.SetActive(true);

        rosterButtonEnabled.gameObject.SetActive(true);
        rosterButtonDisabled.gameObject.SetActive(false);

        startNewButton.SetText("New Campaign");
    }

	public override void OnPostGameStateActivation()
	{
		// Each button is found by name only on the first activation; GameObject.Find returns null
		// if no active object has that name, and GetComponent on it would then throw.
		if (continueButtonEnabled == null)
			continueButtonEnabled = GameObject.Find("ContinueButtonEnabled").GetComponent<ButtonViewControl>();
		if (continueButtonDisabled == null)
			continueButtonDisabled = GameObject.Find("ContinueButtonDisabled").GetComponent<ButtonViewControl>();

		if (rosterButtonEnabled== null)
			rosterButtonEnabled = GameObject.Find("RosterButtonEnabled").GetComponent<ButtonViewControl>();
		if (rosterButtonDisabled == null)
			rosterButtonDisabled = GameObject.Find("RosterButtonDisabled").GetComponent<ButtonViewControl>();

		if (startNewButton == null)
			startNewButton = GameObject.Find("NewGameButton").GetComponent<ButtonViewControl>();

		// The save-game state alone decides which button variants are shown.
		RootTemplateManager.SaveGameStates state = Singleton<RootTemplateManager>.Instance.GetSaveGameState();
		switch (state)
		{
			case RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS:
				{
					continueButtonEnabled.gameObject.SetActive(true);
					continueButtonDisabled.gameObject.SetActive(false);

					rosterButtonEnabled.gameObject.SetActive(false);
					rosterButtonDisabled.gameObject.SetActive(true);

					startNewButton.SetText("Abandon Campaign");
					break;
				}

			// A completed campaign leaves no usable campaign: the roster opens and a new one may start.
			case RootTemplateManager.SaveGameStates.ERROR_CAMPAIGN_COMPLETE:
				{
					continueButtonEnabled.gameObject.SetActive(false);
					continueButtonDisabled.gameObject.SetActive(true);

					rosterButtonEnabled.gameObject.SetActive(true);
					rosterButtonDisabled.gameObject.SetActive(false);

					startNewButton.SetText("New Campaign");
					break;
				}

			// Several domains in the save is handled like having no campaign.
			case RootTemplateManager.SaveGameStates.ERROR_MULTIPLE_DOMAINS:
				{
					continueButtonEnabled.gameObject.SetActive(false);
					continueButtonDisabled.gameObject.SetActive(true);

					rosterButtonEnabled.gameObject.SetActive(true);
					rosterButtonDisabled.gameObject.SetActive(false);

					startNewButton.SetText("New Campaign");
					break;
				}

			case RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS:
			// Any state not listed above also falls back to the no-campaign layout.
			default:
				{
					continueButtonEnabled.gameObject.SetActive(false);
					continueButtonDisabled.gameObject.SetActive(true);

					rosterButtonEnabled.gameObject.SetActive(true);
					rosterButtonDisabled.gameObject.SetActive(false);

					startNewButton.SetText("New Campaign");
					break;
				}
		}

        //Any object tagged "GameLogo" will get a static effect.
        if (!gameLogoActivitySet)
        {
            // The flag is static, so logos get the effect once per run, not once per instance or
            // activation.
            gameLogoActivitySet = true;
            GameObject[] gameLogos = GameObject.FindGameObjectsWithTag("GameLogo");
            foreach (GameObject go in gameLogos)
                go.GetComponent<UserInterfaceObject>().PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
        }

        // As in the win state, lighting is chosen from the type of the state being left.
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MainMenuGameState));
		CameraManager.ClearValidCameraControls();

        // GameWinGameState clears this flag, so a won campaign stops the menu from being skipped.
        if (DebugManager.SkipMainMenu)
            GameStateManager.SetGameState<UniverseGameState>(true, false);

		// This runs after the SetGameState call above, even when the menu is skipped.
		MissionClock.ResetMissionClock();
	}

    static bool gameLogoActivitySet;
}
