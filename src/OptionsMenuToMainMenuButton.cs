/// <summary>
/// On left click in the options menu while the camera is not rotating, plays the click sound and
/// backs up to the previous game state.
/// </summary>
public class OptionsMenuToMainMenuButton : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            GameStateManager.BackUpGameState();
        }
    }
}
