/*
 * Sets the library's active dead character from the list selection; a selection that isn't an
 * AgentGameModel is ignored, which leaves the previous choice in place and plays no sound.
 */
using UnityEngine;

public class DeadCharacterListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		var selectedObject = GetComponent<ContainerViewControl>().SelectedObject as AgentGameModel;
		if (selectedObject != null)
		{
			LibraryWorldControl.ActiveDeadCharacter = selectedObject;
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		}
	}
}
