/*
 * Acts as a tab switch: a left click deactivates every view in elementsToHide and then activates
 * every view in elementsToShow, so a view listed in both ends up shown.
 */
using UnityEngine;

public class AttackDefenseTabButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl[]	elementsToHide;
	[SerializeField]
	private ViewControl[]	elementsToShow;


	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
		{
			for (int i = 0; i < this.elementsToHide.Length; i++)
				this.elementsToHide[i].gameObject.SetActive(false);

			for (int i = 0; i < this.elementsToShow.Length; i++)
				this.elementsToShow[i].gameObject.SetActive(true);
		}
	}
}
