/*
 * Uses a two-click confirmation to abandon the game. The first left click, when no transition is
 * running, changes the label to ask for confirmation and starts a 2.5-second window. A second
 * click inside that window suspends the world data delegates, pauses the mission clock and
 * recycles all agents. It then unloads the location and domain, resets the UI, recreates the
 * session database and rewinds to the main menu state.
 */
using UnityEngine;
using System.Collections;

public class AbandonGameMenuButton : ViewControlInputHandler
{
	/// <summary>
	/// Holds the confirmation window open for 2.5 seconds, then clears the flag and restores the
	/// label, so a late second click starts over.
	/// </summary>
	private IEnumerator AbandonChecker()
	{
		abandonTriggered = true;
		yield return new WaitForSeconds(2.5f);
		abandonTriggered = false;
		GetComponent<ButtonViewControl>().SetText("ABANDON GAME");
	}
	
	/// <summary>
	/// Defers the rewind to a later frame, so it runs after the teardown in the click handler has
	/// finished.
	/// </summary>
	private IEnumerator GoToMainMenuWithDelay()
	{
		yield return new WaitForSeconds(0.01f);
		GameStateManager.RewindToGameState<MainMenuGameState>();	
	}

	/// <summary>
	/// True while the confirmation window is open; a click in that state performs the abandon
	/// instead of asking again.
	/// </summary>
	private bool abandonTriggered = false;
	
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			if(!abandonTriggered)
			{
				GetComponent<ButtonViewControl>().SetText("ARE YOU SURE?");
				UnityEvents.StartAsCoroutine(AbandonChecker());
			}
			else
			{
				// Suspend the delegates
				WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate>.Instance.SuspendDataDelegate();
				WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>.Instance.SuspendDataDelegate();
				WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>.Instance.SuspendDataDelegate();
				WorldControlDataDelegate<SignalsDelegateWorldControl, SignalsDataDelegate>.Instance.SuspendDataDelegate();
				WorldControlDataDelegate<StatsPanelWorldControl, StatsPanelDataDelegate>.Instance.SuspendDataDelegate();
				MissionClock.PauseMissionClock();
                // Each agent is removed from the model before it is recycled.
                foreach (DeadnautAgentGameEntity agt in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
                {
                    agt.RemoveFromModel(null, false);
                    agt.Recycle(true);
                }
                // The location is only unloaded when one is loaded; the domain below is unloaded
                // unconditionally.
                if(LocationGameEntity.IsLocationLoaded)
				{
					LocationGameEntity.UnloadLocation();
				}

				DomainGameEntity.UnloadDomain();
                TransitionManager.ResetTransition();
                UserInterfaceManager.ClearGameObjectSelection();
                UserInterfaceManager.StopStructureAlarm();
				DebugManager.SkipMainMenu = false;				
				// Recreates the session database after the world is torn down and before returning
				// to the menu.
				DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false);
				UnityEvents.StartAsCoroutine(GoToMainMenuWithDelay());
			}
		}
	}
	#endregion
}
