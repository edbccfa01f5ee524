/*
 * Swaps the name label for a text input on a left click, and back again on the next click. The
 * edit-complete event is subscribed once on first use. When editing completes, the entered name is
 * passed to the game state by ref, so the state can adjust it. The label shows the result only if
 * the state reports a change.
 */
using UnityEngine;

public class CharGenEditName : ViewControlInputHandler
{
	[SerializeField]
	private TextInputViewControl textInputControl;

	/// <summary>
	/// Guards the subscription so repeated clicks do not attach the handler more than once.
	/// </summary>
	private bool hookedEvent = false;

	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if(inputState.LeftMouseButton)
		{
			CharacterGenerationWorldControl.EndPortraitEditing(true);
			var label = GetComponent<ButtonViewControl>().Label;
			if(!hookedEvent)
			{
				textInputControl.OnTextEditComplete += textInputControl_OnTextEditComplete;
				hookedEvent = true;
			}

			// Editing starts seeded with the current full name; if an edit is already in progress,
			// the click cancels it without applying text.
			if(!TextInputViewControl.EditInProgress)
			{
				label.gameObject.SetActive(false);
				textInputControl.gameObject.SetActive(true);
				textInputControl.EnableEditing(CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.FullName);
			}
			else
			{
				label.gameObject.SetActive(true);
				textInputControl.DisableEditing();
				textInputControl.gameObject.SetActive(false);
			}
		}
	}
	
	#endregion

	private void textInputControl_OnTextEditComplete(string text)
	{
		// The name is passed by ref, and the label shows the text the state returns, not the raw
		// input.
		bool changed = CharacterGenerationGameState.SetName(ref text);
		var label = GetComponent<ButtonViewControl>().Label;
		if(changed)
		{
			label.Text = text;	
		}
		label.gameObject.SetActive(true);
		textInputControl.gameObject.SetActive(false);
	}
}
