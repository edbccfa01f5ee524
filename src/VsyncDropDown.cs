/*
 * Applies the vertical sync drop-down on left click: "disabled" passes false with 0. The "enabled"
 * labels pass true with a queue count of 1, 2 or 3, or -1 for "enabled (no queue)".
 */
using UnityEngine;

public class VsyncDropDown : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            // Labels are compared in lower case, so an option must match one of the five strings
            // apart from case, including spaces and parentheses; anything else changes nothing.
            string selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOption.ToLower();

            switch (selectedOption)
            {
                case "disabled":
                {
                    OptionsMenuGameState.VideoSettings.SetVerticalSync(false, 0);
                }
                break;
                case "enabled (queue 1 frame)":
                {
                    OptionsMenuGameState.VideoSettings.SetVerticalSync(true, 1);
                }
                break;
                case "enabled (queue 2 frames)":
                {
                    OptionsMenuGameState.VideoSettings.SetVerticalSync(true, 2);
                }
                break;
                case "enabled (queue 3 frames)":
                {
                    OptionsMenuGameState.VideoSettings.SetVerticalSync(true, 3);
                }
                break;
                case "enabled (no queue)":
                {
                    OptionsMenuGameState.VideoSettings.SetVerticalSync(true, -1);
                }
                break;
            }
        }
    }
}
