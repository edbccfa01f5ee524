/*
 * Describes one body part: its names, importance thresholds, label, and links to the parts it
 * attaches to.
 */
using System.Collections.Generic;
using UnityEngine;

public class BodyPart
{
	public int id { get; set; }
	public string name { get; set;}
	public string pluralName { get; set;}
	public string desc { get; set;}
	public int importantIfMoreThan { get; set;}
	public int importantIfLessThan { get; set;}
	public ArtifactTemplateManager.BodyParts label { get; set; }
	public BodyPart primaryAttachment;
	/// <summary>
	/// Membership compares by reference, since BodyPart overrides no equality.
	/// </summary>
	public HashSet<BodyPart> secondaryAttachments = new HashSet<BodyPart>();
}
