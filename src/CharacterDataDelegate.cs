/*
 * Exposes the selected character's identity, equipment, skills, combat, detection and stealth
 * figures, plus item descriptions, to the user interface as named string, float and object-array
 * delegates. InitialiseDataDelegates first builds small local lookups that resolve the selection
 * through GetSelectedDeadnaut or GetSelectedDeadnautModel. It then registers one named delegate
 * per displayed value, and each delegate looks the selection up again every time it is read
 * instead of caching it. When nothing is selected, the delegates fall back to placeholder text
 * such as "N/A", "None", "0/0" or "-", or to zero. ItemDescriptionGenerator turns one item into a
 * multi-line rich-text block by appending sections to a static StringBuilder in a fixed order and
 * trimming trailing separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Registers its values through the base class's CreateDataDelegate. The instance fields at the end
/// of the class are scratch buffers that those delegates reuse between reads.
/// </summary>
public class CharacterDataDelegate : DataDelegate
{
    /// <summary>
    /// Resolves the interface selection to a character entity. It returns true only when something
    /// is selected and that object carries a DeadnautAgentGameEntity component. On every false
    /// return the out value is null, so callers must check the result before using it.
    /// </summary>
    bool GetSelectedDeadnaut(out DeadnautAgentGameEntity entity)
    {
        entity = null;
        GameObject selectedGameObject = UserInterfaceManager.SelectedGameObject;
        if (selectedGameObject != null)
        {
            // GetComponent gives null when the object has no such component, which leaves entity
            // null and falls through to the false return.
            entity = selectedGameObject.GetComponent<DeadnautAgentGameEntity>();
            if (entity != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds on GetSelectedDeadnaut and adds the model lookup. It returns true only when both the
    /// entity and its DeadnautAgentGameModel are found; otherwise model is null. The name, age,
    /// gender, equipment and slot-count delegates use it.
    /// </summary>
    bool GetSelectedDeadnautModel(out DeadnautAgentGameModel model)
    {
        model = null;
        DeadnautAgentGameEntity entity;
        if(GetSelectedDeadnaut(out entity))
        {
            model = entity.GetGameModel<DeadnautAgentGameModel>();
            if (model != null)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Builds reusable local lookups first, then registers named delegates that call them. The
    /// lambdas capture this instance and the local scaling constants, so the registered delegates
    /// stay valid after this method returns and re-evaluate the current selection on every read.
    /// </summary>
    public override void InitialiseDataDelegates()
    {
        // Falls back to "N/A" when no character model is selected; the age and gender lookups
        // below use the same fallback.
        Func<string> deadnautName = () =>
        {
            DeadnautAgentGameModel deadnaut;
            return GetSelectedDeadnautModel(out deadnaut) ? deadnaut.FullName : "N/A";
        };

        Func<string> deadnautAge = () =>
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "N/A";
            }
            return deadnaut.age.ToString();
        };

        Func<string> deadnautGender = () =>
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "N/A";
            }
            // Shows only the first character of the gender enum's name, so a value whose name
            // starts with F is shown as "F".
            return deadnaut.gender.ToString().Substring(0, 1);
        };

        // Returns the item name in the given equip slot. It returns "None" when nothing is
        // selected, when the slot key is absent, or when the slot holds null. Callers compare
        // against that literal "None" to detect an empty slot.
        Func<ArtifactTemplateManager.EquipTypes, string> getDeadnautEquippedItem = delegate (ArtifactTemplateManager.EquipTypes x)
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "None";
            }
            if (deadnaut.EquippedItems.ContainsKey(x))
            {
                ArtifactGameModel artifactGameModel = deadnaut.EquippedItems[x];
                if (artifactGameModel == null)
                {
                    return "None";
                }
                return artifactGameModel.name;
            }
            return "None";
        };

        // Works like the slot lookup above but reads EquippedStimItems by position; indexes 0 and
        // 1 are the two belt entries registered further down. A null entry gives "None".
        Func<int, string> getDeadnautEquippedBeltItem = delegate (int x)
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "None";
            }
            ArtifactGameModel artifactGameModel = deadnaut.EquippedStimItems[x];
            if (artifactGameModel == null)
            {
                return "None";
            }
            return artifactGameModel.name;
        };


        // Skills data
        Func<Skills, float> getDeadnautSkill = delegate (Skills x)
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return 0f;
            }
            // Fills the shared skill dictionary from the model and divides by 75, so a skill value
            // of 75 reads as 1.0 and 30 reads as 0.4. Every call reuses the same dictionary
            // instance instead of allocating a new one. With no selection the result is 0.
            deadnaut.GetSkillBonuses(sharedSkillDict);
            return sharedSkillDict[x] / 75f;
        };

        // The divisor of 10 serves the attack, damage, armour and resistance lookups; the divisor
        // of 25 serves detection and stealth. The lambdas capture these values, so changing one
        // rescales every bar that uses it. For example, a penetration of 25 reads as 2.5 and a
        // detection value of 50 reads as 2.
        float attackDefenseScaling = 10f;
        float stealthDetectionScaling = 25;

        Func<ArtifactTemplateManager.DamageMethods, float> getDeadnautAttackMethod = delegate (ArtifactTemplateManager.DamageMethods x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Queries the entity on each call. If the returned dictionary has no entry for the
            // method, TryGetValue leaves val at 0, so the bar shows 0 instead of throwing.
            Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods = entity.GetDamagePenetrationsForAttack(false);
            int val = 0;
            damageMethods.TryGetValue(x, out val);
            return val / attackDefenseScaling;
        };

        Func<ArtifactTemplateManager.DamageEffects, float> getDeadnautDamageTypes = delegate (ArtifactTemplateManager.DamageEffects x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Follows the same pattern for damage effects: an absent key gives 0, and a present
            // value is divided by 10, so an effect of 15 reads as 1.5.
            Dictionary<ArtifactTemplateManager.DamageEffects, int> damageDetails = entity.GetDamageEffectsForAttack(false);
            int val = 0;
            damageDetails.TryGetValue(x, out val);
            return val / attackDefenseScaling;
        };

        Func<ArtifactTemplateManager.DetectionTypes, float> getDeadnautDetection = delegate (ArtifactTemplateManager.DetectionTypes x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Detection thresholds use the larger divisor of 25, so a threshold of 40 reads as
            // 1.6.
            Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionProfile = entity.GetDetectionThreshold();
            int val = 0;
            detectionProfile.TryGetValue(x, out val);
            return val / stealthDetectionScaling;
        };

        Func<ArtifactTemplateManager.DamageMethods, float> getDeadnautArmour = delegate (ArtifactTemplateManager.DamageMethods x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Reads penetration resistances per damage method and scales them by 10, the same as
            // the attack values, so attack and defence bars share one scale.
            Dictionary<ArtifactTemplateManager.DamageMethods, int> damageProtections = entity.GetPenetrationResistances();
            int val = 0;
            damageProtections.TryGetValue(x, out val);
            return val / attackDefenseScaling;
        };

        Func<ArtifactTemplateManager.DamageEffects, float> getDeadnautResistance = delegate (ArtifactTemplateManager.DamageEffects x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Reads resistances per damage effect, on the same scale of 10 as the damage-effect
            // attack values.
            Dictionary<ArtifactTemplateManager.DamageEffects, int> damageProtections = entity.GetDamageResistances();
            int val = 0;
            damageProtections.TryGetValue(x, out val);
            return val / attackDefenseScaling;
        };

        Func<ArtifactTemplateManager.DetectionTypes, float> getDeadnautStealth = delegate (ArtifactTemplateManager.DetectionTypes x)
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return 0;
            }
            // Reads the entity's stealth profile and scales it by 25, the same as detection, so
            // stealth and detection bars for one sense are directly comparable.
            Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionProfile = entity.GetStealthProfile(true);
            int val = 0;
            detectionProfile.TryGetValue(x, out val);
            return val / stealthDetectionScaling;
        };


        // Define the actual data delegates here
        this.CreateDataDelegate<string>("deadnautName", deadnautName, false);
        this.CreateDataDelegate<string>("deadnautAge", deadnautAge, false);
        this.CreateDataDelegate<string>("deadnautGender", deadnautGender, false);
        // Suit and primary slots read "[REQUIRED] None" when empty, while the sidearm, passive and
        // belt slots show plain "None".
        this.CreateDataDelegate<string>("deadnautSuitItem", delegate ()
        {
            string deadnautEquippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SUIT);
            if (deadnautEquippedItem == "None")
            {
                return "[REQUIRED] None";
            }
            return deadnautEquippedItem;
        }, false);
        // Returns "X" only while a MidMissionGameState is active, no deployment transition is
        // running and the suit slot is filled; in every other case it returns an empty string. The
        // cancel delegates for the other slots repeat the same rule.
        this.CreateDataDelegate<string>("deadnautSuitItemCancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SUIT) == "None") ? "" : "X") : "";
        }, false);
        this.CreateDataDelegate<string>("deadnautPrimaryItem", delegate ()
        {
            string deadnautEquippedItem = getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PRIMARY);
            if (deadnautEquippedItem == "None")
            {
                return "[REQUIRED] None";
            }
            return deadnautEquippedItem;
        }, false);
        this.CreateDataDelegate<string>("deadnautPrimaryItemCancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PRIMARY) == "None") ? "" : "X") : "";
        }, false);
        this.CreateDataDelegate<string>("deadnautSidearmItem", delegate ()
        {
            return getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM);
        }, false);
        this.CreateDataDelegate<string>("deadnautSidearmItemCancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM) == "None") ? "" : "X") : "";
        }, false);
        this.CreateDataDelegate<string>("deadnautPassiveItem", delegate ()
        {
            return getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PASSIVE);
        }, false);
        this.CreateDataDelegate<string>("deadnautPassiveItemCancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedItem(ArtifactTemplateManager.EquipTypes.PASSIVE) == "None") ? "" : "X") : "";
        }, false);
        // Belt positions 0 and 1 go through the positional stim-item lookup, not the equip-slot
        // dictionary.
        this.CreateDataDelegate<string>("deadnautBeltItem0", delegate ()
        {
            return getDeadnautEquippedBeltItem(0);
        }, false);
        this.CreateDataDelegate<string>("deadnautBeltItem0Cancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedBeltItem(0) == "None") ? "" : "X") : "";
        }, false);
        this.CreateDataDelegate<string>("deadnautBeltItem1", delegate ()
        {
            return getDeadnautEquippedBeltItem(1);
        }, false);
        this.CreateDataDelegate<string>("deadnautBeltItem1Cancel", delegate ()
        {
            return (GameStateManager.IsGameStateActive<MidMissionGameState>() && !TransitionManager.DoingDeployment) ? ((getDeadnautEquippedBeltItem(1) == "None") ? "" : "X") : "";
        }, false);
        // Returns an empty string when nothing is selected; otherwise it returns the model's
        // backstory text.
        this.CreateDataDelegate<string>("deadnautBackstory", delegate ()
        {
            DeadnautAgentGameEntity entity;
            if(GetSelectedDeadnaut(out entity))
            {
                DeadnautAgentGameModel model = entity.GetGameModel<DeadnautAgentGameModel>();
                return model.Backstory;
            }
            return "";
        }, false);

        this.CreateDataDelegate<string>("deadnautFlaws", delegate ()
        {
            DeadnautAgentGameEntity entity;
            if (!GetSelectedDeadnaut(out entity))
            {
                return "";
            }
            // Builds the flaw and mutation text in this instance's stringBuilder. The nested
            // ItemDescriptionGenerator has its own static builder with the same name, so the two
            // never share contents.
            DeadnautAgentGameModel model = entity.GetGameModel<DeadnautAgentGameModel>();

            // Wipe the current stringbuilder
            stringBuilder.Length = 0;

            // Grab the flaw text
            stringBuilder.Append(BackstoryManager.GenerateFlawTextForSkillsPanel(entity).Trim());

            // Append any mutations
            if(model.MutationResults != null)
            {
                for(int i = 0; i < model.MutationResults.Count; i++)
                {
                    // Each mutation starts after a blank line. When the flaw text is empty the
                    // result begins with "\n\n", which the final Trim removes, so a single
                    // mutation "A" with no flaw text yields "A".
                    stringBuilder.Append("\n\n");
                    stringBuilder.Append(model.MutationResults[i].Trim());
                }
            }

            return stringBuilder.ToString().Trim();
        }, false);


        // Skills
        this.CreateDataDelegate<float>("deadnautSkillsInvestigate", delegate ()
        {
            // Every skill bar goes through getDeadnautSkill, so each reads as a fraction where a
            // value of 75 maps to 1.0.
            return getDeadnautSkill(Skills.INVESTIGATION);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsCombat", delegate ()
        {
            return getDeadnautSkill(Skills.COMBAT);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsProtection", delegate ()
        {
            return getDeadnautSkill(Skills.PROTECTION);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsDetection", delegate ()
        {
            return getDeadnautSkill(Skills.DETECTION);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsIntuition", delegate ()
        {
            return getDeadnautSkill(Skills.INTUITION);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsStealth", delegate ()
        {
            return getDeadnautSkill(Skills.STEALTH);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsHacking", delegate ()
        {
            return getDeadnautSkill(Skills.HACKING);
        }, false);
        this.CreateDataDelegate<float>("deadnautSkillsCohesion", delegate ()
        {
            return getDeadnautSkill(Skills.COHESION);
        }, false);

        // Combat Skills
        this.CreateDataDelegate<float>("deadnautAttackMelee", delegate ()
        {
            // Attack bars come from the penetrations reported for an attack with the flag false,
            // divided by 10 in getDeadnautAttackMethod.
            return getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.MELEE);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackBallistic", delegate ()
        {
            return getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BALLISTIC);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackBeam", delegate ()
        {
            return getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BEAM);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackBlast", delegate ()
        {
            return getDeadnautAttackMethod(ArtifactTemplateManager.DamageMethods.BLAST);
        }, false);

        // Damage types
        this.CreateDataDelegate<float>("deadnautAttackCold", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.COLD);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackHeat", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.HEAT);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackCyber", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.CYBER);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackNeural", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.NEURAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackShock", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SHOCK);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackChemical", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.CHEMICAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackSonic", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SONIC);
        }, false);
        this.CreateDataDelegate<float>("deadnautAttackSpectral", delegate ()
        {
            return getDeadnautDamageTypes(ArtifactTemplateManager.DamageEffects.SPECTRAL);
        }, false);

        // Detection
        this.CreateDataDelegate<float>("deadnautDetectionOptical", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.OPTICAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautDetectionThermal", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.THERMAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautDetectionSound", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SOUND);
        }, false);
        this.CreateDataDelegate<float>("deadnautDetectionScent", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SCENT);
        }, false);
        this.CreateDataDelegate<float>("deadnautDetectionRadio", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.RADIO);
        }, false);
        this.CreateDataDelegate<float>("deadnautDetectionSpectral", delegate ()
        {
            return getDeadnautDetection(ArtifactTemplateManager.DetectionTypes.SPECTRAL);
        }, false);

        // Protection
        this.CreateDataDelegate<float>("deadnautDefenseMelee", delegate ()
        {
            return getDeadnautArmour(ArtifactTemplateManager.DamageMethods.MELEE);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseBallistic", delegate ()
        {
            return getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BALLISTIC);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseBeam", delegate ()
        {
            return getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BEAM);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseBlast", delegate ()
        {
            return getDeadnautArmour(ArtifactTemplateManager.DamageMethods.BLAST);
        }, false);

        this.CreateDataDelegate<float>("deadnautDefenseCold", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.COLD);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseHeat", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.HEAT);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseCyber", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.CYBER);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseNeural", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.NEURAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseShock", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SHOCK);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseChemical", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.CHEMICAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseSonic", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SONIC);
        }, false);
        this.CreateDataDelegate<float>("deadnautDefenseSpectral", delegate ()
        {
            return getDeadnautResistance(ArtifactTemplateManager.DamageEffects.SPECTRAL);
        }, false);

        // Stealth
        this.CreateDataDelegate<float>("deadnautStealthOptical", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.OPTICAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautStealthThermal", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.THERMAL);
        }, false);
        this.CreateDataDelegate<float>("deadnautStealthSound", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SOUND);
        }, false);
        this.CreateDataDelegate<float>("deadnautStealthScent", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SCENT);
        }, false);
        this.CreateDataDelegate<float>("deadnautStealthRadio", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.RADIO);
        }, false);
        this.CreateDataDelegate<float>("deadnautStealthSpectral", delegate ()
        {
            return getDeadnautStealth(ArtifactTemplateManager.DetectionTypes.SPECTRAL);
        }, false);

        // Getting the items in the current character inventory
        this.CreateDataDelegate<object[]>("equipViewAvailableEquipment", delegate
        {
            DeadnautAgentGameEntity entity;
            if (GetSelectedDeadnaut(out entity))
            {
                // Lists the items the entity knows for the slot currently chosen in
                // CharacterBezelWorldControl, as an array. It returns null, not an empty array,
                // when no character is selected.
                return entity.GetKnownItemsForEquipSlot(CharacterBezelWorldControl.CurrentEquipSlot).ToArray<ArtifactGameModel>();
            }
            return null;
        }, false);

        // Always returns "None", whatever the selection or the current equip item.
        this.CreateDataDelegate("equipViewSelectedItemName", delegate
        {
            return "None";
        }, false);

        this.CreateDataDelegate("equipViewSelectedItemDescAndStats", delegate
        {
            // Describes the item currently highlighted in CharacterBezelWorldControl, not the
            // selected character's equipment; with no highlighted item it returns an empty string.
            ArtifactGameModel artifactGameModel = CharacterBezelWorldControl.CurrentEquipItem;
            if (artifactGameModel == null)
            {
                return "";
            }

            // Creating a fresh generator on every call adds little work, because its builder and
            // action list are static and only the first construction fills the action list.
            CharacterDataDelegate.ItemDescriptionGenerator dg = new ItemDescriptionGenerator();
            return dg.GenerateDescriptionForItem(artifactGameModel);
        }, false);

        // Inventory slots remaining.
        this.CreateDataDelegate<string>("equipViewWeaponSlots", delegate
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "0/0";
            }
            // No suit, no slots
            if (deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
            {
                return "0/0";
            }

            // No weapon slots in this suit
            int num = 0;
            // Reads how many weapon ports the equipped suit provides. If the suit provides none,
            // num stays 0 and the method returns "0/0" instead of a fraction over zero.
            deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.WEAPONS, out num);
            if (num == 0)
            {
                return "0/0";
            }

            // Show how many are free vs total
            int attachmentPointsRemaining = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.WEAPONS];
            // The format is free over total: a suit with 3 weapon ports for which
            // AttachmentPointsRemaining reports 2 gives "2/3".
            return string.Format("{0}/{1}", attachmentPointsRemaining, num);
        }, false);

        // Repeats the weapon-slot steps for SENSORS, and the tech and shield delegates below
        // repeat them for TECH and DEFENSE. A change to the format has to be made in all four.
        this.CreateDataDelegate<string>("equipViewSensorSlots", delegate
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "0/0";
            }
            // No suit, no slots
            if (deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
            {
                return "0/0";
            }

            // No slots in this suit
            int num = 0;
            deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.SENSORS, out num);
            if (num == 0)
            {
                return "0/0";
            }

            // Show how many are free vs total
            int attachmentPointsRemaining = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.SENSORS];
            return string.Format("{0}/{1}", attachmentPointsRemaining, num);
        }, false);

        this.CreateDataDelegate<string>("equipViewTechSlots", delegate
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "0/0";
            }
            // No suit, no slots
            if (deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
            {
                return "0/0";
            }

            // No slots in this suit
            int num = 0;
            deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.TECH, out num);
            if (num == 0)
            {
                return "0/0";
            }

            // Show how many are free vs total
            int attachmentPointsRemaining = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.TECH];
            return string.Format("{0}/{1}", attachmentPointsRemaining, num);
        }, false);

        this.CreateDataDelegate<string>("equipViewShieldSlots", delegate
        {
            DeadnautAgentGameModel deadnaut;
            if (!GetSelectedDeadnautModel(out deadnaut))
            {
                return "0/0";
            }
            // No suit, no slots
            if (deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
            {
                return "0/0";
            }

            // No slots in this suit
            int num = 0;
            deadnaut.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].GetAttachPointsProvided().TryGetValue(ArtifactTemplateManager.AttachmentTypes.DEFENSE, out num);
            if (num == 0)
            {
                return "0/0";
            }

            // Show how many are free vs total
            int attachmentPointsRemaining = deadnaut.AttachmentPointsRemaining()[ArtifactTemplateManager.AttachmentTypes.DEFENSE];
            return string.Format("{0}/{1}", attachmentPointsRemaining, num);
        }, false);


        // Shows how many weapon ports the highlighted item needs. It shows "-" when there is no
        // item or when the item lists no WEAPONS requirement; a requirement stored as 0 still
        // prints "0". The sensor, tech and shield versions follow the same pattern.
        this.CreateDataDelegate<string>("equipViewWeaponSlotsNeeded", delegate
        {
            ArtifactGameModel artifactGameModel = CharacterBezelWorldControl.CurrentEquipItem;
            if (artifactGameModel == null)
            {
                return "-";
            }
            if (artifactGameModel.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.WEAPONS))
            {
                return artifactGameModel.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.WEAPONS].ToString();
            }
            return "-";
        }, false);

        this.CreateDataDelegate<string>("equipViewSensorSlotsNeeded", delegate
        {
            ArtifactGameModel artifactGameModel = CharacterBezelWorldControl.CurrentEquipItem;
            if (artifactGameModel == null)
            {
                return "-";
            }
            if (artifactGameModel.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.SENSORS))
            {
                return artifactGameModel.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.SENSORS].ToString();
            }
            return "-";
        }, false);

        this.CreateDataDelegate<string>("equipViewTechSlotsNeeded", delegate
        {
            ArtifactGameModel artifactGameModel = CharacterBezelWorldControl.CurrentEquipItem;
            if (artifactGameModel == null)
            {
                return "-";
            }
            if (artifactGameModel.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.TECH))
            {
                return artifactGameModel.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.TECH].ToString();
            }
            return "-";
        }, false);

        this.CreateDataDelegate<string>("equipViewShieldSlotsNeeded", delegate
        {
            ArtifactGameModel artifactGameModel = CharacterBezelWorldControl.CurrentEquipItem;
            if (artifactGameModel == null)
            {
                return "-";
            }
            if (artifactGameModel.GetAttachPointsRequired().ContainsKey(ArtifactTemplateManager.AttachmentTypes.DEFENSE))
            {
                return artifactGameModel.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.DEFENSE].ToString();
            }
            return "-";
        }, false);
    }

    /// <summary>
    /// Returns one fixed rich-text block that uses colour, bold and underline tags, with paragraphs
    /// separated by blank lines. It reads no character state, so every call returns the same text.
    /// </summary>
    string GetHistory()
    {
        return "<#ffc800><b>2063:</b></color> Born in Delhi.\n\n<#ffc800><b>2065:</b></color> Shows signs of <u>low wits</u>, <u>high acuity</u>, <u>very high grit</u>, and <u>average vigor</u>.\n\n<#ffc800><b>2067:</b></color> Attended Curiosity Cats. Learned fundamental skills in <u>investigation</u> and <u>hacking</u>.\n\n<#ffc800><b>2077:</b></color> Joined the Young Detectives. Further developed skills in <u>investigation</u>.\n\n<#ffc800><b>2080:</b></color> Formed a close friendship with <u>Maria Marquez</u>.\n\n<#ffc800><b>2088:</b></color> Signed up to Research and Analysis, improving <u>investigation</u> skill.\n\n<#ffc800><b>2092:</b></color> Suspected of stealing and selling intelligence. Flagged with <u>suspicion</u>.\n\n<#ffc800><b>2100:</b></color> Changed careers and signed up to Technology and Systems. Expanded <u>hacking</u> skill. ";
    }

    /// <summary>
    /// Scratch buffer for the flaws delegate, cleared by setting Length to 0 before each use.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder(1024);
    /// <summary>
    /// Reused output dictionary that every skill lookup passes to GetSkillBonuses.
    /// </summary>
    private Dictionary<Skills, float> sharedSkillDict = new Dictionary<Skills, float>(16);

    private Dictionary<DeadnautAgentGameEntity, string> cachedBackstories = new Dictionary<DeadnautAgentGameEntity, string>();

    /// <summary>
    /// Builds item descriptions for the equip view. Its builder is static, so every instance writes
    /// into the same buffer, and one GenerateDescriptionForItem call must finish before another
    /// starts. The string each call returns is a separate object that later calls do not change.
    /// </summary>
    public class ItemDescriptionGenerator
    {
        /// <summary>
        /// On the first construction only, fills the static action list with every ACTIONS value;
        /// later instances see a non-empty list and skip the loop.
        /// </summary>
        public ItemDescriptionGenerator()
        {
            if(cachedActions.Count == 0)
            {
                // First time, so generate the super primitive list
                Array values = Enum.GetValues(typeof(ActionManager.ACTIONS));
                foreach (var ac in values)
                {
                    cachedActions.Add((ActionManager.ACTIONS)ac);
                }
            }

        }

        /// <summary>
        /// Passes true to GetRange for every slot except PASSIVE. A positive range such as 12
        /// appends "Range: 12m"; zero or a negative range adds nothing.
        /// </summary>
        void AppendRange(ArtifactGameModel item, ArtifactTemplateManager.EquipTypes slot)
        {
            int num = item.GetRange(slot != ArtifactTemplateManager.EquipTypes.PASSIVE);
            if (num > 0)
            {
                stringBuilder.Append(string.Format("Range: {0}m\n", num));
            }
        }
        /// <summary>
        /// Generation takes precedence: an item generating 5 shows "Power: 5kW boost" and its usage
        /// is not shown. Otherwise active and passive usage share one line when both are positive,
        /// or the positive one appears alone. If no figure is positive, nothing is added.
        /// </summary>
        void AppendPowerGenerationAndUsage(ArtifactGameModel item)
        {
            int usageActive = item.GetPowerUseActive();
            int usagePassive = item.GetPowerUsePassive();
            int generate = item.GetPowerGeneration();
            if (generate > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW boost\n", generate));
            }
            else if (usageActive > 0 && usagePassive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW active, {1}kW passive\n", usageActive, usagePassive));
            }
            else if (usageActive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW active\n", usageActive));
            }
            else if (usagePassive > 0)
            {
                stringBuilder.Append(string.Format("Power: {0}kW passive\n", usagePassive));
            }
        }
        void AppendItemName(ArtifactGameModel item)
        {
            stringBuilder.Append(string.Format("<#ffffff><b>{0}</b></color>\n", item.name.ToUpper()));
        }
        void AppendDescription(ArtifactGameModel item)
        {
            stringBuilder.Append(string.Format("{0}\n\n", item.desc));
        }

        void AppendBonuses(ArtifactGameModel item)
        {
        }

        /// <summary>
        /// Appends up to three lines, one per positive hacking figure, each prefixed with a plus
        /// sign.
        /// </summary>
        void AppendHackBonuses(ArtifactGameModel item)
        {
            // Hacking game bonuses
            int hack = item.GetHackingTravelSpeed();
            int userFirewallBonus = item.GetFirewallBonus();
            int userScrambleBonus = item.GetScrambleBonus();

            if (hack > 0) { stringBuilder.AppendFormat("Decryption +{0}\n", hack); }
            if (userFirewallBonus > 0) { stringBuilder.AppendFormat("Firewall +{0}\n", userFirewallBonus); }
            if (userScrambleBonus > 0) { stringBuilder.AppendFormat("Scramble +{0}\n", userScrambleBonus); }
        }

        /// <summary>
        /// Only positive projection values appear, graded 1 to 10 as Low, 11 to 20 as Medium and 21
        /// or more as High; a value of 15 gives "Realism: Medium".
        /// </summary>
        void AppendProjectionBonus(ArtifactGameModel item)
        {
            // Projection
            int proj = item.GetProjectionBonus();
            
            if (proj > 0)
            {
                string projRating = "Low";
                if (proj <= 10)
                {
                    projRating = "Low";
                }
                else if (proj <= 20)
                {
                    projRating = "Medium";
                }
                else if (proj >= 21)
                {
                    projRating = "High";
                }
                stringBuilder.AppendFormat("Realism: {0}\n", projRating);
            }

        }

        /// <summary>
        /// Uses the same bands as projection with different labels: 1 to 10 is Weak, 11 to 20
        /// Moderate and 21 or more Strong, shown under "Force".
        /// </summary>
        void AppendRepulsorBonus(ArtifactGameModel item)
        {
            // Repulsion
            int repul = item.GetRepulsionBonus();
            if (repul > 0)
            {
                string repulRating = "Weak";
                if (repul <= 10)
                {
                    repulRating = "Weak";
                }
                else if (repul <= 20)
                {
                    repulRating = "Moderate";
                }
                else if (repul >= 21)
                {
                    repulRating = "Strong";
                }
                stringBuilder.AppendFormat("Force: {0}\n", repulRating);
            }

        }

        /// <summary>
        /// Picks one of two layouts by the trap value. Zero gives the penetration, projectile and
        /// damage block; any other value gives the single-effect and radius layout.
        /// </summary>
        void AppendDamageTypes(ArtifactGameModel item)
        {
            int trapValue = item.GetTrapBonus();
            // Damage (grenades also have their penetratoins displayed)
            if (trapValue == 0) // Grenades no longer trigger the mine bonus
            {
                // These are lazy LINQ queries, so each Count() and foreach filters the item's
                // dictionaries again. The BASE effect is excluded from the effect list.
                IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> dmBonuses =
                    item.GetOffensiveDamageMethodBonuses().Where(x => x.Value > 0);
                IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> deBonuses =
                    item.GetOffensiveDamageEffectBonuses().Where(x => x.Key != ArtifactTemplateManager.DamageEffects.BASE && x.Value > 0);
                IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> scatterBonuses =
                    item.GetScatter().Where(x => x.Value > 0);

                bool showDamageBlock = dmBonuses.Count() > 0 || deBonuses.Count() > 0;
                if (showDamageBlock)
                {
                    stringBuilder.Append("Penetration: ");
                }

                foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> dmBonus in dmBonuses)
                {
                    string strResult = dmBonus.Key.ToString();
                    // Enum names keep their first letter and lowercase the rest, so BALLISTIC
                    // becomes "Ballistic +3, ". Every entry ends in ", ", and the trim after the
                    // block removes the last one.
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", strResult.Substring(0, 1), strResult.ToLower().Substring(1), dmBonus.Value));
                }

                if (scatterBonuses.Count() > 0)
                {
                    // Only the first positive scatter entry is used as the projectile count.
                    int projectiles = scatterBonuses.First().Value;
                    if (projectiles > 1) // Firing single projectile weapons should not show "Projectiles: 1"
                    {
                        stringBuilder.Append("\nProjectiles: ");
                        stringBuilder.Append(projectiles);
                        if (deBonuses.Count() == 0) // Only if no damage types for other blocks would we strip the answer 2 spaces off the end
                        {
                            // With no damage line to follow, these two spaces give the final
                            // two-character trim something to remove other than the count, so
                            // "Projectiles: 4  " becomes "Projectiles: 4".
                            stringBuilder.Append("  ");
                        }
                    } 
                }
                

                if (deBonuses.Count() > 0)
                {
                    stringBuilder.Append("\nDamage: ");
                    foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> deBonus in deBonuses)
                    {
                        string strResult2 = deBonus.Key.ToString();
                        stringBuilder.Append(string.Format("{0}{1} +{2}, ", strResult2.Substring(0, 1), strResult2.ToLower().Substring(1), deBonus.Value));
                    }
                }

                if (showDamageBlock)
                {
                    // Removes the trailing ", " of the last entry written, or the two spaces
                    // above, and closes the block with a newline; "Damage: Heat +2, " becomes
                    // "Damage: Heat +2\n". This runs only when a penetration or damage entry
                    // exists.
                    stringBuilder.Length += -2;
                    stringBuilder.Append("\n");
                }
            }
            else // mine power
            {
                IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> deBonuses =
                    item.GetOffensiveDamageEffectBonuses().Where(x => x.Key != ArtifactTemplateManager.DamageEffects.BASE && x.Value > 0);
                if (deBonuses.Count() > 0)
                {
                    // Names only the first non-BASE positive effect, and writes nothing when there
                    // is none. Radius bands are up to 20 Small, 21 to 40 Moderate and 41 or more
                    // Large, so a trap value of 30 gives "Radius: Moderate". A negative trap value
                    // also reaches this branch and reads Small.
                    string strResult = deBonuses.First().Key.ToString();
                    strResult = strResult.Substring(0, 1) + strResult.ToLower().Substring(1);
                    stringBuilder.AppendFormat("Effect: {0}\n", strResult);

                    string blastRadius = "Small";
                    if (trapValue <= 20)
                    {
                        blastRadius = "Small";
                    }
                    else if (trapValue <= 40)
                    {
                        blastRadius = "Moderate";
                    }
                    else if (trapValue >= 41)
                    {
                        blastRadius = "Large";
                    }
                    stringBuilder.AppendFormat("Radius: {0}\n", blastRadius);
                }

            }
        }

        /// <summary>
        /// Writes armour and resist entries on one line. The armour entries end with ", " and
        /// "Resists: " follows directly, so one final trim serves both, giving for example "Armour:
        /// All +5, Resists: Heat +2".
        /// </summary>
        void AppendDefenseTypes(ArtifactGameModel item)
        {
            // Defense

            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> dmProtections =
                item.GetDefensiveDamageMethodBonuses().Where(x => x.Value > 0);
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DamageEffects, int>> deProtections =
                item.GetDefensiveDamageEffectBonuses().Where(x => x.Value > 0);

            bool showDmProtections = dmProtections.Count() > 0;
            bool showDeProtections = deProtections.Count() > 0;

            if (showDmProtections)
            {
                stringBuilder.Append("Armour: ");
                // Determine if it is a format with all being the same
                bool haveFullArmourList = dmProtections.Count() == 4;
                bool allArmoursMatch = true;
                int prot = dmProtections.First().Value;
                if(haveFullArmourList)
                {
                    foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> dmProtection in dmProtections)
                    {
                        if (dmProtection.Value != prot)
                        {
                            allArmoursMatch = false;
                            break;
                        }
                    }
                }


                if(haveFullArmourList && allArmoursMatch)
                {
                    string strDMType = "All";
                    // Substring and ToLower leave "All" unchanged, so the collapsed entry keeps
                    // the same format as the per-entry lines.
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", strDMType.Substring(0, 1), strDMType.ToLower().Substring(1), prot));
                }
                else
                {
                    foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> dmProtection in dmProtections)
                    {
                        string strDMType = dmProtection.Key.ToString();
                        stringBuilder.Append(string.Format("{0}{1} +{2}, ", strDMType.Substring(0, 1), strDMType.ToLower().Substring(1), dmProtection.Value));
                    }
                }

            }

            if (showDeProtections)
            {
                stringBuilder.Append("Resists: ");

                // Determine if it is a format with all being the same
                bool haveFullResistsList = deProtections.Count() == 8;
                bool allResistsMatch = true;
                int prot = deProtections.First().Value;
                if (haveFullResistsList)
                {
                    foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> deProtection in deProtections)
                    {
                        if (deProtection.Value != prot)
                        {
                            allResistsMatch = false;
                            break;
                        }
                    }
                }

                if (haveFullResistsList && allResistsMatch)
                {
                    string strDEType = "All";
                    stringBuilder.Append(string.Format("{0}{1} +{2}, ", strDEType.Substring(0, 1), strDEType.ToLower().Substring(1), prot));
                }
                else
                {
                    foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> deProtection in deProtections)
                    {
                        string strDEType = deProtection.Key.ToString();
                        stringBuilder.Append(string.Format("{0}{1} +{2}, ", strDEType.Substring(0, 1), strDEType.ToLower().Substring(1), deProtection.Value));
                    }
                }
            }

            if (showDeProtections || showDmProtections)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Lists each positive port provided as a count and a lowercased type name, for example
        /// "Ports: 2x weapons, 1x sensors"; nothing is written when no value is positive.
        /// </summary>
        void AppendAttachmentPoints(ArtifactGameModel item)
        {
            IEnumerable<KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int>> symbioteTypes =
                item.GetAttachPointsProvided().Where(x => x.Value > 0);

            if (symbioteTypes.Count() > 0)
            {
                stringBuilder.Append("Ports: ");
            }

            symbioteTypes.ForEach(x => stringBuilder.Append(string.Format("{0}x {1}, ", x.Value, 
                x.Key.ToString().ToLower())));

            if (symbioteTypes.Count() > 0)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Uses the same layout as the provided ports, for the ports the item needs, under
        /// "Required ports: ".
        /// </summary>
        void AppendRequiredAttachmentPoints(ArtifactGameModel item)
        {
            IEnumerable<KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int>> reqPorts =
                item.GetAttachPointsRequired().Where(x => x.Value > 0);

            if (reqPorts.Count() > 0)
            {
                stringBuilder.Append("Required ports: ");
            }

            reqPorts.ForEach(x => stringBuilder.Append(string.Format("{0}x {1}, ", x.Value,
                x.Key.ToString().ToLower())));

            if (reqPorts.Count() > 0)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Lists positive attribute boosts, with enum names first-letter-kept and lowercased as
        /// elsewhere, then trims the final ", ".
        /// </summary>
        void AppendStimBonuses(ArtifactGameModel item)
        {
            IEnumerable<KeyValuePair<AgentTemplate.Attributes, int>> stimBoosters =
                item.GetStimulantBonuses().Where(x => x.Value > 0);

            if (stimBoosters.Count() > 0)
            {
                stringBuilder.Append("Boosts: ");
            }

            foreach(KeyValuePair<AgentTemplate.Attributes, int> stimBoost in stimBoosters)
            {
                string strResult = stimBoost.Key.ToString();
                stringBuilder.Append(string.Format("{0}{1} +{2}, ", strResult.Substring(0, 1), strResult.ToLower().Substring(1), stimBoost.Value));
            }

            if (stimBoosters.Count() > 0)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Lists positive detection thresholds under "Detects: ", with the same entry format and
        /// trim.
        /// </summary>
        void AppendDetection(ArtifactGameModel item)
        {
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> detBonuses =
                item.GetDetectionThresholds().Where(x => x.Value > 0);

            if (detBonuses.Count() > 0)
            {
                stringBuilder.Append("Detects: ");
            }

            foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> detBonus in detBonuses)
            {
                string strResult = detBonus.Key.ToString();
                stringBuilder.Append(string.Format("{0}{1} +{2}, ", strResult.Substring(0, 1), strResult.ToLower().Substring(1), detBonus.Value));
            }

            if (detBonuses.Count() > 0)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        void AppendStealth(ArtifactGameModel item)
        {
            // Detection penalty
            var stealthProfiles = item.GetStealthProfile(); 
            // A null profile writes nothing; otherwise only negative values are listed.
            if (stealthProfiles == null)
            {
                   return;
            }
            IEnumerable<KeyValuePair<ArtifactTemplateManager.DetectionTypes, int>> penBonuses =
                stealthProfiles.Where(x => x.Value < 0);

            if (penBonuses.Count() > 0)
            {
                stringBuilder.Append("Cloaks: ");
            }

            foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> penBonus in penBonuses)
            {
                string strResult = penBonus.Key.ToString();
                // No plus sign is added, because the listed values are negative and carry their
                // own minus, as in "Thermal -10".
                stringBuilder.Append(string.Format("{0}{1} {2}, ", strResult.Substring(0, 1), strResult.ToLower().Substring(1), penBonus.Value));
            }

            if (penBonuses.Count() > 0)
            {
                stringBuilder.Length += -2;
                stringBuilder.Append("\n");
            }
        }

        /// <summary>
        /// Clears the shared static builder and appends each section in a fixed order. Every
        /// section that writes anything ends with a newline, which the final trim relies on.
        /// </summary>
        public string GenerateDescriptionForItem(ArtifactGameModel item)
        {
            stringBuilder.Length = 0;
            // Transform the item into the appropriate string
            // Item name
            AppendItemName(item);
            AppendDescription(item);
            AppendBonuses(item);
            AppendHackBonuses(item);
            AppendProjectionBonus(item); // drones
            AppendRepulsorBonus(item); // grenades
            AppendDetection(item);
            AppendStealth(item);
            AppendStimBonuses(item);
            AppendDamageTypes(item);
            AppendDefenseTypes(item);
            AppendAttachmentPoints(item);
            AppendRequiredAttachmentPoints(item);
            AppendPowerGenerationAndUsage(item);
            // Drops the final character, which is the trailing newline of the last section
            // written. With only a name and description the result ends in the description plus
            // one "\n", because the description contributes "\n\n".
            stringBuilder.Length += -1;
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Shared by all generator instances; inside this nested class it shadows the outer class's
        /// instance builder of the same name.
        /// </summary>
        static StringBuilder stringBuilder = new StringBuilder(256);
        /// <summary>
        /// The constructor fills this list once with every ACTIONS value; 16 is only its starting
        /// capacity.
        /// </summary>
        static List<ActionManager.ACTIONS> cachedActions = new List<ActionManager.ACTIONS>(16);
    }
}
