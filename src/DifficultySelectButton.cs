/*
 * Each instance carries one difficulty mode set in the inspector; a left click passes that mode,
 * together with the parent button, to the campaign configuration.
 */
using UnityEngine;

public class DifficultySelectButton : ViewControlInputHandler
{
	[SerializeField]
	private DomainGameEntity.DifficultyModes	difficultyMode;


	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (!inputState.LeftMouseButton)
			return;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		CampaignConfigurationUI.ChangeConfiguredDifficultyMode(this.ParentViewControl as ButtonViewControl, this.difficultyMode);
	}
}
