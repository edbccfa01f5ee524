/*
 * On a left click, selects this button's serialized campaign mode if it is unlocked, playing the
 * click sound and passing the parent button along. A locked mode ignores the click silently.
 */
using UnityEngine;

public class CampaignSelectButton : ViewControlInputHandler
{
	[SerializeField]
	private DebugManager.CampaignConfigs campaignMode;
	
	public DebugManager.CampaignConfigs CampaignMode { get { return campaignMode; } }
	
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			if(CampaignConfigurationUI.IsCampaignModeUnlocked(campaignMode))
			{
				UserInterfaceManager.PlayUserInterfaceClickSoundEffect();		
				CampaignConfigurationUI.ChangeConfiguredCampaignMode(ParentViewControl as ButtonViewControl, campaignMode);
			}
		}
	}
	#endregion
}
