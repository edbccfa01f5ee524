using UnityEngine;

/// <summary>
/// One button that, by transition state, opens the campaign view, jumps, deploys, or skips the
/// running transition.
/// </summary>
public class DeployDeadnautsButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// Handle button presses resulting from left mouse button input.
		if (inputState.LeftMouseButton)
		{
            if (GameStateManager.IsGameStateActive<MidMissionGameState>() == false &&
                GameStateManager.IsGameStateActive<MapGameState>() == false)
            {
                return;
            }

			// Extraction blocks every branch.
			if (TransitionManager.DoingExtraction)
			{
				return;
			}

			// When the mission is complete but no course is plotted, the button sends the player
			// to plot one.
			if (TransitionManager.MissionCompleted && !TransitionManager.IsCoursePlotted && !TransitionManager.InTransit)
			{
				// Swing the world view around so it's looking at the campaign map.
				CameraManager.MakeWorldCameraLookRight(0.3f);

				// Tell the library to face the campaign screen.
				LibraryWorldControl.SwitchToCampaignView();
			}
			else if (!TransitionManager.AtDestination &&
				     !TransitionManager.InTransit &&
                     TransitionManager.IsCoursePlotted &&
					 GameStateManager.IsGameStateActive<MidMissionGameState>())
			{
				TransitionManager.DoNormalJump();
			}
			else if (TransitionManager.AtDestination &&
				     !TransitionManager.InTransit &&
					 !TransitionManager.PerformingScan &&
					 GameStateManager.IsGameStateActive<MidMissionGameState>() &&
					 !TransitionManager.MissionCompleted)
			{
                // Make sure all the Deadnauts have their attachments and are ready to go before we let them transition.
                foreach (var deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
                {
                    string  whyCannotBeDeployed;
                    // A single Deadnaut that cannot deploy blocks the whole squad and flashes the
                    // equip button.
                    if (!deadnaut.CanBeDeployed(out whyCannotBeDeployed))
                    {
                        MFDWorldControl.FlashEquipButton();
                        return;
                    }
                }

				TransitionManager.DoDeadnautDeployment();
				// The reset must follow the deployment call.
				TransitionManager.ResetTransition();
			}
			else if (TransitionManager.InTransit || TransitionManager.PerformingScan ||
					 (TransitionManager.DoingDeployment && TransitionManager.DeploymentStage == 0))
			{
				TransitionManager.SkipTransition();
			}
		}
	}
}
