/*
 * On any mouse press, the list's selected object becomes the active crew member; a selection that
 * isn't an AlienAgentMirror sets it to null.
 */
using UnityEngine;

public class CrewListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		LibraryWorldControl.ActiveCrewMember = GetComponent<ContainerViewControl>().SelectedObject as AlienAgentMirror;
		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
