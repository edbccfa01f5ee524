/*
 * Reads game template data from database views and turns it into linked template objects held by
 * the `artifacts` and `places` managers. The three public methods must run in order, because each
 * resolves names and ids through dictionaries filled by the one before.
 * InitialiseArtifactProperties builds body parts, compositions, damage criticals, effects and
 * methods, slot types and detection types. InitialiseArtifactComponents builds component
 * templates, attaches per-component data to them, and also reads registered actions from
 * `actions`. InitialiseArtifacts groups those components into artifact templates, then adds body
 * parts, equip types, partition zones and labels. Text columns become enum values through
 * case-insensitive Enum.Parse, which throws ArgumentException if a name matches no member.
 */
using System.Data;
using System;

public partial class RootTemplateManager: Singleton<RootTemplateManager> {

    /// <summary>
    /// Loads the lookup categories that components and artifacts refer to later. Body parts must be
    /// registered before their connections are read, and criticals before the effects and methods
    /// that weight them. A DBNull in any column read with Convert.ToInt32 or a (string) cast throws
    /// InvalidCastException, so these views must supply every column they read.
    /// </summary>
    public void InitialiseArtifactProperties() {

        #region BODY PART CATEGORIES

        // Each row becomes one BodyPart. Its id is the key that the connections loop below and
        // InitialiseArtifacts resolve through BodyPartIDLookup.
        foreach(DataRow bpRow in PullDataFromView("vwBodyPartCategories").Rows) {
            BodyPart newBP = new BodyPart();

            newBP.id = Convert.ToInt32(bpRow["id"]);
            newBP.name = (string)bpRow["name"];
            newBP.pluralName = (string)bpRow["plural_name"];
            newBP.desc = (string)bpRow["desc"];
            // Both thresholds are copied as whole numbers. Nothing here checks that the "more
            // than" value is below the "less than" value.
            newBP.importantIfMoreThan = Convert.ToInt32 (bpRow["important_if_more_than"]);
            newBP.importantIfLessThan = Convert.ToInt32 (bpRow["important_if_less_than"]);
            // The label comes from the row's name, matched case-insensitively, so a name of "arm"
            // or "ARM" resolves to the same BodyParts member.
            newBP.label = (ArtifactTemplateManager.BodyParts)Enum.Parse (typeof (ArtifactTemplateManager.BodyParts), newBP.name, true);

            // Registration goes through a method rather than a direct Add. BodyPartIDLookup is
            // used right after this loop, so it must be filled here.
            artifacts.RegisterBodyPartType(newBP);
        }

        // Assign body part connections
        foreach(DataRow bpConnectionsRow in PullDataFromView("vwBodyPartConnections").Rows) {
            // Both ends are resolved with the dictionary indexer. A connection that names an id
            // missing from vwBodyPartCategories throws KeyNotFoundException.
            BodyPart child = artifacts.BodyPartIDLookup[Convert.ToInt32(bpConnectionsRow["child"])];
            BodyPart parent = artifacts.BodyPartIDLookup[Convert.ToInt32(bpConnectionsRow["parent"])];

            // A child gets at most one primary parent but any number of secondary ones. The flag
            // is read with Convert.ToBoolean, so a DBNull here throws.
            if(Convert.ToBoolean (bpConnectionsRow["is_primary"])) {

                // A second primary row for the same child stops loading with an exception naming
                // that child, whichever parent comes first in the view.
                if(child.primaryAttachment != null) {
                    throw new Exception("Primary attachment for " + child.name + " already assigned");
                }

                child.primaryAttachment = parent;
            }
            else {
                // Secondary parents pile up in view order, and a repeated row adds the same parent
                // twice.
                child.secondaryAttachments.Add(parent);
            }
        }

        #endregion

        #region BODY COMPOSITION TYPES

        foreach(DataRow bpRow in PullDataFromView("vwBodyCompositionCategories").Rows) {
            BodyComposition newBC = new BodyComposition();

            newBC.id = Convert.ToInt32(bpRow["id"]);
            newBC.name = (string)bpRow["name"];
            newBC.desc = (string)bpRow["desc"];

            // The type comes from the name and must match a CompositionTypes member.
            // BodyCompositionIDLookup, filled by this registration, is read later when body parts
            // are assigned to artifacts.
            newBC.type = (ArtifactTemplateManager.CompositionTypes)Enum.Parse (typeof (ArtifactTemplateManager.CompositionTypes), newBC.name, true);

            artifacts.RegisterBodyCompositionType(newBC);
        }

        #endregion

        #region DAMAGE TYPES

        // Damage Criticals First, since they're used in both methods and effects.
        foreach(DataRow crRow in PullDataFromView("vwTemplateDamageCriticals").Rows) {
            // Each critical is keyed by its parsed label. The effect and method loops below find
            // criticals by label, not by id.
            DamageCritical newDC = new DamageCritical();

            newDC.id = Convert.ToInt32(crRow["critical_id"]);
            newDC.name = (string)crRow["critical_name"];
            newDC.desc = (string)crRow["critical_desc"];
            newDC.label = (ArtifactTemplateManager.DamageCriticals)Enum.Parse (typeof (ArtifactTemplateManager.DamageCriticals), (string)crRow["critical_name"], true);

            artifacts.damageCriticals.Add(newDC.label, newDC);
        }


        // This view holds one row per effect and critical pair, plus rows with a null critical for
        // effects that have none. Rows of one effect_id must be next to each other. If an id turns
        // up again after a different id, a second DamageEffect is built and added under the same
        // label.
        DataTable deTable = PullDataFromView("vwTemplateDamageEffects");

        // -1 is an invalid ID so will prevent the first run-through from registering a type
        int effectID = -1;
        // Stays null until the first row. Any row whose effect_id is not -1 creates a new effect
        // before newDE is used, so the critical branch never sees null.
        DamageEffect newDE = null;

        foreach (DataRow deRow in deTable.Rows) {
            // Damage effect changed to a new type
            int newID = Convert.ToInt32(deRow["effect_id"]);

            // Worked example: rows (3, crit A, 10), (3, crit B, 5), (4, null) give effect 3 with
            // two weighted criticals and effect 4 with none. Effect 4 is still registered, because
            // it is added before the null check.
            if(newID != effectID) {
                // create a new type
                effectID = newID;

                newDE = new DamageEffect();

                newDE.id = effectID;
                newDE.name = (string)deRow["effect_name"];
                newDE.desc = (string)deRow["effect_desc"];
                newDE.label = (ArtifactTemplateManager.DamageEffects)Enum.Parse (typeof (ArtifactTemplateManager.DamageEffects), (string)deRow["effect_name"], true);

                artifacts.damageEffects.Add(newDE.label, newDE);
            }

            // Add a New critical chance to the new/existing damage effect
            if(deRow["critical_name"] != System.DBNull.Value) {
                ArtifactTemplateManager.DamageCriticals dcType = (ArtifactTemplateManager.DamageCriticals)Enum.Parse (typeof (ArtifactTemplateManager.DamageCriticals), (string)deRow["critical_name"], true);
                // Found by parsed label in the table filled above. A critical name absent from
                // vwTemplateDamageCriticals but present in the enum throws KeyNotFoundException.
                DamageCritical crit = artifacts.damageCriticals[dcType];
                int critChance = Convert.ToInt32(deRow["weight"]);

                // The weight is stored against the critical object, not its label. It is a raw
                // whole number, and nothing here adds up or normalises the weights.
                newDE.criticalChance.Add(crit, critChance);
            }
        }

        // BuildDamageMethodTable
        DataTable dmTable = PullDataFromView("vwTemplateDamageMethods");

        // -1 is an invalid ID so will prevent the first run-through from registering a type
        int methodID = -1;
        DamageMethod newDM = null;

        foreach(DataRow dmRow in dmTable.Rows) {
            // Damage method changed to a new type
            int newID = Convert.ToInt32(dmRow["method_id"]);

            // Same grouping as the effects loop. Rows must come sorted or grouped by method_id,
            // and the -1 start value makes the first row always open a new method.
            if(newID != methodID) {
                // create a new type
                methodID = newID;

                newDM = new DamageMethod();

                newDM.id = methodID;
                newDM.name = (string)dmRow["method_name"];
                newDM.desc = (string)dmRow["method_desc"];
                newDM.label = (ArtifactTemplateManager.DamageMethods)Enum.Parse (typeof (ArtifactTemplateManager.DamageMethods), (string)dmRow["method_name"], true);

                artifacts.damageMethods.Add(newDM.label, newDM);
            }

            // Add a New critical chance to the new/existing damage method
            if(dmRow["critical_name"] != System.DBNull.Value) {
                ArtifactTemplateManager.DamageCriticals dcType = (ArtifactTemplateManager.DamageCriticals)Enum.Parse (typeof (ArtifactTemplateManager.DamageCriticals), (string)dmRow["critical_name"], true);
                DamageCritical crit = artifacts.damageCriticals[dcType];
                int critChance = Convert.ToInt32(dmRow["weight"]);

                newDM.criticalChance.Add(crit, critChance);
            }
        }

        #endregion

        #region ATTACHMENT TYPES

        // Slot types are keyed by their AttachmentTypes label. The component slot loop resolves
        // slot names through this table.
        DataTable slTable = PullDataFromView("vwTemplateSlotTypes");

        foreach (DataRow slRow in slTable.Rows) {
            
            AttachmentType at = new AttachmentType();

            at.id = Convert.ToInt32(slRow["id"]);
            at.name = (string)slRow["name"];
            at.desc = (string)slRow["desc"];
            at.label = (ArtifactTemplateManager.AttachmentTypes)Enum.Parse (typeof (ArtifactTemplateManager.AttachmentTypes), (string)slRow["name"], true);

            artifacts.slotTypes.Add(at.label, at);
        }

        #endregion

        #region DETECTION TYPES

        // These detection types serve as keys for both the detection bonuses and the stealth
        // bonuses on components.
        DataTable dtTable = PullDataFromView("vwTemplateDetectionTypes");

        foreach (DataRow dtRow in dtTable.Rows) {

            DetectionType newDT = new DetectionType();

            newDT.id = Convert.ToInt32(dtRow["id"]);
            newDT.name = (string)dtRow["name"];
            newDT.desc = (string)dtRow["desc"];
            newDT.label = (ArtifactTemplateManager.DetectionTypes)Enum.Parse (typeof (ArtifactTemplateManager.DetectionTypes), (string)dtRow["name"], true);

            artifacts.detectionTypes.Add(newDT.label, newDT);
        }

        #endregion

    }

    /// <summary>
    /// Builds every ComponentTemplate, then runs one view per component feature and attaches its
    /// values to components found through ComponentTemplateIDLookup. This needs
    /// InitialiseArtifactProperties to have run, and `actions` to hold its registered actions. Most
    /// features are stored as two-element int arrays of {min, max}, keyed by the related template
    /// object.
    /// </summary>
    public void InitialiseArtifactComponents() {

        #region COMMON COMPONENT PROPERTIES

        // The only view in this method pulled with activePackages and a package column. Every
        // later view here looks components up with the indexer, so each component id they contain
        // must have been registered by this loop.
        DataTable ccpTable = PullDataFromView("vwTemplateComponentsCommonProperties",activePackages, "package_id");

        foreach (DataRow cpRow in ccpTable.Rows) {

            ComponentTemplate newCP = new ComponentTemplate();

            newCP.id = Convert.ToInt32(cpRow["component_id"]);
            newCP.name = (string)cpRow["component_name"];
            newCP.desc = (string)cpRow["component_desc"];

            // Each optional numeric column is copied only when it is not DBNull. A null leaves the
            // field at whatever value ComponentTemplate starts with.
            if(cpRow["storage_needed"] != System.DBNull.Value) {
                newCP.storageNeeded = Convert.ToInt32(cpRow["storage_needed"]);
            }

            if(cpRow["storage_provided"] != System.DBNull.Value) {
                newCP.storageProvided = Convert.ToInt32(cpRow["storage_provided"]);
            }

            if(cpRow["mag_storage_provided"] != System.DBNull.Value) {
                newCP.magStorageProvided = Convert.ToInt32(cpRow["mag_storage_provided"]);
            }

            if(cpRow["active_range_min"] != System.DBNull.Value) {
                newCP.activeRangeMin = Convert.ToInt32(cpRow["active_range_min"]);
            }

            if(cpRow["active_range_max"] != System.DBNull.Value) {
                newCP.activeRangeMax = Convert.ToInt32(cpRow["active_range_max"]);
            }

            if(cpRow["passive_range_min"] != System.DBNull.Value) {
                newCP.passiveRangeMin = Convert.ToInt32(cpRow["passive_range_min"]);
            }

            if(cpRow["passive_range_max"] != System.DBNull.Value) {
                newCP.passiveRangeMax = Convert.ToInt32(cpRow["passive_range_max"]);
            }

            if(cpRow["active_power_use_min"] != System.DBNull.Value) {
                newCP.activePowerUseMin = Convert.ToInt32(cpRow["active_power_use_min"]);
            }

            if(cpRow["active_power_use_max"] != System.DBNull.Value) {
                newCP.activePowerUseMax = Convert.ToInt32(cpRow["active_power_use_max"]);
            }

            if(cpRow["passive_power_use_min"] != System.DBNull.Value) {
                newCP.passivePowerUseMin = Convert.ToInt32(cpRow["passive_power_use_min"]);
            }

            if(cpRow["passive_power_use_max"] != System.DBNull.Value) {
                newCP.passivePowerUseMax = Convert.ToInt32(cpRow["passive_power_use_max"]);
            }

            if(cpRow["power_generation_min"] != System.DBNull.Value) {
                newCP.powerGenerationMin = Convert.ToInt32(cpRow["power_generation_min"]);
            }

            if(cpRow["power_generation_max"] != System.DBNull.Value) {
                newCP.powerGenerationMax = Convert.ToInt32(cpRow["power_generation_max"]);
            }

            if(cpRow["power_generation_recharge"] != System.DBNull.Value) {
                // The power_generation_recharge column feeds powerRegenerationRate.
                newCP.powerRegenerationRate = Convert.ToInt32(cpRow["power_generation_recharge"]);
            }

            if (cpRow["furniture_height"] != DBNull.Value) {
                newCP.furnitureHeight = Convert.ToInt32(cpRow["furniture_height"]);
            }

            if (cpRow["furniture_width"] != DBNull.Value) {
                newCP.furnitureWidth = Convert.ToInt32(cpRow["furniture_width"]);
            }

            if (cpRow["furniture_length"] != DBNull.Value) {
                newCP.furnitureLength = Convert.ToInt32(cpRow["furniture_length"]);
            }

            // These flags depend only on whether the column is non-null. Any stored value, even
            // false or 0, sets the flag to true, and a null leaves it unchanged.
            if(cpRow["is_corpse"] != System.DBNull.Value) {
                newCP.isCorpse = true;
            }
            if (cpRow["is_trinket"] != System.DBNull.Value) {
                newCP.isTrinket = true;
            }
            if (cpRow["is_start_marker"] != System.DBNull.Value) {
                newCP.isStartMarker = true;
            }
            // Set from the name rather than a column. A name such as "CREW_LOG_01" lowercases to
            // "crew_log_01", starts with "crew", and is flagged, as is any other name with that
            // prefix.
            if (newCP.name.ToLower().StartsWith("crew")) {
                newCP.isCrewLog = true;
            }

            if (cpRow["furniture_profile_short_name"] != DBNull.Value) {
                // A present profile name must match a FurnitureProfiles member. A null profile
                // sets NONE explicitly, so every component gets a profile.
                newCP.furnitureProfile = (ArtifactTemplateManager.FurnitureProfiles)Enum.Parse (typeof (ArtifactTemplateManager.FurnitureProfiles), (string)cpRow["furniture_profile_short_name"], true);
            } else {
                newCP.furnitureProfile = ArtifactTemplateManager.FurnitureProfiles.NONE;
            }



            // Registration fills ComponentTemplateIDLookup, which every feature loop below depends
            // on.
            artifacts.RegisterComponentTemplate(newCP);
        }

        #endregion

        #region COMPONENT CONSUMABLES

        DataTable ctTable = PullDataFromView("vwTemplateConsumables");

        foreach (DataRow ctRow in ctTable.Rows) {
            
            ConsumableTemplate newCT = new ConsumableTemplate();

            newCT.id = Convert.ToInt32(ctRow["id"]);
            newCT.name = (string)ctRow["name"];
            newCT.desc = (string)ctRow["desc"];

            // Fills ConsumableTemplatesIDLookup, which the usage loop below indexes by
            // consumable_id.
            artifacts.RegisterConsumableType(newCT);
        }

        DataTable mcTable = PullDataFromView("vwTemplateComponentsConsumableUse"); 

        foreach (DataRow mcRow in mcTable.Rows) {

            int cID = Convert.ToInt32(mcRow["consumable_id"]);
            int cpID = Convert.ToInt32(mcRow["component_id"]);

            // Both the consumable and the component must already exist. A usage row for an
            // unregistered id of either kind throws KeyNotFoundException.
            ConsumableTemplate ct = artifacts.ConsumableTemplatesIDLookup[cID];
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cpID];

            // Active Consumable use is 0 if this is a passive consumable
            int ciauMin = Convert.ToInt32(mcRow["active_use_amount_min"]);
            int ciauMax = Convert.ToInt32(mcRow["active_use_amount_max"]);

            // Passive Consumable use is 0 if this is a passive consumable
            int cipuMin = Convert.ToInt32(mcRow["passive_use_amount_min"]);
            int cipuMax = Convert.ToInt32(mcRow["passive_use_amount_max"]);

            // Register Active and Passive Consumables
            if (ciauMin > 0) {
                cp.activeConsumableUseMinMax.Add(ct, new int[] { ciauMin, ciauMax });
            }

            // A row can add an active entry, a passive entry, both or neither. Both are keyed by
            // the consumable, so one component can use several consumables.
            if (cipuMin > 0) {
                cp.passiveConsumableUseMinMax.Add(ct, new int[] { cipuMin, cipuMax });
            }
        
            // Either way, the Consumable will have a group size. For things like pistols, this
            // is 0 which is appropriate really
            int cgaMin = Convert.ToInt32(mcRow["group_amount_min"]);
            int cgaMax = Convert.ToInt32(mcRow["group_amount_max"]);
            // Added for every row, even one with neither active nor passive use. The group size
            // can therefore exist for a consumable the component does not register as used.
            cp.consumableGroupSizeMinMax.Add(ct, new int[] { cgaMin, cgaMax }); 
        }

        #endregion

        #region COMPONENT ACTION BONUSES

        // Links components to actions with a {min, max} bonus.
        DataTable mabTable = PullDataFromView("vwTemplateComponentsActionBonuses");

        foreach (DataRow mabRow in mabTable.Rows) {

            int cID = Convert.ToInt32(mabRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            ActionManager.ACTIONS aShortName = (ActionManager.ACTIONS)Enum.Parse (typeof (ActionManager.ACTIONS), (string)mabRow["action_name"], true);
            int abMin = Convert.ToInt32(mabRow["action_min_bonus"]);
            int abMax = Convert.ToInt32(mabRow["action_max_bonus"]);

            // The action is taken from actions.registeredActions with the indexer, so it must
            // already be registered. The manipulations loop uses actions.GetAction for the same
            // kind of lookup.
            cp.actionMinMax.Add(actions.registeredActions[aShortName], new int[] { abMin, abMax });
        }

        #endregion

        #region COMPONENT STIMULANT BONUSES

        DataTable mstTable = PullDataFromView("vwTemplateComponentsStimulantBonuses");
        
        foreach (DataRow mstRow in mstTable.Rows) {

            // This view and the single-value loops further down name the component column
            // "component", not "component_id".
            int cID = Convert.ToInt32(mstRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // The vawg column must hold the name of an AgentTemplate.Attributes member.
            AgentTemplate.Attributes vawgShortName = (AgentTemplate.Attributes)Enum.Parse (typeof (AgentTemplate.Attributes), (string)mstRow["vawg"], true);
            int stimBoost = Convert.ToInt32(mstRow["boost"]);

            // One integer boost per attribute, keyed by the attribute enum itself rather than a
            // template object.
            cp.stimulants.Add(vawgShortName, stimBoost);
        }

        #endregion


        #region COMPONENT OFFENSIVE ATTACK BONUSES

        DataTable codeTable = PullDataFromView("vwTemplateComponentsOffensiveDamageEffects");

        foreach (DataRow codeRow in codeTable.Rows) {
            int cID = Convert.ToInt32(codeRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Resolved through the damageEffects table built in InitialiseArtifactProperties,
            // keyed by parsed label.
            ArtifactTemplateManager.DamageEffects deShortName = (ArtifactTemplateManager.DamageEffects)Enum.Parse (typeof (ArtifactTemplateManager.DamageEffects), (string)codeRow["damage_effect_name"], true);
            int oeBonusMin = Convert.ToInt32(codeRow["offense_bonus_min"]);
            int oeBonusMax = Convert.ToInt32(codeRow["offense_bonus_max"]);

            cp.offensiveDamageEffectMinMax.Add(artifacts.damageEffects[deShortName], new int[] { oeBonusMin, oeBonusMax });
        }

        #endregion

        #region COMPONENT DEFENSIVE ATTACK BONUSES

        DataTable cdedeTable = PullDataFromView("vwTemplateComponentsDefensiveDamageEffects");

        foreach (DataRow cdedeRow in cdedeTable.Rows) {
            int cID = Convert.ToInt32(cdedeRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Same shape as the offensive loop, but reads the defense_bonus columns into
            // defensiveDamageEffectMinMax.
            ArtifactTemplateManager.DamageEffects deShortName = (ArtifactTemplateManager.DamageEffects)Enum.Parse (typeof (ArtifactTemplateManager.DamageEffects), (string)cdedeRow["damage_effect_name"], true);
            int deBonusMin = Convert.ToInt32(cdedeRow["defense_bonus_min"]);
            int deBonusMax = Convert.ToInt32(cdedeRow["defense_bonus_max"]);

            cp.defensiveDamageEffectMinMax.Add(artifacts.damageEffects[deShortName], new int[] { deBonusMin, deBonusMax });
        }

        #endregion

        #region COMPONENT OFFENSIVE ATTACK METHODS

        // Each row adds three {min, max} pairs keyed by the same DamageMethod: offence bonus, rate
        // of fire and scatter. All six columns must be non-null.
        DataTable codmTable = PullDataFromView("vwTemplateComponentsOffensiveDamageMethods");

        foreach (DataRow codmRow in codmTable.Rows) {
            int cID = Convert.ToInt32(codmRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            ArtifactTemplateManager.DamageMethods dmShortName = (ArtifactTemplateManager.DamageMethods)Enum.Parse (typeof (ArtifactTemplateManager.DamageMethods), (string)codmRow["method_name"], true);
            int omBonusMin = Convert.ToInt32(codmRow["offense_bonus_min"]);
            int omBonusMax = Convert.ToInt32(codmRow["offense_bonus_max"]);

            cp.offensiveDamageMethodMinMax.Add(artifacts.damageMethods[dmShortName], new int[] { omBonusMin, omBonusMax });

            int rofMin = Convert.ToInt32(codmRow["rate_of_fire_min"]);
            int rofMax = Convert.ToInt32(codmRow["rate_of_fire_max"]);

            cp.rateOfFireMinMax.Add(artifacts.damageMethods[dmShortName], new int[] { rofMin, rofMax });

            int scatterMin = Convert.ToInt32(codmRow["scatter_min"]);
            int scatterMax = Convert.ToInt32(codmRow["scatter_max"]);

            cp.scatterMinMax.Add(artifacts.damageMethods[dmShortName], new int[] { scatterMin, scatterMax });
        }

        #endregion

        #region COMPONENT DEFENSIVE ATTACK METHODS

        DataTable cddmTable = PullDataFromView("vwTemplateComponentsDefensiveDamageMethods");

        foreach (DataRow cddmRow in cddmTable.Rows) {
            int cID = Convert.ToInt32(cddmRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Uses the same method lookup as the offensive loop, but fills only
            // defensiveDamageMethodMinMax and has no rate-of-fire or scatter data.
            ArtifactTemplateManager.DamageMethods dmShortName = (ArtifactTemplateManager.DamageMethods)Enum.Parse (typeof (ArtifactTemplateManager.DamageMethods), (string)cddmRow["method_name"], true);
            int dmBonusMin = Convert.ToInt32(cddmRow["defense_bonus_min"]);
            int dmBonusMax = Convert.ToInt32(cddmRow["defense_bonus_max"]);

            cp.defensiveDamageMethodMinMax.Add(artifacts.damageMethods[dmShortName], new int[] { dmBonusMin, dmBonusMax });
        }

        #endregion

        #region COMPONENT DETECTION AND STEALTH BONUSES

        DataTable cdetTable = PullDataFromView("vwTemplateComponentsDetectionBonuses");

        foreach (DataRow cdetRow in cdetTable.Rows) {
            int cID = Convert.ToInt32(cdetRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Detection bonuses are keyed by the DetectionType resolved from detection_name.
            ArtifactTemplateManager.DetectionTypes dtShortName = (ArtifactTemplateManager.DetectionTypes)Enum.Parse (typeof (ArtifactTemplateManager.DetectionTypes), (string)cdetRow["detection_name"], true);
            int dtBonusMin = Convert.ToInt32(cdetRow["detection_bonus_min"]);
            int dtBonusMax = Convert.ToInt32(cdetRow["detection_bonus_max"]);

            cp.detectionTypeMinMax.Add(artifacts.detectionTypes[dtShortName], new int[] { dtBonusMin, dtBonusMax });
        }

        DataTable cstTable = PullDataFromView("vwTemplateComponentsStealthBonuses");

        foreach (DataRow cstRow in cstTable.Rows) {
            int cID = Convert.ToInt32(cstRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Stealth uses the same DetectionTypes enum and detectionTypes table as detection. One
            // type can carry both a detection bonus and a stealth bonus on one component.
            ArtifactTemplateManager.DetectionTypes dtShortName = (ArtifactTemplateManager.DetectionTypes)Enum.Parse (typeof (ArtifactTemplateManager.DetectionTypes), (string)cstRow["stealth_name"], true);
            int dtBonusMin = Convert.ToInt32(cstRow["stealth_bonus_min"]);
            int dtBonusMax = Convert.ToInt32(cstRow["stealth_bonus_max"]);

            cp.stealthTypeMinMax.Add(artifacts.detectionTypes[dtShortName], new int[] { dtBonusMin, dtBonusMax });
        }

        #endregion

        #region COMPONENT SLOTS

        DataTable cslTable = PullDataFromView("vwTemplateComponentsSlotsRequired");

        foreach (DataRow cslRow in cslTable.Rows) {

            int cID = Convert.ToInt32(cslRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // The slot name must match an AttachmentTypes member registered by the slot types
            // loop, or the lookup below throws.
            ArtifactTemplateManager.AttachmentTypes sShortName = (ArtifactTemplateManager.AttachmentTypes)Enum.Parse (typeof (ArtifactTemplateManager.AttachmentTypes), (string)cslRow["slot_name"], true);

            AttachmentType slotType = artifacts.slotTypes[sShortName];

            int mspMin = Convert.ToInt32(cslRow["min_slots_required"]);
            int mspMax = Convert.ToInt32(cslRow["max_slots_required"]);
            // One row gives both what the component needs and what it offers for this slot type,
            // as two separate {min, max} pairs.
            cp.attachmentPointsRequiredMinMax.Add(slotType, new int[] { mspMin, mspMax });

            int mspMin2 = Convert.ToInt32(cslRow["min_slots_provided"]);
            int mspMax2 = Convert.ToInt32(cslRow["max_slots_provided"]);
            cp.attachmentPointsProvidedMinMax.Add(slotType, new int[] { mspMin2, mspMax2 });
        }

        #endregion

        #region COMPONENT MANIPULATIONS

        DataTable cmpTable = PullDataFromView("vwTemplateComponentsManipulations");

        foreach (DataRow cmpRow in cmpTable.Rows) {

            int cID = Convert.ToInt32(cmpRow["component_id"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // The column is action_short_name, not action_name as in the action bonus view.
            ActionManager.ACTIONS sShortName = (ActionManager.ACTIONS)Enum.Parse (typeof (ActionManager.ACTIONS), (string)cmpRow["action_short_name"], true);
            int chal = Convert.ToInt32(cmpRow["challenge"]);

            // Maps the action returned by GetAction to a single challenge value, not a {min, max}
            // pair.
            cp.manipulations.Add(actions.GetAction(sShortName), chal);
        }

        #endregion

        #region HACK STATES

        DataTable hsTable = PullDataFromView("vwTemplateComponentsHackStates");

        foreach (DataRow hkRow in hsTable.Rows) {

            int cID = Convert.ToInt32(hkRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Each row adds one allowed state, so a component's options follow the row order of
            // the view.
            HackableStates hState = (HackableStates)Enum.Parse (typeof (HackableStates), (string)hkRow["short_name"], true);

            cp.hackableOptions.Add(hState);

            // If several rows for one component are flagged default, the last one read wins. If
            // none is flagged, defaultHackableState keeps its starting value.
            if (Convert.ToBoolean (hkRow["default"]) == true) {
                cp.defaultHackableState = hState;
            }
        }

        #endregion

        #region HACK BONUSES

        DataTable hkTable = PullDataFromView("vwTemplateComponentsHackingBonuses");

        // The hack bonuses are plain assignments, so if a component appears in several rows, the
        // last row's four values replace the earlier ones.
        foreach (DataRow hRow in hkTable.Rows) {

            int cID = Convert.ToInt32(hRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            cp.scrambleBonus = Convert.ToInt32(hRow["scramble_effect"]);
            cp.travelBonus = Convert.ToInt32(hRow["travel_speed"]);
            cp.firewallBonus = Convert.ToInt32(hRow["firewall_strength"]);
            cp.trojanBonus = Convert.ToInt32(hRow["trojan_strength"]);
        }

        #endregion

        #region LURE BONUSES

        DataTable lurTable = PullDataFromView("vwTemplateComponentsLureBonuses");

        // As with the hack bonuses, lure power is a single value, and a later row for the same
        // component overwrites it.
        foreach (DataRow lRow in lurTable.Rows) {

            int cID = Convert.ToInt32(lRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            cp.lurePower = Convert.ToInt32(lRow["lure_power"]);
        }

        #endregion

        #region TRAP BONUSES

        DataTable trapTable = PullDataFromView("vwTemplateComponentsTrapBonuses");

        foreach (DataRow tRow in trapTable.Rows) {

            int cID = Convert.ToInt32(tRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Timer values are stored as whole numbers in whatever unit the view supplies; the
            // last row per component wins.
            cp.trapTimer = Convert.ToInt32(tRow["timer"]);
        }

        #endregion

        #region REPULSION (ANTI-LURE) BONUSES

        DataTable repTable = PullDataFromView("vwTemplateComponentsRepulsion");

        foreach (DataRow rRow in repTable.Rows) {

            int cID = Convert.ToInt32(rRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // Reads repulse_power. One value per component, and the last row wins.
            cp.repulsionStrength = Convert.ToInt32(rRow["repulse_power"]);
        }

        #endregion

        #region CONTROLLER

        DataTable ctrlTable= PullDataFromView("vwTemplateComponentsController");

        foreach (DataRow sRow in ctrlTable.Rows) {

            int cID = Convert.ToInt32(sRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            // The controller and spawner views both call their value column "power", but they fill
            // different fields.
            cp.controllerPower = Convert.ToInt32(sRow["power"]);
        }

        #endregion

        #region SPAWNER

        DataTable spTable = PullDataFromView("vwTemplateComponentsSpawner");

        foreach (DataRow sRow in spTable.Rows) {

            int cID = Convert.ToInt32(sRow["component"]);
            ComponentTemplate cp = artifacts.ComponentTemplateIDLookup[cID];

            cp.spawnPower = Convert.ToInt32(sRow["power"]);
        }

        #endregion
    }

    /// <summary>
    /// Builds artifact templates from component links, then adds body parts, equip types, partition
    /// zones and labels. It must run after InitialiseArtifactComponents, because it resolves
    /// components by id. Apart from the first view, rows naming an artifact that was never created
    /// are skipped.
    /// </summary>
    public void InitialiseArtifacts() {


        #region COMPONENT & ARTIFACT FILES

        // Assign valid Components to each Artifact
        DataTable achTable = PullDataFromView("vwTemplateArtifactsAndComponents", activePackages, "component_package_id");

        // Rows are filtered on component_package_id, and any component id here must have been
        // registered earlier, or the lookup throws.
        foreach (DataRow traRow in achTable.Rows) {

            int cID = Convert.ToInt32(traRow["component_id"]);

            int aID = Convert.ToInt32(traRow["artifact_id"]);

            ComponentTemplate cpReference = artifacts.ComponentTemplateIDLookup[cID];

            // Create new Artifact if not already registered (happens if it's the first component on the artifact)
            if (artifacts.ArtifactTemplateIDLookup.ContainsKey(aID) == false) {

                // The first row seen for an artifact creates it, taking its names and description
                // from that row. Later rows only append their component. For example, rows
                // (artifact 7, component 12) then (7, 15) give artifact 7 the components [12, 15].
                ArtifactTemplate arNew = new ArtifactTemplate();

                arNew.id = aID;
                arNew.name = (string)traRow["artifact_name"];
                arNew.pluralName = (string)traRow["artifact_plural_name"];
                arNew.desc = (string)traRow["artifact_desc"];
                arNew.components.Add(cpReference);

                artifacts.RegisterArtifactTemplate(arNew);
            }
            else {
                // Append this component to the existing artifact
                artifacts.ArtifactTemplateIDLookup[aID].components.Add(cpReference);
            }
        }

        #endregion

        #region BODY PARTS

        DataTable abpTable = PullDataFromView("vwTemplateArtifactsBodyParts");

        foreach (DataRow abpRow in abpTable.Rows) {

            int aID = Convert.ToInt32(abpRow["id"]);

            int pbpID = Convert.ToInt32(abpRow["body_part"]);

            int pbcID = Convert.ToInt32(abpRow["composition"]);

            // An artifact id with no registered artifact, such as one whose components were all
            // filtered out above, is skipped. The composition and body part ids are still
            // converted first, so they must not be DBNull.
            if (artifacts.ArtifactTemplateIDLookup.ContainsKey(aID)) {

                ArtifactTemplate atRef = artifacts.ArtifactTemplateIDLookup[aID];

                // Compositions pile up across rows, so an artifact can have several. The body part
                // is a single field, so the last row for an artifact sets it.
                atRef.bodyCompositionCategory.Add(artifacts.BodyCompositionIDLookup[pbcID]);

                atRef.bodyPartCategory = artifacts.BodyPartIDLookup[pbpID];
            }

        }

        #endregion

        #region EQUIPMENT TYPES

        // Assign valid Equipment types to each Artifact (i.e., equippable artifacts)
        DataTable aetTable = PullDataFromView("vwTemplateArtifactEquipTypes");

        foreach (DataRow aetRow in aetTable.Rows) {

            int aID = Convert.ToInt32(aetRow["artifact"]);

            // The name is parsed before the artifact check, so an unknown equip name throws even
            // on a row that would be skipped.
            ArtifactTemplateManager.EquipTypes aeType = (ArtifactTemplateManager.EquipTypes)Enum.Parse (typeof (ArtifactTemplateManager.EquipTypes), (string)aetRow["equip_short_name"], true);

            ArtifactTemplate arRef;

            if (artifacts.ArtifactTemplateIDLookup.TryGetValue(aID, out arRef)) {
                // Equip types are appended per row, and a repeated row adds the same type again.
                arRef.equipTypes.Add(aeType);
            }

        }

        #endregion

        #region PARTITION ZONES

        // Each zone goes into two tables, by zone type and by its symbol string. Both must be
        // filled before the artifact zone loop below indexes PartitionZoneTypeLookup.
        DataTable plzTable = PullDataFromView("vwPlacesLayoutZones");

        foreach (DataRow plzRow in plzTable.Rows) {

            PartitionZone newZone = new PartitionZone();

            newZone.id = Convert.ToInt32(plzRow["id"]);
            newZone.name = (string)plzRow["name"];
            newZone.desc = (string)plzRow["desc"];
            newZone.symbol = (string)plzRow["symbol"];

            // The zone type is parsed from the zone's name and must match a PartitionZones member.
            newZone.zoneType = (PlacesTemplateManager.PartitionZones)Enum.Parse (typeof (PlacesTemplateManager.PartitionZones), newZone.name, true);

            places.PartitionZoneTypeLookup.Add(newZone.zoneType, newZone);
            places.PartitionZoneSymbolLookup.Add(newZone.symbol, newZone.zoneType);
        }

        DataTable plzTable2 = PullDataFromView("vwTemplateArtifactsZones");

        foreach (DataRow plzRow2 in plzTable2.Rows) {

            int aID = Convert.ToInt32(plzRow2["artifact_id"]);

            // The zone short name is parsed to the same enum used as the key in
            // PartitionZoneTypeLookup.
            PlacesTemplateManager.PartitionZones pzShortName = (PlacesTemplateManager.PartitionZones)Enum.Parse (typeof (PlacesTemplateManager.PartitionZones), (string)plzRow2["zone_short_name"], true);

            ArtifactTemplate arRef;

            if (artifacts.ArtifactTemplateIDLookup.TryGetValue(aID, out arRef)) {
                // A zone enum member with no row in vwPlacesLayoutZones throws here, but only for
                // artifacts that exist.
                arRef.zones.Add(places.PartitionZoneTypeLookup[pzShortName]);
            }

        }

        #endregion

        #region EQUIPMENT LABELS

        DataTable elTable = PullDataFromView("vwTemplateArtifactEquipmentLabels");

        foreach (DataRow elRow in elTable.Rows) {

            int aID = Convert.ToInt32(elRow["artifact"]);

            // The label name must match an EquipmentLabels member, even when the artifact is later
            // skipped.
            EquipmentLabels eLabel = (EquipmentLabels)Enum.Parse (typeof (EquipmentLabels), (string)elRow["label"], true);

            ArtifactTemplate arRef;

            if (artifacts.ArtifactTemplateIDLookup.TryGetValue(aID, out arRef)) {
                // An artifact holds one label, so a later row for the same artifact replaces an
                // earlier one.
                arRef.equipmentLabel = eLabel;
            }

        }

        #endregion

    }
}
