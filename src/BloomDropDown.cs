/// <summary>
/// On left click, reads the drop-down's selected option in lower case and calls SetBloomEffect with
/// false for "disabled" or true for "enabled". Case is ignored, so "Enabled" also matches, and any
/// other label changes nothing.
/// </summary>
public class BloomDropDown : ViewControlInputHandler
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
                    OptionsMenuGameState.VideoSettings.SetBloomEffect(false);
                }
                break;
                case "enabled":
                {
                    OptionsMenuGameState.VideoSettings.SetBloomEffect(true);
                }
                break;
            }
        }
    }
}
