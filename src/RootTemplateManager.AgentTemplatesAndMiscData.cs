/*
 * Builds the agent templates from the session database and keeps a small key/value store in the
 * session and user databases. LoadAgentTemplates reads one row per template from the main view
 * into a dictionary keyed by database id. It then runs a series of child views, each keyed by
 * agent id, that fill that template's collections. It resolves names and ids against the culture,
 * artifact, characteristic and agent managers held by the singleton, so those must be loaded
 * first. The misc-data methods are thin wrappers that choose a database and table and pass them to
 * four private helpers. Each helper reassigns the con field, opens the connection, runs its
 * statements and closes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = System.Random;
using UnityEngine;
using System.Data.SQLite;
using System.Data;


public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
    HashSet<int> activePackages = new HashSet<int>();           // HashSet is a collection of unique entities that supports very quick Contains(Thing) calls.
    HashSet<int> validPackages  = new HashSet<int>();           // HashSet is a collection of unique entities that supports very quick Contains(Thing) calls.
    
    // These structures index the Actions by a whole bunch of different things, like word family and Action-Type
    // They manage their job internally (most of the work they do is done before the player even sees the
    // main menu) so they don't appear until quite late in the big list.
    public ActionManager            actions             = new ActionManager();
    public BackstoryManager         backstory           = new BackstoryManager();
    public AgentManager             agents              = new AgentManager();
    public CultureManager           cultures            = new CultureManager();
    public CharacteristicsManager   characteristics     = new CharacteristicsManager();
    public ArtifactTemplateManager  artifacts           = new ArtifactTemplateManager();
    public PlacesTemplateManager    places              = new PlacesTemplateManager();
    public CampaignTemplateManager  campaigns           = new CampaignTemplateManager();
    
    public RosterManager rosterManager = new RosterManager();

    public Dictionary<int, HashSet<string>> wordFamilies = new Dictionary<int, HashSet<string>>();
    public Dictionary<int, TextGenerator.ThemedWords> themedWordGenerators = new Dictionary<int, TextGenerator.ThemedWords>();


    /// <summary>
    /// Returns a new dictionary from template id to AgentTemplate and registers nothing itself. Any
    /// unknown enum name, missing lookup id or duplicate key in the data makes the whole load throw
    /// rather than skip the row.
    /// </summary>
    private Dictionary<int, AgentTemplate> LoadAgentTemplates()
    {
        Dictionary<int, AgentTemplate> agentTemplatesDict = new Dictionary<int, AgentTemplate>();

        // The main view must come first: every child view below reaches its template through
        // agentTemplatesDict[agentID], which throws KeyNotFoundException for an agent id not
        // returned here.
        DataTable agentTemplatesTable = PullDataFromView("session_agent_templates");
        foreach (DataRow atRow in agentTemplatesTable.Rows)
        {
            // Basic details
            AgentTemplate.AgentClasses baseAgentType = (AgentTemplate.AgentClasses)Enum.Parse(typeof(AgentTemplate.AgentClasses), (string)atRow["base_agent_type"], true);
            // Enum.Parse is called with ignoreCase true, so a stored "Humanoid" and "HUMANOID"
            // parse alike. A name that matches no member throws ArgumentException.
            AgentTemplate.AgentVariants baseVariantType = (AgentTemplate.AgentVariants)Enum.Parse(typeof(AgentTemplate.AgentVariants), (string)atRow["base_variant_type"], true);
            // The parent is resolved through the agents manager, not through agentTemplatesDict. A
            // null parent_template_id fails in Convert.ToInt32, and a parent the manager cannot
            // supply makes the ParentTemplate reads below throw. For a numeric column,
            // Convert.ToBoolean maps 0 to false and any other number to true.
            AgentTemplate at = new AgentTemplate
            {
                dbRef = Convert.ToInt32(atRow["id"]),
                baseAgentType = baseAgentType,
                baseVariantType = baseVariantType,
                ParentTemplate = Singleton<RootTemplateManager>.instance.agents.GetAgentTemplate(Convert.ToInt32(atRow["parent_template_id"])),
                maxVAWGAllocation = Convert.ToInt32(atRow["max_vawg_allocation"]),
                canWieldArtifacts = Convert.ToBoolean(atRow["can_wield_artifacts"]),
                canWearSuit = Convert.ToBoolean(atRow["can_wear_suit"]),
                Morphology = (AgentTemplate.Morphologies)Enum.Parse(typeof(AgentTemplate.Morphologies), (string)atRow["morphology"], true)
            };

            // The direct (string) cast means display_name must be non-null. A DBNull there throws
            // InvalidCastException, unlike name and desc below, which are optional.
            at.SetDisplayName((string)atRow["display_name"]);

            // Agent templates inherit their name details from their parent templates (should be in place by the time we're loading templates
            // because loading order follows parental lineage
            at.firstNamesByGender = at.ParentTemplate.firstNamesByGender;
            at.secondNames = at.ParentTemplate.secondNames;

            // Optional fields
            // name + desc:
            object nameObj = atRow["name"];
            // A DBNull or an empty string both leave the template's existing name untouched, so
            // only a non-empty value overwrites it.
            if (nameObj != DBNull.Value && !String.IsNullOrEmpty((string)nameObj))
            {
                at.name = (string)atRow["name"];
            }
            object descObj = atRow["desc"];
            if (descObj != DBNull.Value && !String.IsNullOrEmpty((string)descObj))
            {
                at.desc = (string)atRow["desc"];
            }
            
            // Define cultures (refs dependent on cultures having been loaded first):
            object cultPrimObj = atRow["defining_culture_primary"];
            // The culture columns are optional. A null or empty value leaves the defining aspect
            // unset, while a non-empty value must parse as an AgentCultureAspects name.
            if (cultPrimObj != DBNull.Value)
            {
                string cultPrimAsTypStr = (string)cultPrimObj;
                if (!String.IsNullOrEmpty(cultPrimAsTypStr))
                {
                    CultureManager.AgentCultureAspects cultPrimary = (CultureManager.AgentCultureAspects)Enum.Parse(typeof(CultureManager.AgentCultureAspects), cultPrimAsTypStr, true);
                    // First takes the first aspect in aspectIDLookup whose aspectType matches and
                    // throws InvalidOperationException if none does. This is why cultures must
                    // already be loaded.
                    at.DefiningCultureAspectPrimary = Singleton<RootTemplateManager>.instance.cultures.aspectIDLookup.Values.First(a => a.aspectType == cultPrimary);
                }
            }
            object cultSecondObj = atRow["defining_culture_secondary"];
            if (cultSecondObj != DBNull.Value)
            {
                string cultSecondAsTypStr = (string)cultSecondObj;
                if (!String.IsNullOrEmpty(cultSecondAsTypStr))
                {
                    CultureManager.AgentCultureAspects cultSecondary = (CultureManager.AgentCultureAspects)Enum.Parse(typeof(CultureManager.AgentCultureAspects), cultSecondAsTypStr, true);
                    at.DefiningCultureAspectSecondary = Singleton<RootTemplateManager>.instance.cultures.aspectIDLookup.Values.First(a => a.aspectType == cultSecondary);
                }
            }

            // Dictionary.Add throws ArgumentException if the view returns the same id twice, which
            // aborts the load instead of keeping one row.
            agentTemplatesDict.Add((int)at.dbRef, at);
        }

        // Attribute biases
        DataTable agentTemplatesAttBiasTable = PullDataFromView("session_agent_templates_att_biases");
        // Each child view below follows the same shape. It reads the owning agent id, turns the
        // row's enum name or foreign id into a loaded object, and adds it to that template's
        // collection. The order of the views among themselves does not matter, because each one
        // only touches templates already created above.
        foreach (DataRow atRow in agentTemplatesAttBiasTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            AgentTemplate.Attributes attribute = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)atRow["att"], true);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)atRow["bias"], true);

            // An attribute name from the att column maps to a bias. For example, the row agent=3,
            // att="strength", bias="high" would add that pair to template 3's AttributeBiases,
            // provided those names exist in the enums.
            agentTemplatesDict[agentID].AttributeBiases.Add(attribute, bias);
        }


        // Body part augment weights:
        DataTable agentTemplatesBodyParAugWeightsTable = PullDataFromView("session_agent_templates_body_part_augments");
        foreach (DataRow atRow in agentTemplatesBodyParAugWeightsTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            // The artifact template id is looked up in the artifacts manager, so artifact
            // templates must be loaded before this method runs.
            ArtifactTemplate artiTemplate = Singleton<RootTemplateManager>.instance.artifacts.ArtifactTemplateIDLookup[Convert.ToInt32(atRow["root_artifact_template_id"])];
            int weight = Convert.ToInt32(atRow["weight"]);

            // The weight is stored as read from the row; no normalisation or range check happens
            // here.
            agentTemplatesDict[agentID].bodyAugments.Add(artiTemplate, weight);
        }

        // Body part skin component mods:
        DataTable agentTraitsBodParSkiModTable = PullDataFromView("session_agent_templates_body_part_skin_components");
        foreach (DataRow atRow in agentTraitsBodParSkiModTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            // Component templates come from the separate ComponentTemplateIDLookup, keyed by
            // root_component_template_id, not from the artifact template lookup.
            ComponentTemplate compTemplate = Singleton<RootTemplateManager>.instance.artifacts.ComponentTemplateIDLookup[Convert.ToInt32(atRow["root_component_template_id"])];
            agentTemplatesDict[agentID].bodyPartSkinComponentMods.Add(compTemplate);
        }
        
        // Body part skin vulnerabilities:
        DataTable agentBodParSkiEffTable = PullDataFromView("session_agent_templates_body_part_skin_effect_vulns");
        foreach (DataRow atRow in agentBodParSkiEffTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.DamageEffects vuln = (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)atRow["vuln"], true);
            // Effect and method vulnerabilities come from two separate views and land in two
            // separate collections, each parsed against its own enum.
            agentTemplatesDict[agentID].bodyPartSkinEffectVulnerabilities.Add(vuln);
        }
        DataTable agentBodParSkiMethTable = PullDataFromView("session_agent_templates_body_part_skin_method_vulns");
        foreach (DataRow atRow in agentBodParSkiMethTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.DamageMethods vuln = (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)atRow["vuln"], true);
            agentTemplatesDict[agentID].bodyPartSkinMethodVulnerabilities.Add(vuln);
        }

        // Body part symmetries
        DataTable agenBodPartSymTable = PullDataFromView("session_agent_templates_body_part_symmetries");
        foreach (DataRow atRow in agenBodPartSymTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            // The value column holds a BodyParts enum name, which bodyPartTypes maps to the
            // BodyPart object. The minmax view further down finds body parts by numeric id through
            // BodyPartIDLookup instead.
            BodyPart bodyPart = Singleton<RootTemplateManager>.instance.artifacts.bodyPartTypes[(ArtifactTemplateManager.BodyParts)Enum.Parse(typeof(ArtifactTemplateManager.BodyParts), (string)atRow["value"], true)];
            bool isSym = Convert.ToBoolean(atRow["is_symmetry"]);

            // is_symmetry is stored per body part as a plain flag converted from the row.
            agentTemplatesDict[agentID].bodyPartSymmetry.Add(bodyPart, isSym);
        }

        // Body part template preferences:
        DataTable agentTemplatesBodyPartPrefWeightsTable = PullDataFromView("session_agent_templates_body_part_templates");
        foreach (DataRow atRow in agentTemplatesBodyPartPrefWeightsTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplate artiTemplate = Singleton<RootTemplateManager>.instance.artifacts.ArtifactTemplateIDLookup[Convert.ToInt32(atRow["root_artifact_id"])];
            int weight = Convert.ToInt32(atRow["weight"]);

            agentTemplatesDict[agentID].bodyPartTemplatePreferences.Add(artiTemplate, weight);
        }

        // Body part weapon component mods:
        DataTable agentTraitsBodParWeapModTable = PullDataFromView("session_agent_templates_body_part_wep_components");
        foreach (DataRow atRow in agentTraitsBodParWeapModTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ComponentTemplate compTemplate = Singleton<RootTemplateManager>.instance.artifacts.ComponentTemplateIDLookup[Convert.ToInt32(atRow["root_component_template_id"])];
            agentTemplatesDict[agentID].bodyPartWeaponComponentMods.Add(compTemplate);
        }

        // Characteristic biases:
        DataTable agenCharBiasTable = PullDataFromView("session_agent_templates_characteristic_biases");
        foreach (DataRow atRow in agenCharBiasTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            CharacteristicsManager.AgentCharacteristicDimensions dimEnum = (CharacteristicsManager.AgentCharacteristicDimensions)Enum.Parse(typeof(CharacteristicsManager.AgentCharacteristicDimensions), (string)atRow["characteristic"], true);
            // The characteristic name is parsed to a dimension enum, then matched with First
            // against the loaded dimensions. A dimension missing from characteristics throws
            // InvalidOperationException.
            CharacteristicDimension dimension = Singleton<RootTemplateManager>.instance.characteristics.dimensions.First(d => d.dimensionType == dimEnum);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)atRow["bias"], true);
            agentTemplatesDict[agentID].characteristicBiases.Add(dimension, bias);
        }

        // Body compositions:
        DataTable agentTemplatesCompositionWeightsTable = PullDataFromView("session_agent_templates_compositions");
        foreach (DataRow atRow in agentTemplatesCompositionWeightsTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.CompositionTypes compositionEnum = (ArtifactTemplateManager.CompositionTypes)Enum.Parse(typeof(ArtifactTemplateManager.CompositionTypes), (string)atRow["value"], true);
            // Compositions are found by enum key in artifacts.bodyCompositionTypes, so every
            // CompositionTypes name used in the data must have an entry there.
            BodyComposition composition = Singleton<RootTemplateManager>.instance.artifacts.bodyCompositionTypes[compositionEnum];
            int weight = Convert.ToInt32(atRow["weight"]);
            agentTemplatesDict[agentID].bodyCompositionWeights.Add(composition, weight);
        }

        // Culture biases:
        DataTable agenCultBiasTable = PullDataFromView("session_agent_templates_culture_biases");
        foreach (DataRow atRow in agenCultBiasTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            CultureManager.AgentCultureDimensions dimEnum = (CultureManager.AgentCultureDimensions)Enum.Parse(typeof(CultureManager.AgentCultureDimensions), (string)atRow["culture"], true);
            // As with characteristics, the culture dimension object is found by its enum type.
            // This requires the cultures manager's dimensions to be populated.
            CultureDimension dimension = Singleton<RootTemplateManager>.instance.cultures.dimensions.First(d => d.dimensionType == dimEnum);
            AgentTemplate.Biases bias = (AgentTemplate.Biases)Enum.Parse(typeof(AgentTemplate.Biases), (string)atRow["bias"], true);
            agentTemplatesDict[agentID].cultureBiases.Add(dimension, bias);
        }

        // Damage Effect Defense Weights:
        DataTable agentBodyTempDefEffTable = PullDataFromView("session_agent_templates_damage_effect_def");
        foreach (DataRow atRow in agentBodyTempDefEffTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.DamageEffects affectEnum = (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)atRow["effect"], true);
            // Defence and offence use the same effect column and the same damageEffects lookup.
            // Only the view and the target collection differ.
            DamageEffect effect = Singleton<RootTemplateManager>.instance.artifacts.damageEffects[affectEnum];
            int weight = Convert.ToInt32(atRow["weight"]);
            agentTemplatesDict[agentID].damageEffectDefenseWeights.Add(effect, weight);
        }

        // Damage Effect Offense Weights:
        DataTable agentTempDefEffWeapTable = PullDataFromView("session_agent_templates_damage_effect_off");
        foreach (DataRow atRow in agentTempDefEffWeapTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.DamageEffects affectEnum = (ArtifactTemplateManager.DamageEffects)Enum.Parse(typeof(ArtifactTemplateManager.DamageEffects), (string)atRow["effect"], true);
            DamageEffect effect = Singleton<RootTemplateManager>.instance.artifacts.damageEffects[affectEnum];
            int weight = Convert.ToInt32(atRow["weight"]);
            agentTemplatesDict[agentID].damageEffectOffenseWeights.Add(effect, weight);
        }

        // Damage Method Defense Weights:
        DataTable agentBodTempDefMethTable = PullDataFromView("session_agent_templates_damage_method_def");
        foreach (DataRow atRow in agentBodTempDefMethTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            // The damage method views also keep the enum name in a column called effect, but it is
            // parsed as DamageMethods and resolved through damageMethods.
            ArtifactTemplateManager.DamageMethods methodEnum = (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)atRow["effect"], true);
            DamageMethod effect = Singleton<RootTemplateManager>.instance.artifacts.damageMethods[methodEnum];
            int weight = Convert.ToInt32(atRow["weight"]);
            agentTemplatesDict[agentID].damageMethodDefenseWeights.Add(effect, weight);
        }

        // Damage Method Offense Weights:
        DataTable agentTempDefMethWeapTable = PullDataFromView("session_agent_templates_damage_method_off");
        foreach (DataRow atRow in agentTempDefMethWeapTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            ArtifactTemplateManager.DamageMethods methodEnum = (ArtifactTemplateManager.DamageMethods)Enum.Parse(typeof(ArtifactTemplateManager.DamageMethods), (string)atRow["effect"], true);
            DamageMethod effect = Singleton<RootTemplateManager>.instance.artifacts.damageMethods[methodEnum];
            int weight = Convert.ToInt32(atRow["weight"]);
            agentTemplatesDict[agentID].damageMethodOffenseWeights.Add(effect, weight);
        }

        // Gender Weights:
        DataTable agentTempGenWeightsTable = PullDataFromView("session_agent_templates_gender_weights");
        foreach (DataRow atRow in agentTempGenWeightsTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            AgentTemplate.Genders genderEnum = (AgentTemplate.Genders)Enum.Parse(typeof(AgentTemplate.Genders), (string)atRow["gender"], true);
            int weight = Convert.ToInt32(atRow["weight"]);
            // Gender weights are keyed directly by the Genders enum, with no manager lookup in
            // between.
            agentTemplatesDict[agentID].genderWeights.Add(genderEnum, weight);
        }

        // Attribute min/max:
        DataTable agentTemplatesAttMMTable = PullDataFromView("session_agent_templates_minmax_atts");
        foreach (DataRow atRow in agentTemplatesAttMMTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            AgentTemplate.Attributes vawg = (AgentTemplate.Attributes)Enum.Parse(typeof(AgentTemplate.Attributes), (string)atRow["vawg"], true);
            // This assigns through the indexer rather than Add, so a second row for the same
            // attribute silently replaces the first instead of throwing. For example, min=2 and
            // max=8 store the array {2, 8}, with index 0 holding min and index 1 holding max.
            agentTemplatesDict[agentID].MinMaxAttributes[vawg] = new int[] { Convert.ToInt32(atRow["min"]), Convert.ToInt32(atRow["max"]) };
        }

        // Body parts min/max:
        DataTable agenBodPartMMTable = PullDataFromView("session_agent_templates_minmax_body_parts");
        foreach (DataRow atRow in agenBodPartMMTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            BodyPart bodyPart = Singleton<RootTemplateManager>.instance.artifacts.BodyPartIDLookup[Convert.ToInt32(atRow["root_body_part_id"])];

            // The same {min, max} array layout is used here. Adding goes through Add, so a
            // repeated body part for one agent is not merged with the earlier entry.
            agentTemplatesDict[agentID].bodyPartsMinMax.Add(bodyPart, new int[] { Convert.ToInt32(atRow["min"]), Convert.ToInt32(atRow["max"]) });
        }

        // Motility weights:
        DataTable agentTemplatesMotiTable = PullDataFromView("session_agent_templates_motilities");
        foreach (DataRow atRow in agentTemplatesMotiTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            CharacteristicsManager.AgentMotilities motility = (CharacteristicsManager.AgentMotilities)Enum.Parse(typeof(CharacteristicsManager.AgentMotilities), (string)atRow["motility"], true);
            // Motility and size rows are resolved with First against the characteristics lists,
            // and an unmatched type throws.
            Motility motilityObj = Singleton<RootTemplateManager>.instance.characteristics.motilities.First(m => m.type == motility);
            int weight = Convert.ToInt32(atRow["weight"]);

            agentTemplatesDict[agentID].motilityWeights.Add(motilityObj, weight);
        }

        // Size weights:
        DataTable agentTemplatesSizesTable = PullDataFromView("session_agent_templates_sizes");
        foreach (DataRow atRow in agentTemplatesSizesTable.Rows)
        {
            int agentID = Convert.ToInt32(atRow["agent"]);
            CharacteristicsManager.AgentSizes size = (CharacteristicsManager.AgentSizes)Enum.Parse(typeof(CharacteristicsManager.AgentSizes), (string)atRow["value"], true);
            BodySize sizeObj = Singleton<RootTemplateManager>.instance.characteristics.bodySizes.First(s => s.type == size);
            int weight = Convert.ToInt32(atRow["weight"]);

            agentTemplatesDict[agentID].bodySizeWeights.Add(sizeObj, weight);
        }

        // At this point every template holds its base fields plus whatever the child views
        // supplied. A template with no rows in a given view keeps that collection as the
        // AgentTemplate constructor left it.
        return agentTemplatesDict;
    }


    public enum SaveGameStates { GAME_IN_PROGRESS, ERROR_NO_GAME_IN_PROGRESS, ERROR_MULTIPLE_DOMAINS, ERROR_CAMPAIGN_COMPLETE };


    /* Some key-value store stuff, principally useful for storing/retrieving things that aren't normally kept in memory or seached through the
     * Session DB, but that need to be persistent. Examples are the current save-game progress and also the packages that are enabled - we don't
     * want to store these in-memory because they tend to be read from disk from within separate threads and actual structures might be being
     * updated by the main thread as you go, so it becomes a race-condition dice-roll (We parked data typing for this stage because you can't do
     * it without loading in structures objects that would fail in the separate threads)
     */
    public void SaveMiscSessionData(Dictionary<string, string> data, bool overwrite=false)
    {
        // With overwrite true, the whole session_misc_data table is cleared before the new pairs
        // are inserted, not just the keys being written. With false, the pairs are appended to
        // what is already there.
        SaveDict(DatabaseManager.Databases.Session, "session_misc_data", data, overwrite);
    }
    public void SaveMiscSessionData(string key, string value, bool overwrite=false)
    {
        // For a single pair, overwrite selects INSERT OR REPLACE, so other keys stay as they are.
        SaveKVP(DatabaseManager.Databases.Session, "session_misc_data", key, value, overwrite);
    }
    /// <summary>
    /// Returns every stored pair as a new dictionary; an empty table yields an empty dictionary.
    /// </summary>
    public Dictionary<string, string> LoadMiscSessionData()
    {
        return LoadDict(DatabaseManager.Databases.Session, "session_misc_data");
    }
    /// <summary>
    /// Returns null when the key has no row.
    /// </summary>
    public string LoadMiscSessionData(string key)
    {
        return LoadKVP(DatabaseManager.Databases.Session, "session_misc_data", key);
    }
    /// <summary>
    /// The user-data methods mirror the session ones exactly but target the User database and the
    /// user_misc_data table.
    /// </summary>
    public Dictionary<string, string> LoadMiscUserData()
    {
        return LoadDict(DatabaseManager.Databases.User, "user_misc_data");
    }
    public void SaveMiscUserData(Dictionary<string, string> data, bool overwrite = false)
    {
        SaveDict(DatabaseManager.Databases.User, "user_misc_data", data, overwrite);
    }
    public void SaveMiscUserData(string key, string value, bool overwrite = false)
    {
        SaveKVP(DatabaseManager.Databases.User, "user_misc_data", key, value, overwrite);
    }
    public string LoadMiscUserData(string key)
    {
        return LoadKVP(DatabaseManager.Databases.User, "user_misc_data", key);
    }
    /// <summary>
    /// Saves every pair inside one transaction. If anything throws before Commit, disposing the
    /// uncommitted transaction rolls it back, so the delete and inserts land together or not at
    /// all. The finally block closes the connection in either case.
    /// </summary>
    private void SaveDict(DatabaseManager.Databases db, string table, Dictionary<string, string> data, bool overwrite)
    {
        // Get (and open) database connection
        con = DatabaseManager.GetDatabaseConnection(db);
        // The con field is replaced with the connection for the requested database on every call,
        // so it always points at whichever database was used last.
        con.Open();

        try
        {
        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // The transaction is begun on the same connection as the command, so the DELETE and
            // INSERTs issued through cmd run inside it.
            using (SQLiteTransaction trans = con.BeginTransaction())
            {

            // Clear down the old data, if required:
            if (overwrite == true)
            {
                // Table names cannot be bound as SQL parameters, so they are formatted into the
                // text. Here they come only from the fixed names passed by the public wrappers.
                cmd.CommandText = String.Format("DELETE FROM {0}", table);
                cmd.ExecuteNonQuery();
            }

            // Insert new record set
            foreach (KeyValuePair<string, string> kvp in data)
            {
                cmd.CommandText = String.Format("INSERT INTO {0} VALUES (@key, @value)", table);

                cmd.Parameters.AddWithValue("@key", kvp.Key);
                cmd.Parameters.AddWithValue("@value", kvp.Value);

                // Each pair runs as its own INSERT under the single transaction. For example,
                // three pairs give three inserts and one commit.
                cmd.ExecuteNonQuery();
            }

            // Commit transaction
            trans.Commit();
            }
        }
        }
        finally
        {
            // close DB connection so it's usable again from GUI thread.
            con.Close();
        }
    }
    /// <summary>
    /// Writes one pair as a single statement, with no explicit transaction and no finally, so the
    /// connection is closed only when the insert succeeds.
    /// </summary>
    private void SaveKVP(DatabaseManager.Databases db, string table, string key, string value, bool overwrite)
    {
        // Get (and open) database connection
        con = DatabaseManager.GetDatabaseConnection(db);
        con.Open();

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Insert the record, replacing an existing value if overwriting
            if (overwrite)
            {
                // In SQLite, INSERT OR REPLACE deletes and replaces an existing row only when the
                // new row conflicts with a unique or primary key constraint. Without such a
                // constraint on key, it behaves like a plain INSERT.
                cmd.CommandText = String.Format("INSERT or REPLACE INTO {0} VALUES (@key, @value)", table);
            }
            else
            {
                // Without overwrite, a key that collides with a unique constraint makes
                // ExecuteNonQuery throw.
                cmd.CommandText = String.Format("INSERT INTO {0} VALUES (@key, @value)", table);
            }

            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);

            // The key and value are bound as parameters, so their text is never spliced into the
            // SQL.
            cmd.ExecuteNonQuery();
        }

        // close DB connection so it's usable again from GUI thread.
        con.Close();
    }
    /// <summary>
    /// Reads the whole table through PullDataFromView, treating the table name as the view to pull,
    /// and copies its key and value columns into a new dictionary.
    /// </summary>
    private Dictionary <string, string> LoadDict(DatabaseManager.Databases db, string table)
    {
        // Get (and open) database connection
        con = DatabaseManager.GetDatabaseConnection(db);
        con.Open();

        var data = new Dictionary<string, string>();

        // Each row must have non-null key and value columns, since the (string) casts below throw
        // InvalidCastException on DBNull.
        DataTable atPackTable = PullDataFromView(table);
        foreach (DataRow atRow in atPackTable.Rows)
        {
            string key = (string)atRow["key"];
            string value = (string)atRow["value"];
            // Dictionary.Add throws if two rows share a key, so the table must hold unique keys
            // for a load to succeed.
            data.Add(key, value);
        }
        // close DB connection so it's usable again from GUI thread.
        con.Close();

        return data;
    }

    /// <summary>
    /// Looks up one key with a parameterised SELECT and returns its value, or null when no row
    /// matches.
    /// </summary>
    private string LoadKVP(DatabaseManager.Databases db, string table, string key)
    {
        // Get (and open) database connection
        con = DatabaseManager.GetDatabaseConnection(db);
        con.Open();

        // The value starts as null so that a missing key falls through the read loop and null is
        // returned.
        string value = null;

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Look up the value stored for the key
            cmd.CommandText = String.Format("Select value FROM {0} WHERE key=@key LIMIT 1", table);

            cmd.Parameters.AddWithValue("@key", key);

            // LIMIT 1 means the loop runs at most once. If several rows existed for the key, only
            // one of them would be read.
            SQLiteDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                // The cast requires a non-null value column; a stored NULL would throw here rather
                // than return null.
                value = (string)r[0];
            }
        }

        // close DB connection so it's usable again from GUI thread.
        con.Close();
        // The connection has already been closed, so the caller gets back only the plain string,
        // or null for an absent key.
        return value;
    }
}
