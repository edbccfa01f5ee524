/*
 * Uses a gauge as a two-position switch for the character panels. A left click at value 0 shows
 * Relationships and drives the gauge to 1; otherwise it shows PhysicalMental and drives the gauge
 * back to 0.
 */
using UnityEngine;

public class CharacterPanelModeInteractionHandler : WorldControlInteractionScript
{
	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton)
		{
			GaugeWorldControl gc = sender as GaugeWorldControl;
			// The exact comparison holds because GaugeWorldControl snaps CurrentValue to its
			// target once it is within 0.005, and the gauge only forwards clicks once it has
			// settled.
			if (gc.CurrentValue == 0.0f)
			{
				CharacterBezelWorldControl.SetPanelMode(CharacterBezelWorldControl.CharacterPanelModes.Relationships);
				gc.SetTargetValue(1.0f);
			}
			else
			{
				CharacterBezelWorldControl.SetPanelMode(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental);
				gc.SetTargetValue(0.0f);
			}
		}
	}
}
