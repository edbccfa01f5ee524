/*
 * Any mouse press copies the drop-down's selected option index into the library's active crew list
 * index and plays a click.
 */
using UnityEngine;

public class CrewListDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		LibraryWorldControl.ActiveCrewListIndex = GetComponent<DropDownButtonViewControl>().SelectedOptionIndex;
		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
