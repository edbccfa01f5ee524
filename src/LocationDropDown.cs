/*
 * Any mouse press copies the drop-down's selected option index into the library's active location
 * index, then plays a click sound.
 */
using UnityEngine;

public class LocationDropDown : ViewControlInputHandler
{
	[SerializeField]
	private TextureViewControl	shipTexture;
	[SerializeField]
	private LabelViewControl	noTextureLabel;

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		LibraryWorldControl.ActiveLocationIndex = GetComponent<DropDownButtonViewControl>().SelectedOptionIndex;
        UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
