/*
 * Holds the id, name, description and DamageCriticals label for one damage critical.
 */
using UnityEngine;

public class DamageCritical
{
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public ArtifactTemplateManager.DamageCriticals label { get; set; }
}
