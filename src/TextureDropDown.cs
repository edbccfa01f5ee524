/// <summary>
/// On left click, lowercases the selected option and calls SetTextureQuality with the matching
/// TextureQualityLevels value for "low", "medium" or "high". Case is ignored, so "High" selects
/// High. Any other label leaves texture quality unchanged, and clicks with other buttons do
/// nothing.
/// </summary>
public class TextureDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            string selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOption.ToLower();

            switch (selectedOption)
            {
                case "low":
                {
                    OptionsMenuGameState.VideoSettings.SetTextureQuality(OptionsMenuGameState.VideoSettings.TextureQualityLevels.Low);
                }
                break;
                case "medium":
                {
                    OptionsMenuGameState.VideoSettings.SetTextureQuality(OptionsMenuGameState.VideoSettings.TextureQualityLevels.Medium);
                }
                break;
                case "high":
                {
                    OptionsMenuGameState.VideoSettings.SetTextureQuality(OptionsMenuGameState.VideoSettings.TextureQualityLevels.High);
                }
                break;
            }
        }
    }
}
