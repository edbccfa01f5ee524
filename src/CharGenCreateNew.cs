/*
 * A left click asks the character generation state to create a new character, with no
 * confirmation.
 */
using UnityEngine;

public class CharGenCreateNew : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationGameState.CreateNewCharacter();
		}
	}
	#endregion
}
