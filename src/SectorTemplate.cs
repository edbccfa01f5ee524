/*
 * Describes a sector: its id, name and description, a set of locations, and a weight for each
 * location. RegisterLocationRule throws on a second rule for the same location rather than
 * overwriting the first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

public class SectorTemplate : ModelTemplate {
	
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	
	public HashSet<LocationTemplate> locations = new HashSet<LocationTemplate>();
	public Dictionary<LocationTemplate, int> SectorLocationWeights = new Dictionary<LocationTemplate, int>();
	
	public void RegisterLocationRule(LocationTemplate locationTemplate, int weight) {
		if(SectorLocationWeights.ContainsKey(locationTemplate)) {
			throw new System.Exception("Rule already exists for this template.");
		}
		SectorLocationWeights.Add(locationTemplate, weight);
	}
}
