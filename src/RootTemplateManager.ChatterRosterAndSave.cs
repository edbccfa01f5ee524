/*
 * Loads reference data from database views into the game's in-memory lookups, and reads and writes
 * the player's rostered crew and the session save. InitialiseChatter, InitialiseCampaigns,
 * InitialiseWords and LoadRoster each pull rows from views through PullDataFromView. They parse
 * text columns into enum values and fill dictionaries or DataTables held by the shared managers
 * (agents, campaigns, cultures, places, backstory, rosterManager). Several loops index lookups
 * that earlier loading must already have filled, so the call order matters. The save methods share
 * the `con` field. FullSave backs up and rebuilds the session database, then SaveDomain writes the
 * domain, sectors, agents and relationships inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using System.Data;
using System.Data.SQLite;

public partial class RootTemplateManager : Singleton<RootTemplateManager> {

    /// <summary>
    /// This method extracts all the data relevant to reading back out 
    /// the chatter box DB into the reverse-lookup structures used for generation of chat text
    /// </summary>
    public void InitialiseChatter() {
        // Reused for each view in turn; every block below replaces it before reading rows.
        DataTable tableData;
        //first, generate the chat variables (%AGENT1%, %YOU%, etc) that'll be used as placeholders in the templates
        foreach (DataRow dr in PullDataFromView("vwChatVariables").Rows) {
            // Enum.Parse is called with ignoreCase true, so the symbol's casing in the DB does not
            // matter. A symbol that matches no ChatVariables member throws ArgumentException and
            // stops the whole load.
            ChatVariables varName = (ChatVariables)Enum.Parse(typeof(ChatVariables), (string)dr["symbol"], true);
            // The placeholder is built from the enum's canonical name, not from the raw DB text.
            // So a symbol stored as "agent1" that parses to a member named AGENT1 registers
            // "%AGENT1%".
            agents.ChatterBox.RegisterChatVariable(varName, "%" + Enum.GetName(typeof(ChatVariables), varName) + "%");
        }

        //then, start loading the chat templates from the DB and creating their reverse-lookups
        tableData = PullDataFromView("vwTemplateChatsTypesTones");
        // The view has one row per (template, chat type, tone) combination, so the same
        // template_id can appear on several rows.
        foreach (DataRow dr in tableData.Rows) {
            //first, check whether this id exists yet in the reverse-lookup
            int id = Convert.ToInt32(dr["template_id"]);
            ChatTemplate template;
            // Deduplicates by template_id. The first row for an id creates the template and fixes
            // its text, and later rows only add more types and tones to that same object.
            if(!agents.ChatterBox.ChatTemplateIDLookup.TryGetValue(id, out template)) {
                //...create it if it doesn't...
                template = new ChatTemplate();
                template.id = id;
                // The text is taken only from the first row seen for this id; template_text on
                // later rows with the same id is ignored.
                template.TemplateString = (string)dr["template_text"];
                agents.ChatterBox.ChatTemplateIDLookup.Add(template.id, template);
            }

            //...and add the (template_type, tone) pair to the existing template...
            template.ChatTypes.Add((ChatType)Enum.Parse(typeof(ChatType), (string)dr["chat_type_short_name"], true));
            // ChatTypes and ChatTones are appended in step. For a template that appears on three
            // rows, index 0 of each list comes from the first row, index 1 from the second, and so
            // on.
            template.ChatTones.Add((ChatTones)Enum.Parse(typeof(ChatTones), (string)dr["chat_tone_short_name"], true));


            //...and pass the filled-out template to the chatter box for storage.
            agents.ChatterBox.LoadChatTemplate(template);
        }

        //then, update each template to add a reference to the variables sub-table containing which variables must be 
        //  explicitly re-processed when this template is chosen
        tableData = PullDataFromView("vwTemplateChatsWithVariables");
        // Must run after the template loop above, because every row here looks up a template that
        // loop created.
        foreach (DataRow dr in tableData.Rows) {
            //look up the template for this variable, and add it to that variable's list
            int id = Convert.ToInt32(dr["template_id"]);
            // Uses the indexer, not TryGetValue: a template_id that was absent from
            // vwTemplateChatsTypesTones throws KeyNotFoundException.
            ChatTemplate template = agents.ChatterBox.ChatTemplateIDLookup[id];

            // The same case-insensitive parse as the variable registration above, so this names
            // one of the variables registered at the start of the method.
            ChatVariables varName = (ChatVariables)Enum.Parse(typeof(ChatVariables), (string)dr["variable_symbol"], true);
            // One row per (template, variable) pair; a template with no rows in this view keeps an
            // empty ChatVariables list.
            template.ChatVariables.Add(varName);
        }

        //add the stores of text data to be inserted into the templates
        //add the pronouns
        tableData = PullDataFromView("vwPronounTable");
        // Each row becomes one row of the chatter box's PronounTable, keyed by the integer values
        // of four enums plus the pronoun text.
        foreach (DataRow dr in tableData.Rows) {
            // Gender uses AgentTemplate.Genders, the same enum LoadRoster parses a crew member's
            // gender into.
            AgentTemplate.Genders gender = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)dr["gender"], true);
            PronounTypes type = (PronounTypes)Enum.Parse(typeof(PronounTypes), (string)dr["pronoun_type"], true);
            PronounPerspectives perspective = (PronounPerspectives)Enum.Parse(typeof(PronounPerspectives), (string)dr["perspective"], true);
            PronounGroups grouping = (PronounGroups)Enum.Parse(typeof(PronounGroups), (string)dr["grouping"], true);
            string pronoun = (string)dr["pronoun"];

            // DataRowCollection.Add maps values by column position. PronounTable's columns must
            // therefore be in the order gender, type, perspective, grouping, pronoun, and enums
            // are stored as ints.
            agents.ChatterBox.PronounTable.Rows.Add(
                (int)gender, (int)type, (int)perspective, (int)grouping, pronoun
            );
        }

        //add the attribute descriptions
        tableData = PullDataFromView("vwAttributeDescriptions");
        // Each row becomes one AttributeDescriptions row for a (format, level, attribute) key.
        foreach (DataRow dr in tableData.Rows) {
            // Attribute names must match AgentTemplate.Attributes members, ignoring case, or
            // Enum.Parse throws.
            AgentTemplate.Attributes attribute = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)dr["attribute"], true);
            RelativeDescriptionQualifiers level = (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers), (string)dr["level"], true);
            ChatFormat format = (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)dr["format"], true);
            string text = (string)dr["text"];

            // The positional order here is format, level, attribute. This differs from the parse
            // order above, so it must match the column order of AttributeDescriptions, not the
            // order of the lines above.
            agents.ChatterBox.AttributeDescriptions.Rows.Add(
                (int)format, (int)level, (int)attribute, text
            );
        }

        //add the characteristics descriptions
        tableData = PullDataFromView("vwCharacteristicsDescriptions");
        // Same shape as the attribute descriptions, but keyed on a characteristic dimension.
        foreach (DataRow dr in tableData.Rows) {
            CharacteristicsManager.AgentCharacteristicDimensions dimension = (CharacteristicsManager.AgentCharacteristicDimensions)
                Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions), (string)dr["dimension"], true);
            // RelativeDescriptionQualifiers is shared by the attribute, characteristic, culture
            // and situation description tables.
            RelativeDescriptionQualifiers level = (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers), (string)dr["level"], true);
            ChatFormat format = (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)dr["format"], true);
            string text = (string)dr["text"];

            // Positional order is format, level, dimension, text, matching the other leveled
            // description tables.
            agents.ChatterBox.CharacteristicDescriptions.Rows.Add(
                (int)format, (int)level, (int)dimension, text
            );
        }

        //add the inventory descriptions
        tableData = PullDataFromView("vwCompositionDescriptions");
        // Composition descriptions have no level column; each row is keyed only by format and
        // composition type.
        foreach (DataRow dr in tableData.Rows) {
            ArtifactTemplateManager.CompositionTypes composition = (ArtifactTemplateManager.CompositionTypes)Enum.Parse(
                typeof(ArtifactTemplateManager.CompositionTypes), (string)dr["composition"], true);
            // The ChatFormat value is parsed from the "format" column, the same way as in every
            // other description view.
            ChatFormat format = (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)dr["format"], true);
            string text = (string)dr["text"];

            // Three values, not four, so CompositionDescriptions has one fewer column than the
            // leveled description tables.
            agents.ChatterBox.CompositionDescriptions.Rows.Add(
                (int)format, (int)composition, text
            );
        }

        //add the culture descriptions
        tableData = PullDataFromView("vwCultureDescriptions");
        // Keyed on a culture dimension, with the same level and format handling as the
        // characteristic descriptions.
        foreach (DataRow dr in tableData.Rows) {
            CultureManager.AgentCultureDimensions dimension = (CultureManager.AgentCultureDimensions)
                Enum.Parse(typeof(CultureManager.AgentCultureDimensions), (string)dr["dimension"], true);
            // A level name outside RelativeDescriptionQualifiers throws here and leaves the tables
            // partly filled.
            RelativeDescriptionQualifiers level = (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers), (string)dr["level"], true);
            ChatFormat format = (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)dr["format"], true);
            string text = (string)dr["text"];

            // Positional order is format, level, dimension, text.
            agents.ChatterBox.CultureDescriptions.Rows.Add(
                (int)format, (int)level, (int)dimension, text
            );
        }

        //add the situation factor descriptions
        tableData = PullDataFromView("vwSituationFactorDescriptions");
        // Situation factor names use AgentManager.SituationFactors, the enum LoadRoster and
        // SaveRosteredDN use for situation preferences.
        foreach (DataRow dr in tableData.Rows) {
            AgentManager.SituationFactors factor = (AgentManager.SituationFactors)Enum.Parse(typeof(AgentManager.SituationFactors), (string)dr["factor"], true);
            RelativeDescriptionQualifiers level = (RelativeDescriptionQualifiers)Enum.Parse(typeof(RelativeDescriptionQualifiers), (string)dr["level"], true);
            ChatFormat format = (ChatFormat)Enum.Parse(typeof(ChatFormat), (string)dr["format"], true);
            string text = (string)dr["text"];

            // Positional order is format, level, factor, text.
            agents.ChatterBox.SituationFactorDescriptions.Rows.Add(
                (int)format, (int)level, (int)factor, text
            );
        }

    }

    /// <summary>
    /// Builds campaign templates first. The later loops index CampaignTemplateLookup by story id,
    /// and places.LocationIDLookup and agent templates must already be loaded before this runs.
    /// </summary>
    public void InitialiseCampaigns() {
        DataTable tableData;
        //campaign templates
        tableData = PullDataFromView("vwTemplateCampaignStories");
        // A story can occur on several rows; only the first row for each story_id creates the
        // template.
        foreach (DataRow dr in tableData.Rows) {
            int id = Convert.ToInt32(dr["story_id"]);
            CampaignTemplate CampaignTemplate;
            // Name and description are taken from the first row for the story; later duplicate
            // rows are not re-read for them.
            if(!campaigns.CampaignTemplateLookup.TryGetValue(id, out CampaignTemplate)) {
                CampaignTemplate = new CampaignTemplate();
                CampaignTemplate.CampaignTemplateId = id;
                CampaignTemplate.CampaignTemplateName = (string)dr["story_name"];
                CampaignTemplate.CampaignTemplateDesc = (string)dr["story_desc"];
                campaigns.CampaignTemplateLookup.Add(id, CampaignTemplate);
            }
            // Parsed on every row, including duplicates of the same story.
            CampaignTemplateManager.CampaignCategories category = (CampaignTemplateManager.CampaignCategories)Enum.Parse(typeof(CampaignTemplateManager.CampaignCategories), (string)dr["category_short_name"], true);
            int weight = Convert.ToInt32(dr["weight"]);
            // Assigned on every row, so when a story has several rows the category from the last
            // row read is the one kept.
            CampaignTemplate.category = category;
        }

        //campaign's enemies
        tableData = PullDataFromView("vwTemplateCampaignStoryForAgentsOfBaseVariants");
        // Each row adds one enemy agent template with its weight to a story loaded in the loop
        // above.
        foreach (DataRow dr in tableData.Rows) {
            // Indexer lookup: a story_id with no row in vwTemplateCampaignStories throws
            // KeyNotFoundException.
            CampaignTemplate CampaignTemplate = campaigns.CampaignTemplateLookup[Convert.ToInt32(dr["story_id"])];
            // The agent template is resolved from the agent manager's own lookup by agent_id.
            AgentTemplate enemy = agents.GetAgentTemplate(Convert.ToInt32(dr["agent_id"]));
            // Rows whose agent_id yields no template from GetAgentTemplate are skipped rather than
            // added as null.
            if(enemy != null)
                CampaignTemplate.enemyTypesByWeight.Add(enemy, Convert.ToInt32(dr["weight"]));
        }

        //campaign's locations
        tableData = PullDataFromView("vwTemplateCampaignStoryLocation");
        // Each row adds one weighted location to a story's candidate locations.
        foreach (DataRow dr in tableData.Rows) {
            // The location must already be in places.LocationIDLookup, or the indexer throws.
            var location = places.LocationIDLookup[Convert.ToInt32(dr["location_id"])];
            // The story is looked up again by story_id on every row.
            campaigns.CampaignTemplateLookup[Convert.ToInt32(dr["story_id"])].locationTypesByWeight.Add(
                        location, Convert.ToInt32(dr["weight"])); 
        }

        //story vectors
        tableData = PullDataFromView("vwTemplateCampaignStoriesVectors");

        // Each row adds one threat vector with its weight to a story.
        foreach (DataRow dr in tableData.Rows) {
            // This view names its story column "story", not "story_id" as in the views above.
            var cm = campaigns.CampaignTemplateLookup[Convert.ToInt32(dr["story"])];
            // Parsed case-insensitively from short_name.
            var vec = (ThreatVectors)Enum.Parse(typeof(ThreatVectors), (string)dr["short_name"], true);
            // One weight per row for the vector named in that row.
            cm.threatVectorWeights.Add(vec, Convert.ToInt32(dr["weight"]));
        }

        //peripheral missions' locations
        tableData = PullDataFromView("vwTemplateCampaignPeripheralMissionsAndLocations");
        // Peripheral mission templates are keyed by mission type, not by the DB mission id.
        foreach (DataRow dr in tableData.Rows) {
            // Unlike the other parses in this file, this call omits ignoreCase, so
            // mission_short_name must match the PeripheralMissionTypes member's exact casing.
            var missionType = (PeripheralMissionTypes)Enum.Parse(typeof(PeripheralMissionTypes), (string)dr["mission_short_name"]);
            PeripheralMissionTemplate peripheralMission;
            // The first row for a mission type creates the template; its TemplateId, Name and Desc
            // come from that row only.
            if (!campaigns.PeripheralMissionLookup.TryGetValue(missionType, out peripheralMission)) {
                peripheralMission = new PeripheralMissionTemplate();
                peripheralMission.TemplateId = Convert.ToInt32(dr["mission"]);
                peripheralMission.Name = (string)dr["mission_name"];
                peripheralMission.Desc = (string)dr["mission_desc"];
                peripheralMission.MissionType = missionType;
                // Stored under MissionType, the same key just used for the lookup, so later rows
                // of the same type find this object.
                campaigns.PeripheralMissionLookup.Add(peripheralMission.MissionType, peripheralMission);
            }

            // One row per (mission, location) pair, each adding a weighted location to the
            // mission.
            var location = places.LocationIDLookup[Convert.ToInt32(dr["location_id"])];
            // The weight for this location is read from the same row as the mission.
            peripheralMission.LocationWeights.Add(location, Convert.ToInt32(dr["weight"]));
        }

        // Event card templates load last, after all campaign templates, locations and peripheral
        // missions above are in place.
        campaigns.LoadEventCardTemplateData();
    }

    /// <summary>
    /// Groups words from vwWordThemes into sets by family id, creates one themed-word generator per
    /// family, and gives matching culture aspects a generator. The last step needs
    /// cultures.aspectIDLookup to be filled first.
    /// </summary>
    public void InitialiseWords() {
        // make dictionary of indexed hashset of strings representing families
		foreach (DataRow dr in PullDataFromView("vwWordThemes").Rows) {
			// The family id becomes the dictionary key; a family is created the first time one of
			// its words appears.
			int family = Convert.ToInt32(dr["family"]);
			string word = (string)dr["word"];
			if (!wordFamilies.ContainsKey(family)) {
				wordFamilies.Add(family, new HashSet<string>());
			}
			// Words are held in a HashSet, so a word repeated within one family is stored once.
			wordFamilies[family].Add(word);
		}

		// add each family to banned list and ThemedWords generators
		int bannedWordsFamilyID = 3;
		// The set for family bannedWordsFamilyID goes to the banned list. The indexer throws
		// KeyNotFoundException if the view had no word in that family.
		TextGenerator.LoadBannedList(wordFamilies[bannedWordsFamilyID]);
		// Every family gets a generator, the banned family included; only the assignment below
		// skips it.
		foreach (KeyValuePair<int, HashSet<string>> wordFamily in wordFamilies) {
			// Dictionary.Add throws on a key already present, so a second call to this method
			// while themedWordGenerators still holds entries fails here.
			themedWordGenerators.Add(wordFamily.Key, new TextGenerator.ThemedWords(wordFamily.Value.ToList()));
		}

        // match generators to CultureAspects currently in memory
		foreach (DataRow dr in PullDataFromView("vwCultureAspectThemedWords").Rows) {
			// Each row links one word family to one culture aspect.
			int family = Convert.ToInt32(dr["word_family"]);
			int aspectId = Convert.ToInt32(dr["culture_aspect"]);

			// Filled by TryGetValue below.
			CultureAspect cultureAspect;
			// Rows pointing at the banned family are ignored, so no aspect is given the
			// banned-word generator.
			if (family != bannedWordsFamilyID) {
				// Rows for aspects not in memory are skipped without error.
				if (cultures.aspectIDLookup.TryGetValue(aspectId, out cultureAspect)) {
					// Only the first matching row sets the generator. If an aspect is linked to
					// families 5 and 7 in that row order, it keeps family 5's generator.
					if (cultureAspect.WordGenerator == null) {
                        // The aspect receives the shared generator object from
                        // themedWordGenerators.
                        cultureAspect.WordGenerator = themedWordGenerators[family];
					}
				}
			}
		}
	}

    /// <summary>
    /// Loads the roster from DB into RosterManager
    /// </summary>
    public void LoadRoster() {
        // Reused for the crew view and each of the five backstory views.
        DataTable tableData;


        // The first pass builds one crew model per row and registers it with the roster manager;
        // the backstory passes below depend on those registrations.
        tableData = PullDataFromView("vwRoster");
        foreach (DataRow dr in tableData.Rows) {
            // A fresh model is created for every row read from vwRoster.
            DeadnautAgentGameModel DN = new DeadnautAgentGameModel();
            // The template comes from the agent manager by template_id.
            DN.template = agents.GetAgentTemplate(Convert.ToInt32(dr["template_id"]));

            // For a DBNull value, `as String` gives null, so the second test is false and the
            // whole condition reduces to the DBNull check. A NULL first name leaves FirstName
            // unset, while an empty string is still assigned.
            if (dr["first_name"] != DBNull.Value ||
                !String.IsNullOrEmpty(dr["first_name"] as String)) {
                DN.FirstName = (string)dr["first_name"];
            }
            // second_name is cast directly, so a NULL in that column throws InvalidCastException.
            DN.SecondName = (string)dr["second_name"];
            // Converted with Convert.ToInt32, as are all the numeric columns below.
            DN.age = Convert.ToInt32(dr["age"]);
            // Gender is stored as text, the enum name that SaveRosteredDN writes, and parsed back
            // case-insensitively.
            DN.gender = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)dr["gender"], true);

            //upload the VAWG attributes into the DN's template DictionaryWithDefaults
            DN.VAWGBase[AgentTemplate.Attributes.VIGOR] = Convert.ToInt32(dr["vigor"]);
            // Each of the four base attributes has its own column in vwRoster.
            DN.VAWGBase[AgentTemplate.Attributes.ACUITY] = Convert.ToInt32(dr["acuity"]);
            // Wits is read from its own column like the other attributes.
            DN.VAWGBase[AgentTemplate.Attributes.WITS] = Convert.ToInt32(dr["wits"]);
            // Grit is the last of the four attribute columns.
            DN.VAWGBase[AgentTemplate.Attributes.GRIT] = Convert.ToInt32(dr["grit"]);

            //likewise with situation preferences
            DN.SituationPreference[AgentManager.SituationFactors.ISOLATION] = Convert.ToInt32(dr["situation_isolation"]);
            // Combat preference is read from situation_combat.
            DN.SituationPreference[AgentManager.SituationFactors.COMBAT] = Convert.ToInt32(dr["situation_combat"]);
            // Confinement preference is read from situation_confinement.
            DN.SituationPreference[AgentManager.SituationFactors.CONFINEMENT] = Convert.ToInt32(dr["situation_confinement"]);
            // Death preference is read from situation_death.
            DN.SituationPreference[AgentManager.SituationFactors.DEATH] = Convert.ToInt32(dr["situation_death"]);
            // Collapse preference is read from situation_collapse.
            DN.SituationPreference[AgentManager.SituationFactors.COLLAPSE] = Convert.ToInt32(dr["situation_collapse"]);

            // The portrait file name is copied as stored in the roster row.
            DN.PortraitFileName = (string)dr["portrait_filename"];

            // SaveRosteredDN and SetCrewToActive store active as 0 or 1; Convert.ToBoolean turns
            // any non-zero value into true.
            bool active = Convert.ToBoolean(dr["active"]);
            // roster_id is the key the backstory rows below refer to as rostered_dn.
            int rosterId = Convert.ToInt32(dr["roster_id"]);

            // Registration with the roster manager is what puts this model into the lookup
            // returned by GetRosterIDLookup.
            this.rosterManager.LoadFromDB(DN, rosterId, active);
        }

        //now do it all again with the backstories for each DN...use the lookup we've created
        //in the above loop
        Dictionary<int, DeadnautAgentGameModel> rosterIdLookup = rosterManager.GetRosterIDLookup();

        // Each backstory view adds options to a crew member's BackstoryOptions, grouped by phase.
        // The five views run in a fixed order: attribute adjustments, situation adjustments,
        // flaws, relationship mods, trainers. That is the order options appear in within a phase's
        // list.
        tableData = PullDataFromView("vwRosterBackstoryAttrib");
        // rostered_dn must be a roster id loaded above, and phase_id and attrib_id must be
        // registered in the backstory manager; any miss throws KeyNotFoundException.
        foreach (DataRow dr in tableData.Rows) {
            //find the rostered DN
            DeadnautAgentGameModel DN = rosterIdLookup[Convert.ToInt32(dr["rostered_dn"])];

            // Phase objects come from the backstory manager's registered lookups, so
            // BackstoryOptions keys are those shared phase objects.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[Convert.ToInt32(dr["phase_id"])];
            // The option added is the shared registered object, not a copy made per crew member.
            BackstoryAttribAdj attrib = this.backstory.RegisteredAttribAdjIDLookup[Convert.ToInt32(dr["attrib_id"])];

            // The list for a phase is created the first time any option for that phase is seen for
            // this crew member.
            if(!DN.BackstoryOptions.ContainsKey(phase)) {
                DN.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // An attribute adjustment for this crew member is appended to the phase's list.
            DN.BackstoryOptions[phase].Add(attrib);
        }

        // Situation adjustment rows follow the same pattern as the attribute rows, but use the
        // sit_adj_id column.
        tableData = PullDataFromView("vwRosterBackstorySitAdj");
        // Each row attaches one situation adjustment to one crew member for one phase.
        foreach (DataRow dr in tableData.Rows) {
            //find the rostered DN
            DeadnautAgentGameModel DN = rosterIdLookup[Convert.ToInt32(dr["rostered_dn"])];

            // Phase lookup by phase_id, as in the other backstory views.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[Convert.ToInt32(dr["phase_id"])];
            // The adjustment is resolved from RegisteredSitPrefAdjIDLookup by sit_adj_id.
            BackstorySituationAdjustment sitPref = this.backstory.RegisteredSitPrefAdjIDLookup[Convert.ToInt32(dr["sit_adj_id"])];

            // The phase list is created on first use, as for the attribute rows.
            if (!DN.BackstoryOptions.ContainsKey(phase)) {
                DN.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // Appended after any attribute adjustments already in this phase's list.
            DN.BackstoryOptions[phase].Add(sitPref);
        }

        // Flaw rows use the flaw_id column and RegisteredFlawsIDLookup.
        tableData = PullDataFromView("vwRosterBackstoryFlaws");
        // Each row attaches one flaw to one crew member for one phase.
        foreach (DataRow dr in tableData.Rows) {
            //find the rostered DN
            DeadnautAgentGameModel DN = rosterIdLookup[Convert.ToInt32(dr["rostered_dn"])];

            // Phase lookup by phase_id.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[Convert.ToInt32(dr["phase_id"])];
            // The flaw object is resolved by flaw_id.
            BackstoryFlaw flaw = this.backstory.RegisteredFlawsIDLookup[Convert.ToInt32(dr["flaw_id"])];

            // The phase list is created on first use.
            if (!DN.BackstoryOptions.ContainsKey(phase)) {
                DN.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // Flaws follow the attribute and situation adjustments in the phase's list.
            DN.BackstoryOptions[phase].Add(flaw);
        }

        // Relationship mod rows use the relmod_id column and RegisteredRelationshipModsIDLookup.
        tableData = PullDataFromView("vwRosterBackstoryRelmods");
        // Each row attaches one relationship mod to one crew member for one phase.
        foreach (DataRow dr in tableData.Rows) {
            //find the rostered DN
            DeadnautAgentGameModel DN = rosterIdLookup[Convert.ToInt32(dr["rostered_dn"])];

            // Phase lookup by phase_id.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[Convert.ToInt32(dr["phase_id"])];
            // The relationship mod is resolved by relmod_id.
            BackstoryRelMod relmod = this.backstory.RegisteredRelationshipModsIDLookup[Convert.ToInt32(dr["relmod_id"])];

            // The phase list is created on first use.
            if (!DN.BackstoryOptions.ContainsKey(phase)) {
                DN.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // Relationship mods follow the flaws in the phase's list.
            DN.BackstoryOptions[phase].Add(relmod);
        }

        // Trainer rows use the trainer_id column and RegisteredTrainersIDLookup.
        tableData = PullDataFromView("vwRosterBackstoryTrainers");
        // Each row attaches one trainer to one crew member for one phase.
        foreach (DataRow dr in tableData.Rows) {
            //find the rostered DN
            DeadnautAgentGameModel DN = rosterIdLookup[Convert.ToInt32(dr["rostered_dn"])];

            // Phase lookup by phase_id.
            BackstoryPhase phase = this.backstory.RegisteredPhasesIDLookup[Convert.ToInt32(dr["phase_id"])];
            // The trainer is resolved by trainer_id.
            BackstoryTrainer trainer = this.backstory.RegisteredTrainersIDLookup[Convert.ToInt32(dr["trainer_id"])];

            // The phase list is created on first use.
            if (!DN.BackstoryOptions.ContainsKey(phase)) {
                DN.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // Trainers are the last kind of option appended to each phase's list.
            DN.BackstoryOptions[phase].Add(trainer);
        }
    }

    /// <summary>
    /// Deletes from the user DB any rostered DN with the given id
    /// </summary>
    /// <param name="id"></param>
    public void DeleteRosteredDN(int id) {
        // Assigns the shared `con` field, which the other save methods in this class also
        // overwrite.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        // Opened here and closed at the end of the method.
        con.Open();

        using (SQLiteCommand cmd = con.CreateCommand()) {
            cmd.CommandText = "PRAGMA foreign_keys = true;";
            cmd.ExecuteNonQuery();

            // The delete is parameterised by roster id.
            cmd.CommandText = "DELETE FROM rostered_crew WHERE roster_id = @roster_id";
            cmd.Parameters.AddWithValue("@roster_id", id);
            cmd.ExecuteNonQuery();
        }

        // Closes the connection opened at the start of this method.
        con.Close();
    }

    /// <summary>
    /// Saves a recruited deadnaut to the DB; returns the DB id for the DN
    /// </summary>
    /// <param name="newDN"></param>
    /// <returns></returns>
    public int SaveRosteredDN(DeadnautAgentGameModel newDN, bool active) {
        // Uses the user database, the same one DeleteRosteredDN and SetCrewToActive write to.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        // Opened here and closed just before the method returns.
        con.Open();

        // Holds the new row's id for use by the backstory inserts below.
        long persisted_roster_id = 0;

        //store the basic data
        using(SQLiteCommand cmd = con.CreateCommand()) {
            // A positional INSERT with no column list, so the values must follow rostered_crew's
            // column order. The leading null leaves the row id for SQLite to assign.
            cmd.CommandText = string.Format(@"INSERT INTO rostered_crew VALUES
                                            (null, @template_id, @first_name, @second_name, @age, @gender,
                                             @vigor, @acuity, @wits, @grit,
                                             @situation_isolation, @situation_collapse, @situation_combat, 
                                             @situation_death, @situation_confinement, @active, @portrait_filename)"
                                           );
            // The template's id is what LoadRoster later passes to GetAgentTemplate.
            cmd.Parameters.AddWithValue("@template_id", newDN.template.id);
            // A mononymous crew member is stored with a NULL first_name, which LoadRoster reads
            // back as DBNull and so leaves FirstName unset.
            if (newDN.IsMononymous) {
                cmd.Parameters.AddWithValue("@first_name", DBNull.Value);
            }
            else {
                // Otherwise the first name is stored as it stands.
                cmd.Parameters.AddWithValue("@first_name", newDN.FirstName);
            }
            // The second name is always written, for mononymous crew too.
            cmd.Parameters.AddWithValue("@second_name", newDN.SecondName);
            // Age is stored as a plain value.
            cmd.Parameters.AddWithValue("@age", newDN.age);
            // Stored as the enum name, which LoadRoster parses back with Enum.Parse.
            cmd.Parameters.AddWithValue("@gender", newDN.gender.ToString());
            // The four base attributes are read from VAWGBase by enum key.
            cmd.Parameters.AddWithValue("@vigor", newDN.VAWGBase[AgentTemplate.Attributes.VIGOR]);
            cmd.Parameters.AddWithValue("@acuity", newDN.VAWGBase[AgentTemplate.Attributes.ACUITY]);
            cmd.Parameters.AddWithValue("@wits", newDN.VAWGBase[AgentTemplate.Attributes.WITS]);
            cmd.Parameters.AddWithValue("@grit", newDN.VAWGBase[AgentTemplate.Attributes.GRIT]);
            // The SQL places collapse before combat, death and confinement, unlike LoadRoster's
            // read order; parameters bind by name, so only the SQL text must match the table's
            // columns.
            cmd.Parameters.AddWithValue("@situation_isolation", newDN.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
            cmd.Parameters.AddWithValue("@situation_collapse", newDN.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
            cmd.Parameters.AddWithValue("@situation_combat", newDN.SituationPreference[AgentManager.SituationFactors.COMBAT]);
            cmd.Parameters.AddWithValue("@situation_death", newDN.SituationPreference[AgentManager.SituationFactors.DEATH]);
            cmd.Parameters.AddWithValue("@situation_confinement", newDN.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
            // Written as 1 or 0.
            cmd.Parameters.AddWithValue("@active", Convert.ToInt32(active));
            // The portrait file name is the last positional value.
            cmd.Parameters.AddWithValue("@portrait_filename", newDN.PortraitFileName);
            // Executes the basic row insert before the id is read back.
            cmd.ExecuteNonQuery();

            //retrieve the row id and store it
            cmd.CommandText = "select last_insert_rowid()";
            // last_insert_rowid returns the rowid of the insert just run on this connection, as a
            // 64-bit integer.
            persisted_roster_id = (Int64)cmd.ExecuteScalar();


            //store the backstory options - use the recorded roster id from the line above
            using (SQLiteTransaction transaction = con.BeginTransaction()) {
                // Iterates over every phase this crew member has options for.
                foreach (var backstoryKVP in newDN.BackstoryOptions) {

                    // The phase is stored by its phaseId, which LoadRoster resolves through
                    // RegisteredPhasesIDLookup.
                    int phase = backstoryKVP.Key.phaseId;

                    // Each option in the phase's list becomes one row in the table for its kind.
                    foreach (var option in backstoryKVP.Value) {
                        // Set by the type checks below to the table for this option's kind.
                        string table = "";
                        // The checks compare exact runtime types, so an instance of a subclass of
                        // these types reaches the final else and throws.
                        System.Type type = option.GetType();
                        // Set by the type checks below to the option's own id.
                        int optionId = 0;

                        // Attribute adjustments are identified by their id.
                        if (type == typeof(BackstoryAttribAdj)) {
                            // The cast is exact because the type check above matched.
                            optionId = ((BackstoryAttribAdj)option).id;
                            // Stored in the attribute adjustment table.
                            table = "rostered_crew_backstory_attrib_adj";
                        }
                        else if (type == typeof(BackstorySituationAdjustment)) {
                            // Situation adjustments are identified by their id.
                            optionId = ((BackstorySituationAdjustment)option).id;
                            // Stored in the situation adjustment table.
                            table = "rostered_crew_backstory_situation_adj";
                        }
                        else if (type == typeof(BackstoryFlaw)) {
                            // Flaws are identified by flawId rather than id.
                            optionId = ((BackstoryFlaw)option).flawId;
                            // Stored in the flaws table.
                            table = "rostered_crew_backstory_flaws";
                        }
                        else if (type == typeof(BackstoryRelMod)) {
                            // Relationship mods are identified by their id.
                            optionId = ((BackstoryRelMod)option).id;
                            // Stored in the relationship mods table.
                            table = "rostered_crew_backstory_relmods";
                        }
                        else if (type == typeof(BackstoryTrainer)) {
                            // Trainers are identified by trainerId rather than id.
                            optionId = ((BackstoryTrainer)option).trainerId;
                            // Stored in the trainers table.
                            table = "rostered_crew_backstory_trainers";
                        }
                        else {
                            // Thrown inside the transaction, before Commit runs.
                            throw new Exception("Cannot store backstory option; unknown option type");
                        }

                        // Only the table name is formatted in, and it is always one of the five
                        // literals above. The values are bound as parameters in the order option
                        // id, phase id, roster id.
                        cmd.CommandText = string.Format(@"INSERT INTO {0} VALUES (@option, @phase_id, @roster_id)",
                                                        table);
                        // The option id chosen by the type checks is bound here.
                        cmd.Parameters.AddWithValue("@option", optionId);
                        // The phase id from the outer loop is bound here.
                        cmd.Parameters.AddWithValue("@phase_id", phase);
                        // The same roster id goes on every backstory row, tying each row to the
                        // crew row inserted above.
                        cmd.Parameters.AddWithValue("@roster_id", persisted_roster_id);
                        // Executes one insert per option.
                        cmd.ExecuteNonQuery();
                    }
                }

                // Commits every backstory row inserted in the loop together.
                transaction.Commit();
            }

        }

        // Closes the connection opened at the start of this method.
        con.Close();

        // Narrowed to int, the type LoadRoster reads roster_id as.
        return (int)persisted_roster_id;
    }

    /// <summary>
    /// Sets the roster ID provided to the given active state
    /// </summary>
    /// <param name="id"></param>
    /// <param name="active"></param>
    public void SetCrewToActive(int id, bool active) {
        // Uses the user database.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);
        // Opened here and closed after the update.
        con.Open();

        // The command is disposed when the using block ends.
        using (SQLiteCommand cmd = con.CreateCommand()) {
            // Updates only the active flag of the row with the given roster id.
            cmd.CommandText = string.Format(@"UPDATE rostered_crew SET active=@is_active WHERE roster_id=@id");
            // The same 1/0 encoding SaveRosteredDN writes and LoadRoster reads.
            cmd.Parameters.AddWithValue("@is_active", Convert.ToInt32(active));
            cmd.Parameters.AddWithValue("@id", id);
            // Executes the update on the row matching this roster id.
            cmd.ExecuteNonQuery();
        }

        // Closes the connection opened at the start of this method.
        con.Close();
    }

    /// <summary>
    /// This method is called to full-save DB data during games. It stores the current state of the game in the
    /// game's state session, overwriting whatever save was in place.
    /// </summary>
    public void FullSave(DomainGameModel domain) {
        // The order is: back up, rebuild the session database, write all data, write the encrypted
        // file, then delete the backup. If any step throws, the catch restores the backup, so the
        // previous save survives a failed one.
        try {
            //backup the database in case anything goes wrong during the save, then
            //recreate the session DB structure
            DatabaseManager.BackupDatabase(DatabaseManager.Databases.Session);
            // The rebuilt session structure is what SaveDomain and the later calls insert into.
            DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, true);

            // SaveDomain assigns dbRef values to the domain, sectors and agents; UpdateDomain runs
            // after it.
            SaveDomain(domain);
            // Runs only after SaveDomain has written its rows.
            UpdateDomain(domain);

            // Game state data from DomainGameEntity is saved after the domain rows.
            SaveMiscSessionData(DomainGameEntity.GetAllGameStateData(), true);

            // Runs only after every row has been written.
            DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.Session);

            // Reached only when every call above succeeded.
            DatabaseManager.DeleteDatabaseBackup(DatabaseManager.Databases.Session);
        }
        catch (Exception e) {
            // The exception is logged and not rethrown, so callers of FullSave never see a save
            // failure.
            Debug.LogError(e);
            // Restores the backup taken at the start of the save and reconnects.
            DatabaseManager.RestoreDatabase(DatabaseManager.Databases.Session, reconnect: true);
        }
    }

    /// <summary>
    /// Saves the domain and all subordinate methods to the DB. This method should not be called
    /// in isolation - it relies on too many DB restrictions and checks to allow save here for any reason
    /// other than being called from FullSave().
    /// </summary>
    private Int64 SaveDomain(DomainGameModel domain) {
        // The helpers called below fetch the session connection again without opening it, so they
        // rely on this Open having already run.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        // Opened here and closed after the transaction is committed.
        con.Open();

        // The command is disposed when the using block ends.
        using (SQLiteCommand cmd = con.CreateCommand()) {
            //to keep things simple and fast, perform the whole insertion mechanism within a commit
            SQLiteTransaction transaction = con.BeginTransaction();

            //add the domain record
            cmd.CommandText = string.Format(@"INSERT INTO session_domains VALUES(null, @template_id, @name, @desc)");
            // The domain's template id is the first bound value.
            cmd.Parameters.AddWithValue("@template_id", domain.templateID);
            cmd.Parameters.AddWithValue("@name", domain.name);
            cmd.Parameters.AddWithValue("@desc", domain.desc);
            // Inserts the domain row before its id is read back.
            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";
            // The domain's new id becomes the parent key passed to every sector and to the
            // campaign.
            domain.dbRef = (Int64)cmd.ExecuteScalar();

            // Each sector is saved with the domain's id as its parent.
            foreach (SectorGameModel sector in domain.sectors) {
                SaveSector(sector, domain.dbRef);
            }

            // The campaign is saved with the domain's id as its parent.
            SaveCampaign(domain.CurrentCampaign, domain.dbRef);

            // At least four enemy types are required. An empty set and a set of, say, three both
            // throw, and FullSave then restores the backup.
            if (!domain.EnemyTypes.Any()) {
                throw new Exception("No enemy templates found, can't save them");
            }
            else if (domain.EnemyTypes.Count < 4) {
                // The message lists the keys that were found, joined by commas.
                throw new Exception("Could not save all enemy templates, only these found: "
                    + StringUtilities.JoinAsString(domain.EnemyTypes.Select(kvp => kvp.Key), ",", true));
            }
            // Saves every enemy template in EnemyTypes.
            foreach (AgentTemplate enemyTemplate in domain.EnemyTypes.Values) {
                SaveAgentTemplate(enemyTemplate);
            }
            // The final host and final deadnaut templates are saved separately from the enemy
            // types.
            SaveAgentTemplate(domain.FinalHostTemplate);
            // Saved after the final host template.
            SaveAgentTemplate(domain.FinalDeadnautTemplate);
            // Runs after all the agent templates above are saved.
            SaveAgentTemplatesToArtifacts(domain);

            // Runs before the agent loop below.
            SaveAgentsToLocations(domain, true);

            // Every agent is saved first, so each has a dbRef before any relationship row is
            // written.
            List<AgentGameModel> agents = domain.sectors.SelectMany(s => s.AllDeadnauts).ToList();
            // Saves each agent in the list.
            foreach (AgentGameModel agent in agents) {
                SaveAgent(agent, null);
            }

            // The same agents are listed again; relationships can only be saved after the first
            // pass has given every agent a dbRef.
            agents = domain.sectors.SelectMany(s => s.AllDeadnauts).ToList();
            // Saves the relationships of each agent in the list.
            foreach (AgentGameModel agent in agents) {
                SaveRelationship(agent);
            }

            // Commits every row written since the transaction began.
            transaction.Commit();
        }

        // Closes the connection opened at the start of this method.
        con.Close();

        // Returns the domain id assigned above.
        return domain.dbRef;
    }

    /// <summary>
    /// Saves an agent's relationships directly. These need to be stored separately because, during agent saving,
    /// the relationship databases might contain references to agents which have not yet been saved to the DB.
    /// </summary>
    /// <param name="dn"></param>
    private void SaveRelationship(AgentGameModel dn) {
        // Takes the session connection without opening it; SaveDomain has already opened it.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        // The command is disposed when the using block ends.
        using (SQLiteCommand cmd = con.CreateCommand()) {
            // Only this agent's own dictionary is written. A pair appears twice only if both
            // agents list each other.
            foreach (KeyValuePair<AgentGameModel, int> kvp in dn._relationships) {
                AgentGameModel otherDN = kvp.Key;
                // An agent's entry for itself is skipped.
                if (otherDN == dn) continue;
                // The score is the dictionary value for this pair.
                int score = kvp.Value;

                // Each row is stored as (this agent, other agent, score) using the dbRef values
                // set during agent saving.
                cmd.CommandText = string.Format(@"INSERT INTO session_agents_relationships VALUES(@agent1, @agent2, @score)");
                cmd.Parameters.AddWithValue("@agent1", dn.dbRef);
                // The other agent's dbRef must already be set, which SaveDomain ensures by saving
                // all agents first.
                cmd.Parameters.AddWithValue("@agent2", otherDN.dbRef);
                cmd.Parameters.AddWithValue("@score", score);
                // Executes one insert per relationship entry.
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Does not open a connection but starts commands assuming the caller will open one
    /// </summary>
    private Int64 SaveSector(SectorGameModel sector, Int64 parentDomain) {
        // Takes the session connection without opening it, relying on SaveDomain's open connection
        // and transaction.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        // The command is disposed when the using block ends.
        using (SQLiteCommand cmd = con.CreateCommand()) {
            // The null first value leaves the row id for SQLite to assign; the last value links
            // the sector to its domain.
            cmd.CommandText = string.Format(@"INSERT INTO session_sectors VALUES(null, @template_id, @coord, @domain)");
            // The sector's template id is the first bound value.
            cmd.Parameters.AddWithValue("@template_id", sector.templateID);
            // The sector's coordinate is stored in the coord column.
            cmd.Parameters.AddWithValue("@coord", sector.Coord);
            // Links the sector row to its parent domain.
            cmd.Parameters.AddWithValue("@domain", parentDomain);
            // Inserts the sector row before its id is read back.
            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";
            // The sector's new id is set before its locations are saved, because they use it as
            // their parent key.
            sector.dbRef = (Int64)cmd.ExecuteScalar();

            // Each location is saved with the sector's id as its parent.
            foreach (LocationGameModel location in sector.locations) {
                SaveLocation(location, sector.dbRef);
            }
        }

        // Returns the sector id assigned above.
        return sector.dbRef;
    }

}
