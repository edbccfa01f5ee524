/*
 * Left-clicking this button switches the MFD to the mode set in the inspector. The mode is also
 * exposed read-only through MFDMode.
 */
using UnityEngine;

public class MFDButtonInteractionHandler : WorldControlInteractionScript
{
	[UnityEngine.SerializeField]
	private MFDWorldControl.MFDModes mfdMode;

	public MFDWorldControl.MFDModes MFDMode
	{
		get
		{
			return this.mfdMode;
		}
	}

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if ((ButtonWorldControl)sender != null && inputState.LeftMouseButton)
		{
			MFDWorldControl.SetActiveMFDMode(this.mfdMode, false);
		}
	}
}
