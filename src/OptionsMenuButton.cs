/// <summary>
/// On left click from the main menu or escape menu, and only while the world camera is not
/// rotating, plays the click sound and switches to the options menu game state.
/// </summary>
public class OptionsMenuButton : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            if (GameStateManager.IsGameStateActive<MainMenuGameState>() || GameStateManager.IsGameStateActive<EscapeMenuGameState>())
            {
                if (!CameraManager.IsWorldCameraRotating)
                {
                    UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
                    GameStateManager.SetGameState<OptionsMenuGameState>(true, false);
                }
            }
        }
    }
}
