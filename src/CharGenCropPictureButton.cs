/*
 * Toggles portrait cropping on a left click. It ends editing with false when editing is active and
 * starts editing otherwise.
 */
using UnityEngine;

public class CharGenCropPictureButton : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			if(CharacterGenerationWorldControl.IsEditingPortrait)
			{
				CharacterGenerationWorldControl.EndPortraitEditing(false);
			}
			else
			{
				CharacterGenerationWorldControl.StartPortraitEditing();
			}  
		}
	}
	#endregion
}
