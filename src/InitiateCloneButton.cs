/*
 * A left click asks the library to clone a Deadnaut, but only while the mid-mission state is
 * active.
 */
using UnityEngine;

public class InitiateCloneButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MidMissionGameState>())
        {
            LibraryWorldControl.CloneDeadnaut();
        }
    }
}
