/*
 * Lets the user pick a file from the browser list: a press calls Select on the chosen file wrapper
 * and plays a click, while a selection of another type is ignored.
 */
using UnityEngine;

using CharacterGenerationDataDelegateWrapper = CharacterGenerationDataDelegate.FileObjectWrapper;

public class FileBrowserListBox : ViewControlInputHandler
{
    private bool    comparerSet;

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
        var selectedObject = GetComponent<ContainerViewControl>().SelectedObject as CharacterGenerationDataDelegateWrapper;
        if (selectedObject != null)
        {
            selectedObject.Select();

            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }

    public override void ProcessMouseOver()
    {
        if (!comparerSet)
        {
            comparerSet = true;
            // Installed once per instance, on the first hover: the container then treats two
            // wrappers with the same absolute path as the same object.
            GetComponent<ContainerViewControl>().SetObjectComparer((x,y) => ((CharacterGenerationDataDelegateWrapper)x).AbsoluteFileAndPath == ((CharacterGenerationDataDelegateWrapper)y).AbsoluteFileAndPath);
        }
    }
}
