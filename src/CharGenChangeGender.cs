/*
 * Toggles the character-generation gender on every left click, with no sound and no other checks.
 */
using UnityEngine;

public class CharGenChangeGender : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationGameState.ToggleGender();
		}
	}
	#endregion
}
