/// <summary>
/// On left click, reads the drop-down's selected option in lower case and calls SetVignetteEffect
/// with false for "disabled" or true for "enabled". Case is ignored, so "Enabled" also matches, and
/// any other label changes nothing.
/// </summary>
public class VignetteDropDown : ViewControlInputHandler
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
                    OptionsMenuGameState.VideoSettings.SetVignetteEffect(false);
                }
                break;
                case "enabled":
                {
                    OptionsMenuGameState.VideoSettings.SetVignetteEffect(true);
                }
                break;
            }
        }
    }
}
