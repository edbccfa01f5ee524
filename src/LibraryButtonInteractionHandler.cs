/*
 * Left-clicking sets the library's current category to the one chosen in the inspector.
 */
using UnityEngine;

public class LibraryButtonInteractionHandler : WorldControlInteractionScript
{
	[SerializeField]
	private LibraryWorldControl.Categories category;

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton)
		{
			LibraryWorldControl.SetCurrentCategory(this.category);
		}
	}
}
