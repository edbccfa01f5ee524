/*
 * On left click, opens a support web page in the default browser and then quits the application.
 */
using UnityEngine;

public class UpdateButton : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            Application.OpenURL("http://www.game-support.example/support");
            UnityEvents.Quit();
        }
    }
}
