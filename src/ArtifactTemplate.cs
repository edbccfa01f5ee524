using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Static definition of an artifact: its name, the components it is built from, the body part and
/// compositions it can serve as, how it can be equipped, the zones it can be placed in and its
/// equipment label. Artifact game models are instanced from it.
/// </summary>
public class ArtifactTemplate : ModelTemplate
{
	public int id { get; set; }
	public string name { get; set; }
	public string pluralName { get; set; }
	public string desc { get; set; }

	/// <summary>
	/// Components in load order; a component listed twice is kept twice.
	/// </summary>
	public List<ComponentTemplate> components = new List<ComponentTemplate>();

	/// <summary>
	/// Body compositions this artifact suits when it is a body part.
	/// </summary>
	public HashSet<BodyComposition> bodyCompositionCategory = new HashSet<BodyComposition>();

	/// <summary>
	/// The body part this artifact is, or null when it is not a body part.
	/// </summary>
	public BodyPart bodyPartCategory { get; set; }

	public HashSet<ArtifactTemplateManager.EquipTypes> equipTypes = new HashSet<ArtifactTemplateManager.EquipTypes>();

	/// <summary>
	/// Partition zones the artifact may be placed in.
	/// </summary>
	public HashSet<PartitionZone> zones = new HashSet<PartitionZone>();

	public EquipmentLabels equipmentLabel { get; set; }

	/// <summary>
	/// The minimum offensive rating of all components: the sum of the lower bounds of their
	/// offensive damage methods and offensive damage effects.
	/// </summary>
	public int TotalOffensiveDamageRating()
	{
		int methods = components.SelectMany(c => c.offensiveDamageMethodMinMax.Values).Sum(x => x[0]);
		int effects = components.SelectMany(c => c.offensiveDamageEffectMinMax.Values).Sum(x => x[0]);
		return methods + effects;
	}
}
