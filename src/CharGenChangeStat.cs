/*
 * Adjusts one serialized character stat on a left click, raising or lowering it as the button is
 * configured.
 */
using UnityEngine;

public class CharGenChangeStat : ViewControlInputHandler
{
	[SerializeField]
	private CharacterGenerationGameState.Stats stat;
	
	/// <summary>
	/// Set on the minus button of a pair, left clear on the plus button.
	/// </summary>
	[SerializeField]
	private bool decrease;
	
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{			
			CharacterGenerationGameState.ChangeStat(stat, decrease);
		}
	}
	#endregion
}
