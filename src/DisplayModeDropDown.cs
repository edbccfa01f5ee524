/// <summary>
/// On left click, matches the lowercased selected option: "fullscreen" calls SetDisplayMode(false)
/// and "windowed" calls SetDisplayMode(true). Case is ignored, and any other label leaves the
/// display mode as it is.
/// </summary>
public class DisplayModeDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            string selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOption.ToLower();

            switch (selectedOption)
            {
                case "fullscreen":
                {
                    OptionsMenuGameState.VideoSettings.SetDisplayMode(false);
                }
                break;
                case "windowed":
                {
                    OptionsMenuGameState.VideoSettings.SetDisplayMode(true);
                }
                break;
            }
        }
    }
}
