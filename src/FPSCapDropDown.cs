/// <summary>
/// On left click, "disabled" in any case sets a framerate limit of -1; otherwise "fps" is stripped
/// and the rest parsed, so "60fps" or "60 fps" becomes 60.
/// </summary>
public class FPSCapDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            var ddbvc = GetComponent<DropDownButtonViewControl>();

            if (ddbvc.SelectedOption.ToLower() == "disabled")
            {
                OptionsMenuGameState.VideoSettings.SetFramerateLimit(-1);
            }
            else
            {
                OptionsMenuGameState.VideoSettings.SetFramerateLimit(int.Parse(ddbvc.SelectedOption.Replace("fps", "")));
            }
        }
    }
}
