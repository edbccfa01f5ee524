/*
 * Holds the id, name, description and AttachmentTypes label for one attachment kind.
 */
using UnityEngine;

public class AttachmentType
{
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public ArtifactTemplateManager.AttachmentTypes label {get; set;}
}
