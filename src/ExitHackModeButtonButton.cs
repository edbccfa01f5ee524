/*
 * A left click leaves hacking mode by backing up one game state, but only while the map hacking
 * state is active.
 */
using UnityEngine;

public class ExitHackModeButtonButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            GameStateManager.BackUpGameState();
        }
	}
}
