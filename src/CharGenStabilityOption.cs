/*
 * Makes one option button for a situation factor in character generation. A left click sends the
 * factor and a value derived from the button's setting to the game state. Hovering shows a
 * description of the factor, and leaving restores the default hint. Name-label instances ignore
 * clicks. SetToggleState swaps the frame material to show selection.
 */
using UnityEngine;

public class CharGenStabilityOption : ViewControlInputHandler
{
	#region Nested Types
	/// <summary>
	/// Setting chosen per button in the inspector; the click handler maps it to an integer.
	/// </summary>
	public enum SituationSettings
	{
		None,
		Neutral,
		Positive,
		Negative,
	}
	#endregion
	
	[SerializeField]
	private Material toggleOnMaterial;
	
	[SerializeField]
	private Material toggleOffMaterial;
	
	[SerializeField]
	private bool isNameLabel;
	
	[SerializeField]
	private AgentManager.SituationFactors environmentFactor;
	
	[SerializeField]
	private SituationSettings situationSetting;

    [SerializeField]
    private ButtonViewControl[] otherOptions = null;

	/// <summary>
	/// Cached on the first SetToggleState call.
	/// </summary>
	private FrameViewControl frame;
	
	
	#region Public Properties
	public AgentManager.SituationFactors EnvironmentFactor
	{
		get { return environmentFactor; }
	}
	
	public SituationSettings SituationSetting
	{
		get { return situationSetting; }
	}
	#endregion
	
	#region Public Methods
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		// The row's name label shares this handler but must not change anything.
		if(isNameLabel)
		{
			return;
		}
		
		if(inputState.LeftMouseButton)
		{
            // Negative sends 0, Positive sends 1, and None or Neutral sends -1; a Positive COMBAT
            // button sends ChangeSituationFactor(COMBAT, 1).
            int val = 0;
            if (situationSetting == SituationSettings.Negative)
            {
                val = 0;
            }
            else if (situationSetting == SituationSettings.Positive)
            {
                val = 1;
            }
            else
            {
                val = -1;
            }
			CharacterGenerationGameState.ChangeSituationFactor(environmentFactor, val);
		}
	}
	
	/// <summary>
	/// Assigns sharedMaterial, so the material asset is swapped without creating a per-instance
	/// copy.
	/// </summary>
	public void SetToggleState(bool state)
	{
		if(frame == null)
		{
			frame = GetComponent<ButtonViewControl>().Frame;	
		}
		if(state)
		{
			frame.Renderer.sharedMaterial = toggleOnMaterial;
		}
		else
		{
			frame.Renderer.sharedMaterial = toggleOffMaterial;	
		}
	}
	
	/// <summary>
	/// Factors without a case keep the generic hover hint.
	/// </summary>
	public override void ProcessMouseOver()
	{
		string info = "Hover over an option for more information.";
		switch(environmentFactor)
		{
		case AgentManager.SituationFactors.ISOLATION:
			info = "Prefers to be around others (negative) or alone (positive)";
			break;
		case AgentManager.SituationFactors.COLLAPSE:
			info = "Dislikes dilapidated environments (negative) or prefers them (positive)";
			break;
		case AgentManager.SituationFactors.CONFINEMENT:
			info = "Prefers open rooms (negative) or tight spaces (positive)";
			break;
		case AgentManager.SituationFactors.DEATH:
			info = "Does not like being around corpses (negative) or prefers it (positive)";
			break;
		case AgentManager.SituationFactors.COMBAT:
			info = "Does not like combat (negative) or prefers it (positive)";
			break;
		default:
			
			break;
		}
		CharacterGenerationGameState.SetCurrentOptionText(info);
	}
	
	public override void ProcessMouseExit()
	{
		CharacterGenerationGameState.SetCurrentOptionText("Hover over an option for more information.");
	}
	#endregion
}
