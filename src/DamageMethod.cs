/*
 * Describes a damage method with its id, name, description, label and per-critical int values.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageMethod
{
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public ArtifactTemplateManager.DamageMethods label { get; set; }
	/// <summary>
	/// Keys compare by reference.
	/// </summary>
	public Dictionary<DamageCritical, int> criticalChance = new Dictionary<DamageCritical, int>();
}
