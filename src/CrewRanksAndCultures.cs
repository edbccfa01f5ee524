/*
 * Holds plain data for crew branches and ranks, and for culture aspects paired into dimensions
 * that each run from a low aspect to a high one. A manager keeps the set of dimensions and an id
 * lookup of aspects, and logs every dimension it holds as its two opposing ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrewBranch {
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public int layoutProgression { get; set; }
}

public class CrewRank {
	public int id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }

	/// <summary>
	/// Points a rank at the rank above it, so ranks form a chain upward.
	/// </summary>
	public CrewRank reportsTo { get; set; }
	public int minCrewSizeRequired { get; set; }
	public int maxSubordinates { get; set; }

	public HashSet<CrewBranch> appropriateBranches = new HashSet<CrewBranch>();
}

public class CultureManager {
	public enum AgentCultureAspects { TRUST, DECEIT, PEACEFUL, INDUSTRIAL, ENVIRONMENTAL, EXPANSIONIST, INDIVIDUALIST, SOCIALIST, ISOLATIONIST, AGGRESSION, }
	public enum AgentCultureDimensions { TRUSTWORTHINESS, PEACEFULNESS, ENVIRONMENTALIST, EXPANSIONIST, SOCIALIST, }

	public HashSet<CultureDimension> dimensions = new HashSet<CultureDimension>();
	public Dictionary<int, CultureAspect> aspectIDLookup = new Dictionary<int, CultureAspect>();

	/// <summary>
	/// Dictionary.Add throws ArgumentException if another aspect already used this id, so each id
	/// registers once.
	/// </summary>
	public void RegisterAspect(CultureAspect aspect) {
		aspectIDLookup.Add(aspect.id, aspect);
	}

	public void OutputStatus() {
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("== Cultural dimensions ==");
		foreach (var d in dimensions) {
			// Prints lines such as "name: low vs high", in HashSet order, which is not guaranteed;
			// a null lowAspect or highAspect throws here.
			sb.AppendLine(d.name + ": " + d.lowAspect.name + " vs " + d.highAspect.name);
		}
		Debug.Log(sb.ToString());
	}
}

public class CultureAspect {
	public int id;
	public CultureManager.AgentCultureAspects aspectType;
	public string name;
	public string desc;
	public TextGenerator.ThemedWords WordGenerator { get; set; }
}

public class CultureDimension {
	public int id;
	public CultureManager.AgentCultureDimensions dimensionType;
	public string name;
	public CultureAspect lowAspect { get; set; }
	public CultureAspect highAspect { get; set; }
}
