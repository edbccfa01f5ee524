/*
 * Writes generated game data into the session SQLite database. It saves locations with their
 * factors, partitions, partition links, hatch flags and artifact placements; campaigns with their
 * missions, ship logs and transcripts; and agent templates with their weight, bias and body
 * tables. Each save method inserts a parent row with a null id, reads the new id back with
 * last_insert_rowid, stores it in the model's dbRef and then writes child rows keyed by that id.
 * Rows that others point to are saved first: SaveLocation saves all partitions before writing
 * their connections, and SaveMission reads its location's dbRef, so locations must be saved before
 * campaigns. Every method first resets the shared con field from DatabaseManager before creating
 * its command.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Data.SQLite;

public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
    /*
     * Saves a location and its partitions, connections, hatches and artifacts to the session database.
    */
    long SaveLocation(LocationGameModel loc, long parentSector)
    {
        // con is a class-level field that every save method here reassigns, including the nested
        // SavePartition call. This method keeps using the command it created before those calls.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            //---insert the base location record------------
            cmd.CommandText = string.Format("INSERT INTO session_locations VALUES" +
                "(null, @template_id, @name, @sector)");

            cmd.Parameters.AddWithValue("@template_id", loc.template.id);

            cmd.Parameters.AddWithValue("@name", loc.Name);

            cmd.Parameters.AddWithValue("@sector", parentSector);

            // This insert must succeed before the id lookup below; if it throws, no dbRef is
            // assigned and no child rows are written.
            cmd.ExecuteNonQuery();

            // last_insert_rowid reports the id of the latest insert on this connection. It must
            // run right after the insert above, before any other insert on the same connection.
            cmd.CommandText = "select last_insert_rowid()";

            // ExecuteScalar returns the rowid boxed as a 64-bit integer, so the cast is to long.
            loc.dbRef = (long)cmd.ExecuteScalar();

            //---save security factors----------------------
            foreach (KeyValuePair<PlacesTemplateManager.SecurityFactors, int> item in loc.SecurityFactors)
            {
                cmd.CommandText = string.Format("INSERT INTO session_locations_security_factors VALUES(" +
                    "@location, @factor, @value)");

                cmd.Parameters.AddWithValue("@location", loc.dbRef);

                cmd.Parameters.AddWithValue("@factor", item.Key.ToString());

                cmd.Parameters.AddWithValue("@value", item.Value);

                cmd.ExecuteNonQuery();
            }

            //---save power factors----------------------
            foreach (KeyValuePair<PlacesTemplateManager.PowerFactors, int> item in loc.PowerFactors)
            {
                cmd.CommandText = string.Format("INSERT INTO session_locations_power_factors VALUES(" +
                    "@location, @factor, @value)");

                cmd.Parameters.AddWithValue("@location", loc.dbRef);

                cmd.Parameters.AddWithValue("@factor", item.Key.ToString());

                cmd.Parameters.AddWithValue("@value", item.Value);

                cmd.ExecuteNonQuery();
            }

            //---save partitions  ----------------------
            foreach (PartitionGameModel p in loc.Partitions)
            {
                // SavePartition sets p.dbRef as a side effect, and the connection and hatch loops
                // below read it from there.
                SavePartition(p, loc.dbRef);
            }

            //---insert partition connections-------------
            foreach (PartitionGameModel para in loc.Partitions)
            {
                // Each entry in a partition's connections list gives one row from that partition
                // to the other. If A and B list each other, two rows are written: A to B and B to
                // A.
                foreach (PartitionGameModel parb in para.connections)
                {
                    cmd.CommandText = string.Format("INSERT INTO session_partitions_connections VALUES" +
                        "(@p1, @p2)"
                    );

                    cmd.Parameters.AddWithValue("@p1", para.dbRef);

                    cmd.Parameters.AddWithValue("@p2", parb.dbRef);

                    cmd.ExecuteNonQuery();
                }
            }

            //--- flag hatch details on partition records from the hatch list of this location-----------
            foreach (PartitionGameModel p in loc.HatchRooms)
            {
                cmd.CommandText = string.Format("UPDATE session_partitions SET is_hatch=@is_hatch WHERE id=@id");

                cmd.Parameters.AddWithValue("@is_hatch", 1);

                cmd.Parameters.AddWithValue("@id", p.dbRef);

                cmd.ExecuteNonQuery();
            }

            //---artifacts----------------------
            HashSet<ArtifactGameModel> savedLargeArtifacts = new HashSet<ArtifactGameModel>();

            foreach (KeyValuePair<Point, ArtifactGameModel> art in loc.ArtifactPositions)
            {
                long art_id;
                // Width 2 or more marks an artifact that can appear under several position keys.
                // Example: a width 2 artifact at (3,4) and (4,4) is saved at whichever point comes
                // first; the second point reuses its dbRef, giving two placement rows that share
                // one artifact id.
                if (art.Value.Width >= 2)
                {
                    if (!savedLargeArtifacts.Contains(art.Value))
                    {
                        savedLargeArtifacts.Add(art.Value);

                        // Adding to the set before saving means later points of this artifact take
                        // the else branch and read the dbRef that SaveArtifact is expected to set.
                        art_id = SaveArtifact(art.Value);
                    }
                    else
                    {
                        art_id = art.Value.dbRef;
                    }
                }
                else
                {
                    // Single-width artifacts are saved on every entry, with no duplicate check.
                    art_id = SaveArtifact(art.Value);
                }

                // OR IGNORE makes SQLite skip a row that breaks a constraint of this table instead
                // of raising an error.
                cmd.CommandText = string.Format("INSERT OR IGNORE INTO session_locations_artifacts VALUES(" +
                    "@location, @artifact, @x, @y)");

                cmd.Parameters.AddWithValue("@location", loc.dbRef);

                cmd.Parameters.AddWithValue("@artifact", art_id);

                cmd.Parameters.AddWithValue("@x", art.Key.X);

                cmd.Parameters.AddWithValue("@y", art.Key.Y);

                if (art.Value.HasComponentProperty(typeof(StartMarkerProperty)))
                {
                    if (loc.PointsToPartitions[new Point(art.Key.X, art.Key.Y)].partitionForm.IsJoiningPartition)
                    {
                    }
                }

                cmd.ExecuteNonQuery();
            }
        }

        // Returns the id assigned right after the first insert.
        return loc.dbRef;
    }

    //save a partition
    long SavePartition(PartitionGameModel p, long parentLocation)
    {
        // Inserts one partition row under parentLocation and returns its new id, which is also set
        // on p.dbRef. SaveLocation relies on that dbRef for connection and hatch rows.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // Sixteen values follow the null id in positional order. A column added to
            // session_partitions needs a matching entry here at the same position.
            cmd.CommandText = string.Format(@"INSERT INTO session_partitions 
                                                VALUES(null, 
                                                @template_id, 
                                                @template_form_id,
                                                @template_layout_id,
                                                @inaccessible,
                                                @name,
                                                @short_name,
                                                @full_name,
                                                @structural_integrity,
                                                @x1,
                                                @y1,
                                                @w,
                                                @h,
                                                @is_hatch,
                                                @location,
                                                @layout_id)");

            cmd.Parameters.AddWithValue("@template_id", p.partitionTemplate.id);

            cmd.Parameters.AddWithValue("@template_form_id", p.partitionForm.id);

            cmd.Parameters.AddWithValue("@template_layout_id", p.templateLayoutId);

            // Convert.ToInt16 turns the bool into 1 or 0 for storage.
            cmd.Parameters.AddWithValue("@inaccessible", Convert.ToInt16(p.InAccessible));

            cmd.Parameters.AddWithValue("@name", p.name);

            cmd.Parameters.AddWithValue("@short_name", p.shortName);

            cmd.Parameters.AddWithValue("@full_name", p.FullName);

            cmd.Parameters.AddWithValue("@structural_integrity", p.StructuralIntegrity);
            
            cmd.Parameters.AddWithValue("@x1", p.x1);

            cmd.Parameters.AddWithValue("@y1", p.y1);

            cmd.Parameters.AddWithValue("@w", p.w);

            cmd.Parameters.AddWithValue("@h", p.h);

            // Always 0 at insert time; SaveLocation later sets it to 1 for hatch rooms.
            cmd.Parameters.AddWithValue("@is_hatch", 0);

            cmd.Parameters.AddWithValue("@location", parentLocation);

            // A partition with no layout stores -1 as its layout id, so readers should treat -1 as
            // none.
            cmd.Parameters.AddWithValue("@layout_id", p.partitionLayout != null ? p.partitionLayout.id : -1);

            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";

            // As in SaveLocation, the id must be read straight after the insert.
            p.dbRef = (long)cmd.ExecuteScalar();

        }

        return p.dbRef;
    }

    /// <summary>
    /// Saves a campaign under parentDomain, then each of its missions, and returns the campaign's
    /// new id.
    /// </summary>
    long SaveCampaign(Campaign campaign, long parentDomain)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            cmd.CommandText = string.Format("INSERT INTO session_campaigns VALUES" +
                "(null, @template_id, @name, @domain)");

            // The template is recorded by its CampaignTemplateId field.
            cmd.Parameters.AddWithValue("@template_id", campaign.template.CampaignTemplateId);

            cmd.Parameters.AddWithValue("@name", campaign.Name);

            cmd.Parameters.AddWithValue("@domain", parentDomain);

            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";

            // Set before the mission loop, since each mission row takes campaign.dbRef as its
            // campaign key.
            campaign.dbRef = (long)cmd.ExecuteScalar();

            //---save missions  ----------------------
            foreach (Mission mission in campaign.Missions)
            {
                // Each SaveMission call opens its own command and reassigns con, while this method
                // keeps its own command.
                SaveMission(mission, campaign.dbRef);
            }
        }

        return campaign.dbRef;
    }

    /// <summary>
    /// Inserts a mission with its goal flags, then one row per ship log line and per transcript
    /// entry, and returns the new mission id.
    /// </summary>
    long SaveMission(Mission mission, long parentCampaign)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            cmd.CommandText = string.Format(@"INSERT INTO session_missions 
                                                VALUES(null, 
                                                @name,
                                                @desc,
                                                @date,
                                                @is_complete,
                                                @level,
                                                @goal_portals,
                                                @goal_artifacts,
                                                @goal_all_threats,
                                                @goal_shiplog,
                                                @goal_investigate_all,
                                                @goal_power_control_repair,
                                                @campaign,
                                                @location)");

            cmd.Parameters.AddWithValue("@name", mission.Title);

            cmd.Parameters.AddWithValue("@desc", mission.Desc);

            // The date is stored as text in the pattern yyyy.MM.dd HH:mm: a dot-separated date,
            // then a 24-hour time without seconds. In .NET custom formats the colon becomes the
            // current culture's time separator, and a loader must parse the same pattern.
            cmd.Parameters.AddWithValue("@date", mission.DeadnautDiscoveryDate.ToString("yyyy.MM.dd HH:mm"));

            // IsComplete is passed as is, unlike the goal flags, which go through Convert.ToInt16.
            cmd.Parameters.AddWithValue("@is_complete", mission.IsComplete);

            cmd.Parameters.AddWithValue("@level", mission.Level);

            cmd.Parameters.AddWithValue("@goal_portals", Convert.ToInt16(mission.KillAllPortals));

            cmd.Parameters.AddWithValue("@goal_artifacts", Convert.ToInt16(mission.KillAllArtifacts));

            cmd.Parameters.AddWithValue("@goal_all_threats", Convert.ToInt16(mission.KillAllThreats));

            cmd.Parameters.AddWithValue("@goal_shiplog", Convert.ToInt16(mission.RecoverShipLog));

            cmd.Parameters.AddWithValue("@goal_investigate_all", Convert.ToInt16(mission.InvestigateAllClues));

            // The Purify flag is stored in the goal_power_control_repair column.
            cmd.Parameters.AddWithValue("@goal_power_control_repair", Convert.ToInt16(mission.Purify));

            cmd.Parameters.AddWithValue("@campaign", parentCampaign);

            // Reads dbRef from the mission's location, so that location must already be saved for
            // this key to point at its row.
            cmd.Parameters.AddWithValue("@location", mission.Location.dbRef);

            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";

            mission.dbRef = (long)cmd.ExecuteScalar();

            // Each string gives one row keyed by the mission id, inserted in list order. An empty
            // list writes no rows.
            foreach (string item in mission.ShipLog)
            {
                cmd.CommandText = string.Format("INSERT INTO session_missions_shiplogs VALUES(@mission, @log)");

                cmd.Parameters.AddWithValue("@mission", mission.dbRef);

                cmd.Parameters.AddWithValue("@log", item);

                cmd.ExecuteNonQuery();
            }

            // Transcript entries follow the same one-row-per-string scheme as the ship log, in
            // their own table.
            foreach (string item in mission.Transcript)
            {
                cmd.CommandText = string.Format("INSERT INTO session_missions_transcripts VALUES(@mission, @entry)");

                cmd.Parameters.AddWithValue("@mission", mission.dbRef);

                cmd.Parameters.AddWithValue("@entry", item);

                cmd.ExecuteNonQuery();
            }

        }

        return mission.dbRef;

    }

    /// <summary>
    /// Saves an agent template together with all its weight, bias, body part and artifact tables.
    /// Returns the new id, which is also set on t.dbRef.
    /// </summary>
    long SaveAgentTemplate(AgentTemplate t)
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (SQLiteCommand cmd = con.CreateCommand())
        {
            // OR IGNORE lets this insert pass without error when it breaks a constraint of
            // session_agent_templates.
            cmd.CommandText = string.Format(@"INSERT OR IGNORE INTO session_agent_templates 
                                                VALUES(null, 
                                                @parent_template_id, 
                                                @base_agent_type, 
                                                @base_variant_type,
                                                @source_template_id,
                                                @max_vawg_allocation,
                                                @can_wield_artifacts,
                                                @can_wear_suit,
                                                @morphology,
                                                @display_name,
                                                @name,
                                                @desc,
                                                @defining_culture_primary,
                                                @defining_culture_secondary
                                                )");


            // A template without a parent records its own id as its parent; otherwise the parent's
            // id is used. Example: a root template with id 7 stores 7 in both parent_template_id
            // and source_template_id.
            cmd.Parameters.AddWithValue("@parent_template_id", t.ParentTemplate == null ? t.id : t.ParentTemplate.id);

            cmd.Parameters.AddWithValue("@base_agent_type", t.baseAgentType.ToString());

            cmd.Parameters.AddWithValue("@base_variant_type", t.baseVariantType.ToString());

            cmd.Parameters.AddWithValue("@source_template_id", t.id);

            cmd.Parameters.AddWithValue("@max_vawg_allocation", t.maxVAWGAllocation);

            cmd.Parameters.AddWithValue("@can_wield_artifacts", Convert.ToInt16(t.canWieldArtifacts));

            cmd.Parameters.AddWithValue("@can_wear_suit", Convert.ToInt16(t.canWearSuit));

            cmd.Parameters.AddWithValue("@morphology", t.Morphology.ToString());

            cmd.Parameters.AddWithValue("@display_name", t.DisplayName);

            cmd.Parameters.AddWithValue("@name", t.name);

            cmd.Parameters.AddWithValue("@desc", t.desc);

            // A missing culture aspect is stored as an empty string rather than null. Otherwise
            // the aspect type is stored by its enum name.
            cmd.Parameters.AddWithValue("@defining_culture_primary",
                t.DefiningCultureAspectPrimary != null ? t.DefiningCultureAspectPrimary.aspectType.ToString() : "");

            cmd.Parameters.AddWithValue("@defining_culture_secondary",
                t.DefiningCultureAspectSecondary != null ? t.DefiningCultureAspectSecondary.aspectType.ToString() : "");

            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";

            // The id read here keys every child row written below.
            t.dbRef = (long)cmd.ExecuteScalar();

            //---save attribute biases----------------
            foreach (KeyValuePair<AgentTemplate.Attributes, AgentTemplate.Biases> item in t.AttributeBiases)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_att_biases VALUES(@agent, @data, @value)");

                cmd.Parameters.AddWithValue("@agent", t.dbRef);

                cmd.Parameters.AddWithValue("@data", item.Key.ToString());

                cmd.Parameters.AddWithValue("@value", item.Value.ToString());

                cmd.ExecuteNonQuery();
            }

            //---save body augments----------------
            foreach (KeyValuePair<ArtifactTemplate, int> item in t.bodyAugments)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_augments VALUES(@agent, @data, @value)");

                cmd.Parameters.AddWithValue("@agent", t.dbRef);

                cmd.Parameters.AddWithValue("@data", item.Key.id);

                cmd.Parameters.AddWithValue("@value", item.Value);

                cmd.ExecuteNonQuery();
            }

            //---save body skin components----------------
            foreach (ComponentTemplate item in t.bodyPartSkinComponentMods)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_skin_components VALUES(@agent, @component_id)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@component_id", item.id);
                cmd.ExecuteNonQuery();
            }

            //---save body weapon components----------------
            foreach (ComponentTemplate item in t.bodyPartWeaponComponentMods)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_wep_components VALUES(@agent, @component_id)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@component_id", item.id);
                cmd.ExecuteNonQuery();
            }

            //---save body effect vulns ----------------
            foreach (ArtifactTemplateManager.DamageEffects item in t.bodyPartSkinEffectVulnerabilities)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_skin_effect_vulns VALUES(@agent, @vuln)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@vuln", item.ToString());
                cmd.ExecuteNonQuery();
            }

            //---save body skin vulns ----------------
            foreach (ArtifactTemplateManager.DamageMethods item in t.bodyPartSkinMethodVulnerabilities)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_skin_method_vulns VALUES(@agent, @vuln)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@vuln", item.ToString());
                cmd.ExecuteNonQuery();
            }

            //---save body symmetries----------------
            foreach (KeyValuePair<BodyPart, bool> item in t.bodyPartSymmetry)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_symmetries VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.label.ToString());
                cmd.Parameters.AddWithValue("@value", Convert.ToInt16(item.Value));
                cmd.ExecuteNonQuery();
            }

            //---save body template preference ----------------
            foreach (KeyValuePair<ArtifactTemplate, int> item in t.bodyPartTemplatePreferences)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_body_part_templates VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                // The template id is converted to text here, unlike the body augment rows, which
                // pass the id as is.
                cmd.Parameters.AddWithValue("@data", item.Key.id.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---characteristic biases----------------
            foreach (KeyValuePair<CharacteristicDimension, AgentTemplate.Biases> item in t.characteristicBiases)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_characteristic_biases VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                // Dimensions are stored by their dimensionType name and biases by enum name, as in
                // the culture table below.
                cmd.Parameters.AddWithValue("@data", item.Key.dimensionType.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value.ToString());
                cmd.ExecuteNonQuery();
            }

            //---body composition----------------
            foreach (KeyValuePair<BodyComposition, int> item in t.bodyCompositionWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_compositions VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.type.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---culture biases----------------
            foreach (KeyValuePair<CultureDimension, AgentTemplate.Biases> item in t.cultureBiases)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_culture_biases VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.dimensionType.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value.ToString());
                cmd.ExecuteNonQuery();
            }

            //---damage effect D weights----------------
            foreach (KeyValuePair<DamageEffect, int> item in t.damageEffectDefenseWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_damage_effect_def VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.label.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---damage effect O weights----------------
            foreach (KeyValuePair<DamageEffect, int> item in t.damageEffectOffenseWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_damage_effect_off VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.label.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---damage method D weights----------------
            foreach (KeyValuePair<DamageMethod, int> item in t.damageMethodDefenseWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_damage_method_def VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.label.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---damage method O weights----------------
            foreach (KeyValuePair<DamageMethod, int> item in t.damageMethodOffenseWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_damage_method_off VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.label.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---gender weights----------------
            foreach (KeyValuePair<AgentTemplate.Genders, float> item in t.genderWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_gender_weights VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---min max attributes----------------
            foreach (KeyValuePair<AgentTemplate.Attributes, int[]> item in t.MinMaxAttributes)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_minmax_atts VALUES(@agent, @data, @min, @max)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.ToString());
                cmd.Parameters.AddWithValue("@min", item.Value[0]);
                cmd.Parameters.AddWithValue("@max", item.Value[1]);
                cmd.ExecuteNonQuery();
            }

            //---min max bodyparts----------------
            foreach (KeyValuePair<BodyPart, int[]> item in t.bodyPartsMinMax)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_minmax_body_parts VALUES(@agent, @data, @min, @max)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                // Body parts in this table are keyed by id.
                cmd.Parameters.AddWithValue("@data", item.Key.id);
                cmd.Parameters.AddWithValue("@min", item.Value[0]);
                cmd.Parameters.AddWithValue("@max", item.Value[1]);
                cmd.ExecuteNonQuery();
            }

            //---motilities----------------
            foreach (KeyValuePair<Motility, int> item in t.motilityWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_motilities VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.type.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---sizes----------------
            foreach (KeyValuePair<BodySize, int> item in t.bodySizeWeights)
            {
                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_sizes VALUES(@agent, @data, @value)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@data", item.Key.type.ToString());
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.ExecuteNonQuery();
            }

            //---accessible artifacts----------------
            foreach (KeyValuePair<ArtifactGameModel, int> item in t.accessibleArtifacts)
            {
                SaveArtifact(item.Key);

                // A negative dbRef after SaveArtifact counts as not saved, and the template save
                // stops with an exception at this point.
                if (item.Key.dbRef < 0L)
                {
                    throw new Exception("Could not assign dbref to template acessible artifact");
                }

                cmd.CommandText = string.Format("INSERT INTO session_agent_templates_accessible_artifacts VALUES(@agent, @artifact)");
                cmd.Parameters.AddWithValue("@agent", t.dbRef);
                cmd.Parameters.AddWithValue("@artifact", item.Key.dbRef);
                cmd.ExecuteNonQuery();
            }
        }

        // Returns the id read after the template insert.
        return t.dbRef;
    }
}
