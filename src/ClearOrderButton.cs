/*
 * A left click empties the library's order list; other mouse buttons do nothing.
 */
using UnityEngine;

public class ClearOrderButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
		{
			LibraryWorldControl.ClearOrderList();
		}
	}
}
