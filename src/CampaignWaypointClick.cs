/*
 * Any mouse button press makes the stored waypoint index (set through SetWaypointIndex) the
 * library's active mission, then plays a click sound.
 */
using UnityEngine;

public class CampaignWaypointClick : ViewControlInputHandler
{
	private int		waypointIndex;

	public void SetWaypointIndex(int index)
	{
		this.waypointIndex = index;
	}

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		LibraryWorldControl.ActiveMissionIndex = this.waypointIndex;
		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
