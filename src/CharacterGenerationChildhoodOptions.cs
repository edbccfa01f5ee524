/*
 * Toggles the backstory option selected in the parent container for the current phase. Clicking
 * the chosen trainer or flaw removes it. Clicking another trainer or flaw while one is already
 * chosen swaps it in. Any other option is added when available and removed when selected. Hovering
 * shows its description, and leaving restores the hint.
 */
using UnityEngine;

public class CharacterGenerationChildhoodOptions : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// The parent's selected object is the option under the cursor; anything other than a
		// BackstoryOption is ignored.
		var option = (ParentViewControl as ContainerViewControl).SelectedObject as BackstoryOption;
		if(option != null)
		{
			// Clicking the phase's current trainer or flaw removes it.
			if(option == CharacterGenerationGameState.CurrentTrainerForPhase)
			{
				CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentTrainerForPhase);
			}
			else if(option == CharacterGenerationGameState.CurrentFlawForPhase)
			{
				CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentFlawForPhase);
			}
			else if(option is BackstoryTrainer && CharacterGenerationGameState.IsTrainerSelectedForCurrentPhase)
			{
				CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentTrainerForPhase);
				CharacterGenerationGameState.AddOption(option);
			}
			else if(option is BackstoryFlaw && CharacterGenerationGameState.IsFlawSelectedForCurrentPhase)
			{
				CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentFlawForPhase);
				CharacterGenerationGameState.AddOption(option);
			}
			else
			{
				// States other than Selected and Available ignore the click.
				CharacterGenerationGameState.OptionStates currentState = CharacterGenerationGameState.GetOptionState(option);
				if(currentState == CharacterGenerationGameState.OptionStates.Selected)
				{
					CharacterGenerationGameState.RemoveOption(option);
				}
				else if(currentState == CharacterGenerationGameState.OptionStates.Available)
				{
					CharacterGenerationGameState.AddOption(option);
				}
			}
		}
	}
	
	public override void ProcessMouseOver()
	{
		BackstoryOption option = (ParentViewControl as ContainerViewControl).SelectedObject as BackstoryOption;
		if(option != null)
		{
			CharacterGenerationGameState.SetCurrentOptionText(option.GetDescription());
		}
	}
	
	public override void ProcessMouseExit ()
	{
		CharacterGenerationGameState.SetCurrentOptionText("Hover over an option for more information.");
	}

	#endregion
}
