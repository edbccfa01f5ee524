/*
 * Keeps the place templates in a registry. RegisterTemplate sorts each ModelTemplate by its exact
 * runtime type into a set and an id dictionary, for domains, sectors, locations or partitions.
 * OutputStatus logs the count and names of each kind. The GetLocationTemplateWithCriteria
 * overloads all funnel into one query that filters the registered locations by name, partition
 * counts and wanted partitions. The crew, family, form, layout and zone dictionaries are public
 * and are only declared in this class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlacesTemplateManager {
	
	public Dictionary<int, CrewBranch> CrewBranches = new Dictionary<int, CrewBranch>();
	
	public Dictionary<int, CrewRank> CrewRanks = new Dictionary<int, CrewRank>();
	
	private HashSet<DomainTemplate> _domains = new HashSet<DomainTemplate>();
	public HashSet<DomainTemplate> Domains { get { return _domains; } }
	
	private Dictionary<int, DomainTemplate> _domainIDLookup = new Dictionary<int, DomainTemplate>();
	public Dictionary<int, DomainTemplate> DomainIDLookup { get { return _domainIDLookup; } }

	private HashSet<SectorTemplate> _sectors = new HashSet<SectorTemplate>();
	public HashSet<SectorTemplate> Sectors { get { return _sectors; } }
	
	private Dictionary<int, SectorTemplate> _sectorIDLookup = new Dictionary<int, SectorTemplate>();
	public Dictionary<int, SectorTemplate> SectorIDLookup { get { return _sectorIDLookup; } }

	private HashSet<LocationTemplate> _locations = new HashSet<LocationTemplate>();
	public HashSet<LocationTemplate> Locations { get { return _locations; } }
	
	private Dictionary<int, LocationTemplate> _locationIDLookup = new Dictionary<int, LocationTemplate>();
	public Dictionary<int, LocationTemplate> LocationIDLookup { get { return _locationIDLookup; } }
	public Dictionary<LocationFamilies, LocationFamily> LocationFamilyLookup = new Dictionary<LocationFamilies, LocationFamily>();
	
	private HashSet<PartitionTemplate> _partitions = new HashSet<PartitionTemplate>();
	public HashSet<PartitionTemplate> Partitions { get { return _partitions; } }
	
	private Dictionary<int, PartitionTemplate> _partitionIDLookup = new Dictionary<int, PartitionTemplate>();
	public Dictionary<int, PartitionTemplate> PartitionIDLookup { get { return _partitionIDLookup; } }
	public Dictionary<PartitionForms, PartitionForm> PartitionFormTypeLookup = new Dictionary<PartitionForms, PartitionForm>();
	public Dictionary<int, PartitionForm> PartitionFormIDLookup = new Dictionary<int, PartitionForm>();
	public Dictionary<PartitionLayouts, PartitionLayout> PartitionLayoutTypeLookup = new Dictionary<PartitionLayouts, PartitionLayout>();
	public Dictionary<int, PartitionLayout> PartitionLayoutIDLookup = new Dictionary<int, PartitionLayout>();
	public Dictionary<PartitionZones, PartitionZone> PartitionZoneTypeLookup = new Dictionary<PartitionZones, PartitionZone>();
	public Dictionary<string, PartitionZones> PartitionZoneSymbolLookup = new Dictionary<string, PartitionZones>();

	#region Enumerations
	/// <summary>
	/// The factor enums give explicit values, so their integer values stay fixed even if members
	/// are reordered.
	/// </summary>
	public enum AtmosphereFactors {
		OXYGEN = 0,
		ARGON = 1,
		NITROGEN = 2,
		CARBON_DIOXIDE = 3
	}

	public enum LocationFamilies {
		CIVILIAN,
		MILITARY,
		EXPLORATION,
		INDUSTRIAL
	}

	public enum LocationTypes {
		SHUTTLE,
		MEDICAL,
		COLONY,
		CRUISER,
		BATTLESHIP,
		CARRIER,
		MINING,
		FREIGHTER,
		RESEARCH
	}

	public enum PartitionForms {
		SMALL,
		MEDIUM,
		LARGE,

		SM_CORRIDOR,
		SM_5_CORRIDOR,
		SM_7_CORRIDOR,
		SM_9_CORRIDOR,
		SM_11_CORRIDOR,

		MED_CORRIDOR,
		MED_15_CORRIDOR,
		MED_17_CORRIDOR,
		MED_19_CORRIDOR,
		MED_21_CORRIDOR,

		LG_CORRIDOR,
		LG_25_CORRIDOR,
		LG_27_CORRIDOR,
		LG_29_CORRIDOR,

		ENT_CORRIDOR
	}

	public enum PartitionLayouts {
		SMALL_SQUARE_A,
		SMALL_SQUARE_B,
		SMALL_SQUARE_C,
		MED_RECT_A,
		MED_RECT_B,
		MED_RECT_C,
		LARGE_SQUARE_A,
		LARGE_SQUARE_B,
		LARGE_SQUARE_C
	}
	
	public enum PartitionTypes {
		BRIDGE,
		ENGINE_ROOM,
		SICK_BAY,
		MEDICAL_LAB,
		TECH_LAB,
		WEAPON_LAB,
		LIVING_QUARTERS,
		DORMITORY,
		GALLEY,
		DINING_AREA,
		SOCIAL_ROOM,
		STOREROOM,
		CARGO_HOLD,
		HANGER,
		STORE,
		SCHOOL,
		HALL,
		ARCHIVES,
		MORGUE,
		CORRIDOR,
		CELL
	}

	public enum PartitionZones {
		VACANT,
		WALL,
		GENERAL,
		SPECIAL,
		NONE
	}
	
	public enum PowerFactors {
		LIGHTS = 0,
		SECURITY = 1,
		RESERVE = 2,
		ATMOSPHERE = 3
	}

	public enum SecurityFactors {
		WATCHER_POWER = 0,
		SENTINEL_POWER = 1,
		SIGNAL_DAMP = 2,
		DOOR_LOCKS = 3
	}

	public enum SignalFactors {
		VIDEO = 0,
		AUDIO = 1,
		DATA = 2
	}
	#endregion
	
	public void RegisterTemplate(ModelTemplate template) {
		// An exact type comparison is used, so a subclass of one of these templates does not match
		// any branch and reaches the exception.
		var type = template.GetType();
		
		if(type == typeof(DomainTemplate)) {
			DomainTemplate domainT = (DomainTemplate) template;
			_domains.Add(domainT);
			// Dictionary.Add throws on a duplicate id; by then the template has already been added
			// to the set, so the two collections would differ.
			_domainIDLookup.Add(domainT.id, domainT);
		}
		
		else if(type == typeof(SectorTemplate)) {
			SectorTemplate sectorT = (SectorTemplate) template;
			_sectors.Add(sectorT);
			_sectorIDLookup.Add(sectorT.id, sectorT);
		}
		
		else if(type == typeof(LocationTemplate)) {
			LocationTemplate locationT = (LocationTemplate) template;
			_locations.Add(locationT);
			_locationIDLookup.Add(locationT.id, locationT);
		}
		
		else if(type == typeof(PartitionTemplate)) {
			PartitionTemplate partitionT = (PartitionTemplate) template;
			_partitions.Add(partitionT);
			_partitionIDLookup.Add(partitionT.id, partitionT);
		}
		
		else {
			// Any other ModelTemplate type is rejected here rather than being ignored.
			throw new System.Exception("Could not register template " + template.ToString() + "; template type not acceptable");
		}
	}
	
	public void OutputStatus() {
		StringUtilities.Reporter reporter = new StringUtilities.Reporter("== Place Templates ==");
		reporter.SetColWidth(1, 5);
		reporter.SetColWidth(2, 40);
		
		// Each row holds a label, the count and the names joined by JoinAsString, with one row for
		// each of the four template kinds.
		reporter.AddRow("Partitions", Partitions.Count.ToString(), Partitions.Select(p => p.name).ToList().JoinAsString());
		reporter.AddRow("Locations", Locations.Count.ToString(), Locations.Select(p => p.name).ToList().JoinAsString());
		reporter.AddRow("Sectors", Sectors.Count.ToString(), Sectors.Select(p => p.name).ToList().JoinAsString());
		reporter.AddRow("Domains", Domains.Count.ToString(), Domains.Select(p => p.name).ToList().JoinAsString());
		
		Watcher.Log(reporter.GetOutput());
	}
	
	// Location Model Querying
	public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(string locationName, int atLeastThisNumberOfPartitions, int noMoreThanThisNumberPartitions, IEnumerable<PartitionTemplate> includingTheseParticularPartitions) {
		// A null name or a zero count switches off that test. Otherwise the minimum test sums
		// index 1 of every form entry's array across all partitions; for example, entries of [2,3]
		// and [1,4] sum to 7, so a minimum of 8 rejects the template. The maximum test uses
		// maxPartitions.
		return Locations
			.Where(t => {
				// The name match is a case-insensitive substring test on both sides, so "ship"
				// matches "Shuttle Ship".
				if(locationName != null && !t.name.ToLower().Contains(locationName.ToLower())) return false;
				if(atLeastThisNumberOfPartitions != 0 && t.PartitionFormsWeightsMinMax.SelectMany(tkvp => tkvp.Value).Sum(kvp => kvp.Value[1]) < atLeastThisNumberOfPartitions) return false;
				if(noMoreThanThisNumberPartitions != 0 && t.maxPartitions > noMoreThanThisNumberPartitions) return false;
				return true;
			})
			.SelectMany(t => t.PartitionFormsWeightsMinMax, (t, p) => new {t, p})
			.SelectMany(a => a.p.Value, (a, form) => new {a, form})
			.Where(a => {
				// With a list, an item survives only if its partition key is in the list and index
				// 0 of its form entry's array is positive. A template is kept if any single item
				// survives, so it needs just one of the listed partitions, not all of them.
				if(includingTheseParticularPartitions != null) {
					if(!includingTheseParticularPartitions.Contains(a.a.p.Key) || a.form.Value[0] <= 0) return false;
				}
				return true;
			})
			.Select(a => a.a.t)
			.ToHashSet();
	}
	
	/// <summary>
	/// Each convenience overload passes null or 0 for the filters it omits, which switches them off
	/// in the full query.
	/// </summary>
	public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(string locationName) {
		return GetLocationTemplateWithCriteria(locationName, 0, 0, null);
	}
	
	public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(int atLeastThisNumberOfPartitions) {
		return GetLocationTemplateWithCriteria(null, atLeastThisNumberOfPartitions, 0, null);
	}
	
	public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(int atLeastThisNumberOfPartitions, int noMoreThanThisNumberPartitions) {
		return GetLocationTemplateWithCriteria(null, atLeastThisNumberOfPartitions, noMoreThanThisNumberPartitions, null);
	}
	
	public HashSet<LocationTemplate> GetLocationTemplateWithCriteria(IEnumerable<PartitionTemplate> includingTheseParticularPartitions) {
		return GetLocationTemplateWithCriteria(null, 0, 0, includingTheseParticularPartitions);
	}
	
}
