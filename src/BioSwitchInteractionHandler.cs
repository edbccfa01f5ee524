/*
 * Flips the card views whenever this switch is clicked with either the left or right mouse button.
 */
using UnityEngine;

public class BioSwitchInteractionHandler : WorldControlInteractionScript
{
	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton || inputState.RightMouseButton)
		{
			CardViewControl.FlipCards();
		}
	}
}
