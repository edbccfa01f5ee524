/*
 * Writes the game's session state into the session SQLite database. Agents are saved per location
 * with their backstory choices, crew logs and any corpse linked to them. After each main insert
 * the code reads last_insert_rowid back into the model's dbRef, so that later link rows can point
 * at the new row. Artifacts are saved with their component templates, and start markers,
 * controller totems and spawn portals are linked to agent templates. UpdateDomain runs its refresh
 * inside one transaction: it empties whole link and knowledge tables and rewrites them from the
 * in-memory domain, and UpdateDeadnaut relies on the con field that UpdateDomain has already set
 * and opened.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Data.SQLite;
using System.Data;

public partial class RootTemplateManager : Singleton<RootTemplateManager> {

    /// <summary>
    /// Walks every location of every sector and saves its crew, pairing each crew member with the
    /// corpse artifact at that location that refers back to them.
    /// </summary>
    private void SaveAgentsToLocations(DomainGameModel domain, bool overwrite = true) {
        // Stores the session connection in the shared con field, which the other methods here also
        // read and reassign.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (var cmd = con.CreateCommand()) {

            foreach(var sector in domain.sectors) {
                foreach(var location in sector.locations) {
                    // Every location must already have a database id before its crew is saved; a
                    // negative dbRef stops the whole save with an exception.
                    if (location.dbRef < 0) { throw new Exception("Loc not in db"); }

                    // find agents/corpses at location
                    var agentCorpses = location.ArtifactPositions
                        .Where(a => 
                            a.Value.HasComponentProperty(typeof(CorpseProperty))
                        )
                        .Select(a => new { a, corpseRef = a.Value.GetCorpseReference() }) 
                        .Where(a => a.corpseRef != null)
                        .Select(a => new {agent = a.corpseRef, corpse = a.a.Value})
                        .ToDictionary(kvp => kvp.agent, kvp => kvp.corpse);

                    // save agents
                    foreach(AlienAgentGameModel agent in location.Crew) {
                        // An agent with a positive dbRef already has a row. With overwrite false
                        // this throws; with the default true, SaveAgent inserts a fresh row and
                        // replaces dbRef with the new id.
                        if (agent.dbRef > 0 && !overwrite) { throw new Exception("Crew already added to db"); }

                        // The query above maps each agent to the corpse at this location that
                        // refers to it. For example, corpse C1 referring to agent A plus a corpse
                        // whose reference is null gives {A: C1}. ToDictionary throws if two
                        // corpses refer to the same agent.
                        ArtifactGameModel corpse = null;
                        // Crew members with no matching corpse keep corpse as null, so SaveAgent
                        // writes no corpse link for them.
                        agentCorpses.TryGetValue(agent, out corpse);
                        
                        // The returned row id is not used here because SaveAgent also writes it
                        // into agent.dbRef.
                        SaveAgent(agent, corpse);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inserts one session_agents row, then uses the new id to write the agent's backstory options,
    /// crew log entries, crew-log artifact link and corpse link, all on one command. Returns the
    /// new id, which is also stored in agent.dbRef.
    /// </summary>
    private long SaveAgent(AgentGameModel agent, ArtifactGameModel corpse = null) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        // Rank, branch, assigned location, cause of death, crew log and corpse apply only to alien
        // agents; other agents get the fixed defaults below.
        var isAlienAgent = agent is AlienAgentGameModel;
        
        using (var cmd = con.CreateCommand()) {

            // save agent
            cmd.CommandText = string.Format(
                @"INSERT INTO session_agents VALUES(
                                                            null,
                                                            @template_dbref,
                                                            @first_name,
                                                            @second_name,
                                                            @gender,
                                                            @age,
                                                            @vigor,
                                                            @acuity,
                                                            @wits,
                                                            @grit,
                                                            @sit_collapse,
                                                            @sit_isolation,
                                                            @sit_death,
                                                            @sit_confinement,
                                                            @sit_combat,
                                                            @is_dead,
                                                            @rank_id,
                                                            @branch_id,
                                                            @location_dbref,
                                                            @how_died,
                                                            @is_deadnaut,
                                                            @portrait_filename,
                                                            @mutation_rate)");

            // The null first column lets SQLite assign the row id, which is read back after the
            // insert. Values bind by name but must match the table's column order, because the
            // INSERT lists no column names.
            cmd.Parameters.AddWithValue("@template_dbref", agent.template.dbRef);

            // Mononymous agents store NULL rather than a first name.
            if (agent.IsMononymous) { cmd.Parameters.AddWithValue("@first_name", DBNull.Value); }
            else { cmd.Parameters.AddWithValue("@first_name", agent.FirstName); }

            cmd.Parameters.AddWithValue("@second_name", agent.SecondName);
            cmd.Parameters.AddWithValue("@gender", agent.gender.ToString());
            cmd.Parameters.AddWithValue("@age", agent.age);
            // Each of the four attributes is read through GetVAWG and stored in its own column.
            cmd.Parameters.AddWithValue("@vigor", agent.GetVAWG(AgentTemplate.Attributes.VIGOR));
            cmd.Parameters.AddWithValue("@acuity", agent.GetVAWG(AgentTemplate.Attributes.ACUITY));
            cmd.Parameters.AddWithValue("@wits", agent.GetVAWG(AgentTemplate.Attributes.WITS));
            cmd.Parameters.AddWithValue("@grit", agent.GetVAWG(AgentTemplate.Attributes.GRIT));

            // SituationPreference must contain all five situation factors; the indexer lookup
            // fails on a missing key.
            cmd.Parameters.AddWithValue("@sit_collapse", agent.SituationPreference[AgentManager.SituationFactors.COLLAPSE]);
            cmd.Parameters.AddWithValue("@sit_isolation", agent.SituationPreference[AgentManager.SituationFactors.ISOLATION]);
            cmd.Parameters.AddWithValue("@sit_death", agent.SituationPreference[AgentManager.SituationFactors.DEATH]);
            cmd.Parameters.AddWithValue("@sit_confinement", agent.SituationPreference[AgentManager.SituationFactors.CONFINEMENT]);
            cmd.Parameters.AddWithValue("@sit_combat", agent.SituationPreference[AgentManager.SituationFactors.COMBAT]);
            cmd.Parameters.AddWithValue("@is_dead", agent.IsDead);

            // For a non-alien agent these columns get rank 0, branch 0, location id 1 and an empty
            // cause of death. For an alien agent, Rank, Branch and AssignedTo must be non-null.
            cmd.Parameters.AddWithValue("@rank_id", isAlienAgent ? (agent as AlienAgentGameModel).Rank.id : 0);
            cmd.Parameters.AddWithValue("@branch_id", isAlienAgent ? (agent as AlienAgentGameModel).Branch.id : 0);
            cmd.Parameters.AddWithValue("@location_dbref", isAlienAgent ? (agent as AlienAgentGameModel).AssignedTo.dbRef : 1);
            cmd.Parameters.AddWithValue("@how_died", isAlienAgent ? (agent as AlienAgentGameModel).HowDied : "");
            // Deadnauts are flagged 1 and everyone else 0. Only deadnauts supply a portrait file
            // name and mutation rate; other agents store "" and 0f.
            cmd.Parameters.AddWithValue("@is_deadnaut", agent is DeadnautAgentGameModel ? 1 : 0);

            cmd.Parameters.AddWithValue("@portrait_filename", agent is DeadnautAgentGameModel ? (agent as DeadnautAgentGameModel).PortraitFileName : "");
            cmd.Parameters.AddWithValue("@mutation_rate", agent is DeadnautAgentGameModel ? (agent as DeadnautAgentGameModel).Mutation : 0f);

            // save agent backstory
            cmd.ExecuteNonQuery();
            // The new row id has to be read before the backstory and crew-log inserts, because
            // they all reference agent.dbRef.
            cmd.CommandText = "select last_insert_rowid()";
            agent.dbRef = (long)cmd.ExecuteScalar();

            // BackstoryOptions maps a phase, whose phaseId is stored, to the options chosen in
            // that phase. Each option becomes one row in the table that matches its type.
            foreach (var kvp in agent.BackstoryOptions) {
                int phase = kvp.Key.phaseId;

                foreach (var option in kvp.Value) {
                    
                    string table = "";
                    var type = option.GetType();
                    int id = 0;

                    // The check compares exact runtime types, so a subclass of one of these option
                    // types does not match and ends in the unknown-type exception.
                    if (type == typeof(BackstoryAttribAdj)) { id = ((BackstoryAttribAdj)option).id; table = "session_agents_backstory_attrib_adj"; }
                    else if (type == typeof(BackstorySituationAdjustment)) { id = ((BackstorySituationAdjustment)option).id; table = "session_agents_backstory_situation_adj"; }
                    else if (type == typeof(BackstoryFlaw)) { id = ((BackstoryFlaw)option).flawId; table = "session_agents_backstory_flaws"; }
                    else if (type == typeof(BackstoryRelMod)) { id = ((BackstoryRelMod)option).id; table = "session_agents_backstory_relmods"; }
                    else if (type == typeof(BackstoryTrainer)) { id = ((BackstoryTrainer)option).trainerId; table = "session_agents_backstory_trainers"; }
                    else { throw new Exception("Cannot store backstory option; unknown option type"); }

                    // The table name is put into the SQL text because a table name cannot be bound
                    // as a parameter. It always comes from the fixed names above.
                    cmd.CommandText = string.Format("INSERT INTO {0} VALUES (@option, @phase_id, @roster_id)", table);
                    cmd.Parameters.AddWithValue("@option", id);
                    cmd.Parameters.AddWithValue("@phase_id", phase);
                    cmd.Parameters.AddWithValue("@roster_id", agent.dbRef);

                    cmd.ExecuteNonQuery();
                }
            }

            // store crewlog data if exists
            if (isAlienAgent) {
                
                // A null crew log skips both the crew-log entries and the artifact link.
                var cl = (agent as AlienAgentGameModel).CrewLog;

                if (cl != null) {
                    // Each DataRow becomes one entry. Column 0 is converted to an int, and columns
                    // 1 to 3 are cast to string, so a DBNull in those columns throws
                    // InvalidCastException.
                    foreach (DataRow row in cl.CrewLogData.Rows) {
                        cmd.CommandText = string.Format(
                            @"INSERT INTO session_agents_crewlogs VALUES(@agent, @entry_num, @desc, @function, @date)"
                        );
               
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        cmd.Parameters.AddWithValue("@entry_num", Convert.ToInt32(row[0]));
                        cmd.Parameters.AddWithValue("@desc", (string)row[1]);
                        cmd.Parameters.AddWithValue("@function", (string)row[2]);
                        cmd.Parameters.AddWithValue("@date", (string)row[3]);

                        cmd.ExecuteNonQuery();
                    }

                    // When the crew log is attached to an artifact, that artifact's dbRef is
                    // linked to the agent.
                    if (cl.AttachedTo != null) {
                        cmd.CommandText = string.Format(
                            @"INSERT INTO session_artifacts_crewlogs VALUES(@artifact, @agent)"
                        );
                        cmd.Parameters.AddWithValue("@artifact", cl.AttachedTo.dbRef);
                        cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                        cmd.ExecuteNonQuery();
                    } 
                }

                // store corpse data if exists
                if (corpse != null) {

                    // The corpse link is written only inside the alien-agent branch, so a corpse
                    // passed for any other agent type is ignored.
                    cmd.CommandText = string.Format(
                        @"INSERT INTO session_artifacts_corpses VALUES(@artifact, @agent)"
                    );
                    cmd.Parameters.AddWithValue("@artifact", corpse.dbRef);
                    cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        return agent.dbRef;
    }

    // saves a deadnaut's mutation results, death strings and equipped items

    private void UpdateDeadnaut(AgentGameModel agent) {
        // Uses the con field as it stands, with no call to GetDatabaseConnection. UpdateDomain
        // sets and opens the connection before calling this.
        using (var cmd = con.CreateCommand()) {

            // For any agent that is not a deadnaut, nothing is written.
            if (agent is DeadnautAgentGameModel) { 

            // add to session_agents_mutation_results
            foreach(string result in (agent as DeadnautAgentGameModel).MutationResults) {
                // Writes one row per mutation result string. Duplicate strings become duplicate
                // rows.
                cmd.CommandText = string.Format(
                    @"INSERT INTO session_agents_mutation_results VALUES(@agent, @result)"
                );
                cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                cmd.Parameters.AddWithValue("@result", result);
                cmd.ExecuteNonQuery();
            }

            // add to the session_agents_death_strings
            foreach(string result in (agent as DeadnautAgentGameModel).DeathStrings) {
                cmd.CommandText = string.Format(
                    @"INSERT INTO session_agents_death_strings VALUES(@agent, @result)"
                );
                cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                cmd.Parameters.AddWithValue("@result", result);
                cmd.ExecuteNonQuery();
            }

            // add to the session_agents_equipped
            foreach (var item in (agent as DeadnautAgentGameModel).EquippedItems) {

                // save item
                if (item.Value == null) { continue; }

                // Empty equipment slots are skipped. Each equipped item is inserted through
                // SaveArtifact, which returns the new artifact id used for the link row.
                long dbRef = SaveArtifact(item.Value);

                // store in db
                cmd.CommandText = string.Format(@"INSERT INTO session_agents_equipped VALUES(@agent, @artifact, @slot)");

                cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                cmd.Parameters.AddWithValue("@artifact", dbRef);
                // The slot column holds the dictionary key's name as text.
                cmd.Parameters.AddWithValue("@slot", item.Key.ToString());

                cmd.ExecuteNonQuery();
            }

            // add stim items to the session_agents_equipped
            for (int i = 0; i < (agent as DeadnautAgentGameModel).EquippedStimItems.Length; i++) {
                // Stim items are stored in an array with possibly empty positions. For example,
                // [stimA, null, stimB] saves two artifacts and writes two rows, both in the STIM
                // slot, so the index within the array is not stored.
                var item = (agent as DeadnautAgentGameModel).EquippedStimItems[i];

                if (item == null) { continue; }

                // save the item
                long dbRef = SaveArtifact(item);
                
                // store in db
                cmd.CommandText = string.Format(@"INSERT INTO session_agents_equipped VALUES(@agent, @artifact, @slot)");

                cmd.Parameters.AddWithValue("@agent", agent.dbRef);
                cmd.Parameters.AddWithValue("@artifact", dbRef);
                cmd.Parameters.AddWithValue("@slot", ArtifactTemplateManager.EquipTypes.STIM.ToString());

                cmd.ExecuteNonQuery();
           }
        }
      }
    }

    /// <summary>
    /// Inserts an artifact row plus one row per component template and returns the id read back
    /// from last_insert_rowid. It also writes that id into artifact.dbRef.
    /// </summary>
    private long SaveArtifact(ArtifactGameModel artifact) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (var cmd = con.CreateCommand()) {

            // The null first column lets SQLite assign the row id. INSERT OR IGNORE makes SQLite
            // skip the row, without error, when it breaks a table constraint.
            cmd.CommandText = string.Format(@"INSERT OR IGNORE INTO session_artifacts 
                                                VALUES(null, 
                                                @template_id, 
                                                @name, 
                                                @plural_name,
                                                @base_cost,
                                                @cost_modifier,
                                                @equipment_label,
                                                @body_part_category_id,
                                                @body_composition_id)");

            cmd.Parameters.AddWithValue("@template_id", artifact.template.id);
            cmd.Parameters.AddWithValue("@name", artifact.name);
            cmd.Parameters.AddWithValue("@plural_name", artifact.pluralName);
            cmd.Parameters.AddWithValue("@base_cost", artifact.baseCost);
            cmd.Parameters.AddWithValue("@cost_modifier", artifact.costModifier);
            cmd.Parameters.AddWithValue("@equipment_label", artifact.EquipmentLabel.ToString());
            // When the artifact has no body-part category or body composition, -1 is stored in
            // that column.
            cmd.Parameters.AddWithValue("@body_part_category_id", (artifact.bodyPartCategory == null ? -1 : artifact.bodyPartCategory.id));
            cmd.Parameters.AddWithValue("@body_composition_id", (artifact.bodyComposition == null ? -1 : artifact.bodyComposition.id));

            cmd.ExecuteNonQuery();
            cmd.CommandText = "select last_insert_rowid()";
            artifact.dbRef = (long)cmd.ExecuteScalar();

            foreach (var component in artifact.Components) { 

                // One row per component, storing the component's template id rather than any
                // per-instance data.
                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_component_templates VALUES(@artifact_id, @component_template_id)");
                cmd.Parameters.AddWithValue("@artifact_id", artifact.dbRef);
                cmd.Parameters.AddWithValue("@component_template_id", component.template.id);
                cmd.ExecuteNonQuery();
            }
        }

        return artifact.dbRef;
    }

    /// <summary>
    /// Records which agent templates are tied to artifacts that act as start markers, controller
    /// totems or spawn portals, for every artifact in every location.
    /// </summary>
    private void SaveAgentTemplatesToArtifacts(DomainGameModel domain) {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);

        using (var cmd = con.CreateCommand()) {
            // match startmarker templates to artifacts
            foreach(var sector in domain.sectors) {
                foreach(LocationGameModel loc in sector.locations) {
                    // The three property checks below are independent, so an artifact with several
                    // of these properties gets rows in each matching table.
                    foreach(var item in loc.ArtifactPositions) {

                        // save start marker templates on artifacts
                        if (item.Value.HasComponentProperty(typeof(StartMarkerProperty))) {
                            // save the link between alienagent and marker
                            AgentGameModel agent = item.Value.GetAgentOnStartMarker();

                            // A start marker must have an agent on it; otherwise the whole save
                            // stops with an exception.
                            if (agent == null) { 
                                throw new Exception("Could not save agent on start marker; start marker found but no agent");
                            }

                            // The link stores the agent's template id, not the agent's own row id,
                            // so the template must already have a database id.
                            if (agent.template.dbRef < 0) { throw new Exception("Can't add agent for start marker, agent not in db"); }

                            // store in db
                            cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_starting_agents VALUES(@artifact_ref, @agent_ref)");

                            // item.Value.dbRef is used as it stands, with no check, so artifact
                            // rows need to exist before these links are written.
                            cmd.Parameters.AddWithValue("@artifact_ref", item.Value.dbRef);
                            cmd.Parameters.AddWithValue("@agent_ref", agent.template.dbRef);
                            cmd.ExecuteNonQuery();
                        }

                        // determine which enemies are on the active totems and save those templates
                        if (item.Value.HasComponentProperty(typeof(ControllerProperty))) {
                            // Each controlled enemy adds one row with its template id. A null
                            // template, or one with a negative dbRef, throws.
                            foreach (var agent in item.Value.GetControlledEnemies()) {

                                var template = agent.template;

                                if (template == null) {
                                    throw new Exception("Agent found on totem, but no template");
                                }

                                if (template.dbRef < 0) {
                                    throw new Exception("Agent found on totem, but template not in db");
                                }
                                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_totem_agents VALUES(@artifact_ref, @agent_ref)");

                                cmd.Parameters.AddWithValue("@artifact_ref", item.Value.dbRef);
                                cmd.Parameters.AddWithValue("@agent_ref", template.dbRef);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        if (item.Value.HasComponentProperty(typeof(SpawnProperty))) {
                            // save the link
                            var agentSpawns = item.Value.GetSpawnedAgentTemplates();

                            // A spawn portal with no attached templates is treated as an error
                            // rather than being skipped.
                            if (!agentSpawns.Any()) { throw new Exception("Can't save portal spawn template; no templates attached"); }

                            foreach (var spawnKvp in agentSpawns) {
                                cmd.CommandText = string.Format(
                                    @"INSERT INTO session_artifacts_portal_agents VALUES(@artifact_ref, @agent_ref, @weight)"
                                );
                                cmd.Parameters.AddWithValue("@artifact_ref", item.Value.dbRef);
                                cmd.Parameters.AddWithValue("@agent_ref", spawnKvp.Key.dbRef);
                                // Each key is an agent template and each value is its spawn
                                // weight, stored unchanged.
                                cmd.Parameters.AddWithValue("@weight", spawnKvp.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }
    }

    // saves various domain-specific updated stats to the database domain
    public void UpdateDomain(DomainGameModel domain) {
    
        // Unlike the other methods, this one opens and closes the connection itself and runs all
        // its writes inside one transaction.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();

        using (var cmd = con.CreateCommand()) {

            // Everything up to tran.Commit belongs to this transaction. An exception before the
            // commit means the writes are not committed.
            var tran = con.BeginTransaction();

            // update mission IsComplete column
            foreach (var mission in domain.CurrentCampaign.Missions) {
                // Only the completion flag is updated, matched on each mission's existing dbRef.
                cmd.CommandText = string.Format(@"UPDATE session_missions SET is_complete=@is_complete WHERE id = @mission_id");
                cmd.Parameters.AddWithValue("@is_complete", mission.IsComplete);
                cmd.Parameters.AddWithValue("@mission_id", mission.dbRef);
                cmd.ExecuteNonQuery();
            }
            
            // update deadnauts
            cmd.CommandText = string.Format(@"DELETE FROM session_agents_equipped");
            // The deadnaut tables are emptied completely and rebuilt from scratch, so deadnauts
            // that are no longer present drop out. The equipped artifacts are saved again as new
            // rows.
            cmd.ExecuteNonQuery();

            cmd.CommandText = string.Format(@"DELETE FROM session_agents_death_strings");
            cmd.ExecuteNonQuery();

            cmd.CommandText = string.Format(@"DELETE FROM session_agents_mutation_results");
            cmd.ExecuteNonQuery();

            // Collects the deadnauts from all sectors into a list before the loop runs. Agents of
            // other types reaching UpdateDeadnaut write nothing.
            foreach (AgentGameModel agent in domain.sectors.SelectMany(s => s.AllDeadnauts).ToList()) {
                UpdateDeadnaut(agent);
            }

            // save items in market and in known items
            var kc = domain.KnowledgeManager;

            // update artifact knowledge.
            cmd.CommandText = "DELETE FROM session_knowledge";
            // Knowledge is replaced, not updated: the old row is deleted and one new row is
            // inserted for this domain.
            cmd.ExecuteNonQuery();

            // The null first column lets SQLite assign a new id on every run.
            cmd.CommandText = string.Format(@"INSERT INTO session_knowledge VALUES(null, @domain, @incidental_knowledge, @cloning_bill, @siphoned)");
            cmd.Parameters.AddWithValue("@domain", domain.dbRef);
            cmd.Parameters.AddWithValue("@incidental_knowledge", kc.IncidentalKnowledge);
            cmd.Parameters.AddWithValue("@cloning_bill", kc.CloningBill);
            cmd.Parameters.AddWithValue("@siphoned", kc.Siphoned);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "select last_insert_rowid()";
            // The new knowledge id has to be stored before the market and purchased inserts below,
            // because those rows reference kc.dbRef.
            kc.dbRef = (long)cmd.ExecuteScalar();

            cmd.CommandText = "DELETE FROM session_partitions_knowledge";
            cmd.ExecuteNonQuery();

            // Each partition writes one row for each property it knows, storing the property's
            // Name.
            foreach (var partition in kc.Partitions) {
                foreach (var prop in partition.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_partitions_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", partition.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            cmd.CommandText = "DELETE FROM session_locations_knowledge";
            cmd.ExecuteNonQuery();

            // Location knowledge uses the same layout as partitions: the location's dbRef plus
            // each known property name.
            foreach (var location in kc.Locations) {
                foreach (var prop in location.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_locations_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", location.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            cmd.CommandText = "DELETE FROM session_missions_knowledge";
            cmd.ExecuteNonQuery();

            // Mission knowledge follows the same pattern, keyed by the mission's dbRef.
            foreach (var mission in kc.Missions) {
                foreach (var prop in mission.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_missions_knowledge VALUES(@partition, @property_name)");
                    cmd.Parameters.AddWithValue("@partition", mission.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            cmd.CommandText = "DELETE FROM session_agents_knowledge";
            cmd.ExecuteNonQuery();

            // Knowledge about individual host agents is keyed by each agent's dbRef.
            foreach (var agent in kc.HostAgentIndividuals) {
                foreach (var prop in agent.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agents_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", agent.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            cmd.CommandText = "DELETE FROM session_agent_templates_knowledge";
            cmd.ExecuteNonQuery();

            // The species table is emptied once, just above. Enemy and alien species knowledge are
            // then both written into it.
            foreach (var agent in kc.EnemySpeciesKnowledge) {
                foreach (var prop in agent.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agent_templates_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", agent.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // Alien species rows go into the same table as enemy species rows, so if two keys
            // share a dbRef their property names end up under the same key.
            foreach (var agent in kc.AlienSpeciesKnowledge) {
                foreach (var prop in agent.Value.knownProps) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_agent_templates_knowledge VALUES(@agent, @property_name)");
                    cmd.Parameters.AddWithValue("@agent", agent.Key.dbRef);
                    cmd.Parameters.AddWithValue("@property_name", prop.Name);
                    cmd.ExecuteNonQuery();
                }
            }

            // delete and update market items in db:
            cmd.CommandText = string.Format(@"DELETE FROM session_artifacts_market");
            // Market links are rebuilt from scratch. SaveArtifact inserts each market item as a
            // new artifact row before it is linked to the knowledge row.
            cmd.ExecuteNonQuery();

            foreach(var item in kc.GetMarketItems()) {
                // save if needed
                long dbRef = SaveArtifact(item);

                // add to db
                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_market VALUES(@artifact, @knowledgeManager)");
                // Links the artifact id just returned by SaveArtifact to the knowledge row
                // inserted earlier in this method.
                cmd.Parameters.AddWithValue("@artifact", dbRef);
                cmd.Parameters.AddWithValue("@knowledgeManager", kc.dbRef);
                cmd.ExecuteNonQuery();
            }

            // delete and add knownitems in db:
            cmd.CommandText = string.Format(@"DELETE FROM session_artifacts_purchased"); 
            cmd.ExecuteNonQuery();

            // Purchased or known items are handled like the market: the links are emptied, and
            // each item is saved and then linked to kc.dbRef.
            foreach(var item in kc.GetKnownItems()) {
                // save if needed
                long dbRef = SaveArtifact(item);

                // add to db
                cmd.CommandText = string.Format(@"INSERT INTO session_artifacts_purchased VALUES(@artifact, @knowledgeManager)");
                cmd.Parameters.AddWithValue("@artifact", dbRef);
                cmd.Parameters.AddWithValue("@knowledgeManager", kc.dbRef);
                cmd.ExecuteNonQuery();
            }

            // Deadnaut stats are keyed by the agent's full name as a string, not by a row id, so
            // they are rebuilt from the tracker's raw stats.
            cmd.CommandText = string.Format(@"DELETE FROM session_stats_deadnauts");
            cmd.ExecuteNonQuery();

            foreach (var dn in kc.StatTracker.GetRawStats()) {
                string agent = dn.Key;
                foreach (var stat in dn.Value.agentStats) {
                    cmd.CommandText = string.Format(@"INSERT INTO session_stats_deadnauts VALUES(@full_name, @stat_name, @value)");
                    cmd.Parameters.AddWithValue("@full_name", agent);
                    // The stat key is stored as its name text, with one row per stat per agent.
                    cmd.Parameters.AddWithValue("@stat_name", stat.Key.ToString());
                    cmd.Parameters.AddWithValue("@value", stat.Value);
                    cmd.ExecuteNonQuery();
                }
            }

            // The commit makes every delete and insert above take effect together.
            tran.Commit();
        }

        // The connection is closed only on the normal path, after the commit.
        con.Close();
    }  
}
