/*
 * Moves the shared signals dial straight to the position for the configured signal type (Audio 0,
 * Video 1, Data 2). The boost lights and boosted signal are then refreshed.
 */
using UnityEngine;

public class DirectSignalsInteractionHandler : WorldControlInteractionScript
{
	[SerializeField]
	private GlitchManager.SignalTypes signalType;

	[SerializeField]
	private DialWorldControl signalsDial;

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton)
		{
			bool success = false;
			if (this.signalType == GlitchManager.SignalTypes.Audio)
			{
				success = this.signalsDial.SetDialPosition(0);
			}
			else if (this.signalType == GlitchManager.SignalTypes.Video)
			{
				success = this.signalsDial.SetDialPosition(1);
			}
			else if (this.signalType == GlitchManager.SignalTypes.Data)
			{
				success = this.signalsDial.SetDialPosition(2);
			}

			// SetDialPosition reports whether the move happened; on a rejected move the lights and
			// boosted signal stay as they were.
			if (success)
			{
				SignalsDialInteractionHandler.UpdateBoostLights();
			}
		}
	}
}
