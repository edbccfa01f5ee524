/*
 * Chooses the library's active threat from the drop-down.
 */
using UnityEngine;

public class ThreatsDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		var	dropDown = GetComponent<DropDownButtonViewControl>();
		// A null option, or one reading "data unavailable" in any letter case, leaves the active
		// threat unchanged, though the click sound still plays.
		if (dropDown.SelectedOption != null && dropDown.SelectedOption.ToLower() != "data unavailable")
		{
			LibraryWorldControl.ActiveThreatIndex = dropDown.SelectedOptionIndex;
		}

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
