/*
 * A left click ends portrait editing, then hides the character generation window and shows the
 * file browser window so a picture can be picked.
 */
using UnityEngine;

public class CharGenImportPictureButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl fileBrowserWindow = null;
	[SerializeField]
	private ViewControl charGenWindow = null;
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationWorldControl.EndPortraitEditing(true);
			charGenWindow.gameObject.SetActive(false);
			fileBrowserWindow.gameObject.SetActive(true);
		}
	}
	#endregion
}
