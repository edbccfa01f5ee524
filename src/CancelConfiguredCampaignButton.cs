/*
 * On a left click, plays the click sound and hides the campaign configuration panels, discarding
 * the pending campaign choice.
 */
using UnityEngine;

public class CancelConfiguredCampaignButton : ViewControlInputHandler
{
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			CampaignConfigurationUI.HideCampaignConfigurationPanels();
		}
	}
	#endregion
}
