/*
 * Opens character generation on a left click, but only while the main menu state is active and the
 * world camera is not rotating.
 */
using UnityEngine;

public class CrewRosterMenuButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MainMenuGameState>() && !CameraManager.IsWorldCameraRotating)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			GameStateManager.SetGameState<CharacterGenerationGameState>();
		}
	}
}
