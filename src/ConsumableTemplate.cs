/*
 * Plain data record giving a consumable kind its id, name and description.
 */
using UnityEngine;

public class ConsumableTemplate
{
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
}
