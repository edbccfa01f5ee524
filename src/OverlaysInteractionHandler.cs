/*
 * Toggles map overlays from buttons and records each choice in a static table shared by all
 * instances. Each overlay value indexes a static array of actions, so the array order must match
 * the enum order. A click runs the action with the button's on state and records that state.
 * ApplyOverlayStatesBeforeMission replays every recorded state.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverlaysInteractionHandler : WorldControlInteractionScript
{
	public enum Overlays
	{
		None,
		PowerNodes,
		SecurityNodes,
		Location,
		Detection,
		Visibility
	}

	[SerializeField]
	private Overlays overlayMode;

	private delegate void OverlayAction(bool isActive);

	private static Dictionary<Overlays, bool> overlayStates = new Dictionary<Overlays, bool>();

	/// <summary>
	/// Indexed by (int)Overlays, from None at 0 to Visibility at 5. Most actions apply the inverse
	/// of the flag they receive, so a button reading on hides or reduces its overlay.
	/// </summary>
	private static OverlayAction[] overlayActions =
	{
		// None overlays
		null,
		// Power node overlay
		(x) => { NodeGameEntity.SetNodeGraphVisibility<PowerNodeGameEntity>(!x); },
		// Security node overlay
		(x) =>
		{
			NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(!x);
			EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(z => z.SetVisibleState(!x));
		},
		// Location overlay
		(x) => SetLocationOverlayState(!x),
		// Detection overlay
		(x) => PartitionUserInterfaceObject.ShowLightingLevelPerPartition = !x,
		// Visbility overlay
		(x) =>
		{
			// On gives fog opacity 1; off gives 0.5.
			LocationUserInterfaceObject.SetFogOfWarOpacity(x ? 1.0f : 0.5f);
			ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables = !x;
		},
	};

	private static void SetLocationOverlayState(bool state)
	{
		PartitionUserInterfaceObject.ShowPartitionOverlayText = state;
		// The text flag is set even with no current location; partitions are refreshed only when a
		// location exists.
		if (LocationGameEntity.CurrentLocation != null)
		{
			foreach (PartitionGameEntity partition in LocationGameEntity.CurrentLocation.Partitions.Values)
			{
				partition.GetUserInterfaceObject<PartitionUserInterfaceObject>().UpdateOverlayTextVisibility();
			}
		}
	}

	public static void ApplyOverlayStatesBeforeMission()
	{
		foreach (KeyValuePair<Overlays, bool> overlayState in OverlaysInteractionHandler.overlayStates)
		{
			OverlaysInteractionHandler.overlayActions[(int)overlayState.Key](overlayState.Value);
		}
	}

	public override bool IsInteractionValid()
	{
		// The security node overlay cannot be toggled while the map hacking game state is active.
		if (overlayMode == Overlays.SecurityNodes && GameStateManager.IsGameStateActive<MapHackingGameState>())
		{
			return false;
		}

		return true;
	}

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (overlayMode == Overlays.None)
		{
			return;
		}

		ButtonWorldControl button = (ButtonWorldControl)sender;
		if (button != null && inputState.LeftMouseButton)
		{
			OverlayAction overlayAct = OverlaysInteractionHandler.overlayActions[(int)overlayMode];
			if (overlayAct != null)
			{
				overlayAct(button.IsButtonOn);
				// Remove then Add replaces any earlier entry for this overlay.
				OverlaysInteractionHandler.overlayStates.Remove(this.overlayMode);
				OverlaysInteractionHandler.overlayStates.Add(this.overlayMode, button.IsButtonOn);
			}
		}
	}
}
