/*
 * Pauses time and the mission clock before activation, then on activation finds the exit and
 * abandon buttons by object name, caches them, and relabels them depending on whether the previous
 * state was a mission or the map, before applying lighting, distortion and camera blur effects.
 * Escape backs out of the menu unless a transition is running. On deactivation the blur is undone
 * unless the options or main menu state is now active.
 */
using UnityEngine;

public class EscapeMenuGameState : GameState
{
	/// <summary>
	/// An instance field, so the logo effect plays once for each instance of this state.
	/// </summary>
	private bool gameLogoActivitySet = false;
	private ButtonViewControl exitGameButton;
	private ButtonViewControl abandonGameButton;

	public override void OnPreGameStateActivation()
	{
		TimeManager.PauseTime();
		MissionClock.PauseMissionClock();
	}

	public override void OnPostGameStateActivation()
    {
        if (!gameLogoActivitySet)
        {
            gameLogoActivitySet = true;

            foreach (GameObject logo in GameObject.FindGameObjectsWithTag("GameLogo"))
            {
                logo.GetComponent<UserInterfaceObject>().PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
            }
        }

		if (exitGameButton == null)
		{
			exitGameButton = GameObject.Find("EscapeMenuExitButton").GetComponent<ButtonViewControl>();
		}

		if (abandonGameButton == null)
		{
			abandonGameButton = GameObject.Find("EscapeMenuAbandonButton").GetComponent<ButtonViewControl>();
		}

		if (GameStateManager.WasPreviousGameState<MidMissionGameState>())
		{
			abandonGameButton.gameObject.SetActive(true);

			// At mission index 0 the button reads "EXIT GAME", and at any later mission it reads
			// "SAVE & EXIT GAME".
			if (DomainGameEntity.CurrentDomain != null && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
			{
				exitGameButton.SetText("EXIT GAME");
			}
			else
			{
				exitGameButton.SetText("SAVE & EXIT GAME");
			}
		}
		else if (GameStateManager.WasPreviousGameState<MapGameState>())
		{
			abandonGameButton.gameObject.SetActive(false);
			exitGameButton.SetText("ABANDON GAME");
		}

        CameraManager.ClearValidCameraControls();
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(EscapeMenuGameState));
        DistortionOverlayWorldControl.SetDistortionOverlayState(false, 8.5f);
        CameraManager.DoBlurAndSaturationEffect(5.0f, 1.0f, false);
		CameraManager.MakeWorldCameraLookAhead(0.25f);
	}

	public override void OnInput()
	{
        if (!TransitionManager.AreTransitionsRunning && Input.GetKeyDown(KeyCode.Escape))
		{
			GameStateManager.BackUpGameState();
		}
	}

	public override void OnPostGameStateDeactivation()
	{
		// The blur stays when the options or main menu state follows, so the effect carries on
		// behind it.
		if (!GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !GameStateManager.IsGameStateActive<MainMenuGameState>())
        {
            CameraManager.UndoBlurAndSaturationEffect(5.0f);
        }
	}
}
