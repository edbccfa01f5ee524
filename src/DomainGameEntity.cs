/*
 * Builds and owns the one game domain: it either generates a fresh domain from templates or
 * rebuilds one from saved data, and it procedurally evolves the agent templates the campaign uses
 * (deadnaut, host, enemy and the enemy's B, C and D morphologies). Generation runs GenerateDomain,
 * then EvolveAgentsForThisDomain, GenerateCampaignTemplate, GenerateSectors and
 * FinaliseCampaignGeneration, all writing into one DomainGameModel that must be assigned before
 * any step calls GetGameModel. EvolveAgent copies a base template and resolves its random choices.
 * GenerateMorphologies derives three variants and hands them to a variant-specific Morph method,
 * which layers on feature helpers and then vulnerabilities. A static currentDomain, set in
 * OnAwake, lets the static game-state helpers reach the instance dictionary, while user-state data
 * sits in a static dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Text;

public class DomainGameEntity : GameEntity
{
	/// <summary>
	/// Difficulty levels exposed on the domain; Undefined is the first member and so the default
	/// value.
	/// </summary>
	public enum DifficultyModes
	{
		Undefined,
		Easy,
		Normal,
		Hard,
		Extreme,
	}

	/// <summary>
	/// Candidate changes for a morphology. TryMatchFeatureChange lists the ones that fit a template
	/// and DoFeatureChange carries one out. NONE is never listed as fitting, and applying
	/// RANGE_ATTACK does nothing.
	/// </summary>
	enum FeatureChange
    {
		NONE,
		STEALTH,
		DETECTION,
		MOTILITY,
		ARMOUR,
		RESISTANCE,
		MELEE_ATTACK,
		RANGE_ATTACK,
		GROW,
		SHRINK
    }

	/// <summary>
	/// Singleton reference set by OnAwake and cleared by UnloadDomain; CurrentDomain falls back to
	/// searching EntityManager when it is null.
	/// </summary>
	private static DomainGameEntity currentDomain;
	/// <summary>
	/// Filled lazily by the Sectors getter on first read; nothing in this class resets it.
	/// </summary>
	private SectorGameEntity[] cachedSectors;

	/// <summary>
	/// Both read the assigned DomainGameModel, so they work only after GenerateDomain or LoadDomain
	/// has called AssignModel.
	/// </summary>
	public Campaign CurrentCampaign { get => GetGameModel<DomainGameModel>().CurrentCampaign; }
	public KnowledgeManager KnowledgeManager { get => GetGameModel<DomainGameModel>().KnowledgeManager; }

	public void GenerateDomain()
    {
		DomainTemplate domainTemplate = NumericUtilities.Random<DomainTemplate>(Singleton<RootTemplateManager>.Instance.places.Domains);
		DomainGameModel model = new DomainGameModel();
		model.FromTemplate(domainTemplate);
		// The model is assigned before EvolveAgentsForThisDomain, which reads it through
		// GetGameModel to store the evolved deadnaut and host templates.
		AssignModel(model);
		EvolveAgentsForThisDomain();
		// The campaign template and its enemy templates are chosen before any sector exists
		// because GenerateSector receives the campaign template.
		GenerateCampaignTemplate(model, out CampaignTemplate campaignTemplate);
		var misc = Singleton<DebugManager>.Instance.MiscDebugOptions;
		var singleLevelStart = misc.LevelStart;
		// A full campaign gets four locations. Any other debug start generates one location and
		// passes the LevelStart value, cast to int, to campaign generation as a single-level
		// start.
		if (singleLevelStart == DebugManager.LevelStart.Campaign)
        {
			GenerateSectors(4, model, domainTemplate, campaignTemplate);
			FinaliseCampaignGeneration(model, campaignTemplate);
		}
		else
        {
			GenerateSectors(1, model, domainTemplate, campaignTemplate);
			FinaliseCampaignGeneration(model, campaignTemplate, (int)singleLevelStart);
		}
    }

	/// <summary>
	/// Rebuilds a domain from saved data and rejects any save whose shape doesn't match: a campaign
	/// with exactly four non-null missions, a knowledge manager, exactly one sector holding four
	/// locations, and five distinct deadnauts. Any mismatch throws before entities are created.
	/// </summary>
	public void LoadDomain()
    {
		DomainGameModel root = Singleton<RootTemplateManager>.Instance.Load();
		// The model is assigned first so the checks and the entity factories below can see it.
		AssignModel(root);
		var campaign = root.CurrentCampaign;
		if (campaign == null)
		{
			throw new Exception("Could not load campaign");
		}
		if ((campaign.Missions.Count != 4) || campaign.Missions.Any(m => m == null))
		{
			throw new Exception("Could not load four missions");
		}
		if (root.KnowledgeManager == null)
		{
			throw new Exception("Could not load knowledge manager");
		}
		if (root.sectors.Count != 1)
		{
			throw new Exception("Could not load the sector");
		}
		if (root.sectors.SelectMany(s=>s.locations).Count() != 4)
		{
			throw new Exception("Could not load 4 locations");
		}
		// ToHashSet collapses a deadnaut referenced more than once, so the count is of distinct
		// objects.
		if (root.sectors.SelectMany(s=>s.AllDeadnauts).ToHashSet().Count != 5)
		{
			throw new Exception("Could not load 5 living or dead deadnauts");
		}
		foreach (var sectorModel in root.sectors)
		{
			// Entities are built from the saved models rather than generated. Each location is
			// linked to its sector and marked as already generated.
			var sector = EntityManager.GetNewGameEntityForWorld<SectorGameEntity>(transform, Vector3.zero, sectorModel);
			foreach (var locationModel in sectorModel.locations)
			{
				var location = EntityManager.GetNewGameEntityForWorld<LocationGameEntity>(transform, Vector3.zero, locationModel);
				location.SetParentSector(sector);
				location.locationGenerated = true;
			}
		}
		// Session data is restored into the game-state store through CurrentDomain, which OnAwake
		// has already pointed at this instance.
		SetAllGameStateData(Singleton<RootTemplateManager>.Instance.LoadMiscSessionData());
		LocationUserInterfaceObject.LoadLocationHullSnapshotsFromDomain();
	}

	/// <summary>
	/// Chooses the campaign template and builds the enemy roster. A weighted random enemy type is
	/// evolved as TYPE_A and stored both as FinalEnemyTemplate and under TYPE_A in EnemyTypes. Its
	/// B, C and D morphologies are then added under their own morphology keys.
	/// </summary>
	private void GenerateCampaignTemplate(DomainGameModel model, out CampaignTemplate campaignTemplate)
    {
		//select a campaign
		CampaignTemplateManager campaignTemplates = Singleton<RootTemplateManager>.Instance.campaigns;
		// Only these five configs are keys, so every value used to index this map below must be
		// one of them.
		Dictionary<DebugManager.CampaignConfigs, CampaignTemplate> campaigns = new Dictionary<DebugManager.CampaignConfigs, CampaignTemplate>();
		campaigns.Add(DebugManager.CampaignConfigs.DISEASED, campaignTemplates.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.TRANSCENDENCE, "eugenics"));
		campaigns.Add(DebugManager.CampaignConfigs.ENHANCED, campaignTemplates.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.TRANSCENDENCE, "genetic"));
		campaigns.Add(DebugManager.CampaignConfigs.HORROR, campaignTemplates.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.MANHATTAN, "harness"));
		campaigns.Add(DebugManager.CampaignConfigs.PORTAL, campaignTemplates.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.PORTAL, "wormhole"));
		campaigns.Add(DebugManager.CampaignConfigs.SPECTRE, campaignTemplates.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.KILLEDTHECAT, "graverobbers"));

		// A debug campaign setting overrides the player's choice. If there is no debug manager, or
		// its setting is UNDEFINED, the UI selection is used, and a random available campaign if
		// that is UNDEFINED or RANDOM.
		if (Singleton<DebugManager>.Instance == null || Singleton<DebugManager>.Instance.MiscDebugOptions.CampaignConfig == DebugManager.CampaignConfigs.UNDEFINED)
		{
			var campaignMode = CampaignConfigurationUI.SelectedCampaignMode;
			if (campaignMode == DebugManager.CampaignConfigs.UNDEFINED || campaignMode == DebugManager.CampaignConfigs.RANDOM)
			{
				// GetAvailableRandomCampaign must return one of the five keys above.
				campaignTemplate = campaigns[CampaignConfigurationUI.GetAvailableRandomCampaign()];
			}
			else
			{
				campaignTemplate = campaigns[campaignMode];
			}
		}
		else
		{
			campaignTemplate = campaigns[Singleton<DebugManager>.Instance.MiscDebugOptions.CampaignConfig];
			// Writes the debug choice back into the campaign UI selection.
			CampaignConfigurationUI.SetCampaign(Singleton<DebugManager>.Instance.MiscDebugOptions.CampaignConfig);
		}
		// Picks the enemy type using each entry's weight.
		var enemyTemplate = campaignTemplate.enemyTypesByWeight.RandomElementByWeight(kvp => kvp.Value).Key;
		if (campaignTemplate.enemyTypesByWeight.Count == 0)
		{
			throw new Exception("Could not any enemy templates for campaign: " + campaignTemplate.CampaignTemplateName);
		}
		model.FinalEnemyTemplate = EvolveEnemy(enemyTemplate);
		// TYPE_A maps to the same object as FinalEnemyTemplate.
		model.EnemyTypes.Add(AgentTemplate.Morphologies.TYPE_A, model.FinalEnemyTemplate);
		// GenerateMorphologies returns the B, C and D variants, and each is keyed by the
		// morphology it was evolved with.
		foreach (var morphology in GenerateMorphologies(model.EnemyTypes[AgentTemplate.Morphologies.TYPE_A]))
        {
			model.EnemyTypes.Add(morphology.Morphology, morphology);
        }
    }

	/// <summary>
	/// Creates one sector entity and generates it from a weighted random sector template of the
	/// domain. It records the sector's model in the domain model, then creates the requested number
	/// of locations with indexes 0 to n-1.
	/// </summary>
	private void GenerateSectors(int locationsToCreate, DomainGameModel model, DomainTemplate domainTemplate, CampaignTemplate campaignTemplate)
	{
		SectorGameEntity sector = EntityManager.GetNewGameEntityForWorld<SectorGameEntity>(transform, new Vector3());
		var sectorTemplate = domainTemplate.DomainSectorWeights.RandomElementByWeight(wt => wt.Value).Key;
		sector.GenerateSector(sectorTemplate, campaignTemplate);
		// Later steps that walk model.sectors, such as loot placement and DomainStatus, include
		// this sector because its model is added here.
		model.sectors.Add(sector.GetGameModel<SectorGameModel>());
		for (int i = 0; i < locationsToCreate; i++)
		{
			sector.CreateLocationInSector(i);
		}
	}

	/// <summary>
	/// Generates the campaign once every location exists, then places loot in each location of
	/// every sector. singleLevelStart stays null for a full campaign.
	/// </summary>
	private void FinaliseCampaignGeneration(DomainGameModel model, CampaignTemplate campaignTemplate, int? singleLevelStart = null)
    {
		CampaignTemplateManager campaignTemplates = Singleton<RootTemplateManager>.Instance.campaigns;
		model.CurrentCampaign = campaignTemplates.GenerateNewCampaign(model, campaignTemplate, singleLevelStart);
		//All locations have been generated. Do final processing which needs them generated.
		var locations = model.sectors.SelectMany(s => s.locations);
		foreach (var location in locations)
		{
			LocationBuilder.FurnitureGenerator.PlaceLoot(location, null);
		}
	}

	public AgentTemplate GetDeadnautTemplate()
    {
		return GetGameModel<DomainGameModel>().FinalDeadnautTemplate;
    }

	/// <summary>
	/// Returns null rather than throwing when that morphology was never generated, for example
	/// before GenerateCampaignTemplate has run.
	/// </summary>
	public AgentTemplate GetEnemyTemplate(AgentTemplate.Morphologies morphology)
    {
		if (!GetGameModel<DomainGameModel>().EnemyTypes.TryGetValue(morphology, out var template))
        {
			return null;
        }
		return template;
    }

	public AgentTemplate GetHostTemplate()
    {
		return GetGameModel<DomainGameModel>().FinalHostTemplate;
    }

	/// <summary>
	/// Evolves and stores the domain's deadnaut template and one randomly chosen HOST base
	/// template. Both go through EvolveAgent with registration on, so the model must already be
	/// assigned.
	/// </summary>
	public void EvolveAgentsForThisDomain()
    {
		DomainGameModel model = GetGameModel<DomainGameModel>();
		AgentTemplate deadnautTemplate = Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate;
		model.FinalDeadnautTemplate = EvolveAgent(deadnautTemplate);
		var hostTypes = Singleton<RootTemplateManager>.Instance.agents.GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses.HOST);
		var hostType = NumericUtilities.Random(hostTypes);
		var hostTemplate = EvolveHost(hostType);
		model.FinalHostTemplate = hostTemplate;
    }

	/// <summary>
	/// Replaces FinalEnemyTemplate only; the EnemyTypes entries built in GenerateCampaignTemplate
	/// keep their old values.
	/// </summary>
	public void EvolveAndRegisterEnemy(AgentTemplate baseTemplate)
    {
		GetGameModel<DomainGameModel>().FinalEnemyTemplate = EvolveEnemy(baseTemplate);
    }

	/// <summary>
	/// Accepts HOST-class bases only. The result's morphology stays UNDEFINED because EvolveAgent
	/// receives no morphology.
	/// </summary>
	private AgentTemplate EvolveHost(AgentTemplate baseTemplate)
    {
		if (baseTemplate.baseAgentType != AgentTemplate.AgentClasses.HOST)
		{
			throw new Exception("Cannot create host variant; base template is not a HOST class");
		}
		return EvolveAgent(baseTemplate);
	}

	/// <summary>
	/// Rejects the HOST and UNDEFINED classes. Every enemy evolved here is tagged TYPE_A and
	/// registered.
	/// </summary>
	private AgentTemplate EvolveEnemy(AgentTemplate baseTemplate)
    {
		if (baseTemplate.baseAgentType == AgentTemplate.AgentClasses.HOST || baseTemplate.baseAgentType == AgentTemplate.AgentClasses.UNDEFINED)
        {
			throw new Exception("Cannot create enemy variant; base template is not an ENEMY class");
        }
		return EvolveAgent(baseTemplate, true, AgentTemplate.Morphologies.TYPE_A);
    }

	/// <summary>
	/// Builds a new template from baseTemplate and resolves its random choices. GENERATE biases
	/// become HIGH or LOW, single weighted picks are made for motility, composition and size, body
	/// part counts are rolled, and artifact preferences are narrowed to the chosen composition. It
	/// generates names if the base has none and sets a name and description by class. Throws if it
	/// finds no motility, composition, size or narrowed body part.
	/// </summary>
	public AgentTemplate EvolveAgent(AgentTemplate baseTemplate, bool registerTemplate = true, AgentTemplate.Morphologies? morphologyToAssign = null)
	{
		// ParentTemplate points at the root template: evolving an already evolved template keeps
		// that template's parent instead of chaining, so GenerateMorphologies reaches the original
		// weights through typeA.ParentTemplate. MinMaxAttributes gets fresh arrays per key and
		// AltDisplayNames a new list, while the other members are assigned directly.
		AgentTemplate template = new AgentTemplate()
		{
			Morphology = morphologyToAssign ?? AgentTemplate.Morphologies.UNDEFINED,
			ParentTemplate = baseTemplate.ParentTemplate ?? baseTemplate,
			baseAgentType = baseTemplate.baseAgentType,
			baseVariantType = baseTemplate.baseVariantType,
			AltDisplayNames = baseTemplate.AltDisplayNames.ToList(),
			genderWeights = baseTemplate.genderWeights,
			id = baseTemplate.id,
			maxVAWGAllocation = baseTemplate.maxVAWGAllocation,
			MinMaxAttributes = baseTemplate.MinMaxAttributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray()),
			activeActions = baseTemplate.activeActions,
			passiveActions = baseTemplate.passiveActions,
			canWieldArtifacts = baseTemplate.canWieldArtifacts,
			canWearSuit = baseTemplate.canWearSuit
		};
		template.SetDisplayName(baseTemplate.DisplayName);
		foreach (var attributeBias in baseTemplate.AttributeBiases)
		{
			if (attributeBias.Value == AgentTemplate.Biases.GENERATE)
			{
				// Range(0, 2) excludes 2, so this is an even coin between HIGH and LOW.
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					template.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.HIGH;
				}
				else
				{
					template.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.LOW;
				}
			}
			else if (attributeBias.Value == AgentTemplate.Biases.ANY)
			{
				template.AttributeBiases[attributeBias.Key] = attributeBias.Value;
			}
			else if (attributeBias.Value == AgentTemplate.Biases.HIGH)
			{
				template.AttributeBiases[attributeBias.Key] = attributeBias.Value;
			}
			else if (attributeBias.Value == AgentTemplate.Biases.LOW)
			{
				template.AttributeBiases[attributeBias.Key] = attributeBias.Value;
			}
			else
			{
				template.AttributeBiases[attributeBias.Key] = AgentTemplate.Biases.NONE;
			}
		}
		foreach(var cultureBias in baseTemplate.cultureBiases)
        {
			// Culture biases keep only ANY unchanged. GENERATE is resolved by coin, and every
			// other value, including an explicit HIGH or LOW in the base, becomes NONE.
			if (cultureBias.Value == AgentTemplate.Biases.GENERATE)
			{
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					template.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.HIGH;
				}
				else
				{
					template.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.LOW;
				}
			}
			else if (cultureBias.Value == AgentTemplate.Biases.ANY)
			{
				template.cultureBiases[cultureBias.Key] = cultureBias.Value;
			}
			else
			{
				template.cultureBiases[cultureBias.Key] = AgentTemplate.Biases.NONE;
			}
		}
		// Takes the resolved HIGH and LOW culture biases in shuffled order and pairs each with the
		// culture dimension equal to its key. Each pair maps to that dimension's high or low
		// aspect, and the shuffle makes the order of aspects random.
		var indeterminateDims = template.cultureBiases.Shuffle().Where(kvp => kvp.Value == AgentTemplate.Biases.HIGH || kvp.Value == AgentTemplate.Biases.LOW).SelectMany(kvp => Singleton<RootTemplateManager>.Instance.cultures.dimensions, (kvp, dim) => new { kvp, dim }).Where(a => a.dim == a.kvp.Key).Select(a => a.kvp.Value == AgentTemplate.Biases.HIGH ? a.dim.highAspect : a.dim.lowAspect).ToList();
		// Primary and secondary aspects are set only when more than two aspects result. With two
		// or fewer they stay unset, and names then use the generic generator below.
		if (indeterminateDims.Count() > 2)
        {
			template.DefiningCultureAspectPrimary = indeterminateDims.ElementAt(0);
			template.DefiningCultureAspectSecondary = indeterminateDims.ElementAt(1);
        }
		// Same rule as for attributes: GENERATE is resolved by coin, HIGH, LOW and ANY are kept,
		// and anything else becomes NONE.
		foreach (var characteristicBias in baseTemplate.characteristicBiases)
		{
			if (characteristicBias.Value == AgentTemplate.Biases.GENERATE)
			{
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					template.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.HIGH;
				}
				else
				{
					template.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.LOW;
				}
			}
			else if (characteristicBias.Value == AgentTemplate.Biases.HIGH)
			{
				template.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
			}
			else if (characteristicBias.Value == AgentTemplate.Biases.LOW)
			{
				template.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
			}
			else if (characteristicBias.Value == AgentTemplate.Biases.ANY)
			{
				template.characteristicBiases[characteristicBias.Key] = characteristicBias.Value;
			}
			else
			{
				template.characteristicBiases[characteristicBias.Key] = AgentTemplate.Biases.NONE;
			}
		}
		// For each damage weight table one entry is picked by weight and copied; a null key means
		// nothing was picked, and the entry is skipped.
		var selectedDamageEffectOff = baseTemplate.damageEffectOffenseWeights.RandomElementByWeight(effect => effect.Value);
		if (selectedDamageEffectOff.Key != null)
		{
			template.damageEffectOffenseWeights[selectedDamageEffectOff.Key] = selectedDamageEffectOff.Value;
		}
		var selectedDamageEffectDef = baseTemplate.damageEffectDefenseWeights.RandomElementByWeight(effect => effect.Value);
		if (selectedDamageEffectDef.Key != null)
		{
			template.damageEffectDefenseWeights[selectedDamageEffectDef.Key] = selectedDamageEffectDef.Value;
		}
		var selectedDamageMethodOff = baseTemplate.damageMethodOffenseWeights.RandomElementByWeight(method => method.Value);
		if (selectedDamageMethodOff.Key != null)
		{
			template.damageMethodOffenseWeights[selectedDamageMethodOff.Key] = selectedDamageMethodOff.Value;
		}
		var selectedDamageMethodDef = baseTemplate.damageMethodDefenseWeights.RandomElementByWeight(method => method.Value);
		if (selectedDamageMethodDef.Key != null)
		{
			template.damageMethodDefenseWeights[selectedDamageMethodDef.Key] = selectedDamageMethodDef.Value;
		}
		// Motility, body composition and body size are mandatory; a null pick throws.
		var selectedMotility = baseTemplate.motilityWeights.RandomElementByWeight(motility => motility.Value);
		if (selectedMotility.Key == null)
		{
			throw new Exception("Cannot create agent template without motility: " + baseTemplate.name);
		}
		template.motilityWeights[selectedMotility.Key] = selectedMotility.Value;
		var selectedBodyComposition = baseTemplate.bodyCompositionWeights.RandomElementByWeight(comp => comp.Value);
		if (selectedBodyComposition.Key == null)
        {
			throw new Exception("Cannot create agent template without body composition: " + baseTemplate.name);
        }
		template.bodyCompositionWeights[selectedBodyComposition.Key] = selectedBodyComposition.Value;
		var selectedBodySize = baseTemplate.bodySizeWeights.RandomElementByWeight(size => size.Value);
		if (selectedBodySize.Key == null)
        {
			throw new Exception("Cannot create agent template without body size");
        }
		template.bodySizeWeights[selectedBodySize.Key] = selectedBodySize.Value;
		// Every part except hands and feet gets its own rolled count. Hands and feet are the
		// secondary parts, and they copy from the part they attach to once the main loop has
		// filled it.
		var mainParts = baseTemplate.bodyPartsMinMax.Where(kvp => kvp.Key.label != ArtifactTemplateManager.BodyParts.HAND && kvp.Key.label != ArtifactTemplateManager.BodyParts.FOOT);
		var secondaryParts = baseTemplate.bodyPartsMinMax.Where(kvp => !mainParts.Contains(kvp));
		foreach (var part in mainParts)
		{
			int min = part.Value[0];
			int max = part.Value[1];
			// Range with int arguments excludes the upper bound, hence max + 1. Symmetric parts
			// are pushed to an even count: with min 1 and max 3, a roll of 1 becomes 2, and a roll
			// of 3 becomes 4, which exceeds 3 and drops back to 2. The count is stored as a fixed
			// [n, n] pair.
			int random = UnityEngine.Random.Range(min, max + 1);
			if (baseTemplate.bodyPartSymmetry[part.Key] && random > 0 && random % 2 != 0)
			{
				random++;
				if (random > max)
                {
					random -= 2;
                }
			}
			template.bodyPartsMinMax[part.Key] = new int[] { random, random };
			template.bodyPartSymmetry[part.Key] = baseTemplate.bodyPartSymmetry[part.Key];
		}
		foreach (var part in secondaryParts)
		{
			// Reads the entry already written for the primary attachment, so that attachment must
			// be one of the main parts in the base template.
			template.bodyPartsMinMax[part.Key] = template.bodyPartsMinMax[part.Key.primaryAttachment];
			template.bodyPartSymmetry[part.Key] = template.bodyPartSymmetry[part.Key.primaryAttachment];
		}
		Dictionary<ArtifactTemplate, int> dict = new Dictionary<ArtifactTemplate, int>();
		// Keeps only the base part preferences whose composition categories include the chosen
		// body composition.
		var preferedParts = baseTemplate.bodyPartTemplatePreferences.Where(bp=>bp.Key.bodyCompositionCategory.Contains(selectedBodyComposition.Key)).ToDictionary(key=>key.Key,val=>val.Value);
		foreach (var bodyPartKey in template.bodyPartsMinMax.Keys)
		{
			// For each body part key, the artifact manager narrows the preferred templates. The
			// combined map holds each template once, with the value from the last body part that
			// returned it.
			var bestTemplatesForBodyPart = Singleton<RootTemplateManager>.Instance.artifacts.NarrowArtifactTemplates(preferedParts,bodyPartKey);
			foreach (var bestTemplate in bestTemplatesForBodyPart)
            {
				if (!dict.ContainsKey(bestTemplate.Key))
                {
					dict.Add(bestTemplate.Key, 0);
                }
				dict[bestTemplate.Key] = bestTemplate.Value;
            }
		}
		template.bodyPartTemplatePreferences = dict.ToDictionary(kvp=>kvp.Key,kvp=>kvp.Value);
		// An empty result means no part template fits the chosen composition; the morphology goes
		// into the message to identify which variant failed.
		if (!dict.Any())
        {
			throw new Exception("Could not narrow body parts..." + baseTemplate.name + " " + morphologyToAssign);
        }
		// The four damage preference tables are replaced wholesale by the artifact manager's
		// narrowing of the base template's full weight tables.
		template.damageEffectDefenseWeights = Singleton<RootTemplateManager>.Instance.artifacts.NarrowPreferences(baseTemplate.damageEffectDefenseWeights);
		template.damageEffectOffenseWeights = Singleton<RootTemplateManager>.Instance.artifacts.NarrowPreferences(baseTemplate.damageEffectOffenseWeights);
		template.damageMethodOffenseWeights = Singleton<RootTemplateManager>.Instance.artifacts.NarrowPreferences(baseTemplate.damageMethodOffenseWeights);
		template.damageMethodDefenseWeights = Singleton<RootTemplateManager>.Instance.artifacts.NarrowPreferences(baseTemplate.damageMethodDefenseWeights);
		template.firstNamesByGender = baseTemplate.firstNamesByGender;
		template.secondNames = baseTemplate.secondNames;
		// When the base has no names, each gender in genderWeights gets up to 20 generated first
		// names at weight 100, and the surnames below follow the same pattern. A generation error
		// or a duplicate name is swallowed by the empty catch, so fewer than 20 may result.
		if (template.firstNamesByGender.Count == 0)
        {
			foreach (var gender in template.genderWeights.Keys)
            {
				template.firstNamesByGender.Add(gender, new Dictionary<string, int>());
				for (int i = 0; i < 20; i++)
                {
					try
					{
						string fName;
						// Uses the primary culture aspect's word generator when one was set above,
						// otherwise the generic generator with its shorter arguments.
						if (template.DefiningCultureAspectPrimary != null)
						{
							fName = template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true);
						}
						else
						{
							fName = TextGenerator.AlmostEnglish.GenerateWord(2, 3);
						}
						template.firstNamesByGender[gender].Add(fName.StringToTitleCase(), 100);
					}
					catch { }
                }
            }
        }
		if (template.secondNames.Count == 0)
		{
			for (int i = 0; i < 20; i++)
			{
				try
                {
					string sName;
					if (template.DefiningCultureAspectPrimary != null)
					{
						sName = template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true);
					}
					else
					{
						sName = TextGenerator.AlmostEnglish.GenerateWord(2, 3);
					}
					template.secondNames.Add(sName.StringToTitleCase(), 100);
				}
				catch { }
			}
		}
		// Hosts get a "The ..." name from the primary culture aspect's generator and a generated
		// history description.
		if (baseTemplate.baseAgentType == AgentTemplate.AgentClasses.HOST)
        {
			template.name = "The " + template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true);
			var cultures = template.cultureBiases;
			ChatterBox cb = Singleton<RootTemplateManager>.Instance.agents.ChatterBox;
			StringBuilder stringBuilder = new StringBuilder();
			// Pow(10, 3..5) is 1,000, 10,000 or 100,000 because Range excludes 6; for example, a
			// roll of 7 with exponent 4 gives 70,000 years.
			var numYears = Dice.Roll(10) * (int)Mathf.Pow(10, UnityEngine.Random.Range(3, 6));
			// Half the time the homeworld reads "located in sector " plus a number from 1 to 9 and
			// one random character upper-cased; otherwise it reads "unknown".
			var homeworld = Coin.Toss() ? "located in sector " + UnityEngine.Random.Range(1, 10) + StringUtilities.GenerateRandomString(1).ToUpper() : "unknown";
			// Territory is 1–2% of the years for a LOW EXPANSIONIST bias and 10–20% otherwise,
			// rounded up, so 70,000 years gives 700–1,400 or 7,000–14,000 systems. First throws
			// unless cultureBiases has an EXPANSIONIST key.
			var systems = cultures.Where(kvp => kvp.Key.dimensionType == CultureManager.AgentCultureDimensions.EXPANSIONIST).First().Value == AgentTemplate.Biases.LOW ? Mathf.CeilToInt(numYears * UnityEngine.Random.Range(0.01f, 0.02f)) : Mathf.CeilToInt(numYears * UnityEngine.Random.Range(0.1f, 0.2f));
			stringBuilder.AppendFormat("Interstellar expansion began approximately {0} years ago. Homeworld {1}. Estimated territory size: {2} systems.\n\n", numYears, homeworld, systems);
			// Appends one sentence per HIGH or LOW culture bias, taken from the chatter box's
			// library-format culture description.
			foreach (var culture in cultures)
            {
				if (culture.Value == AgentTemplate.Biases.HIGH || culture.Value == AgentTemplate.Biases.LOW)
                {
					RelativeDescriptionQualifiers descriptionValue = culture.Value == AgentTemplate.Biases.HIGH ? RelativeDescriptionQualifiers.HIGH : RelativeDescriptionQualifiers.LOW;
					stringBuilder.Append(cb.GetCultureDescription(ChatFormat.LIBRARY, descriptionValue, culture.Key.dimensionType) + ". ");
                }
            }
			template.desc = stringBuilder.ToString();
        }
		else if (baseTemplate.baseAgentType != AgentTemplate.AgentClasses.UNDEFINED)
        {
			// Keeps the base name when it has one, otherwise "Species " plus a number from 10000
			// to 99998, since the upper bound is exclusive.
			template.name = baseTemplate.name ?? "Species " + UnityEngine.Random.Range(10000, 99999);
			template.desc = "A description will be generated based on culture and vawg biases";
        }
		// When false, the template is returned without being recorded in the domain model.
		if (registerTemplate)
		{
			GetGameModel<DomainGameModel>().RegisterGeneratedTemplate(template);
		}
		return template;
	}

	/// <summary>
	/// Derives TYPE_B, C and D from an evolved TYPE_A. POSSESSED types take the separate
	/// MorphHorror path. Otherwise B swaps one offense effect, C accumulates A's and B's offense
	/// weights, D keeps two effects, and the variant-specific Morph method then adds features.
	/// Variants with no case in the switch keep only these effect changes.
	/// </summary>
	public List<AgentTemplate> GenerateMorphologies(AgentTemplate typeA)
	{
		// Runs before any morph step, and several of those steps generate artifacts through
		// MarketManager.
		MarketManager.Initialise();
		if (typeA.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
		{
			return MorphHorror(typeA);
		}
		//TYPE B
		var typeBFeatureDoubleBoost = typeA.ParentTemplate.damageEffectOffenseWeights.Take(3).ToDictionary(kvp=>kvp.Key,val=>val.Value);
		AgentTemplate typeB = EvolveAgent(typeA,true,AgentTemplate.Morphologies.TYPE_B);
		// B loses a random existing offense effect and gains a pool effect it lacks; if every pool
		// effect is already present, B is left unchanged.
		TryChangeEffectPreference(typeB, true, typeBFeatureDoubleBoost);
		//TYPE C
		AgentTemplate typeC = EvolveAgent(typeA, true, AgentTemplate.Morphologies.TYPE_C);
		// A missing key starts at 100 before the weight is added, and a key present in both A and
		// B is added twice. For example, if C, A and B each hold effect X at 30, X ends at 90, and
		// an effect only in B at 40 ends at 140.
		foreach (var effect in typeA.damageEffectOffenseWeights.Concat(typeB.damageEffectOffenseWeights))
        {
			if (!typeC.damageEffectOffenseWeights.ContainsKey(effect.Key))
            {
				typeC.damageEffectOffenseWeights.Add(effect.Key, 100);
            }
			typeC.damageEffectOffenseWeights[effect.Key] += effect.Value;
        }
		// Then one pool effect that C still lacks is added at 100, chosen at random by the
		// shuffle; the loop stops after the first.
		foreach (var feature in typeBFeatureDoubleBoost.Shuffle())
        {
			if (!typeC.damageEffectOffenseWeights.ContainsKey(feature.Key))
            {
				typeC.damageEffectOffenseWeights.Add(feature.Key, 100);
				break;
            }
        }
		//TYPE D
		AgentTemplate typeD = EvolveAgent(typeC, true, AgentTemplate.Morphologies.TYPE_D);
		// D's effects are rebuilt from scratch: one weighted pick from B's and C's combined
		// entries, plus a second weighted pick from the pool excluding the first key, so D holds
		// two different effects.
		typeD.damageEffectOffenseWeights.Clear();
		var typeDEffect1 = typeB.damageEffectOffenseWeights.Concat(typeC.damageEffectOffenseWeights).RandomElementByWeight(kvp => kvp.Value);
		var typeDEffect2 = typeBFeatureDoubleBoost.Where(kvp=>kvp.Key != typeDEffect1.Key).RandomElementByWeight(kvp => kvp.Value);
		typeD.damageEffectOffenseWeights.Add(typeDEffect1.Key, typeDEffect1.Value);
		typeD.damageEffectOffenseWeights.Add(typeDEffect2.Key, typeDEffect2.Value);
		// The variant morph receives all four templates and mutates them in place, including
		// typeA.
		switch (typeA.baseVariantType)
        {
			case AgentTemplate.AgentVariants.ENHANCED:
				MorphSupersoldier(typeA, typeB, typeC, typeD);
				break;
			case AgentTemplate.AgentVariants.CRITTER:
				MorphCritter(typeA, typeB, typeC, typeD);
				break;
			case AgentTemplate.AgentVariants.DISEASED:
				MorphDiseased(typeA, typeB, typeC, typeD);
				break;
			case AgentTemplate.AgentVariants.GHOST:
				MorphSpectre(typeA, typeB, typeC, typeD);
				break;
		}
		return new List<AgentTemplate> { typeB, typeC, typeD };
	}

	/// <summary>
	/// Applies one feature change. Only the armour, detection, resistance and stealth changes use
	/// the quality; NONE and RANGE_ATTACK do nothing.
	/// </summary>
	private void DoFeatureChange(FeatureChange feature, AgentTemplate t, MarketManager.Quality qual)
    {
		switch (feature)
        {
			case FeatureChange.NONE:
			case FeatureChange.RANGE_ATTACK:
				return;
			case FeatureChange.ARMOUR:
				BoostArmour(t, qual);
				break;
			case FeatureChange.DETECTION:
				AddDetection(t, qual);
				break;
			case FeatureChange.GROW:
				ChangeSize(t, CharacteristicsManager.AgentSizes.LARGE);
				break;
			case FeatureChange.MELEE_ATTACK:
				AddMelee(t);
				break;
			case FeatureChange.MOTILITY:
				ChangeMotility(t);
				break;
			case FeatureChange.RESISTANCE:
				BoostResistance(t, qual);
				break;
			case FeatureChange.SHRINK:
				ChangeSize(t, CharacteristicsManager.AgentSizes.SMALL);
				break;
			case FeatureChange.STEALTH:
				AddCamoflage(t, qual);
				break;
		}
    }

	/// <summary>
	/// Adds one offense effect from damageEffects that the template lacks, chosen by weight, and
	/// can remove a random existing effect first. Returns the added label, or null when the input
	/// is empty or offers nothing new.
	/// </summary>
	private ArtifactTemplateManager.DamageEffects? TryChangeEffectPreference(AgentTemplate t, bool replaceAnEffect, Dictionary<DamageEffect,int> damageEffects)
    {
		var effects = damageEffects;
		if (effects.Any())
		{
			var newFeature = effects.Where(kvp => !t.damageEffectOffenseWeights.ContainsKey(kvp.Key));
			if (!newFeature.Any())
			{
				return null;
			}
			var option = newFeature.RandomElementByWeight(v => v.Value);
			if (replaceAnEffect)
			{
				var toRemove = t.damageEffectOffenseWeights.Keys.Random();
				if (toRemove != null)
				{
					t.damageEffectOffenseWeights.Remove(toRemove);
				}
			}
			t.damageEffectOffenseWeights.Add(option.Key, option.Value);
			return option.Key.label;
		}
		return null;
	}

	/// <summary>
	/// Marks which changes fit the template. STEALTH fits when it has no stealth and DETECTION
	/// exactly when it has stealth; RESISTANCE and ARMOUR fit together when it has no resistance.
	/// MOTILITY fits any class but MUTANT, MELEE_ATTACK fits range-only attackers and RANGE_ATTACK
	/// melee-only ones. GROW fits SMALL and SHRINK fits LARGE. The list follows enum order, and
	/// callers shuffle it.
	/// </summary>
	private List<FeatureChange> TryMatchFeatureChange(AgentTemplate t)
    {
		Dictionary<FeatureChange, bool> kvp = new Dictionary<FeatureChange, bool>();
		foreach (FeatureChange value in Enum.GetValues(typeof(FeatureChange)))
        {
			kvp.Add(value, false);
        }
		kvp[FeatureChange.STEALTH] = !HasStealth(t);
		kvp[FeatureChange.DETECTION] = !kvp[FeatureChange.STEALTH];
		kvp[FeatureChange.MOTILITY] = t.baseAgentType!= AgentTemplate.AgentClasses.MUTANT;
		kvp[FeatureChange.RESISTANCE] = !HasResistance(t);
		kvp[FeatureChange.ARMOUR] = kvp[FeatureChange.RESISTANCE];
		kvp[FeatureChange.MELEE_ATTACK] = HasRangeAndNotMeleeOrViceVersa(t, true);
		kvp[FeatureChange.RANGE_ATTACK] = HasRangeAndNotMeleeOrViceVersa(t, false);
		// Size is judged on the first size weight entry only, and First throws if there is none.
		kvp[FeatureChange.GROW] = t.bodySizeWeights.First().Key.type == CharacteristicsManager.AgentSizes.SMALL;
		kvp[FeatureChange.SHRINK] = t.bodySizeWeights.First().Key.type == CharacteristicsManager.AgentSizes.LARGE;
		return kvp.Where(f => f.Value == true).Select(f => f.Key).ToList();
	}

	/// <summary>
	/// Suit wearers get each accessible SUIT artifact modified with the given method and effect
	/// vulnerabilities at factor 0.5; other templates get them appended to their skin vulnerability
	/// lists.
	/// </summary>
	private void IntroduceVulnerabilities(AgentTemplate t, List<ArtifactTemplateManager.DamageMethods> armour, List<ArtifactTemplateManager.DamageEffects> resists)
    {
		if (t.canWearSuit)
        {
			foreach (var icon in t.accessibleArtifacts.Where(a=>a.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)))
            {
				MarketManager.ModSuitForVulnerability(icon.Key, armour, resists, 0.5f);
            }
        }
		else
        {
			t.bodyPartSkinEffectVulnerabilities.AddRange(resists);
			t.bodyPartSkinMethodVulnerabilities.AddRange(armour);
        }
    }

	/// <summary>
	/// Wielders lose their PASSIVE artifacts and gain an optical sensor at weight 100, with a 50%
	/// chance of an extra scent, thermal or sound type; the filtered copy replaces
	/// accessibleArtifacts. Non-wielders gain, once, a random augment body part whose components
	/// give a positive minimum to one of the four detection types; if none exists, this throws.
	/// </summary>
	private void AddDetection(AgentTemplate t, MarketManager.Quality qual)
	{
		if (t.canWieldArtifacts)
		{
			var dict = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			var detectionType = (int)ArtifactTemplateManager.DetectionTypes.OPTICAL;
			ArtifactTemplateManager.DetectionTypes? penetration = null;
			if (Coin.Toss())
			{
				penetration = NumericUtilities.Random(new List<ArtifactTemplateManager.DetectionTypes> { ArtifactTemplateManager.DetectionTypes.SCENT,
					ArtifactTemplateManager.DetectionTypes.THERMAL,
					ArtifactTemplateManager.DetectionTypes.SOUND });
			}
			ArtifactGameModel item = MarketManager.GenerateNewSensor((ArtifactTemplateManager.DetectionTypes)detectionType, penetration, qual, false);
			dict.Add(item, 100);
			t.accessibleArtifacts = dict;
		}
		else
		{
			var sensitivityOptions = new HashSet<ArtifactTemplateManager.DetectionTypes>
			{
				ArtifactTemplateManager.DetectionTypes.OPTICAL,
				ArtifactTemplateManager.DetectionTypes.SCENT,
				ArtifactTemplateManager.DetectionTypes.SOUND,
				ArtifactTemplateManager.DetectionTypes.THERMAL
			};
			var sensitivity = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.Where(a=>a.bodyPartCategory!=null&&a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.AUGMENT).SelectMany(a=>a.components,(a,c)=>new{a,c}).SelectMany(a=>a.c.detectionTypeMinMax,(a,dt)=>new{a,dt}).Where(a=> sensitivityOptions.Contains(a.dt.Key.label) && a.a.c.detectionTypeMinMax[a.dt.Key][0] > 0).Select(a=>a.a.a).Random();
			if (sensitivity == null)
            {
				throw new Exception("Could not find a sensitivity");
            }
			if (!t.bodyAugments.ContainsKey(sensitivity))
			{
				t.bodyAugments.Add(sensitivity, 1);
			}
		}
	}

	/// <summary>
	/// Replaces all size weights with the single body size of that type at weight 100; First throws
	/// if no such size exists.
	/// </summary>
	private void ChangeSize(AgentTemplate t, CharacteristicsManager.AgentSizes toSize)
    {
		t.bodySizeWeights.Clear();
		t.bodySizeWeights.Add(Singleton<RootTemplateManager>.Instance.characteristics.bodySizes.First(b=>b.type==toSize), 100);
	}

	/// <summary>
	/// Wielders lose PASSIVE artifacts and gain a shield against one random damage method.
	/// Non-wielders swap every skin preference for one random skin template that fits their first
	/// body composition and whose components' defensive method minimums sum to at least 4, with the
	/// two named plain skins excluded. Defensive skin component mods are then stacked on top.
	/// </summary>
	private void BoostArmour(AgentTemplate t, MarketManager.Quality qual)
	{
		if (t.canWieldArtifacts)
		{
			var dict = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			ArtifactGameModel shield = MarketManager.GenerateNewShield(EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>(), null, qual);
			dict.Add(shield, 100);
			t.accessibleArtifacts = dict;
		}
		else
		{
			//find natural template
			var damageBodyPart = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN && 
			a.bodyCompositionCategory.Contains(t.bodyCompositionWeights.First().Key) && a.components.SelectMany(c => c.defensiveDamageMethodMinMax.Values).Sum(x => x[0]) >= 4 && a.name != "Skin" && a.name != "Camoflaged skin").Random();
			//remove old templates; they are replaced
			foreach(var t1 in t.bodyPartTemplatePreferences.Select(a=>a.Key).Where(a=>a.bodyPartCategory!=null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).ToList())
            {
				t.bodyPartTemplatePreferences.Remove(t1);
            }
			//add new template
			if (!t.bodyPartTemplatePreferences.ContainsKey(damageBodyPart))
			{
				t.bodyPartTemplatePreferences.Add(damageBodyPart, 100);
			}
			//find component templates for skin greater than x
			List<ComponentTemplate> bestMethodModder = new List<ComponentTemplate>();
			List<ComponentTemplate> bestEffectModder = new List<ComponentTemplate>();
			// Collects DEFENSE-slot component templates that affect exactly one damage effect, or
			// exactly one damage method, with a positive minimum; a component can land in both
			// lists.
			foreach (var comp in Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates)
			{
				if (comp.attachmentPointsRequiredMinMax.ContainsKey(Singleton<RootTemplateManager>.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
				{
					var defEffects = comp.defensiveDamageEffectMinMax;
					if (defEffects.Keys.Count == 1)
					{
						if (defEffects.Values.Sum(minmax => minmax[0]) > 0)
						{
							bestEffectModder.Add(comp);
						}
					}
					var defMethods = comp.defensiveDamageMethodMinMax;
					if (defMethods.Keys.Count == 1)
					{
						if (defMethods.Values.Sum(minmax => minmax[0]) > 0)
						{
							bestMethodModder.Add(comp);
						}
					}
				}
			}
			// At least one effect component is required, but an empty method list is allowed here.
			if (!bestEffectModder.Any())
			{
				throw new Exception("Could not find defensive component template for boost armour on " + t.Morphology);
			}
			//roll additional optionals determined by OR
			foreach (var comp1 in bestEffectModder)
			{
				// Copies per effect component by morphology: B gets 0–1, C 1–2 and D 2–3, because
				// Range's upper bound is exclusive; TYPE_A and other morphologies get none.
				int numToAdd = 0;
				if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
                {
					numToAdd = UnityEngine.Random.Range(0, 2);
                }
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
                {
					numToAdd = UnityEngine.Random.Range(1, 3);
                }
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
				{
					numToAdd = UnityEngine.Random.Range(2, 4);
				}
				for (int i = 0; i < numToAdd; i++)
				{
					t.bodyPartSkinComponentMods.Add(comp1);
				}
			}
			foreach (var comp1 in bestMethodModder)
			{
				// Copies per method component: B gets 0–1, C 1–2, and D exactly 2, since Range(2,
				// 3) can only return 2.
				int numToAdd = 0;
				if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
				{
					numToAdd = UnityEngine.Random.Range(0, 2);
				}
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
				{
					numToAdd = UnityEngine.Random.Range(1, 3);
				}
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
				{
					numToAdd = UnityEngine.Random.Range(2, 3);
				}
				for (int i = 0; i < numToAdd; i++)
				{
					t.bodyPartSkinComponentMods.Add(comp1);
				}
			}
		}
	}

	/// <summary>
	/// Wielders drop their PRIMARY artifacts and gain a LOW-quality melee weapon. Its damage effect
	/// is a weighted pick from the template's offense effects, or a random non-BASE effect if it
	/// has none. DISEASED non-wielders are left unchanged.
	/// </summary>
	private void AddMelee(AgentTemplate t)
    {
		if (t.canWieldArtifacts)
        {
			var dict = t.accessibleArtifacts.Where(kvp=>!kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			var method = (int)ArtifactTemplateManager.DamageMethods.MELEE;
			var dDmgEff = ArtifactTemplateManager.DamageEffects.BASE;
			if (t.damageEffectOffenseWeights.Any())
			{
				KeyValuePair<DamageEffect, int> dmgEff = t.damageEffectOffenseWeights.RandomElementByWeight(kvp => kvp.Value);
				dDmgEff = dmgEff.Key.label;
			}
			else
            {
				dDmgEff = Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE).Random();
			}
			var newIte = MarketManager.GenerateNewWeapon((ArtifactTemplateManager.DamageMethods)method, dDmgEff, MarketManager.Quality.LOW, false);
			dict.Add(newIte,100);
			t.accessibleArtifacts = dict;
		}
		else
        {
			if (t.baseVariantType==AgentTemplate.AgentVariants.DISEASED)
            {
				return;
            }
			var forClass = t.Morphology;
			//get highest damaging superior part
			var bestPart = t.bodyPartTemplatePreferences.Where(bp => bp.Key.bodyPartCategory != null).Select(bp => new {bp,totalPenet = bp.Key.components.SelectMany(c=>c.offensiveDamageMethodMinMax.Values).Sum(x=>x[0])}).Select(a => new {a, totalEffect = a.bp.Key.components.SelectMany(c => c.offensiveDamageEffectMinMax.Values).Sum(x => x[0]) }).Select(a=>new {a, totalDamage= a.a.totalPenet + a.totalEffect}).Where(a=>a.totalDamage > 0).OrderByDescending(a=>a.totalDamage).Select(a=>new {a.a.a.bp,a.totalDamage}).FirstOrDefault();
			if (bestPart == null)
            {
				throw new Exception("Cannot find a strong damage part on " + forClass);
            }
			var bestPartTemplateToModify = bestPart.bp.Key;
			var damageToBeat = bestPart.totalDamage;
			//narrow templates using the preferences
			var rangeParts = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.Where(a=>a.bodyPartCategory!=null && a.equipTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).Select(a => new { a, damageOverExisting = a.TotalOffensiveDamageRating() - damageToBeat }).Where(a=>a.damageOverExisting > 0).OrderBy(a=>a.damageOverExisting).Select(a=>a.a);
			var bestPartTemplateToBe = bestPartTemplateToModify;
			if (rangeParts.Any())
            {
				t.bodyPartTemplatePreferences.Remove(bestPart.bp.Key);
				bestPartTemplateToBe = rangeParts.First();
				t.bodyPartTemplatePreferences.Add(bestPartTemplateToBe, 100);
            }
			// Weapon effect components by morphology: B gets 2, C 4 and D 6, others none. Each
			// effect is drawn on its own, so repeats are possible.
			int numToAdd = 0;
			if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
            {
				numToAdd = 2;
			}
			else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
			{
				numToAdd = 4;
			}
			else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
			{
				numToAdd = 6;
			}
			List<ArtifactTemplateManager.DamageEffects> effectChoice = new List<ArtifactTemplateManager.DamageEffects>();
			for (int i = 0; i < numToAdd; i++)
			{
				if (t.damageEffectOffenseWeights.Any())
                {
					effectChoice.Add(t.damageEffectOffenseWeights.RandomElementByWeight(kvp => kvp.Value).Key.label);
                }
                else
                {
					effectChoice.Add(Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE).Random());
				}
            }
			//find melee effect templates, then add them to the bodypartcomponent selections
			foreach(var e in effectChoice)
            {
				// Takes the first WEAPONS-slot component whose only offensive effect is the chosen
				// one, with a positive minimum; if there is none, this throws.
				var template = Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(Singleton<RootTemplateManager>.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS])).Select(c => new { c, dEffects = c.offensiveDamageEffectMinMax }).Where(a => a.dEffects.Count == 1 && a.dEffects.Any(de => de.Key.label == e) && a.dEffects.Values.Sum(minmax => minmax[0]) > 0).Select(a => a.c).FirstOrDefault();
				if (template == null)
				{
					throw new Exception("Could not find component template when adding body melee part " + e);
				}
				t.bodyPartWeaponComponentMods.Add(template);
			}
		}
	}

	/// <summary>
	/// Wielders drop PASSIVE artifacts and gain a shield against one random damage effect.
	/// Non-wielders swap skin preferences for a skin template whose defensive effect minimums sum
	/// to at least 4, then stack defensive method components.
	/// </summary>
	private void BoostResistance(AgentTemplate t, MarketManager.Quality qual)
	{
		if (t.canWieldArtifacts)
		{
			var dict = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			ArtifactGameModel shield = MarketManager.GenerateNewShield(null, EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(), qual);
			dict.Add(shield, 100);
			t.accessibleArtifacts = dict;
		}
		else
		{
			//find natural template
			var bestDefensiveMethod = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.Where(a =>
			a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN &&
			a.bodyCompositionCategory.Contains(t.bodyCompositionWeights.First().Key) && a.components.SelectMany(c => c.defensiveDamageEffectMinMax.Values).Sum(x => x[0]) >= 4 && a.name != "Skin" && a.name != "Camoflaged skin").Random();
			//remove old templates; they are replaced
			foreach (var t1 in t.bodyPartTemplatePreferences.Select(a => a.Key).Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).ToList())
			{
				t.bodyPartTemplatePreferences.Remove(t1);
			}
			//add new template
			if (!t.bodyPartTemplatePreferences.ContainsKey(bestDefensiveMethod))
			{
				t.bodyPartTemplatePreferences.Add(bestDefensiveMethod, 100);
			}
			//find component templates for skin greater than x
			List<ComponentTemplate> bestMethodModder = new List<ComponentTemplate>();
			List<ComponentTemplate> bestEffectModder = new List<ComponentTemplate>();
			foreach (var comp in Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates)
			{
				if (comp.attachmentPointsRequiredMinMax.ContainsKey(Singleton<RootTemplateManager>.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE]))
				{
					var defEffects = comp.defensiveDamageEffectMinMax;
					if (defEffects.Keys.Count == 1)
					{
						if (defEffects.Values.Sum(minmax => minmax[0]) > 0)
						{
							bestEffectModder.Add(comp);
						}
					}
					var defMethods = comp.defensiveDamageMethodMinMax;
					if (defMethods.Keys.Count == 1)
					{
						if (defMethods.Values.Sum(minmax => minmax[0]) > 0)
						{
							bestMethodModder.Add(comp);
						}
					}
				}
			}
			// Both component lists must be non-empty here, otherwise this throws.
			if (!bestEffectModder.Any() || !bestMethodModder.Any())
			{
				throw new Exception("Could not find defensive component template for boost resistance on " + t.Morphology);
			}
			//roll additional optionals determined by OR
			foreach (var comp1 in bestMethodModder)
			{
				// Copies per method component: B gets 1–2, C 2–3 and D 3–4; other morphologies get
				// none.
				int numToAdd = 0;
				if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
				{
					numToAdd = UnityEngine.Random.Range(1, 3);
				}
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
				{
					numToAdd = UnityEngine.Random.Range(2, 4);
				}
				else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
				{
					numToAdd = UnityEngine.Random.Range(3, 5);
				}
				for (int i = 0; i < numToAdd; i++)
				{
					t.bodyPartSkinComponentMods.Add(comp1);
				}
			}
		}
	}

	/// <summary>
	/// A non-aerial motility becomes AERIAL, and an aerial one becomes FLAT or SUBAQUATIC by coin.
	/// The result replaces all motility weights at weight 100.
	/// </summary>
	private void ChangeMotility(AgentTemplate t)
    {
		var changeTo = CharacteristicsManager.AgentMotilities.AERIAL;
		foreach (var motility in t.motilityWeights)
        {
			if (motility.Key.type == CharacteristicsManager.AgentMotilities.AERIAL)
            {
				changeTo = Coin.Toss() ? CharacteristicsManager.AgentMotilities.FLAT : CharacteristicsManager.AgentMotilities.SUBAQUATIC;
            }
        }
		t.motilityWeights.Clear();
		t.motilityWeights.Add(Singleton<RootTemplateManager>.Instance.characteristics.motilities.First(b => b.type == changeTo), 100);
	}

	/// <summary>
	/// Wielders drop PASSIVE artifacts and gain an optical cloak, with a 50% chance of an extra
	/// scent, thermal or sound type. Non-wielders swap all skin preferences for a random skin
	/// template whose stealth minimums sum below zero, the same negative-means-stealthy reading
	/// HasStealth uses.
	/// </summary>
	private void AddCamoflage(AgentTemplate t, MarketManager.Quality qual)
    {
		if (t.canWieldArtifacts)
		{
			var dict = t.accessibleArtifacts.Where(kvp => !kvp.Key.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PASSIVE)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			var sensitivitySupply = (int)ArtifactTemplateManager.DetectionTypes.OPTICAL;
			ArtifactTemplateManager.DetectionTypes? penetration = null;
			if (Coin.Toss())
			{
				penetration = NumericUtilities.Random(new List<ArtifactTemplateManager.DetectionTypes> { ArtifactTemplateManager.DetectionTypes.SCENT,
					ArtifactTemplateManager.DetectionTypes.THERMAL,
					ArtifactTemplateManager.DetectionTypes.SOUND });
			}
			ArtifactGameModel item = MarketManager.GenerateNewCloak((ArtifactTemplateManager.DetectionTypes)sensitivitySupply, penetration, qual);
			dict.Add(item, 100);
			t.accessibleArtifacts = dict;
		}
		else
		{
			//find natural template
			var camoStealthBodyPart = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates.Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN && 
			a.components.SelectMany(c => c.stealthTypeMinMax.Values).Sum(x => x[0]) < 0).Random();
			//remove old templates; they are replaced
			foreach (var t1 in t.bodyPartTemplatePreferences.Select(a => a.Key).Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN).ToList())
			{
				t.bodyPartTemplatePreferences.Remove(t1);
			}
			//add new template
			if (!t.bodyPartTemplatePreferences.ContainsKey(camoStealthBodyPart))
			{
				t.bodyPartTemplatePreferences.Add(camoStealthBodyPart, 100);
			}
		}
	}

	/// <summary>
	/// Collects the damage methods the template has at all, from artifact bonus keys for wielders
	/// or component method entries for others, whatever their values. With rangeOnly true it
	/// returns true for BALLISTIC or BEAM without MELEE; with false it returns true for MELEE
	/// without either. Mixed or absent methods give false.
	/// </summary>
	private bool HasRangeAndNotMeleeOrViceVersa(AgentTemplate t, bool rangeOnly)
    {
		bool range = false;
		bool melee = false;
		if (t.canWieldArtifacts)
		{
			foreach (var icon in t.accessibleArtifacts.Keys.ToList())
			{
				foreach (var offense in icon.GetOffensiveDamageMethodBonuses())
				{
					if (offense.Key == ArtifactTemplateManager.DamageMethods.MELEE)
					{
						melee = true;
					}
					else if (offense.Key == ArtifactTemplateManager.DamageMethods.BALLISTIC)
					{
						range = true;
					}
					else if (offense.Key == ArtifactTemplateManager.DamageMethods.BEAM)
					{
						range = true;
					}
				}
			}
		}
		else
		{
			foreach (var partKVP in t.bodyPartTemplatePreferences)
			{
				foreach (var compTemplate in partKVP.Key.components)
				{
					foreach (var damageMethodOff in compTemplate.offensiveDamageMethodMinMax)
					{
						var method = damageMethodOff.Key.label;
						if (method == ArtifactTemplateManager.DamageMethods.MELEE)
						{
							melee = true;
						}
						else if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC)
						{
							range = true;
						}
						else if (method == ArtifactTemplateManager.DamageMethods.BEAM)
						{
							range = true;
						}
					}
				}
			}
		}
		if (rangeOnly && (range && !melee))
		{
			return true;
		}
		if (!rangeOnly && (melee && !range))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when any non-suit artifact's defensive effect bonuses sum above zero for wielders, or
	/// when any body component has a positive minimum defensive effect for others.
	/// </summary>
	private bool HasResistance(AgentTemplate t)
    {
		if (t.canWieldArtifacts)
		{
			foreach (var icon in t.accessibleArtifacts.Keys.ToList())
			{
				if (!icon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT))
				{
					if (icon.GetDefensiveDamageEffectBonuses().Values.Sum() > 0)
					{
						return true;
					}
				}
			}
		}
		else
		{
			foreach (var partKVP in t.bodyPartTemplatePreferences)
			{
				foreach (var compTemplate in partKVP.Key.components)
				{
					var defensive = compTemplate.defensiveDamageEffectMinMax;
					foreach (var kvp in defensive)
					{
						if (kvp.Value[0] > 0)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
    }

	/// <summary>
	/// Stealth is read as a negative value: either a non-null artifact stealth profile summing
	/// below zero, or a body component stealth minimum below zero.
	/// </summary>
	private bool HasStealth(AgentTemplate t)
    {
		if (t.canWieldArtifacts)
		{
			foreach (var icon in t.accessibleArtifacts.Keys.ToList())
			{
				var stealthBonuses = icon.GetStealthProfile();
				if (stealthBonuses != null && stealthBonuses.Values.Sum() < 0)
				{
					return true;
				}
			}
		}
		else
		{
			foreach (var partKVP in t.bodyPartTemplatePreferences)
			{
				foreach (var compTemplate in partKVP.Key.components)
				{
					var detectionTypesAndSens = compTemplate.stealthTypeMinMax;
					foreach (var kvp in detectionTypesAndSens)
					{
						if (kvp.Value[0] < 0)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Flips the first HIGH or LOW among the HORROR, MYSTERY and BRUTALITY characteristic biases,
	/// in random order. It stops after one flip and changes nothing if none is HIGH or LOW.
	/// </summary>
	private void TryChangeCharacteristic(AgentTemplate t)
	{
		//only do certain dims, as this indicates receptiveness to being touched, etc
		//we are saying these things if probing a Morphology1, we also often understand
		//why a variant is different
		foreach (var dim in t.characteristicBiases.Keys.Where(k=>k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.HORROR ||
		k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY || k.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY).Shuffle().ToList())
		{
			if (t.characteristicBiases[dim] == AgentTemplate.Biases.HIGH)
			{
				t.characteristicBiases[dim] = AgentTemplate.Biases.LOW;
				return;
			}
			else if (t.characteristicBiases[dim] == AgentTemplate.Biases.LOW)
			{
				t.characteristicBiases[dim] = AgentTemplate.Biases.HIGH;
				return;
			}
		}
	}

	/// <summary>
	/// Each attribute gets a 50% chance on its own; when it hits a LOW or GENERATE bias, that bias
	/// becomes HIGH and its range scales by 1.25, rounded up, so 8–12 becomes 10–15.
	/// maxVAWGAllocation scales on every such change, so two changes turn 20 into 25 and then 32.
	/// </summary>
	private void BiasVAWGToHigh(AgentTemplate t)
    {
		foreach (var kvp in t.AttributeBiases.Keys.Shuffle().ToList())
		{
			if (Coin.Toss())
			{
				if (t.AttributeBiases[kvp] == AgentTemplate.Biases.LOW || t.AttributeBiases[kvp] == AgentTemplate.Biases.GENERATE)
				{
					t.AttributeBiases[kvp] = AgentTemplate.Biases.HIGH;
					// MinMaxAttributes is a per-template copy, since EvolveAgent copies the
					// arrays.
					t.MinMaxAttributes[kvp][0] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][0] * 1.25f);
					t.MinMaxAttributes[kvp][1] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][1] * 1.25f);
					t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);
				}
			}
		}
    }

	/// <summary>
	/// Flips the first HIGH or LOW attribute in shuffled order. HIGH to LOW scales the range by
	/// 0.75, rounded up (10–15 becomes 8–12), and leaves maxVAWGAllocation alone; LOW to HIGH
	/// scales by 1.25 and raises the allocation. With no HIGH or LOW attribute, a random one is set
	/// to HIGH with the same 1.25 scaling.
	/// </summary>
	private void TryChangeVAWG(AgentTemplate t)
	{
		var randomAttrs = t.AttributeBiases.Keys.Shuffle().ToList();
		bool isTouched = false;
		foreach (var kvp in randomAttrs)
		{
			if (t.AttributeBiases[kvp] == AgentTemplate.Biases.HIGH)
			{
				t.AttributeBiases[kvp] = AgentTemplate.Biases.LOW;
				t.MinMaxAttributes[kvp][0] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][0] * 0.75f);
				t.MinMaxAttributes[kvp][1] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][1] * 0.75f);
				isTouched = true;
				break;
			}
			else if (t.AttributeBiases[kvp] == AgentTemplate.Biases.LOW)
			{
				t.AttributeBiases[kvp] = AgentTemplate.Biases.HIGH;
				t.MinMaxAttributes[kvp][0] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][0] * 1.25f);
				t.MinMaxAttributes[kvp][1] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][1] * 1.25f);
				t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);
				isTouched = true;
				break;
			}
		}
		if (!isTouched)
        {
			var kvp = randomAttrs.Random();
			t.AttributeBiases[kvp] = AgentTemplate.Biases.HIGH;
			t.MinMaxAttributes[kvp][0] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][0] * 1.25f);
			t.MinMaxAttributes[kvp][1] = Mathf.CeilToInt(t.MinMaxAttributes[kvp][1] * 1.25f);
			t.maxVAWGAllocation = Mathf.CeilToInt(t.maxVAWGAllocation * 1.25f);
		}
	}

	/// <summary>
	/// Adds weapon effect components drawn from the offense effects (B 2, C 4, D 6), then repeats
	/// one "Minor"-named melee method component (B 1, C 2, D 3). The method component is looked up,
	/// and its absence throws, even when the repeat count is zero.
	/// </summary>
	public void AddToExistingMelee(AgentTemplate t)
    {
		int numToAdd = 0;
		int numMethodMultiple = 0;
		if (t.Morphology == AgentTemplate.Morphologies.TYPE_B)
		{
			numToAdd = 2;
			numMethodMultiple = 1;
		}
		else if (t.Morphology == AgentTemplate.Morphologies.TYPE_C)
		{
			numToAdd = 4;
			numMethodMultiple = 2;
		}
		else if (t.Morphology == AgentTemplate.Morphologies.TYPE_D)
		{
			numToAdd = 6;
			numMethodMultiple = 3;
		}
		List<ArtifactTemplateManager.DamageEffects> effectChoice = new List<ArtifactTemplateManager.DamageEffects>();
		for (int i = 0; i < numToAdd; i++)
		{
			if (t.damageEffectOffenseWeights.Any())
			{
				effectChoice.Add(t.damageEffectOffenseWeights.RandomElementByWeight(kvp => kvp.Value).Key.label);
			}
			else
			{
				effectChoice.Add(Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE).Random());
			}
		}
		//find melee effect templates, then add them to the bodypartcomponent selections
		foreach (var e in effectChoice)
		{
			var template = Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(Singleton<RootTemplateManager>.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS])).Select(c => new { c, dEffects = c.offensiveDamageEffectMinMax }).Where(a => a.dEffects.Count == 1 && a.dEffects.Any(de => de.Key.label == e) && a.dEffects.Values.Sum(minmax => minmax[0]) > 0).Select(a => a.c).FirstOrDefault();
			if (template == null)
			{
				throw new Exception("Could not find component template when adding body melee part " + e);
			}
			t.bodyPartWeaponComponentMods.Add(template);
		}

		var templateMethod = Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates.Where(c => c.attachmentPointsRequiredMinMax.ContainsKey(Singleton<RootTemplateManager>.Instance.artifacts.slotTypes[ArtifactTemplateManager.AttachmentTypes.WEAPONS]) && c.name.StartsWith("Minor")).Select(c => new { c, dMethods = c.offensiveDamageMethodMinMax }).Where(a => a.dMethods.Count == 1 && a.dMethods.Any(de => de.Key.label == ArtifactTemplateManager.DamageMethods.MELEE) && a.dMethods.Values.Sum(minmax => minmax[0]) > 0).Select(a => a.c).FirstOrDefault();
		if (templateMethod == null)
		{
			throw new Exception("Could not find method component template");
		}
		for (int i = 0; i < numMethodMultiple; i++)
		{
			t.bodyPartWeaponComponentMods.Add(templateMethod);
		}
	}

	/// <summary>
	/// Handles the POSSESSED variant. It changes typeA itself by adding melee, then builds B and D
	/// from the first HORROR base template and C from the modified typeA. B gains low detection and
	/// melee components. C gets detection or camouflage, melee, and armour or resistance, all at
	/// medium quality. D gets high detection, medium armour or resistance, HUGE size and melee
	/// components.
	/// </summary>
	public List<AgentTemplate> MorphHorror(AgentTemplate typeA)
	{
		AddMelee(typeA);
		//Type B morphs
		AgentTemplate horror = Singleton<RootTemplateManager>.Instance.agents.GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants.HORROR).FirstOrDefault();
		if (horror == null)
        {
			throw new Exception("Could not find horror agent template");
        }
		// B and D come from the horror base rather than typeA, so they share none of typeA's
		// resolved choices.
		AgentTemplate typeB = EvolveAgent(horror, true, AgentTemplate.Morphologies.TYPE_B);
		AddDetection(typeB,MarketManager.Quality.LOW);
		AddToExistingMelee(typeB);
		//Type C morphs
		AgentTemplate typeC = EvolveAgent(typeA, true, AgentTemplate.Morphologies.TYPE_C);
		if (Coin.Toss())
        {
			AddDetection(typeC, MarketManager.Quality.MED);
		}
		else
        {
			AddCamoflage(typeC, MarketManager.Quality.MED);
		}
		AddMelee(typeC);
		if (Coin.Toss())
        {
			BoostArmour(typeC, MarketManager.Quality.MED);
		}
		else
        {
			BoostResistance(typeC, MarketManager.Quality.MED);
		}
		//Type D morphs (detection up, resistance/armour, size up, damage effect)
		AgentTemplate typeD = EvolveAgent(horror, true, AgentTemplate.Morphologies.TYPE_D);
		AddDetection(typeD, MarketManager.Quality.HIGH);
		if (Coin.Toss())
        {
			BoostArmour(typeD,MarketManager.Quality.MED);
		}
		else
        {
			BoostResistance(typeD,MarketManager.Quality.MED);
		}
		ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
		AddToExistingMelee(typeD);
		return new List<AgentTemplate> { typeB, typeC, typeD };
	}

	/// <summary>
	/// Spectre morphs. B flips one attribute, flips a characteristic only when RollD6 returns 6,
	/// applies matched features and gains melee components. C and D each get an optional size
	/// change and attribute boost plus detection, defence and melee components, and D gets both
	/// armour and resistance.
	/// </summary>
	public void MorphSpectre(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
	{
		//Type B morphs
		//2 random changes
		TryChangeVAWG(typeB);
		if (Dice.RollD6() == 6)
		{
			TryChangeCharacteristic(typeB);
		}
		// Two matched features are taken first and STEALTH is dropped afterwards, so B receives
		// zero, one or two changes.
		foreach (var feature in TryMatchFeatureChange(typeB).Shuffle().Take(2).Where(c=>c != FeatureChange.STEALTH))
		{
			DoFeatureChange(feature, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
		}
		AddToExistingMelee(typeB);
		//Type C morphs
		if (Coin.Toss())
        {
			ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeC);
		}
		AddToExistingMelee(typeC);
		AddDetection(typeC, MarketManager.Quality.MED);
		if (Coin.Toss())
		{
			BoostArmour(typeC, MarketManager.Quality.MED);
		}
		else
		{
			BoostResistance(typeC, MarketManager.Quality.MED);
		}
		//Type D morphs
		if (Coin.Toss())
        {
			ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeD);
		}
		AddDetection(typeD, MarketManager.Quality.HIGH);
		BoostArmour(typeD, MarketManager.Quality.MED);
		BoostResistance(typeD, MarketManager.Quality.MED);
		AddToExistingMelee(typeD);
		//Introduce weaknesses
		var meleeAndProj = Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)).Cast<ArtifactTemplateManager.DamageMethods>().Shuffle().Take(1);
		var effects = Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e=>e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);
		IntroduceVulnerabilities(typeA, meleeAndProj.ToList(), effects.ToList());
		IntroduceVulnerabilities(typeB, meleeAndProj.Shuffle().Take(1).ToList(), effects.Take(Coin.Toss() ? 0 : 1).ToList());
		IntroduceVulnerabilities(typeC, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
		IntroduceVulnerabilities(typeD, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
	}

	/// <summary>
	/// Diseased morphs. B flips an attribute, has a coin-toss characteristic flip, applies two
	/// matched features and records whether stealth or detection was among them. C gets optional
	/// changes, with camouflage or detection guaranteed when B had them. D gets optional size and
	/// attribute boosts, high-quality armour or resistance, and melee components.
	/// </summary>
	public void MorphDiseased(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
	{
		//Type B morphs
		TryChangeVAWG(typeB);
		if (Coin.Toss())
        {
			TryChangeCharacteristic(typeB);
		}
		var typeBFeatures = TryMatchFeatureChange(typeB).Shuffle().Take(2);
		bool hasStealth = false;
		bool hasDetection = false;
		foreach (var feature in typeBFeatures)
		{
			DoFeatureChange(feature, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
			if (feature == FeatureChange.STEALTH)
            {
				hasStealth = true;
			}
			else if (feature == FeatureChange.DETECTION)
            {
				hasDetection = true;
			}
		}
		AddToExistingMelee(typeB);
		//Type C morphs
		if (Coin.Toss())
        {
			ChangeSize(typeC, CharacteristicsManager.AgentSizes.LARGE);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeC);
		}
		if (Coin.Toss())
        {
			// AddMelee returns without change for DISEASED non-wielders, but AddToExistingMelee
			// has no such check.
			AddToExistingMelee(typeC);
		}
		// A STEALTH or DETECTION change on B guarantees the matching change here; otherwise it is
		// a coin toss.
		if (hasStealth || Coin.Toss())
        {
			AddCamoflage(typeC, MarketManager.Quality.MED);
		}
		if (hasDetection || Coin.Toss())
        {
			AddDetection(typeC, MarketManager.Quality.MED);
		}
		if (Coin.Toss())
        {
			BoostArmour(typeC, MarketManager.Quality.MED);
		}
		else
        {
			BoostResistance(typeC, MarketManager.Quality.MED);
		}
		//Type D morphs
		if (Coin.Toss())
        {
			ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeD);
		}
		if (Coin.Toss())
        {
			BoostArmour(typeD, MarketManager.Quality.HIGH);
		}
		else
        {
			BoostResistance(typeD, MarketManager.Quality.HIGH);
		}
		AddToExistingMelee(typeD);
		//Introduce weaknesses
		var meleeAndProj = Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)).Cast<ArtifactTemplateManager.DamageMethods>().Shuffle().Take(1);
		var effects = Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);
		IntroduceVulnerabilities(typeA, meleeAndProj.ToList(), effects.ToList());
		IntroduceVulnerabilities(typeB, meleeAndProj.Shuffle().Take(1).ToList(), effects.Take(Coin.Toss() ? 0 : 1).ToList());
		IntroduceVulnerabilities(typeC, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
		IntroduceVulnerabilities(typeD, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
	}

	/// <summary>
	/// Critter morphs. B gets the attribute flip, a possible characteristic flip and two matched
	/// features, but no melee step. C and D use AddMelee, which can replace the strongest body
	/// part. D gets both armour and resistance at high quality, and B's stealth or detection
	/// carries on to C and D.
	/// </summary>
	public void MorphCritter(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
	{
		//Type B morphs
		TryChangeVAWG(typeB);
		if (Dice.RollD6() == 6)
        {
			TryChangeCharacteristic(typeB);
		}
		var typeBFeatures = TryMatchFeatureChange(typeB).Shuffle().Take(2);
		bool hasStealth = false;
		bool hasDetection = false;
		foreach (var feature in typeBFeatures)
		{
			DoFeatureChange(feature, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
			if (feature == FeatureChange.STEALTH)
			{
				hasStealth = true;
			}
			else if (feature == FeatureChange.DETECTION)
			{
				hasDetection = true;
			}
		}
		//Type C morphs
		if (Coin.Toss())
        {
			ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeC);
		}
		AddMelee(typeC);
		if (hasStealth || Coin.Toss())
        {
			AddCamoflage(typeC, MarketManager.Quality.MED);
		}
		if (hasDetection || Coin.Toss())
        {
			AddDetection(typeC, MarketManager.Quality.MED);
		}
		if (Coin.Toss())
        {
			BoostArmour(typeC, MarketManager.Quality.MED);
		}
		else
        {
			BoostResistance(typeC, MarketManager.Quality.MED);
		}
		//Type D morphs
		if (Coin.Toss())
        {
			ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
		}
		if (Coin.Toss())
        {
			BiasVAWGToHigh(typeD);
		}
		if (hasStealth || Coin.Toss())
        {
			AddCamoflage(typeD, MarketManager.Quality.HIGH);
		}
		if (hasDetection || Coin.Toss())
        {
			AddDetection(typeD, MarketManager.Quality.HIGH);
		}
		BoostArmour(typeD, MarketManager.Quality.HIGH);
		BoostResistance(typeD, MarketManager.Quality.HIGH);
		AddMelee(typeD);
		//Introduce weaknesses
		var meleeAndProj = Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)).Cast<ArtifactTemplateManager.DamageMethods>().Shuffle().Take(1);
		var effects = Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e => e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);
		IntroduceVulnerabilities(typeA, meleeAndProj.ToList(), effects.ToList());
		IntroduceVulnerabilities(typeB, meleeAndProj.Shuffle().Take(1).ToList(), effects.Take(Coin.Toss() ? 0 : 1).ToList());
		IntroduceVulnerabilities(typeC, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
		IntroduceVulnerabilities(typeD, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
	}

	/// <summary>
	/// Supersoldier morphs. Accessible artifacts are generated for all four types before any
	/// feature check or change, because those read or replace accessibleArtifacts for wielding
	/// templates. No melee step is applied to any type.
	/// </summary>
	public void MorphSupersoldier(AgentTemplate typeA, AgentTemplate typeB, AgentTemplate typeC, AgentTemplate typeD)
	{
		typeA.GenerateAccessibleArtifactsFromTemplates();
		typeB.GenerateAccessibleArtifactsFromTemplates();
		typeC.GenerateAccessibleArtifactsFromTemplates();
		typeD.GenerateAccessibleArtifactsFromTemplates();
		//Type B morphs
		TryChangeVAWG(typeB);
		if (Dice.RollD6() == 6)
		{
			TryChangeCharacteristic(typeB);
		}
		var typeBFeatures = TryMatchFeatureChange(typeB).Shuffle().Take(2);
		bool hasStealth = false;
		bool hasDetection = false;
		foreach (var feature in typeBFeatures)
		{
			DoFeatureChange(feature, typeB, Coin.Toss() ? MarketManager.Quality.MED : MarketManager.Quality.LOW);
			if (feature == FeatureChange.STEALTH)
			{
				hasStealth = true;
			}
			else if (feature == FeatureChange.DETECTION)
			{
				hasDetection = true;
			}
		}
		//Type C morphs
		if (Coin.Toss())
		{
			ChangeSize(typeC, CharacteristicsManager.AgentSizes.MEDIUM);
		}
		if (Coin.Toss())
		{
			BiasVAWGToHigh(typeC);
		}
		if (hasStealth || Coin.Toss())
		{
			AddCamoflage(typeC, MarketManager.Quality.MED);
		}
		if (hasDetection || Coin.Toss())
		{
			AddDetection(typeC, MarketManager.Quality.MED);
		}
		if (Coin.Toss())
		{
			BoostArmour(typeC, MarketManager.Quality.MED);
		}
		else
		{
			BoostResistance(typeC, MarketManager.Quality.MED);
		}
		//Type D morphs
		if (Coin.Toss())
		{
			ChangeSize(typeD, CharacteristicsManager.AgentSizes.HUGE);
		}
		if (Coin.Toss())
		{
			BiasVAWGToHigh(typeD);
		}
		if (hasStealth || Coin.Toss())
		{
			AddCamoflage(typeD, MarketManager.Quality.HIGH);
		}
		if (hasDetection || Coin.Toss())
		{
			AddDetection(typeD, MarketManager.Quality.HIGH);
		}
		if (Coin.Toss())
		{
			BoostArmour(typeD, MarketManager.Quality.HIGH);
		}
		else
		{
			BoostResistance(typeD, MarketManager.Quality.HIGH);
		}
		//Introduce weaknesses
		var meleeAndProj = Enum.GetValues(typeof(ArtifactTemplateManager.DamageMethods)).Cast<ArtifactTemplateManager.DamageMethods>().Shuffle().Take(1);
		var effects = Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects)).Cast<ArtifactTemplateManager.DamageEffects>().Where(e=>e != ArtifactTemplateManager.DamageEffects.BASE && e != ArtifactTemplateManager.DamageEffects.CYBER).Shuffle().Take(1);
		IntroduceVulnerabilities(typeA,meleeAndProj.ToList(),effects.ToList());
		IntroduceVulnerabilities(typeB, meleeAndProj.Shuffle().Take(1).ToList(), effects.Take(Coin.Toss() ? 0 : 1).ToList());
		IntroduceVulnerabilities(typeC, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
		IntroduceVulnerabilities(typeD, meleeAndProj.Shuffle().Take(1).ToList(), effects.Shuffle().Take(1).ToList());
	}

	/// <summary>
	/// Builds a multi-line debug summary covering the campaign, knowledge and market items, enemy
	/// morphologies, each deadnaut's info and per-mission location counts. It needs a loaded
	/// campaign and knowledge manager, and the event chain line is skipped silently if building it
	/// throws.
	/// </summary>
	public string DomainStatus()
    {
		StringBuilder sb = new StringBuilder();
		var model = GetGameModel<DomainGameModel>();
		var KM = KnowledgeManager;
		var campaign = CurrentCampaign;
		sb.AppendLine("Campaign: " + campaign.Name);
		sb.AppendLine("Gamestart Date: " + Campaign.GameStartDate.ToLongDateString());
		sb.AppendLine("Threat vector: " + campaign.PrimaryThreatVector);
		sb.AppendLine("Secondary vector: " + campaign.SecondaryThreatVectors.Select(t=>t.ToString()).JoinAsString(",",true));
		sb.AppendLine("Current mission: " + campaign.CurrentMission);
		sb.AppendLine("Knowledge: " + KM.KnowledgeAvailable);
		sb.AppendLine("Known: " + KM.GetKnownItems().Select(i=>i.name).JoinAsString(",",true));
		sb.AppendLine("Market: " + KM.GetMarketItems().Select(i=>i.name).JoinAsString(",",true));
		sb.AppendLine("Morphs: " + model.EnemyTypes.Select(kvp=>kvp.Key + " > " + kvp.Value).JoinAsString("; ",true));
		foreach (var deadnaut in model.sectors.SelectMany(s=>s.AllDeadnauts))
        {
			sb.AppendLine((deadnaut as DeadnautAgentGameModel).GetInfo());
        }
		foreach (var m in campaign.Missions)
		{
			sb.AppendLine("Mission: " + m.Title);
			try
			{
				sb.AppendLine("Chain: " + m.Events.Select(e=>e.EventCardTemplate.GetType()).JoinAsString(" >",true));
			}
			catch { }
			sb.AppendLine("Location: " + m.Location.Name);
			sb.AppendLine("Ship: " + m.Location.template.name);
			sb.AppendLine("Partitions: " + m.Location.PartitionsAccessibleRoomsOnly.Count);
			sb.AppendLine("Portals/artifacts: " + m.Location.GetAllPortalsOrMissionArtifacts().Count);
			sb.AppendLine("Placed threats: " + m.Location.GetAllEnemiesOrStartMarkers().Count);
			sb.AppendLine("Power cores: " + m.Location.PowerGraph.Count);
		}
		return sb.ToString();
	}

	/// <summary>
	/// gameStateData belongs to the domain instance and is replaced as a whole on load;
	/// userStateData is static, so it outlives UnloadDomain and any single domain.
	/// </summary>
	private readonly Dictionary<string,string> gameStateData = new Dictionary<string, string>();
	private static readonly Dictionary<string,string> userStateData = new Dictionary<string, string>();

	/// <summary>
	/// Returns the cached singleton, or searches EntityManager when none is cached; the static
	/// helpers below still check the result for null.
	/// </summary>
	public static DomainGameEntity CurrentDomain
	{
		get
		{
			if (currentDomain == null)
			{
				currentDomain = EntityManager.GetSingleEntityOfType<DomainGameEntity>();
			}
			return currentDomain;
		}
	}

	/// <summary>
	/// Built once from all sector entities whose ParentDomain is this domain. Other domains'
	/// sectors are skipped, and a sector without a domain throws. The array is then cached, so
	/// sectors created after the first read are not included.
	/// </summary>
	public SectorGameEntity[] Sectors
	{
		get
		{
			if (cachedSectors == null)
			{
				using (var sectorsPool = PooledList<SectorGameEntity>.GetFreeCollection())
				{
					foreach (SectorGameEntity sector in EntityManager.GetEntitiesOfType<SectorGameEntity>())
					{
						if (sector.ParentDomain == this)
						{
							sectorsPool.Add(sector);
							continue;
						}
						if (sector.ParentDomain == null)
						{
							throw new Exception("Sector exists with no parent domain! You must assign a parent domain to all generated sectors!");
						}
					}
					// The array is taken before the pooled list is released at the end of the
					// using block.
					cachedSectors = sectorsPool.ToArray();
				}
			}
			return cachedSectors;
		}
	}

	/// <summary>
	/// Returns a copy, so changes to the result leave the store untouched.
	/// </summary>
	public static Dictionary<string, string> GetAllUserStateData()
    {
		return userStateData.ToDictionary(x=>x.Key,x=>x.Value);
    }

	/// <summary>
	/// Clears the store, then copies every entry in; data must not be null.
	/// </summary>
	public static void SetAllUserStateData(Dictionary<string, string> data)
    {
		userStateData.Clear();
		data.ForEach(x => userStateData.Add(x.Key, x.Value));
    }

	//A string key value pair for storing any data we feel like here.
	public static string GetUserStateData(string key)
	{
		// A missing key returns null, since TryGetValue leaves data at its default.
		string data = null;
		userStateData.TryGetValue(key, out data);

		return data;
	}

	/// <summary>
	/// Remove then Add replaces any existing value for the key; the result is always true.
	/// </summary>
	public static bool SetUserStateData(string key, string data)
	{
		userStateData.Remove(key);
		userStateData.Add(key, data);
		return true;
	}

	/// <summary>
	/// Returns an empty dictionary when no domain exists, otherwise a copy.
	/// </summary>
	public static Dictionary<string, string> GetAllGameStateData()
	{
		if (CurrentDomain == null)
			return new Dictionary<string, string>();
		return CurrentDomain.gameStateData.ToDictionary(x => x.Key, x => x.Value);
	}

	/// <summary>
	/// Ignored when no domain exists; LoadDomain relies on OnAwake having registered this instance
	/// first.
	/// </summary>
	public static void SetAllGameStateData(Dictionary<string, string> data)
	{
		if (CurrentDomain == null)
			return;
		CurrentDomain.gameStateData.Clear();
		data.ForEach(x => CurrentDomain.gameStateData.Add(x.Key, x.Value));
	}

	//A string key value pair for storing any data we feel like here.
	public static string GetGameStateData(string key)
	{
		// Null both when no domain exists and when the key is absent.
		if (CurrentDomain == null)
			return null;
		if (!CurrentDomain.gameStateData.ContainsKey(key))
        {
			return null;
        }

		return CurrentDomain.gameStateData[key];
	}

	/// <summary>
	/// Replaces any existing value like SetUserStateData, but returns false when no domain exists.
	/// </summary>
	public static bool SetGameStateData(string key, string data)
	{
		if (CurrentDomain == null)
			return false;
		CurrentDomain.gameStateData.Remove(key);
		CurrentDomain.gameStateData.Add(key, data);
		return true;
	}

	/// <summary>
	/// Recycles every location and sector entity EntityManager holds, not only this domain's, then
	/// the domain itself. It clears the static reference even when it was already null, so
	/// CurrentDomain searches again next time.
	/// </summary>
	public static void UnloadDomain()
	{
		if (currentDomain != null)
		{
			EntityManager.GetEntitiesOfType<LocationGameEntity>().ForEach(x => x.Recycle(true));
			EntityManager.GetEntitiesOfType<SectorGameEntity>().ForEach(x => x.Recycle(true));
			currentDomain.Recycle(true);
		}
		currentDomain = null;
	}

	/// <summary>
	/// Registers this instance as the singleton. A second domain that awakes while one is
	/// registered throws, so UnloadDomain must run before another domain is created.
	/// </summary>
	protected override void OnAwake()
	{
		if (currentDomain == null)
		{
			currentDomain = this;
		}
		else
		{
			throw new Exception("Only one domain can exist!");
		}
	}
}
