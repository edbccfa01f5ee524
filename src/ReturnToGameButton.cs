using UnityEngine;

/// <summary>
/// Goes back to the previous game state, unless the world camera is rotating.
/// </summary>
public class ReturnToGameButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && !CameraManager.IsWorldCameraRotating)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			// Tell the game state manager to return us back to the last game state.
			GameStateManager.BackUpGameState();
		}
	}
}
