/// <summary>
/// On left click, splits the selected option on a lowercase 'x', so "1920 x 1080" becomes 1920 and
/// 1080 after trimming. The resolution is set only when there are exactly two parts and both parse
/// to positive values.
/// </summary>
public class ResolutionDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            var ddbvc = GetComponent<DropDownButtonViewControl>();
            var split = ddbvc.SelectedOption.Split('x');
            
            if (split.Length == 2)
            {
                int width = int.Parse(split[0].Trim());
                int height = int.Parse(split[1].Trim());

                if (width > 0 && height > 0)
                {
                    OptionsMenuGameState.VideoSettings.SetResolution(width, height);
                }
            }
        }
    }
}
