/*
 * Maps the market category drop-down's option index to an equipment type for the library, and
 * ignores all input while an order is being transmitted.
 */
using UnityEngine;

public class MarketCategoryDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (LibraryWorldControl.IsTransmittingOrder)
			return;

		int	selectedOption = GetComponent<DropDownButtonViewControl>().SelectedOptionIndex;

		// The mapping is fixed: 0 is suit, 1 primary, 2 side arm, 3 passive and 4 stim. Any other
		// index leaves the category unchanged but still plays the click.
		if (selectedOption == 0)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;
		else if (selectedOption == 1)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.PRIMARY;
		else if (selectedOption == 2)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.SIDE_ARM;
		else if (selectedOption == 3)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.PASSIVE;
		else if (selectedOption == 4)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.STIM;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
