using System.Collections.Generic;

#region Data |

/// <summary>
/// Template for Enemy Agent tasks, like a null template but with properties that work for gathering missions
/// </summary>
public class PeripheralMissionTemplate {
	
	/// <summary>
	/// Id for the mission
	/// </summary>
	public int TemplateId { get; set; }
	
	/// <summary>
	/// Name of the mission
	/// </summary>
	public string Name { get; set; }
	
	/// <summary>
	/// Description of the mission terms
	/// </summary>
	public string Desc { get; set; }
	
	/// <summary>
	/// Gathering or defending
	/// </summary>
	public PeripheralMissionTypes MissionType { get; set; }
	
	/// <summary>
	/// Weights for picking a partition after Enemy Agent reaches Location
	/// </summary>
	public Dictionary<LocationTemplate, int> LocationWeights = new Dictionary<LocationTemplate, int>();
	
	/// <summary>
	/// List of Event Cars to be present on mission
	/// </summary>
	public HashSet<EventCardTemplate> eventCardTemplateDeck = new HashSet<EventCardTemplate>();
	
}

#endregion
