/*
 * Holds the id, name, description and DetectionTypes label for one detection type.
 */
using UnityEngine;

public class DetectionType
{
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public ArtifactTemplateManager.DetectionTypes label {get; set;}
}
