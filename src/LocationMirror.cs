/*
 * Exposes what the player has learned about a ship location. Most getters read the
 * LocationGameModel only once their property is in the inherited knownProps set, and return null
 * before that. The three summary getters listed in derivedProperties always compute from the
 * model. The constructor registers every other readable property as a zero-weight knowable, so the
 * base class's reveal methods can later mark each one known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class LocationMirror : Mirror, IKnowledgeMirror {

	/// <summary>
	/// Names kept out of knowables, so SetKnownAll and SetKnownRandom never pick them and they add
	/// nothing to the knowledge score.
	/// </summary>
	private HashSet<string> derivedProperties = new HashSet<string>() {
			"DiscoveredPartitions",
			"AccessibleArea",
			"RoomCounts"
	};

	private LocationGameModel referenceModel;

	#region Displayed
	public string AccessibleArea {
		// Sums width times height over the model's knowable accessible partitions; partitions of
		// 3x4 and 2x5 give "22".
		get { return referenceModel.PartitionsKnowableAccessibleRoomsOnly.Select(p => p.w * p.h).Sum().ToString(); }
	}

	public string ShipClassName {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("ShipClassName")))
				return referenceModel.template.families.First ().name;
			return null;
		}
	}

	public string ShipTypeName {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("ShipTypeName")))
				return referenceModel.template.name;
			return null;
		}
	}

	public string ShipName {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("ShipName")))
				return referenceModel.Name;
			return null;
		}
	}

	public string DiscoveredPartitions {
		get {
			int discoveredCount = 0;
			int totalCount = 0;

			foreach (var partition in referenceModel.Partitions) {
				// Only accessible, non-joining partitions count. A partition counts as discovered
				// once its Knowledge.FullName is non-null, so 3 discovered out of 7 counted yields
				// "3 / 7".
				if(!partition.InAccessible && !partition.partitionForm.IsJoiningPartition) {
					totalCount++;
					if(partition.Knowledge.FullName != null)
						discoveredCount++;
				}
			}
			return string.Format("{0} / {1}", discoveredCount.ToString(), totalCount.ToString());
		}
	}


	public Dictionary<string, int> RoomCounts {
		get {

			var discoveredAccessibleRooms = referenceModel.PartitionsKnowableAccessibleRoomsOnly.Where(p => p.Knowledge.FullName != null).Select(p => p.partitionTemplate.name);
			return discoveredAccessibleRooms.CountByElement();
		}
	}

	public Dictionary<PlacesTemplateManager.PowerFactors, int> PowerDistribution {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("PowerDistribution")))
				return referenceModel.PowerFactors;
			else
				return null;
		}
	}
	
	public Dictionary<PlacesTemplateManager.SecurityFactors, int> SecurityDistribution {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("SecurityDistribution")))
				return referenceModel.SecurityFactors;
			else
				return null;
		}

	}
	
	public Dictionary<PlacesTemplateManager.AtmosphereFactors, int> AtmosDistribution {
		get {
			if(knownProps.Contains (typeof(LocationMirror).GetProperty ("AtmosDistribution")))
				return referenceModel.AtmosphereFactors;
			else
				return null;
		}	
	}

	#endregion Displayed

	public LocationMirror(LocationGameModel locModel, KnowledgeManager km) {
		//set up displayed properties

		foreach (var p in typeof(LocationMirror).GetProperties().Where(p => p.CanRead).Shuffle()) {
			if(!this.derivedProperties.Contains(p.Name))
				knowables.Add(p,0);
		}

		referenceModel = locModel;

		this.KnowledgeManager = km;

	}



}
