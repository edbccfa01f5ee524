/*
 * Reacts to a dial click after a 0.1 second delay. It loads the selected agent's backstory into
 * the scrolling text, then shows the history or skills view depending on the position of the dial
 * on this object.
 */
using UnityEngine;

public class HistoryAndSkillsInteractionHandler : WorldControlInteractionScript
{
	[SerializeField]
	private ViewControl historyViewControl;

	[SerializeField]
	private ScrollingTextViewControl historyText;

	[SerializeField]
	private ViewControl skillsViewControl;

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if (inputState.LeftMouseButton || inputState.RightMouseButton)
		{
			// Invoke calls the method by its name string, so renaming UpdateSkillsAndHistory would
			// stop this call from finding it.
			Invoke("UpdateSkillsAndHistory", 0.1f);
		}
	}

	private void UpdateSkillsAndHistory()
	{
		var entity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
		// With no agent selected the text is left as it was, but the views still switch.
		if (entity != null)
		{
			var gameModel = entity.GetGameModel<DeadnautAgentGameModel>();
			string backstory = gameModel.Backstory;
			historyText.Text = backstory;
		}

		// 0 = Backstory, 1 = Skillsets.
		if (this.GetComponent<DialWorldControl>().CurrentDialPosition == 0)
		{
			this.skillsViewControl.gameObject.SetActive(false);
			this.historyViewControl.gameObject.SetActive(true);
		}
		else
		{
			this.historyViewControl.gameObject.SetActive(false);
			this.skillsViewControl.gameObject.SetActive(true);
		}
	}
}
