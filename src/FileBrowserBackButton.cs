/*
 * A left click steps the file browser back through the character generation data delegate and
 * plays the click sound.
 */
using UnityEngine;

public class FileBrowserBackButton : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationDataDelegate.FileBrowserGoBack();
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		}
	}
	#endregion
}
