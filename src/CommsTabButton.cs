/*
 * Switches library tabs the way a plain tab button does, but ignores all input while cloning or an
 * order transmission is underway, and refreshes the library's data delegate after the views are
 * swapped.
 */
using UnityEngine;

public class CommsTabButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl[]	elementsToHide;
	[SerializeField]
	private ViewControl[]	elementsToShow;


	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (LibraryWorldControl.IsCloning || LibraryWorldControl.IsTransmittingOrder)
			return;

		if (inputState.LeftMouseButton)
		{
			for (int i = 0; i < this.elementsToHide.Length; i++)
				this.elementsToHide[i].gameObject.SetActive(false);

			for (int i = 0; i < this.elementsToShow.Length; i++)
				this.elementsToShow[i].gameObject.SetActive(true);

			LibraryWorldControl.UpdateDataDelegate();
		}
	}
}
