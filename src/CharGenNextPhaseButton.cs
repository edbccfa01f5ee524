/// <summary>
/// A left click asks the character generation state to advance to the next phase, which it may
/// refuse.
/// </summary>
public class CharGenNextPhaseButton : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationGameState.TryMoveNextPhase();	
		}
	}
	#endregion
}
