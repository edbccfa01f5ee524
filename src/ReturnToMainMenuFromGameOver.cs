/*
 * On the game-over screen, a left click made while no transitions are running suspends the
 * campaign report's data delegate and rewinds the state stack to the main menu.
 */
using UnityEngine;

public class ReturnToMainMenuFromGameOver : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			WorldControlDataDelegate<CampaignReportWorldControl, CampaignReportDataDelegate>.Instance.SuspendDataDelegate();

			GameStateManager.RewindToGameState<MainMenuGameState>();
		}
	}
}
