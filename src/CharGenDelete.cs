/*
 * Deletes the current character after a confirming second click. The first click saves the label,
 * shows a prompt and sets a deadline 2.5 seconds ahead. A coroutine started once polls every 0.1
 * seconds and restores the label when the deadline passes. A click before then deletes the
 * character and restores the label.
 */
using UnityEngine;
using System.Collections;

public class CharGenDelete : ViewControlInputHandler
{
	/// <summary>
	/// Set by the first click and cleared by deletion or by the deadline passing.
	/// </summary>
	private bool confirmDelete = false;
	private string originalText;
	/// <summary>
	/// Deadline as Time.time plus 2.5; a click at time 10.0 expires at 12.5.
	/// </summary>
	private float clickTime;
	private bool runningRoutine = false;
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationWorldControl.EndPortraitEditing(true);
			var button = GetComponent<ButtonViewControl>();
			// Starts the polling coroutine only once; it loops forever and is never stopped here.
			if(!runningRoutine)
			{
				runningRoutine = true;
				UnityEvents.StartAsCoroutine(ResetConfirmDelete(button));
			}
			if(!confirmDelete)
			{
				originalText = button.Text;
				button.SetText("Click to confirm deletion");
				confirmDelete = true;
				clickTime = Time.time + 2.5f;
			}
			else
			{
				CharacterGenerationGameState.DeleteCurrentCharacter();
				confirmDelete = false;
				button.SetText(originalText);
			}
		}
	}
	
	#endregion
	private IEnumerator ResetConfirmDelete(ButtonViewControl button)
	{
		var wfs = new WaitForSeconds(0.1f);
		while(true)
		{
			if(confirmDelete && Time.time >= clickTime)
			{
				button.SetText(originalText);
				confirmDelete = false;
			}
			yield return wfs;	
		}
	}
}
