using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quits from game over, mid-mission or the main menu. From the map, two clicks within 2.5 s
/// abandon the campaign.
/// </summary>
public class ExitGameMenuButton : ViewControlInputHandler
{
	bool	abandonTriggered = false;


	/// <summary>
	/// Keeps the confirm window open for 2.5 s, then restores the button label.
	/// </summary>
	private IEnumerator AbandonChecker()
	{
		this.abandonTriggered = true;
		yield return new WaitForSeconds(2.5f);

		this.abandonTriggered = false;
		base.GetComponent<ButtonViewControl>().SetText("ABANDON GAME");
	}

	private IEnumerator GoToMainMenuWithDelay()
	{
		// The brief wait lets this frame's cleanup finish before the rewind.
		yield return new WaitForSeconds(0.01f);

		GameStateManager.RewindToGameState<MainMenuGameState>();
	}

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
        if (inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
        {
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			if (GameStateManager.IsGameStateActive<GameOverGameState>() ||
				Singleton<GameStateManager>.Instance.GetGameStateStack()[1] is MidMissionGameState ||
				GameStateManager.IsGameStateActive<MainMenuGameState>())
			{
				UnityEvents.Quit();
            }
			else if (Singleton<GameStateManager>.Instance.GetGameStateStack()[1] is MapGameState)
			{
				// The first click only asks for confirmation; a second click inside the window
				// does the abandon.
				if (!this.abandonTriggered)
				{
					base.GetComponent<ButtonViewControl>().SetText("ARE YOU SURE?");
					UnityEvents.StartAsCoroutine(this.AbandonChecker());
				}
				else
				{
					// Shutdown the data delegates for the main in-game elements.
                    WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate>.Instance.SuspendDataDelegate();
                    WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>.Instance.SuspendDataDelegate();
					WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>.Instance.SuspendDataDelegate();
					WorldControlDataDelegate<SignalsDelegateWorldControl, SignalsDataDelegate>.Instance.SuspendDataDelegate();
					WorldControlDataDelegate<StatsPanelWorldControl, StatsPanelDataDelegate>.Instance.SuspendDataDelegate();

					// Stop the Mission clock in its tracks.  If the player abandons we don't want it ticking away
					// as it might cause tension at the main menu if the music is still playing.
					MissionClock.PauseMissionClock();

					// To avoid errors with the models possessing Views and no data delegate to clear them out when we
					// exit to the main menu, we clear out the models in the game state.  Since we're exiting to the main
					// we don't care about processing the effects of aborting the game.  That also makes the clean-up far
					// easier because we don't have to worry about unequipping items and transferring them to their
					// original posessors.
					foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
					{
						// The model is detached before Recycle so the views for items are released
						// without being unequipped or returned.
						deadnaut.RemoveFromModel(null);
						deadnaut.Recycle(true);			// Release the Views for any attached items when the Deadnaut is recycled.
					}

					// Even though we're not re-entering the Universe game state, destroy the current domain and location just in case the
					// player hits new game (we don't want to leave the domain lying around of load up a game that already exists!).
					if (LocationGameEntity.IsLocationLoaded)
						LocationGameEntity.UnloadLocation();
					// Unloaded whether or not a location was loaded, so the next new game starts
					// without the old domain.
					DomainGameEntity.UnloadDomain();

					// When we rewind to the main menu.
					TransitionManager.ResetTransition();

					UserInterfaceManager.ClearGameObjectSelection();
					UserInterfaceManager.StopStructureAlarm();

					DebugManager.SkipMainMenu = false;
					// A fresh session database replaces the abandoned campaign's session data.
					DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, destroyIfExists: true);

					UnityEvents.StartAsCoroutine(GoToMainMenuWithDelay());
				}
			}
        }
    }
}
