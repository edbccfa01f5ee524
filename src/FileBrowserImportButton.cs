/*
 * Imports an image picked in the file browser as the current character's portrait. On a left click
 * with a valid file, it swaps the browser window for the character generation window and decodes
 * the file into a texture. It then shows the texture in the portrait preview and the crew box,
 * saves a copy through the user resources manager, and assigns the returned filename to the
 * character. The click sound plays even when no valid file is chosen.
 */
using System.IO;
using UnityEngine;
using UserResources;

public class FileBrowserImportButton : ViewControlInputHandler
{
	[SerializeField]
    private ViewControl		fileBrowserWindow;
	[SerializeField]
	private ViewControl		charGenWindow;

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
		if (inputState.LeftMouseButton)
		{
            if (CharacterGenerationDataDelegate.FileBrowserHasValidFile())
		    {
                fileBrowserWindow.gameObject.SetActive(false);
                charGenWindow.gameObject.SetActive(true);

                byte[]      imageBytes = File.ReadAllBytes(CharacterGenerationDataDelegate.FileBrowserCurrentFile);
                // LoadImage resizes the texture to match the decoded image, so the 2x2 starting
                // size does not carry over.
                Texture2D   texture = new Texture2D(2, 2);
                texture.LoadImage(imageBytes);

                CharacterGenerationWorldControl.PortraitPreviewViewControl.LoadImage(texture);
                CrewBoxContainerViewControl.UpdateCrewBox(CharacterGenerationGameState.CurrentCharacter, texture, new Vector4(1.0f, 1.0f, 0.0f, 0.0f));

                // Save out a copy in the user area before we update the character portrait filename.
                bool    isCustomPortrait = false;
                string  filename = UserResourcesManager.SaveResource(texture, out isCustomPortrait);
                string  oldCustomPortraitName = "";
                Vector4 oldUVCoordinates = new Vector4();
                // The old portrait name must be read before AssignPortraitFilename overwrites it,
                // or the old custom image could no longer be found for deletion.
                CharacterGenerationGameState.ParsePortraitFilename(CharacterGenerationGameState.CurrentCharacter.GetPortraitFilename(),
                                                                   out oldCustomPortraitName,
                                                                   out oldUVCoordinates);
                if (!isCustomPortrait && !string.IsNullOrEmpty(oldCustomPortraitName))
                {
                    // We're replacing a custom portrait with a stock portrait, so safely delete the former.
                    CharacterGenerationGameState.DoSafeDeleteOfPortraitImage(oldCustomPortraitName, CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress);
                }
                CharacterGenerationGameState.CurrentCharacter.AssignPortraitFilename(filename);
            }

            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }
}
