/*
 * Forwards mouse presses and releases on this control to a WorldControlInteractionScript on the
 * same object, passing itself as the source; with no such script, clicks do nothing.
 */
using UnityEngine;

public class SimpleWorldControl : WorldControl {
	[SerializeField] private WorldControlInteractionScript onInteractionHandler;

	protected override void OnWorldControlStart () {
		// Overwrites any inspector assignment, and leaves null when the object has no such
		// component.
		onInteractionHandler = GetComponent<WorldControlInteractionScript>();
	}

	protected override void OnUserInterfaceObjectMouseButtonDown (UserInterfaceObject.MouseInputState inputState) {
		if (onInteractionHandler != null) {
			onInteractionHandler.OnInteraction(this, inputState, null);
		}
	}

	protected override void OnUserInterfaceObjectMouseButtonUp (UserInterfaceObject.MouseInputState inputState) {
		if (onInteractionHandler != null) {
			onInteractionHandler.OnInteractionMouseUp (this, inputState);
		}
	}
}
