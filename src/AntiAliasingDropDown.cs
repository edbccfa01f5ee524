/// <summary>
/// Turns a left click on the anti-aliasing drop-down into a video setting: the selected option is
/// lowercased and matched against "disabled", "msaa 2x", "msaa 4x" and "msaa 8x". Each label is
/// passed to SetAntiAliasingMode as the matching AntiAliasingModes value. Matching ignores case, so
/// "MSAA 4x" selects MSAA4x, and any other label leaves the setting untouched.
/// </summary>
public class AntiAliasingDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            string selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOption.ToLower();

            switch (selectedOption)
            {
                case "disabled":
                {
                    OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.Disabled);
                }
                break;
                case "msaa 2x":
                {
                    OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA2x);
                }
                break;
                case "msaa 4x":
                {
                    OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA4x);
                }
                break;
                case "msaa 8x":
                {
                    OptionsMenuGameState.VideoSettings.SetAntiAliasingMode(OptionsMenuGameState.VideoSettings.AntiAliasingModes.MSAA8x);
                }
                break;
            }
        }
    }
}
