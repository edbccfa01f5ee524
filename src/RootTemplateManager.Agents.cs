/*
 * Builds the game's template data in memory from database views: situation factors and agent
 * templates with their attributes, actions, biases, body data, combat weights, names and
 * accessible artifacts; actions with attribute bonuses; culture and characteristic aspects and
 * dimensions, body sizes and motilities; and backstory phases, trainers, skills, flaws and
 * adjustments. Each method pulls a view with PullDataFromView, converts each row's columns with
 * Convert and case-insensitive Enum.Parse, and registers or links objects held by the shared
 * managers (agents, actions, cultures, characteristics, artifacts, backstory). Later loops resolve
 * objects built by earlier ones. InitialiseAgents reads what InitialiseActions, InitialiseCultures
 * and InitialiseCharacteristics fill, and also the artifact manager's lookups, so those must be
 * loaded first. Outside the few guarded lookups, an unknown enum name or an empty column value
 * throws and stops loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;

/// <summary>
/// Initialises all the game's globable data startup from the SQLite database - assumes game starts with
/// a fresh database from file, as all data is read in one time only (at game start) and stored for the run.
/// 
/// Implements the Singleton class as there will only ever be one of these in the game.
/// 
/// Initialisation order is important - do not change unthinkingly as later functions use data loaded in earlier
/// functions. 
/// </summary>
public partial class RootTemplateManager : Singleton<RootTemplateManager> {  

	// AGENTS
	public void InitialiseAgents(){

		// Situation factors
		// Situations themselves are immutable attribute-level data, only their effects are package-driven.
		foreach (DataRow factorRow in PullDataFromView("vwSituationFactors").Rows){	
			// Each situation factor is keyed in SituationFactorLookup by the enum parsed from
			// short_name, not by its database id, so later code finds a factor through its enum
			// value.
			SituationFactor factor = new SituationFactor ();
			factor.id = Convert.ToInt32(factorRow["id"]);
			factor.name = (string)factorRow["name"];	
			factor.desc = (string)factorRow["desc"];
			// With ignoreCase set to true, Enum.Parse matches short_name against the member names
			// regardless of case. A name that matches no member throws ArgumentException.
			factor.type = (AgentManager.SituationFactors)Enum.Parse(typeof(AgentManager.SituationFactors), (string)factorRow["short_name"], true);
			agents.SituationFactorLookup.Add(factor.type, factor);
		}

		// Agent templates
		int currentTemplateId = -1;
		// The view holds one row per template attribute. A new template starts only when agent_id
		// differs from the previous row's, so each agent's rows must come back consecutively, and
		// -1 stands for "no template yet". Example: rows (4, attribute A), (4, attribute B), (7,
		// attribute A) yield template 4 with two attribute entries and template 7 with one.
		AgentTemplate currentTemplate = null;
		// Only this agent view is pulled with activePackages and the agent_package_id column.
		// Every later agent loop passes agents.GetRegisteredAgentIDs() with agent_id, which are
		// the ids of the templates registered in this loop.
		foreach (DataRow row in PullDataFromView("vwTemplateAllAgents", activePackages, "agent_package_id").Rows){
			// Agent template			
			int newRowId = Convert.ToInt32(row["agent_id"]);
			// On the first row of a new agent the template-level columns are read and the template
			// is registered. Following rows of the same agent skip this block, and only their
			// attribute columns below are used.
			if (newRowId != currentTemplateId){
				currentTemplateId = newRowId;
				currentTemplate = new AgentTemplate();
                currentTemplate.id = currentTemplateId;
				currentTemplate.name = (string)row["agent_name"];	
				currentTemplate.desc = (string)row["agent_desc"];
                currentTemplate.maxVAWGAllocation = Convert.ToInt32(row["max_attributes"]);
                currentTemplate.baseAgentType = (AgentTemplate.AgentClasses)Enum.Parse(typeof(AgentTemplate.AgentClasses), (string)row["base_type_name"], true);
                currentTemplate.baseVariantType = (AgentTemplate.AgentVariants)Enum.Parse(typeof(AgentTemplate.AgentVariants), (string)row["base_variant_name"], true);
                // For a numeric column, Convert.ToBoolean returns true for any nonzero value and
                // false for zero.
                currentTemplate.IsBaseVariantTemplate = Convert.ToBoolean(row["is_base"]);
                currentTemplate.canWieldArtifacts = Convert.ToBoolean(row["can_wield_artifacts"]);
                currentTemplate.canWearSuit = Convert.ToBoolean(row["can_wear_suit"]);

				// Add template
				agents.RegisterTemplate(currentTemplate);
			}

			// VAWG minmaxes and biases
			AgentTemplate.Attributes vawg = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), 
			                                                                     (string)row["att_name"], true);
			// Every row, including the first row of each agent, adds one attribute. Its min and
			// max are stored as a two-element array (index 0 min, index 1 max), and its bias is
			// stored too, both keyed by the parsed attribute enum on the current template.
			int templateMin = Convert.ToInt32(row["att_min"]);
			int templateMax = Convert.ToInt32(row["att_max"]);
            currentTemplate.MinMaxAttributes[vawg] = new int[]{templateMin, templateMax};

            AgentTemplate.Biases templateBias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)row["att_bias"], true);
            currentTemplate.AttributeBiases[vawg] = templateBias;
		}


		// Agent templates - alternative names
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsAltNames").Rows){	
			
			// Alternative names are pulled with no package or agent ids. Each row names a variant,
			// and its name is appended to every template that GetBaseAgentTemplatesOfVariant
			// returns for that variant, so one row can reach several templates.
			string alt = (string)row["alt_name"];

            // Add alt display names to relevant template
            AgentTemplate.AgentVariants var = (AgentTemplate.AgentVariants)Enum.Parse(typeof(AgentTemplate.AgentVariants), (string)row["variant"], true);
            HashSet<AgentTemplate> relevantTemplates = agents.GetBaseAgentTemplatesOfVariant(var);
            // An empty result throws, so every variant listed in this view needs at least one
            // matching template from the loop above, or loading stops here.
            if (relevantTemplates.Count == 0){ throw new Exception("Could not agent variantns for " + var); }
            foreach(AgentTemplate temp in relevantTemplates){
                temp.AltDisplayNames.Add(alt);
            }
		}

		// Agent Templates - Actions
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsActions", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			// Each row links one action to one agent template, resolved by id through
			// GetAgentTemplate.
			int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate thisAgent = agents.GetAgentTemplate(id);
            ActionManager.ACTIONS act = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)row["action_name"], true);
            bool item = Convert.ToBoolean(row["item_required"]);
            // The passive flag decides between passiveActions and activeActions. The key is the
            // Action object taken from actions.registeredActions, so InitialiseActions must
            // already have registered every action named here. The item_required flag is stored as
            // the value.
            if (Convert.ToBoolean(row["passive"])){
                thisAgent.passiveActions.Add(actions.registeredActions[act], item);
            } else {
                thisAgent.activeActions.Add(actions.registeredActions[act], item);
            }
		}


		// Agent templates to cultural biases
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsCultureBiases", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			int id = Convert.ToInt32(row["agent_id"]);
            // Each row sets the template's bias on one culture dimension.
            AgentTemplate demographic = agents.GetAgentTemplate(id);		
			
			CultureManager.AgentCultureDimensions aspectEnum = (CultureManager.AgentCultureDimensions)Enum.Parse(typeof(CultureManager.AgentCultureDimensions), (string)row["dimension_name"], true);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)row["bias_name"], true);
            // The dimension is found by scanning cultures.dimensions for the parsed enum. First()
            // throws InvalidOperationException when nothing matches, which happens if
            // InitialiseCultures has not run or did not load that dimension.
            CultureDimension dim = cultures.dimensions.Where(d => d.dimensionType == aspectEnum).First();
            demographic.cultureBiases[dim] = bias;
		}

		// Agent templates to characteristic biases
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsCharacteristicBiases", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate agentTemplate = agents.GetAgentTemplate(id);		
			
			CharacteristicsManager.AgentCharacteristicDimensions aspectEnum = (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions), 
                                                                                                     (string)row["dimension_name"], true);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), 
                                                                            (string)row["bias_name"], true);
            // This is the same scan-and-First lookup as for culture biases, but against
            // characteristics.dimensions, which InitialiseCharacteristics fills.
            CharacteristicDimension dim = characteristics.dimensions.Where(d => d.dimensionType == aspectEnum).First();
            agentTemplate.characteristicBiases[dim] = bias;
		}

		// Agent templates to body sizes
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsBodySizes", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);		
			
			CharacteristicsManager.AgentSizes aspectEnum = (CharacteristicsManager.AgentSizes)Enum.Parse(typeof(CharacteristicsManager.AgentSizes), 
                                                                                                     (string)row["size_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            // The body size is resolved by type from characteristics.bodySizes. The weight is
            // keyed by the BodySize object, not by the enum value, and First() throws if that size
            // was never loaded.
            BodySize dim = characteristics.bodySizes.Where(s => s.type == aspectEnum).First();
            template.bodySizeWeights[dim] = weight;
		}


		// Agent templates - body part minmaxes
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsBodyPartNumbers", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);   		
			
			ArtifactTemplateManager.BodyParts bodyPartLabeledEnum = (ArtifactTemplateManager.BodyParts)Enum.Parse(typeof(ArtifactTemplateManager.BodyParts), (string)row["part_name"], true);
            int min = Convert.ToInt32(row["min"]);
            int max = Convert.ToInt32(row["max"]);
            bool symmetry = Convert.ToBoolean(row["symmetry"]);
            // bodyPartTypes is indexed by the body-part enum. Both the min/max pair (index 0 min,
            // index 1 max) and the symmetry flag are keyed by the resulting BodyPart object.
            BodyPart bp = artifacts.bodyPartTypes[bodyPartLabeledEnum];
            template.bodyPartsMinMax[bp] = new int[]{min, max};
            template.bodyPartSymmetry[bp] = symmetry;
		}

        
        // Agent template body part preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsBodyPartPreferences", agents.GetRegisteredAgentIDs(), "agent_id").Rows){    
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);
            
            int bodyPartArtifactTemplateID = Convert.ToInt32(row["artifact_id"]);
            int weight = Convert.ToInt32(row["weight"]);
            // Preferences name an artifact template by database id. ArtifactTemplates is scanned
            // for the first template with that id, and First() throws if there is none. The
            // accessible-artifacts loop below instead skips ids it cannot find.
            ArtifactTemplate artifactTemplate = artifacts.ArtifactTemplates.Where(t => t.id == bodyPartArtifactTemplateID).First();    
            template.bodyPartTemplatePreferences[artifactTemplate] = weight;
        }


        // Agent template motility preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsMotilities", agents.GetRegisteredAgentIDs(), "agent_id").Rows){
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);
            
            CharacteristicsManager.AgentMotilities motilityEnum = (CharacteristicsManager.AgentMotilities)Enum.Parse(typeof(CharacteristicsManager.AgentMotilities), 
                                                                                                                  (string)row["motility_name"], true);
            int weight = Convert.ToInt32(row["weight"]);

            // The motility is resolved by type from characteristics.motilities, filled in
            // InitialiseCharacteristics, and the weight is keyed by that Motility object.
            Motility motility = characteristics.motilities.Where(m => m.type == motilityEnum).First();
            template.motilityWeights[motility] = weight;    
        }


        // Agent templates to body compositions
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsBodyCompositions", agents.GetRegisteredAgentIDs(), "agent_id").Rows){    
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);       
            
            ArtifactTemplateManager.CompositionTypes compositionTypeEnum = (ArtifactTemplateManager.CompositionTypes)Enum.Parse(typeof(ArtifactTemplateManager.CompositionTypes), 
                                                                                                     (string)row["composition_name"], true);
            int weight = Convert.ToInt32(row["weight"]);

            // Composition, damage-effect and damage-method rows all follow one shape: parse the
            // enum, map it through the matching artifacts lookup to its object, and store the
            // integer weight keyed by that object.
            template.bodyCompositionWeights[artifacts.bodyCompositionTypes[compositionTypeEnum]] = weight;
        }


        // Agent templates - damage effect defense preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsDamageEffectDefense", agents.GetRegisteredAgentIDs(), "agent_id").Rows){
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);
            
            ArtifactTemplateManager.DamageEffects effectEnum= (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), 
                                                                                                                               (string)row["effect_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            
            // Defense and offense weights for the same damage effect go into separate maps, so one
            // effect can carry a different weight on each side.
            template.damageEffectDefenseWeights[artifacts.damageEffects[effectEnum]] = weight;
        }


        // Agent templates - damage effect offense preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsDamageEffectOffense", agents.GetRegisteredAgentIDs(), "agent_id").Rows){
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);

            ArtifactTemplateManager.DamageEffects effectEnum= (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), 
                                                                                                                         (string)row["effect_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            
            template.damageEffectOffenseWeights[artifacts.damageEffects[effectEnum]] = weight;
        }


        // Agent templates - damage method offense preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsDamageMethodOffense", agents.GetRegisteredAgentIDs(), "agent_id").Rows){
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);
            
            ArtifactTemplateManager.DamageMethods methodEnum= (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), 
                                                                                                                                    (string)row["method_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            
            // Damage methods also keep offense and defense weights in separate maps, both resolved
            // through artifacts.damageMethods.
            template.damageMethodOffenseWeights[artifacts.damageMethods[methodEnum]] = weight;
        }


        // Agent templates - damage method defense preferences
        foreach (DataRow row in PullDataFromView("vwTemplateAgentsDamageMethodDefense", agents.GetRegisteredAgentIDs(), "agent_id").Rows){
            
            int id = Convert.ToInt32(row["agent_id"]);
            AgentTemplate template = agents.GetAgentTemplate(id);
            
            ArtifactTemplateManager.DamageMethods methodEnum= (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), 
                                                                                                                                  (string)row["method_name"], true);
            int weight = Convert.ToInt32(row["weight"]);
            
            template.damageMethodDefenseWeights[artifacts.damageMethods[methodEnum]] = weight;
        }
     
        
		// Agent templates - genders
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsGenders", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			int id = Convert.ToInt32(row["agent_id"]);
			string gender = (string)row["gender_name"];
			int weight = Convert.ToInt32(row["weight"]);

			// Add gender weight to template
            AgentTemplate.Genders genderEnum = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), gender, true);
            AgentTemplate template = agents.GetAgentTemplate(id);
			// Besides the gender weight, each gender row creates the empty first-name map for that
			// gender. The first-names loop below indexes into that map, so genders must load
			// first, and a first-name row whose gender has no gender row for the same template has
			// no map to go into.
			template.genderWeights.Add(genderEnum, weight);

			// Create empty firstnames list for gender
			template.firstNamesByGender.Add(genderEnum, new Dictionary<string, int>());
		}
		
		
		// Agent templates - first names
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsFirstNames", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	

			int id = Convert.ToInt32(row["agent_id"]);
			string name = (string)row["first_name"];
			string gender = (string)row["gender_name"];
			int weight = Convert.ToInt32(row["weight"]);
            AgentTemplate.Genders genderEnum = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), gender, true);
            AgentTemplate template = agents.GetAgentTemplate(id);

			// Add name and weight to template's gendered first name list
			template.firstNamesByGender[genderEnum].Add(name, weight);
		}
	

		// Agent templates - second names
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsSecondNames", agents.GetRegisteredAgentIDs(), "agent_id").Rows){	
			
			int id = Convert.ToInt32(row["agent_id"]);
			string name = (string)row["second_name"];
			int weight = Convert.ToInt32(row["weight"]);
			
			// Add name and weight to template's second name list
			AgentTemplate template = agents.GetAgentTemplate(id);
			// Second names are not split by gender. Each template keeps a single name-to-weight
			// collection.
			template.secondNames.Add(name, weight);
		}

		// Agent templates - accessible artifact templates
		foreach (DataRow row in PullDataFromView("vwTemplateAgentsAccessibleArtifacts").Rows){	
			
			ArtifactTemplate template;
			// ensure artifact is registered
			if (artifacts.ArtifactTemplateIDLookup.TryGetValue(Convert.ToInt32(row["artifact"]), out template)){			
				int agentId = Convert.ToInt32(row["agent"]);
				// ensure agent is registered
				AgentTemplate agent = agents.GetAgentTemplate(agentId);
                if (agent != null){
                    // Each accepted row builds a new ArtifactGameModel from the template and uses
                    // that model as the key, so the weight sits on a fresh model for each row
                    // rather than on the shared template.
                    ArtifactGameModel model = new ArtifactGameModel();
                    model.FromTemplate(template);
                    agent.accessibleArtifacts.Add(model, Convert.ToInt32(row["weight"]));
                }
			}
		}
	}

	
	// ACTIONS
	public void InitialiseActions(){

		// Actions
		// Action-level data is also agent-package driven, hence packages arg in PullDataFromView
		DataTable actionsData = PullDataFromView("vwActionAttributes", activePackages, "package_id");
		
		// This uses the same consecutive-id grouping as agent templates. There is one row per
		// contributing attribute, ordered so that each action_id's rows are adjacent, and the
		// action is created and registered in registeredActions when action_id changes.
		int currentActionId = -1;
		Action currentAction = new Action();
		foreach (DataRow row in actionsData.Rows){	
			
			// Action root
			int newRowId = Convert.ToInt32(row["action_id"]);
			if (newRowId != currentActionId){
				currentActionId = newRowId;
				currentAction = new Action();
				currentAction.id = currentActionId;
				currentAction.type = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)row["action_name"], true);	
				currentAction.desc = (string)row["action_desc"];
				// Add action to registered actions
				actions.registeredActions.Add(currentAction.type, currentAction);
			}

            // Contributing VAWGs and bonuses
		    AgentTemplate.Attributes vawg = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), 
                                                                                 (string)row["attribute_name"], true);
		    // Every row, including the first row of an action, adds one attribute bonus. For
		    // example, rows (2, attribute A, 5) and (2, attribute B, 3) give action 2 bonuses of 5
		    // and 3.
		    int bonus = Convert.ToInt32(row["bonus"]);
            currentAction.VAWGbonus[vawg] = bonus;
		}	
	}


	// CULTURES
	public void InitialiseCultures(){

		// Aspects - not package-driven, (model) aspects are not individual packages
		foreach (DataRow row in PullDataFromView("vwCultureAspects").Rows){	
			
			// Aspects are registered before dimensions because each dimension resolves its low and
			// high ends through cultures.aspectIDLookup.
			CultureAspect aspect = new CultureAspect ();
			aspect.id = Convert.ToInt32(row["id"]);
			aspect.name = (string)row["name"];	
            // aspectType is parsed from the name column itself, so each stored name must spell an
            // AgentCultureAspects member, ignoring case.
            aspect.aspectType = (CultureManager.AgentCultureAspects)Enum.Parse(typeof(CultureManager.AgentCultureAspects), 
                                                                                          aspect.name, true);
			aspect.desc = (string)row["desc"];
			cultures.RegisterAspect(aspect);
		}
		
		// Dimensions
		foreach (DataRow row in PullDataFromView("vwCultureDimensions").Rows){	
			
			CultureDimension dim = new CultureDimension ();
			dim.id = Convert.ToInt32(row["id"]);
			dim.name = (string)row["name"];
			dim.dimensionType = (CultureManager.AgentCultureDimensions)Enum.Parse(typeof(CultureManager.AgentCultureDimensions), 
			                                                                                         dim.name, true);
			// low and high are aspect ids, so they must name aspects registered in the loop above.
			int lowID = Convert.ToInt32(row["low"]);
			int highID = Convert.ToInt32(row["high"]);
			dim.lowAspect = cultures.aspectIDLookup[lowID];
			dim.highAspect = cultures.aspectIDLookup[highID];
			// InitialiseAgents scans this dimensions list when it attaches culture biases to agent
			// templates.
			cultures.dimensions.Add(dim);
		}
	}
	
	
	// CHARACTERISTICS
	public void InitialiseCharacteristics(){

		// Aspects
		foreach (DataRow row in PullDataFromView("vwCharacteristicAspects").Rows){	
			CharacteristicAspect aspect = new CharacteristicAspect();
			aspect.id = Convert.ToInt32(row["id"]);
			aspect.name = (string)row["name"];	
			// As with cultures, the enum comes from the name column and the aspect must be
			// registered before the dimensions below refer to it by id.
			aspect.aspectType = (CharacteristicsManager.AgentCharacteristics)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristics), aspect.name, true);
			aspect.desc = (string)row["desc"];
			characteristics.RegisterAspect(aspect);
		}
		
		// Dimensions
		foreach (DataRow row in PullDataFromView("vwCharacteristicDimensions").Rows){	
			CharacteristicDimension dim = new CharacteristicDimension();
			dim.id = Convert.ToInt32(row["id"]);
			dim.name = (string)row["name"];	
            dim.dimensionType = (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions), 
                                                                                                              dim.name, true);
			int lowID = Convert.ToInt32(row["low"]);
			int highID = Convert.ToInt32(row["high"]);
			// The low and high ids resolve through characteristics.aspectIDLookup, which the
			// aspect loop above filled.
			dim.lowAspect = characteristics.aspectIDLookup[lowID];
			dim.highAspect = characteristics.aspectIDLookup[highID];
			// InitialiseAgents scans this list when it attaches characteristic biases.
			characteristics.dimensions.Add(dim);
		}
		

		// Body sizes
		foreach (DataRow row in PullDataFromView("vwBodySizes").Rows){	
			BodySize bodySize = new BodySize();
			bodySize.id = Convert.ToInt32(row["id"]);
			bodySize.name = (string)row["name"];
			bodySize.desc = (string)row["desc"];
			// rank is stored as read, and type is parsed from the size's name.
			bodySize.rank = Convert.ToInt32(row["rank"]);
			bodySize.type = (CharacteristicsManager.AgentSizes)Enum.Parse(typeof(CharacteristicsManager.AgentSizes), 
                                                                                      bodySize.name, true);
			// bodySizes is searched by type when InitialiseAgents attaches body size weights.
			characteristics.bodySizes.Add(bodySize);
		}

		
		// Agent motilities
		foreach (DataRow row in PullDataFromView("vwMotilities").Rows){	
			
			Motility motility = new Motility();
			motility.id = Convert.ToInt32(row["id"]);
			motility.name = (string)row["name"];
			motility.desc = (string)row["desc"];
			motility.type = (CharacteristicsManager.AgentMotilities)Enum.Parse(typeof(CharacteristicsManager.AgentMotilities), motility.name, true);
			
			// motilities is searched by type when InitialiseAgents attaches motility weights.
			characteristics.motilities.Add(motility);
		}
	}


    // BACKSTORY
    public void InitialiseBackstory(){

        // Backstory phases
        foreach (DataRow row in PullDataFromView("vwPhases").Rows){     

            // Phases come first because the trainer, flaw, relationship-mod and adjustment loops
            // below all look phases up by id in RegisteredPhasesIDLookup.
            BackstoryPhase phase = new BackstoryPhase ();
            phase.phaseId = Convert.ToInt32(row["id"]);
            phase.name = (string)row["name"];
            phase.desc = (string)row["desc"];
            phase.cost = Convert.ToInt32(row["cost"]);
            phase.minAge = Convert.ToInt32(row["min_age"]);
            phase.maxAge = Convert.ToInt32(row["max_age"]);
            phase.yearsAdded = Convert.ToInt32(row["years"]);
            backstory.RegisterPhase(phase);
        }

        // Trainers
        foreach (DataRow row in PullDataFromView("vwTrainers", activePackages, "package_id").Rows){
            // Trainers are the only backstory data pulled with activePackages. The later trainer
            // links check RegisteredTrainersIDLookup first, so their rows for trainers not
            // registered here are skipped.
            int id = Convert.ToInt32(row["trainer_id"]);
            string name = (string)row["trainer_name"];
            string desc = (string)row["trainer_desc"];
            int cost = Convert.ToInt32(row["cost"]);
            BackstoryTrainer trainer = new BackstoryTrainer(name, desc, id, cost);
            backstory.RegisterTrainer(trainer);
        }


        // Trainer to phase lookup
        foreach (DataRow row in PullDataFromView("vwPhaseTrainers").Rows){

            int trainerId = Convert.ToInt32(row["trainer_id"]);
            int phaseId = Convert.ToInt32(row["phase_id"]);
            // Only the trainer id is checked here. The phase id must belong to a phase registered
            // above.
            if (backstory.RegisteredTrainersIDLookup.ContainsKey(trainerId)){
                backstory.RegisteredTrainersIDLookup[trainerId].AssociateToPhase(backstory.RegisteredPhasesIDLookup[phaseId]);
            }
        }

        // Skills
        int currentSkillID = -1;
        // Skills use the same consecutive-id grouping as agent templates. There is one row per
        // contributing attribute, and the skill is built and registered when skill_id changes.
        BackstorySkill currentSkill = new BackstorySkill();
        foreach (DataRow row in PullDataFromView("vwSkillsAndAttributes").Rows){   
            
            int newRowSkillId = Convert.ToInt32(row["skill_id"]);
            if (newRowSkillId != currentSkillID){
                currentSkillID = newRowSkillId;
                currentSkill = new BackstorySkill();
                currentSkill.skillId = currentSkillID;
                currentSkill.name = (string)row["skill_name"];
                currentSkill.desc = (string)row["skill_desc"];
                // The skill's label is parsed from its name into the Skills enum, ignoring case.
                currentSkill.label = (Skills)Enum.Parse(typeof(Skills), currentSkill.name, true);
                currentSkill.boostDesc = (string)row["boost_desc"];
                currentSkill.reduceDesc = (string)row["lower_desc"];
                
                // Add skill to registered skills only if skill is newly registered
                backstory.RegisterSkill(currentSkill);
            }
            
            // Contributing VAWGs and bonuses - handle these bits even when skill entry is already registered
             AgentTemplate.Attributes vawg = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), 
                                                                                 (string)row["attribute_name"], true);
            // Every row adds one attribute bonus to the current skill. For example, rows (3,
            // attribute A, 2) and (3, attribute B, 1) give skill 3 bonuses of 2 and 1.
            int vawgbonus = Convert.ToInt32(row["attribute_bonus"]);
            currentSkill.VAWGBonuses[vawg] = vawgbonus;
        }

        // Trainers to skills
        foreach (DataRow row in PullDataFromView("vwTrainersSkills").Rows){
            
            int trainerId = Convert.ToInt32(row["trainer_id"]);
            int skillId = Convert.ToInt32(row["skill_id"]);
            int bonus = Convert.ToInt32(row["bonus"]);
            // Rows for unregistered trainers are skipped. The skill id must match a skill
            // registered above.
            if (backstory.RegisteredTrainersIDLookup.ContainsKey(trainerId)){
                backstory.RegisteredTrainersIDLookup[trainerId].AssociateSkill(backstory.RegisteredSkillsIDLookup[skillId], bonus);
            }
        }

        // Skills to actions
        foreach (DataRow row in PullDataFromView("vwSkillsActions").Rows){
            
            int skillId = Convert.ToInt32(row["skill_id"]);  
            ActionManager.ACTIONS action = (ActionManager.ACTIONS)Enum.Parse(typeof(ActionManager.ACTIONS), (string)row["action_name"], true);
            
            // ActionBoosts holds action enum values, not Action objects, so this step reads no
            // registered actions.
            backstory.RegisteredSkillsIDLookup[skillId].ActionBoosts.Add(action);
        }


        // Flaws
        foreach (DataRow row in PullDataFromView("vwTemplateBackstoryFlaws").Rows){
            
            // A flaw can appear once for each phase. Instead of consecutive grouping, the lookup
            // decides: an id already found there is reused, and otherwise a flaw is built from
            // this row's columns and passed to RegisterFlaw.
            int flawId = Convert.ToInt32(row["id"]);
            int phaseId = Convert.ToInt32(row["phase"]);
            BackstoryFlaw flaw;
            if (!backstory.RegisteredFlawsIDLookup.TryGetValue(flawId, out flaw)){
                string name = (string)row["name"];
                string desc = (string)row["desc"];
                int cost = Convert.ToInt32(row["cost"]);
                FLAWS flawType = (FLAWS)Enum.Parse(typeof(FLAWS), (string)row["short_name"], true);
            
                flaw = new BackstoryFlaw(name, desc, flawId, flawType, cost);
                backstory.RegisterFlaw(flaw);    
            }
            
            // Associate flaw to phase
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[phaseId];       
            // Every row, whether new or repeated, links the flaw to that row's phase. A flaw
            // listed for three phases therefore gets three AssociatePhase calls.
            flaw.AssociatePhase(phase);
        }

        
        // Relationship mods
        foreach (DataRow row in PullDataFromView("vwTemplateBackstoryRelmods").Rows){
            
            int relmodId = Convert.ToInt32(row["id"]);
            int phaseId = Convert.ToInt32(row["phase"]);
            
            BackstoryRelMod relmod;
            
            // Relationship mods follow the flaw pattern: look up by id, build and register only
            // when the id is not found, then link to the row's phase.
            if (!backstory.RegisteredRelationshipModsIDLookup.TryGetValue(relmodId, out relmod)){
                
                string name = (string)row["name"];
                string desc = (string)row["desc"];
                int cost = Convert.ToInt32(row["cost"]);           
                relmod = new BackstoryRelMod(name, desc, relmodId, cost);
                backstory.RegisterRelmod(relmod);
            }
            
            // Associate relationship mod to phase
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[phaseId];       
            relmod.AssociatePhase(phase);
        }
        
        
        // Attribute adjustments
        foreach (DataRow row in PullDataFromView("vwTemplateBackstoryAttribAdjustments").Rows){
            
            int adjID = Convert.ToInt32(row["id"]);
            int phaseId = Convert.ToInt32(row["phase"]);
            
            BackstoryAttribAdj adj;
            
            // Attribute adjustments use the same lookup, build and link pattern, through
            // RegisteredAttribAdjIDLookup.
            if (!backstory.RegisteredAttribAdjIDLookup.TryGetValue(adjID, out adj)){
                
                string name = (string)row["name"];
                string desc = (string)row["desc"];
                int cost = Convert.ToInt32(row["cost"]);           
                adj = new BackstoryAttribAdj(name, desc, adjID, cost);
                backstory.RegisterAttribAdj(adj);
            }
            
            // Associate attribute adjustment to phase
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[phaseId];       
            adj.AssociatePhase(phase);
        }
        

        // Situation adjustments
        foreach (DataRow row in PullDataFromView("vwTemplateBackstorySituationAdjustments").Rows){
            
            int adjID = Convert.ToInt32(row["id"]);
            int phaseId = Convert.ToInt32(row["phase"]);
            
            BackstorySituationAdjustment adj;
            
            // Situation adjustments use the same pattern, through RegisteredSitPrefAdjIDLookup and
            // RegisterSitPrefAdj.
            if (!backstory.RegisteredSitPrefAdjIDLookup.TryGetValue(adjID, out adj)){
                
                string name = (string)row["name"];
                string desc = (string)row["desc"];
                int cost = Convert.ToInt32(row["cost"]);           
                adj = new BackstorySituationAdjustment(name, desc, adjID, cost);
                backstory.RegisterSitPrefAdj(adj);
            }
            
            // Associate adjuster to phase
            BackstoryPhase phase = backstory.RegisteredPhasesIDLookup[phaseId];       
            adj.AssociatePhase(phase);
        }


        // Skills to suit attachments
        foreach (DataRow row in PullDataFromView("vwTemplateBackstorySkillSuitAttachments").Rows){
            
            BackstorySkill relatedSkill;
            // ensure skill is registered
            if (backstory.RegisteredSkillsIDLookup.TryGetValue(Convert.ToInt32(row["skill"]), out relatedSkill)){			
                
                ArtifactTemplateManager.AttachmentTypes attachment = (ArtifactTemplateManager.AttachmentTypes)
                    Enum.Parse(typeof(ArtifactTemplateManager.AttachmentTypes), (string)row["attachment_name"], true);
                int weight = Convert.ToInt32(row["weight"]);
                
                relatedSkill.attachmentBias.Add(attachment, weight);
            }
        }

    }


}
