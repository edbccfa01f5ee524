/*
 * Any mouse button closes the file browser through the character generation world control and
 * plays the click sound.
 */
using UnityEngine;

public class FileBrowserCancelButton : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		CharacterGenerationWorldControl.BackOutFromFileBrowser();
        UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
    }
    #endregion
}
