/*
 * Goes back one game state on a left click. It acts only while character generation is active and
 * the world camera is not rotating. Before backing up, it ends portrait editing and plays the
 * click sound.
 */
using UnityEngine;

public class CharGenToMainMenuButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<CharacterGenerationGameState>() && !CameraManager.IsWorldCameraRotating)
		{
			CharacterGenerationWorldControl.EndPortraitEditing(true);

			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			GameStateManager.BackUpGameState();
		}
	}
}
