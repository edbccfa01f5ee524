/*
 * Turns the world camera left toward the equipment view on a left click; it refuses input outside
 * the mid-mission and map states, and during a deployment.
 */
using UnityEngine;

public class EquipCrewButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
        if (GameStateManager.IsGameStateActive<MidMissionGameState>() == false &&
            GameStateManager.IsGameStateActive<MapGameState>() == false)
        {
            return;
        }

        if (TransitionManager.DoingDeployment)
        {
            return;
        }

        if (inputState.LeftMouseButton)
        {
            CameraManager.MakeWorldCameraLookLeft(0.3f);
        }
    }
}
