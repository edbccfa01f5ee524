/*
 * Rebuilds a saved session from database views: the single domain, its sectors and locations,
 * partitions and their links, artifacts with their components, placed furniture, the knowledge
 * manager and the agent roster. Most loaders read rows through PullDataFromView and resolve ids
 * through dictionaries keyed by dbRef, so a row pointing at an id that wasn't loaded throws
 * instead of being skipped. Some loaders need earlier results: LoadDeadnauts and
 * PlaceLoadedFurniture take the dictionary LoadAllArtifacts returns, and PlaceLoadedFurniture and
 * LoadPartitions take already loaded locations. Empty results throw in several loaders rather than
 * returning empty collections.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class RootTemplateManager : Singleton<RootTemplateManager> {
	
	/// <summary>
	/// Builds every deadnaut from its row first, then layers on backstory, mutations and deaths,
	/// relationships and equipment, because each later pass looks agents up by dbRef in the
	/// finished list.
	/// </summary>
	private List<DeadnautAgentGameModel> LoadDeadnauts(AgentTemplate deadnautTemplate, KnowledgeManager km, Dictionary<int, ArtifactGameModel> artifactLookup) {
		List<DeadnautAgentGameModel> deadnauts = new List<DeadnautAgentGameModel>();
		foreach (System.Data.DataRow r in PullDataFromView("vw_session_agents_deadnauts").Rows) {
			var dn = LoadAgent(r, deadnautTemplate);
			deadnauts.Add(dn as DeadnautAgentGameModel);			
		}
		
		// An empty roster aborts the load instead of returning an empty list.
		if (!deadnauts.Any()) {
			throw new System.Exception("Could not load any deadnauts");
		}

		// Each helper builds its own dbRef dictionary from this list, so two deadnauts with the
		// same dbRef make ToDictionary throw.
		LoadBackstories(deadnauts);
		LoadDeathsAndMutations(deadnauts);
		LoadRelationships(deadnauts);

		foreach(System.Data.DataRow r in PullDataFromView("session_agents_equipped").Rows) {
			// First throws if no loaded deadnaut has this agent id, so an equipment row for an
			// agent outside the roster aborts the load.
			var deadnaut = deadnauts.First(d=>d.dbRef == Convert.ToInt32(r["agent"]));
			// The slot name is parsed case-insensitively, so "stim" and "STIM" both match; a name
			// with no enum member throws.
			var slot = (ArtifactTemplateManager.EquipTypes)System.Enum.Parse(typeof(ArtifactTemplateManager.EquipTypes), (string)r["slot"], true);
			var a = artifactLookup[Convert.ToInt32(r["artifact"])];
			if (slot != ArtifactTemplateManager.EquipTypes.STIM) {
				// A repeated non-stim slot for the same agent is overwritten, so the last row read
				// wins.
				deadnaut.EquippedItems[slot] = a;
			} else {
				// Stims fill slot 0 first and then slot 1. With stim rows A, B, C for one agent
				// the result is [A, C], because every stim after the first writes slot 1.
				if (deadnaut.EquippedStimItems[0] == null) {
					deadnaut.EquippedStimItems[0] = a;	
				} else {
					deadnaut.EquippedStimItems[1] = a;
				}
				
			}
			
			
		}

		return deadnauts;
	}

	/// <summary>
	/// Both ends of a relationship must be in the roster, or the dictionary lookup throws.
	/// </summary>
	private void LoadRelationships(IEnumerable<DeadnautAgentGameModel> deadnauts) {
		var lookup = deadnauts.ToDictionary(d=>d.dbRef, d=>d);

		foreach (System.Data.DataRow r in PullDataFromView("session_agents_relationships").Rows) {
			var agent = lookup[Convert.ToInt32(r["agent"])];
			var other = lookup[Convert.ToInt32(r["other_agent"])];
			var score = Convert.ToInt32(r["score"]);
			// Only agent's SetRelationship is called for a row; other is passed as the target.
			agent.SetRelationship(other, score, false);
		}
	}

	/// <summary>
	/// Mutation results and death strings are appended in view order, and both views keep their
	/// text in a column named "result".
	/// </summary>
	private void LoadDeathsAndMutations(IEnumerable<DeadnautAgentGameModel> deadnauts) {
		var lookup = deadnauts.ToDictionary(d=>d.dbRef, d=>d);

		foreach (System.Data.DataRow r in PullDataFromView("session_agents_mutation_results").Rows) {
			lookup[Convert.ToInt32(r["agent"])].MutationResults.Add((string)r["result"]);
		}

		foreach (System.Data.DataRow p in PullDataFromView("session_agents_death_strings").Rows) {
			lookup[Convert.ToInt32(p["agent"])].DeathStrings.Add((string)p["result"]);
		}
		
	}
	/// <summary>
	/// Reads five kinds of backstory option, each resolved through its own registered id lookup,
	/// and groups them by phase in BackstoryOptions. Within a phase the list holds attribute
	/// adjustments, then situation adjustments, flaws, relationship mods and trainers, each kind in
	/// view order. These views name the agent with "rostered_dn" rather than "agent".
	/// </summary>
	private void LoadBackstories(IEnumerable<DeadnautAgentGameModel> deadnauts) {
		var lookup = deadnauts.ToDictionary(d=>d.dbRef, d=>d);

		foreach (System.Data.DataRow r in PullDataFromView("session_agents_backstory_attrib_adj").Rows) {
			var d = lookup[Convert.ToInt32(r["rostered_dn"])];
			var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
			var a = backstory.RegisteredAttribAdjIDLookup[Convert.ToInt32(r["attrib_id"])];
			// A phase's list is created the first time any kind of option for it appears.
			if (!d.BackstoryOptions.ContainsKey(phase)) {
				d.BackstoryOptions.Add(phase, new List<BackstoryOption>());
			}
			d.BackstoryOptions[phase].Add(a);
		}
		
		foreach (System.Data.DataRow r in PullDataFromView("session_agents_backstory_situation_adj").Rows) {
			var d = lookup[Convert.ToInt32(r["rostered_dn"])];
			var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
			var a = backstory.RegisteredSitPrefAdjIDLookup[Convert.ToInt32(r["sit_adj_id"])];
			if (!d.BackstoryOptions.ContainsKey(phase)) {
				d.BackstoryOptions.Add(phase, new List<BackstoryOption>());
			}
			d.BackstoryOptions[phase].Add(a);
		}
		
		foreach (System.Data.DataRow r in PullDataFromView("session_agents_backstory_flaws").Rows) {
			var d = lookup[Convert.ToInt32(r["rostered_dn"])];
			var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
			var a = backstory.RegisteredFlawsIDLookup[Convert.ToInt32(r["flaw_id"])];
			if (!d.BackstoryOptions.ContainsKey(phase)) {
				d.BackstoryOptions.Add(phase, new List<BackstoryOption>());
			}
			d.BackstoryOptions[phase].Add(a);
		}

		foreach (System.Data.DataRow r in PullDataFromView("session_agents_backstory_relmods").Rows) {
			var d = lookup[Convert.ToInt32(r["rostered_dn"])];
			var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
			var a = backstory.RegisteredRelationshipModsIDLookup[Convert.ToInt32(r["relmod_id"])];
			if (!d.BackstoryOptions.ContainsKey(phase)) {
				d.BackstoryOptions.Add(phase, new List<BackstoryOption>());
			}
			d.BackstoryOptions[phase].Add(a);
		}
		
		foreach (System.Data.DataRow r in PullDataFromView("session_agents_backstory_trainers").Rows) {
			var d = lookup[Convert.ToInt32(r["rostered_dn"])];
			var phase = backstory.RegisteredPhasesIDLookup[Convert.ToInt32(r["phase_id"])];
			var a = backstory.RegisteredTrainersIDLookup[Convert.ToInt32(r["trainer_id"])];
			if (!d.BackstoryOptions.ContainsKey(phase)) {
				d.BackstoryOptions.Add(phase, new List<BackstoryOption>());
			}
			d.BackstoryOptions[phase].Add(a);
		}
	}


	/// <summary>
	/// Picks the concrete model from template.baseAgentType, fills the common fields, then the
	/// fields for that kind; any other base type throws before a row is read.
	/// </summary>
	private AgentGameModel LoadAgent(System.Data.DataRow r, AgentTemplate template) {
		AgentGameModel agent;
		
		if (template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
			agent = new AlienAgentGameModel();
		 } else if (template.baseAgentType == AgentTemplate.AgentClasses.DEADNAUT ) {
				agent = new DeadnautAgentGameModel();
		 } else {
			 throw new System.Exception("Can't load agent, must be an alien or a deadnaut");
		 }
		agent.dbRef = Convert.ToInt32(r["id"]);
		// The template id check applies only to HOST agents; a deadnaut row may carry any
		// template_dbref.
		if (Convert.ToInt32(r["template_dbref"]) != template.dbRef && template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
			throw new System.Exception("Cannot load agent to supplied template, wrong association: " + Convert.ToInt32(r["template_dbref"]) + " vs supplied template " + template.dbRef);
		}
		agent.template = template;
		// In effect FirstName is assigned whenever the column isn't DBNull, so a null column
		// leaves the model's default in place.
		if (r["first_name"] != DBNull.Value || !string.IsNullOrEmpty(r["first_name"] as string)) {
			agent.FirstName = r["first_name"] as string;
		}
		agent.SecondName = r["second_name"] as string;
		// Gender is parsed case-insensitively from text, so an unknown name throws.
		agent.gender = (AgentTemplate.Genders) System.Enum.Parse(typeof(AgentTemplate.Genders), (string)r["gender"], true);
		agent.age = Convert.ToInt32(r["age"]);
		agent.IsDead = Convert.ToBoolean(r["is_dead"]);

		if (template.baseAgentType == AgentTemplate.AgentClasses.HOST) {
			((agent as AlienAgentGameModel)).Branch = Singleton<RootTemplateManager>.instance.places.CrewBranches[Convert.ToInt32(r["branch_id"])];
			((agent as AlienAgentGameModel)).Rank = Singleton<RootTemplateManager>.instance.places.CrewRanks[Convert.ToInt32(r["rank_id"])];
			((agent as AlienAgentGameModel)).HowDied = (string)r["how_died"];
		} else if (template.baseAgentType == AgentTemplate.AgentClasses.DEADNAUT ) {			
			// Body size isn't read from the row; it comes from RandomElementByWeight over the
			// template's bodySizeWeights, using each pair's Value as the selector.
			agent.bodySize = template.bodySizeWeights.RandomElementByWeight(kvp => kvp.Value).Key;
			agent.VAWGBase[AgentTemplate.Attributes.VIGOR] = Convert.ToInt32(r["vigor"]);
			agent.VAWGBase[AgentTemplate.Attributes.ACUITY] = Convert.ToInt32(r["acuity"]);
			agent.VAWGBase[AgentTemplate.Attributes.WITS] = Convert.ToInt32(r["wits"]);
			agent.VAWGBase[AgentTemplate.Attributes.GRIT] = Convert.ToInt32(r["grit"]);			
			agent.SituationPreference[AgentManager.SituationFactors.COLLAPSE] = Convert.ToInt32(r["sit_collapse"]);
			agent.SituationPreference[AgentManager.SituationFactors.COMBAT] = Convert.ToInt32(r["sit_combat"]);
			agent.SituationPreference[AgentManager.SituationFactors.CONFINEMENT] = Convert.ToInt32(r["sit_confinement"]);
			agent.SituationPreference[AgentManager.SituationFactors.DEATH] = Convert.ToInt32(r["sit_death"]);
			agent.SituationPreference[AgentManager.SituationFactors.ISOLATION] = Convert.ToInt32(r["sit_isolation"]);
			((agent as DeadnautAgentGameModel)).Mutation= (float)Convert.ToDouble(r["mutation_rate"]);
			((agent as DeadnautAgentGameModel)).PortraitFileName = (string)r["portrait_filename"];
			// Runs after body size and all attribute and situation values are set, so it sees the
			// loaded values rather than defaults.
			agent.GenerateBodyParts();
		} else {
			throw new System.Exception("Trying to load an agent from DB that isn't an alien or deadnaut");
		}
		return agent;
	}

	/// <summary>
	/// Caches the location of the previous row and looks up a new one only when the location id
	/// changes. The result doesn't depend on row order; grouped rows just need fewer lookups.
	/// locs.First() throws when no locations are given.
	/// </summary>
	private void PlaceLoadedFurniture(Dictionary<int, ArtifactGameModel> allArtifacts, IEnumerable<LocationGameModel> locs) {
		var lookup = locs.ToDictionary(l => l.dbRef, l => l);
		LocationGameModel current = locs.First();
		
		foreach (System.Data.DataRow r in PullDataFromView("vw_session_locations_artifacts").Rows) {
			var loc_db = Convert.ToInt32(r["location"]);
			if (current.dbRef != loc_db) {
				current = lookup[loc_db];	
			}
			
			var artifact_db = Convert.ToInt32(r["artifact"]);
			var artifact = allArtifacts[artifact_db];
			var x = Convert.ToInt32(r["x"]);
			var y = Convert.ToInt32(r["y"]);
			// The artifact must already be in allArtifacts, or the indexer above throws.
			current.PlaceArtifact(new Point(x,y),artifact, false);			
		}
	}

	/// <summary>
	/// Creates every artifact from its row, then attaches component templates, then rejects any
	/// artifact whose dbRef is negative. Add throws if two rows give the same dbRef.
	/// </summary>
	private Dictionary<int, ArtifactGameModel> LoadAllArtifacts() {		
		var artifacts = new Dictionary<int, ArtifactGameModel>();
		
		foreach (System.Data.DataRow r in PullDataFromView("session_artifacts").Rows) {
			var t = new ArtifactGameModel();
			t.FromDB(r, null);
			artifacts.Add((int)t.dbRef, t);			
		}
		
		
		ComponentTemplate component = null;
		foreach (System.Data.DataRow r in PullDataFromView("vw_session_artifacts_component_templates").Rows) {
			var comp = Convert.ToInt32(r["component_template_id"]);

			var tem = artifacts[Convert.ToInt32(r["artifact"])];
			
			// Order by template, so this should only call if this is a new template
			if (component == null || component.id != comp) {
				// If rows aren't grouped by template this only costs extra lookups; each artifact
				// still gets the template named in its own row.
				component = Singleton<RootTemplateManager>.instance.artifacts.ComponentTemplateIDLookup[comp];
			}
			
			tem.AddComponent(component, false);
			
		}
		
		foreach (var t in artifacts) {
			// This runs after components are attached, so an artifact with a negative dbRef has
			// already been processed before the load throws.
			if (t.Value.dbRef < 0) {
				throw new System.Exception("Artifact loaded without a db ref: "+ t.Value.name);
			}
		}
		
		return artifacts;
	}

	/// <summary>
	/// The save must hold exactly one domain; zero or several rows throw. The template's id, name
	/// and description are copied onto the model.
	/// </summary>
	private DomainGameModel LoadDomain() {
		var rows = PullDataFromView("session_domains").Rows;
		if (rows.Count == 0) {
			throw new System.Exception("Save file found, but no domains");
		} else if (rows.Count > 1) {
			throw new System.Exception("More than one domain found in save");
		}
		var r = rows[0];
		var domain = new DomainGameModel { dbRef = Convert.ToInt32(r["id"]) };
		var template = Singleton<RootTemplateManager>.instance.places.DomainIDLookup[Convert.ToInt32(r["template_id"])];
		domain.templateID = template.id;
		domain.templateName = template.name;
		domain.templateDesc = template.desc;
		return domain;
	}
	
	/// <summary>
	/// Keeps only sectors of the given domain; returning none throws.
	/// </summary>
	private List<SectorGameModel> LoadSectors(DomainGameModel domain) {
		List<SectorGameModel> sectors = new List<SectorGameModel>();
		foreach (System.Data.DataRow r in PullDataFromView("session_sectors").Rows) {
			if (Convert.ToInt32(r["domain"]) == domain.dbRef ) {
				var sector = new SectorGameModel { 
					dbRef = Convert.ToInt32(r["id"]),
					templateID = Convert.ToInt32(r["template_id"]),
					Coord = (string)r["coord"],
				};
				sectors.Add(sector);
			}
		}
		
		if (!sectors.Any()) {
			throw new System.Exception("Could not find any sectors for this domain");
		}
		
		return sectors;
	}

	/// <summary>
	/// Builds the locations of one sector keyed by dbRef, attaches each location's template and
	/// name, then adds power and security factors by location id.
	/// </summary>
	private List<LocationGameModel> LoadLocations( SectorGameModel sector) {
		var lookup = new Dictionary<int, LocationGameModel>();
		foreach (System.Data.DataRow r in PullDataFromView("session_locations").Rows) {
			if (Convert.ToInt32(r["sector"]) == sector.dbRef ) {
				var loc = new LocationGameModel {
					dbRef = Convert.ToInt32(r["id"]),
					sector = sector,
				};
				var template = Singleton<RootTemplateManager>.instance.places.LocationIDLookup[Convert.ToInt32(r["template_id"])];			
				loc.template = template;
				loc.Name = (string)r["name"];
				
				lookup.Add((int)loc.dbRef, loc);
			}
		}
		
		// A sector with no saved locations aborts the load.
		if (!lookup.Any()) {
			throw new System.Exception("Could not find any locations for sector");
		}

		foreach (System.Data.DataRow r in PullDataFromView("session_locations_power_factors").Rows) {
			var location = lookup[Convert.ToInt32(r["location"])];
			// Factor names are parsed case-insensitively, and an unknown name throws.
			var pf = (PlacesTemplateManager.PowerFactors)System.Enum.Parse(typeof(PlacesTemplateManager.PowerFactors), (string)r["factor"], true);
			var value = Convert.ToInt32(r["value"]);
			location.PowerFactors.Add(pf, value);
		}
		
		foreach (System.Data.DataRow r in PullDataFromView("session_locations_security_factors").Rows) {
			var location = lookup[Convert.ToInt32(r["location"])];
			var sf = (PlacesTemplateManager.SecurityFactors)System.Enum.Parse(typeof(PlacesTemplateManager.SecurityFactors), (string)r["factor"], true);
			var value = Convert.ToInt32(r["value"]);
			location.SecurityFactors.Add(sf, value);
		}

		return lookup.Values.ToList();
	}
	
	/// <summary>
	/// Uses the same location cache as furniture placement to build partitions, then links
	/// partitions by id across every given location.
	/// </summary>
	private void LoadPartitions(IEnumerable<LocationGameModel> locs) {
		if (!locs.Any()) {
			throw new System.Exception("No locations");
		}

		var lookup = locs.ToDictionary(l=> l.dbRef, l => l);
		LocationGameModel current = locs.First();
		foreach (System.Data.DataRow r in PullDataFromView("vw_session_partitions").Rows) {
			var loc_db = Convert.ToInt32(r["location"]);
			if (loc_db != current.dbRef) { current = lookup[loc_db]; }
			var partition = new PartitionGameModel {
				dbRef = Convert.ToInt32(r["id"]),
				partitionTemplate = Singleton<RootTemplateManager>.instance.places.PartitionIDLookup[Convert.ToInt32(r["template_id"])],			
				partitionForm = Singleton<RootTemplateManager>.instance.places.PartitionFormIDLookup[Convert.ToInt32(r["template_form_id"])],			
				InAccessible = Convert.ToBoolean(r["inaccessible"]),
				name = (string)r["name"],
				shortName = (string)r["short_name"],
				FullName = (string)r["full_name"],
				StructuralIntegrity = Convert.ToInt32(r["structural_integrity"]),
				x1 = Convert.ToInt32(r["x1"]),
				y1 = Convert.ToInt32(r["y1"]),
				w = Convert.ToInt32(r["w"]),
				h = Convert.ToInt32(r["h"]),
			};
			// A layout_id of -1 leaves partitionLayout unset; any other id must be registered or
			// the lookup throws.
			if (Convert.ToInt32(r["layout_id"]) != -1) {
				partition.partitionLayout = Singleton<RootTemplateManager>.instance.places.PartitionLayoutIDLookup[Convert.ToInt32(r["layout_id"])];
			}					
			
			current.Partitions.Add(partition);
			// FlagRoomForHatch is called only after the partition has been added to
			// current.Partitions.
			if (Convert.ToBoolean(r["is_hatch"])) {
				current.FlagRoomForHatch(partition);	
			}
		}
		
		// The lookup spans partitions of all given locations, so a connection can join partitions
		// in different locations; duplicate partition ids make ToDictionary throw.
		var pLookup = locs.SelectMany(l=>l.Partitions, (l,p)=>p).ToDictionary(p=>p.dbRef, p=>p);
		foreach (System.Data.DataRow r in PullDataFromView("session_partitions_connections").Rows) {
			var p1 = pLookup[Convert.ToInt32(r["p1"])];
			var p2 = pLookup[Convert.ToInt32(r["p2"])];
			// Each row adds p2 to p1's connections only; this method doesn't add p1 to p2.
			p1.connections.Add(p2);
		}
	}
	
	/// <summary>
	/// Reads only the first knowledge row and ignores any others. The row must belong to the given
	/// domain, and its saved values are applied through the manager's own methods.
	/// </summary>
	private KnowledgeManager LoadKnowledgeManager(DomainGameModel domain) {
		var rows = PullDataFromView("session_knowledge").Rows;
		if (rows.Count == 0) {
			throw new System.Exception("No knowledge saved");
		}
		var r = rows[0];
		var km = new KnowledgeManager(false);
		if (Convert.ToInt32(r["domain"]) != domain.dbRef) {
			throw new System.Exception("Could not load knowledge manager for domain");
		}
		km.dbRef = Convert.ToInt32(r["id"]);
		km.ReceiveIncidentalKnowledge(Convert.ToInt32(r["incidental_knowledge"]));
		km.CreateCloningBillWithBalance(Convert.ToInt32(r["cloning_bill"]));
		km.SetSiphoned(Convert.ToInt32(r["siphoned"]));
		return km;
	}
}
