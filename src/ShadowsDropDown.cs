/*
 * Applies the shadow drop-down's choice on left click, mapping five lowercased labels, from
 * "disabled" through "very high", onto LightingManager.ShadowQualityLevels and passing the value
 * to SetShadowQuality.
 */
using System;

public class ShadowsDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            // Lowercasing makes matching case-insensitive, so "Very High" selects VeryHigh.
            string selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOption.ToLower();

            // A label matching none of the cases leaves the current shadow quality unchanged.
            switch (selectedOption)
            {
                case "disabled":
                {
                    OptionsMenuGameState.VideoSettings.SetShadowQuality(LightingManager.ShadowQualityLevels.Disabled);
                }
                break;
                case "low":
                {
                    OptionsMenuGameState.VideoSettings.SetShadowQuality(LightingManager.ShadowQualityLevels.Low);
                }
                break;
                case "medium":
                {
                    OptionsMenuGameState.VideoSettings.SetShadowQuality(LightingManager.ShadowQualityLevels.Medium);
                }
                break;
                case "high":
                {
                    OptionsMenuGameState.VideoSettings.SetShadowQuality(LightingManager.ShadowQualityLevels.High);
                }
                break;
                case "very high":
                {
                    OptionsMenuGameState.VideoSettings.SetShadowQuality(LightingManager.ShadowQualityLevels.VeryHigh);
                }
                break;
            }
        }
    }
}
