using UnityEngine;

/// <summary>
/// Ends the mission by extraction, only on the map with a location loaded and no transition in
/// progress.
/// </summary>
public class ExtractDeadnautsButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// Handle button presses resulting from left mouse button input.
		if (inputState.LeftMouseButton)
		{
            if (!GameStateManager.IsGameStateActive<MapGameState>())
            {
                return;
            }

			// If the location hasn't been loaded then we shouldn't be able to click this.
			if (!LocationGameEntity.IsLocationLoaded)
			{
				return;
			}

			// Don't allow the user to click the button if we're currently doing an extraction or deployment.
			if (TransitionManager.DoingExtraction || TransitionManager.DoingDeployment)
			{
				return;
			}

			// Check to make sure Deadnauts aren't being extracted from locations where
			// extraction is not possible.
			if (MapGameState.CanDeadnautsBeExtracted)
			{
				// Once the Deadnauts have been extracted, the mission is over.
				MapGameState.EndMission(true);
			}
		}
    }
}
