/*
 * Rebuilds a saved session from the session database into live game models. GetSaveGameState
 * checks whether the saved data can be resumed, and Load builds the whole domain. Load opens the
 * shared con connection, then runs the private loaders in a fixed order. Each loader reads one or
 * more session views and attaches what it reads to models built by earlier steps, mostly by
 * looking them up through dbRef-keyed dictionaries. Knowledge rows are replayed into mirror
 * objects that are created lazily and registered with the single KnowledgeManager, so later steps
 * see what the player had revealed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using UnityEngine;




public partial class RootTemplateManager : Singleton<RootTemplateManager>
{

    /// <summary>
    /// Classifies the saved session so the caller can decide whether to resume. It needs exactly
    /// one row in session_domains. It reports the campaign as complete when no mission row has
    /// is_complete false, so an empty session_missions view also yields ERROR_CAMPAIGN_COMPLETE.
    /// For example, three domain rows give ERROR_MULTIPLE_DOMAINS, and missions are not checked.
    /// </summary>
    public SaveGameStates GetSaveGameState()
    {
        // The connection is stored in the shared con field and opened before any view is read,
        // then closed just before returning.
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();

        SaveGameStates state = SaveGameStates.GAME_IN_PROGRESS;
        var domainResult = this.PullDataFromView("session_domains");
        var interimResult = domainResult.Rows;
        if(interimResult.Count == 0)
        {
            state = SaveGameStates.ERROR_NO_GAME_IN_PROGRESS;
        }
        else if(interimResult.Count > 1)
        {
            state = SaveGameStates.ERROR_MULTIPLE_DOMAINS;
        }
        else
        {
            var missionResult = this.PullDataFromView("session_missions");
            // This starts true and any single incomplete mission clears it, so the loop below is
            // an "all complete" test.
            var isCampaignComplete = true;
            foreach(DataRow row in missionResult.Rows)
            {
                if(!Convert.ToBoolean(row["is_complete"]))
                {
                    isCampaignComplete = false;
                }
            }
            if (isCampaignComplete)
            {
                state = SaveGameStates.ERROR_CAMPAIGN_COMPLETE;
            }
        }
        con.Close();
        return state;
    }

    /// <summary>
    /// Builds the full DomainGameModel from the session database. The order of steps matters
    /// because each loader looks up objects that earlier steps created. Crew must exist before crew
    /// logs and threat knowledge. Start-marker enemies must exist before their knowledge mirrors.
    /// All knowledge must be loaded before BuildScoreCache.
    /// </summary>
    public DomainGameModel Load()
    {
        con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Session);
        con.Open();

        DomainGameModel domainModel = this.LoadDomain();
        KnowledgeManager km = this.LoadKnowledgeManager(domainModel);
        domainModel.KnowledgeManager = km;
        List < SectorGameModel > sectorModels = this.LoadSectors(domainModel);
        // Sectors and locations are kept as hash sets, so duplicate model instances returned by
        // the loaders collapse to one.
        domainModel.sectors = sectorModels.ToHashSet();
        foreach (var sector in domainModel.sectors)
        {
            List<LocationGameModel> locModels = this.LoadLocations(sector);
            sector.locations = locModels.ToHashSet() ;
            // Partitions are loaded per sector, right after its locations, because the
            // partition-point pass below needs them in place.
            this.LoadPartitions(sector.locations);
        }
        // This flattened list of every location is reused by all later loaders and by the
        // per-location passes.
        var locs = domainModel.sectors.SelectMany(s => s.locations).ToList();
        foreach (LocationGameModel l in locs)
        {
            LocationBuilder.LayoutGenerator.ConfigurePartitionPoints(l);
        }
        
        //Load ArtifactGameModel references within the database

        Dictionary<int, ArtifactGameModel> allArtifacts = this.LoadAllArtifacts();
        if (!allArtifacts.Any())
        {
            throw new Exception("No artifacts for some reason");
        }
        // Furniture placement needs both the artifact lookup and the laid-out partition points
        // from the previous pass.
        this.PlaceLoadedFurniture(allArtifacts, locs);
        foreach (LocationGameModel l in locs)
        {
            l.OpenDoors(0.1f);
        }

        Dictionary<int, AgentTemplate> agentTemplates = this.LoadAgentTemplates();
        // First throws if no template is of the HOST class, so a save must hold at least one host
        // template.
        domainModel.FinalHostTemplate = agentTemplates.Values.First(t=>t.baseAgentType == AgentTemplate.AgentClasses.HOST);
        // Every template that is neither HOST nor DEADNAUT is keyed by Morphology. ToDictionary
        // throws if two such templates share a morphology, and AssociateThreatsToArtifacts later
        // requires exactly four entries.
        domainModel.EnemyTypes = agentTemplates.Values.Where(t=>t.baseAgentType != AgentTemplate.AgentClasses.HOST && t.baseAgentType != AgentTemplate.AgentClasses.DEADNAUT)
            .ToDictionary(t=>t.Morphology,t=>t);
        // Dead crew fills each location's Crew list. LoadCrewLogsAndCorpses and
        // LoadThreatKnowledge build their agent lookups from those lists.
        this.LoadDeadCrew(locs, domainModel.FinalHostTemplate, domainModel.KnowledgeManager);
        this.LoadCrewLogsAndCorpses(locs, allArtifacts, domainModel.KnowledgeManager);
        // This creates the enemies on start markers, which LoadThreatKnowledge then finds through
        // GetAgentOnStartMarker.
        this.AssociateThreatsToArtifacts(domainModel.EnemyTypes, allArtifacts, locs);
        
        foreach (var l in locs)
        {
            l.RegenerateFromDB(domainModel);
        }

        this.LoadLocationKnowledge(locs, domainModel.KnowledgeManager);
        this.LoadThreatKnowledge(locs, domainModel.EnemyTypes.Values.ToList(), domainModel.FinalHostTemplate,domainModel.KnowledgeManager);
        domainModel.CurrentCampaign = this.LoadCampaign(domainModel, domainModel.KnowledgeManager);
        this.LoadMarket(allArtifacts, domainModel.KnowledgeManager);
        LoadStats(domainModel.KnowledgeManager);

        // The score cache is built only after locations, threats, campaign, market and stats are
        // all loaded into the KnowledgeManager.
        domainModel.KnowledgeManager.BuildScoreCache();

        foreach (var l in domainModel.sectors.SelectMany(s=>s.locations))
        {
            LocationBuilder.FurnitureGenerator.PlaceLoot(l,domainModel.KnowledgeManager);
        }


        foreach (var l in domainModel.sectors.SelectMany(s=>s.locations))
        {
            MissionBuilder.AddShipLogToBridge(l, domainModel.KnowledgeManager);
        }


        // The deadnaut template comes from the singleton instance's agents collection rather than
        // from the session's agent templates.
        List<DeadnautAgentGameModel> deadNauts = this.LoadDeadnauts(Singleton<RootTemplateManager>.instance.agents.DeadnautTemplate, domainModel.KnowledgeManager,allArtifacts);
        // The domain's final deadnaut template is taken from the first loaded deadnaut. First
        // throws if none are loaded.
        domainModel.FinalDeadnautTemplate = deadNauts.First().template;
        // Every deadnaut is added to every sector. One already marked dead is then killed in each
        // sector through KillDeadnaut with false.
        foreach (DeadnautAgentGameModel dn in deadNauts)
        {
            foreach (SectorGameModel s in domainModel.sectors)
            {
                s.AddLivingDeadnaut(dn);

                if (dn.IsDead)
                {
                    s.KillDeadnaut(dn, false);
                }
            }
        }




        con.Close();

        return domainModel;
    }

    private void LoadStats(KnowledgeManager km)
    {
        // The stat tracker is built straight from the deadnaut stats view and handed to the
        // knowledge manager.
        var st = new StatTracker(this.PullDataFromView("session_stats_deadnauts"));

        km.AssignStatTracker(st);
    }

    private void ValidateLocation(LocationGameModel l)
    {
        foreach (var p in l.Partitions)
        {
            foreach (var kvp in l.ArtifactPositions)
            {
                if (kvp.Value.HasComponentProperty(typeof(StartMarkerProperty)))
                {
                    var proxPart = l.PointsToPartitions[kvp.Key];
                    
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the market. Each row in session_artifacts_market adds its artifact with the value
    /// 1f. Each row in session_artifacts_purchased is added the same way and then bought through
    /// PurchaseItem. Every row's knowledge column must equal km.dbRef, and an artifact id missing
    /// from the lookup throws a KeyNotFoundException.
    /// </summary>
    private void LoadMarket(Dictionary<int, ArtifactGameModel> allArtifactLookup, KnowledgeManager km)
    {
        var marketResult = this.PullDataFromView("session_artifacts_market");
        foreach (DataRow row in marketResult.Rows)
        {
            ArtifactGameModel a = allArtifactLookup[Convert.ToInt32(row["artifact"])];
            int k = Convert.ToInt32(row["knowledge"]);
            if (km.dbRef != k)
            {
                throw new Exception("Market artifact not associated with this knowledge manager");
            }
            km.AddItemToMarket(a, 1f);
        }
        var marketResultPurchased = this.PullDataFromView("session_artifacts_purchased");
        foreach (DataRow row in marketResultPurchased.Rows)
        {
            ArtifactGameModel a = allArtifactLookup[Convert.ToInt32(row["artifact"])];
            int k = Convert.ToInt32(row["knowledge"]);
            if (km.dbRef != k)
            {
                throw new Exception("Purchased artifact not associated with this knowledge manager");
            }
            km.AddItemToMarket(a, 1f);
            km.PurchaseItem(a);
        }
        // The load fails unless at least one item ended up known to the knowledge manager after
        // both views are replayed.
        if (!km.GetKnownItems().Any())
        {
            throw new Exception("Could not load any purchased items");
        }
    }

    /// <summary>
    /// Builds the one campaign of the domain together with its missions, ship logs, transcripts and
    /// revealed mission knowledge. Each session_campaigns row must reference this domain, and a
    /// second row throws.
    /// </summary>
    private Campaign LoadCampaign(DomainGameModel domain, KnowledgeManager km)
    {
        Campaign campaign = null;
        var campaignResult = this.PullDataFromView("session_campaigns");
        foreach (DataRow row in campaignResult.Rows)
        {
            int d = Convert.ToInt32(row["domain"]);
            if (domain.dbRef != d)
            {
                throw new Exception("Campaign domain reference doesn't match domain");
            }
            if (campaign != null)
            {
                throw new Exception("Can't assign campaign, already assigned");
            }
            campaign = new Campaign();
            campaign.dbRef = Convert.ToInt32(row["id"]);
            // The campaign template is resolved through the singleton's campaign lookup by
            // template_id, so an unknown id throws a KeyNotFoundException.
            campaign.template = Singleton<RootTemplateManager>.instance.campaigns.CampaignTemplateLookup[Convert.ToInt32(row["template_id"])];
            campaign.Name = (string)row["name"];
        }

        var missionResult = this.PullDataFromView("session_missions");
        foreach (DataRow row in missionResult.Rows)
        {
            Mission m = new Mission();
            m.dbRef = Convert.ToInt32(row["id"]);
            // The date is parsed with the exact pattern yyyy.MM.dd HH:mm, and text in any other
            // form throws a FormatException.
            m.DeadnautDiscoveryDate = DateTime.ParseExact((string)row["date"], "yyyy.MM.dd HH:mm", null);
            if (Convert.ToBoolean(row["is_complete"]))
            {
                m.CompleteMission();
            }
            m.Level = Convert.ToInt32(row["level"]);
            m.KillAllPortals = Convert.ToBoolean(row["goal_portals"]);
            m.KillAllArtifacts = Convert.ToBoolean(row["goal_artifacts"]);
            m.KillAllThreats = Convert.ToBoolean(row["goal_all_threats"]);
            m.RecoverShipLog = Convert.ToBoolean(row["goal_shiplog"]);
            m.InvestigateAllClues = Convert.ToBoolean(row["goal_investigate_all"]);
            m.Purify = Convert.ToBoolean(row["goal_power_control_repair"]);
            
            // The mission's location is found by dbRef among all locations. First throws when none
            // match. The location gets a back-reference to its mission.
            m.Location = domain.sectors.SelectMany(s=>s.locations).ToList().First(l=>l.dbRef == Convert.ToInt32(row["location"]));
            m.Location.CampaignMission = m;
            // Each mission must belong to the campaign loaded above.
            if (campaign.dbRef != Convert.ToInt32(row["campaign"]))
            {
                throw new Exception("Can't associate mission with campaign: mission referencing some other campaign");
            }
            campaign.Missions.Add(m);

        }
        if (campaign.Missions.Count == 0)
        {
            throw new Exception("Loaded a campaign, but no missions found");
        }
        // Missions are sorted by Level, and the lowest level then supplies the static
        // Campaign.GameStartDate. For example, missions at levels 3, 1 and 2 become 1, 2, 3, and
        // the start date is the level-1 mission's discovery date.
        campaign.Missions = campaign.Missions.OrderBy(m => m.Level).ToList();
        // The lookup is built after sorting so the log, transcript and knowledge rows can find
        // their mission by id. Ship log and transcript entries are appended in the order the views
        // return them.
        var missionLookup = campaign.Missions.ToDictionary(m => m.dbRef, m => m);
        Campaign.GameStartDate = campaign.Missions.ToList()[0].DeadnautDiscoveryDate;

       

        var shiplogResult = this.PullDataFromView("session_missions_shiplogs");
        foreach (DataRow row in shiplogResult.Rows)
        {
            missionLookup[Convert.ToInt32(row["mission"])].ShipLog.Add((string)row["entry"]);
            
        }
        var transcriptResult = this.PullDataFromView("session_missions_transcripts");       
        foreach (DataRow row in transcriptResult.Rows)
        {
            missionLookup[Convert.ToInt32(row["mission"])].Transcript.Add((string)row["entry"]);

        }


        //Revealing knowledge
        var missionKnowResult = this.PullDataFromView("session_missions_knowledge");
        foreach (DataRow row in missionKnowResult.Rows)
        {
            Mission m = missionLookup[Convert.ToInt32(row["mission"])];
            string prop = (string)row["prop"];
            // A mission's mirror is created on its first knowledge row and registered with
            // km.Missions. Later rows for the same mission only mark more properties known.
            if (m.Knowledge == null)
            {
                m.Knowledge = new MissionMirror(m, km);
                km.Missions.Add(m, m.Knowledge);
            }
            m.Knowledge.SetKnown(null, prop);
        }

        return campaign;
    }

    /// <summary>
    /// Replays revealed knowledge for agent templates, for individual crew agents and for the
    /// enemies standing on start markers. The template lookup holds the enemy types plus the host
    /// template. Adding the host throws if its dbRef matches an enemy type's.
    /// </summary>
    private void LoadThreatKnowledge(IEnumerable<LocationGameModel> locs, List<AgentTemplate> enemyTypes, AgentTemplate hostTemplate, KnowledgeManager km)
    {
        var locationDictionary = locs.ToDictionary(l=>l.dbRef,l=>l);
        var hostAgentDictionary = locs.SelectMany(l => l.Crew).ToDictionary(c => c.dbRef, c => c);
        var templateDictionary = enemyTypes.ToDictionary(e => e.dbRef, e => e);
        templateDictionary.Add(hostTemplate.dbRef, hostTemplate);

        //Reveal Template Knowledge
        var knowResultTemplate = this.PullDataFromView("session_agent_templates_knowledge");
        foreach (DataRow row in knowResultTemplate.Rows)
        {
            AgentTemplate t = templateDictionary[Convert.ToInt32(row["agent"])];
            string prop = (string)row["prop"];
            // Host templates get an AlienSpeciesMirror that is created here and added to
            // km.AlienSpeciesKnowledge. Other templates are registered through km.Register and are
            // then expected to carry an EnemySpeciesMirror.
            if (t.baseAgentType == AgentTemplate.AgentClasses.HOST)
            {
                if (t.Knowledge == null)
                {
                    t.Knowledge = new AlienSpeciesMirror(t, km);
                    km.AlienSpeciesKnowledge.Add(t, (t.Knowledge as AlienSpeciesMirror));
                }
                (t.Knowledge as AlienSpeciesMirror).SetKnown(null, prop);
            }
            else
            {
                if (t.Knowledge == null)
                {
                    km.Register(t);
                }
                (t.Knowledge as EnemySpeciesMirror).SetKnown(null, prop);
            }
            
        }


        var knowResultAgents = this.PullDataFromView("vw_session_agents_knowledge");
        // The current agent is cached and swapped only when a row names a different agent. First
        // throws if no location has any crew.
        var currentHostRef = hostAgentDictionary.First().Key;
        AlienAgentGameModel currentHostAgent = hostAgentDictionary[currentHostRef];
        foreach (DataRow row in knowResultAgents.Rows)
        {
            var dbr = Convert.ToInt32(row["agent"]);
            if (dbr != currentHostAgent.dbRef)
            {
                currentHostAgent = hostAgentDictionary[dbr];
            }
            string prop = (string)row["prop"];
            // A mirror is created here only for an agent that has none yet.
            if (currentHostAgent.Knowledge == null)
            {
                currentHostAgent.Knowledge = new AlienAgentMirror(currentHostAgent, km);
                km.HostAgentIndividuals.Add(currentHostAgent, currentHostAgent.Knowledge);
            }
            currentHostAgent.Knowledge.SetKnown(null, prop);
        }


        // Every start marker's enemy gets a new EnemyAgentMirror registered with
        // km.EnemyAgentIndividuals. An enemy that already has a mirror aborts the load.
        foreach (var l in locationDictionary.Values)
        {
            foreach (var kvp in l.ArtifactPositions)
            {
                if (kvp.Value.HasComponentProperty(typeof(StartMarkerProperty)))
                {
                    var enemy = kvp.Value.GetAgentOnStartMarker() as EnemyAgentGameModel;


                    if (enemy.Knowledge != null)
                    {
                        throw new Exception("Loaded enemy already has knowledge mirror");
                    }
                    enemy.Knowledge = new EnemyAgentMirror(enemy, km);
                    km.EnemyAgentIndividuals.Add(enemy, enemy.Knowledge);
                }
            }
        }


    }

    /// <summary>
    /// Replays revealed properties for locations and partitions. Each mirror is created on its
    /// first row and registered with km.Locations or km.Partitions. An unknown location or
    /// partition id throws a KeyNotFoundException.
    /// </summary>
    private void LoadLocationKnowledge(IEnumerable<LocationGameModel> locs, KnowledgeManager km)
    {
        var locationDictionary = locs.ToDictionary(l => l.dbRef, l => l);

        //Reveal location knowledge
        var locKnowResult = this.PullDataFromView("session_locations_knowledge");
        foreach (DataRow row in locKnowResult.Rows)
        {
            LocationGameModel l = locationDictionary[Convert.ToInt32(row["location"])];
            string prop = (string)row["prop"];
            if (l.Knowledge == null)
            {
                l.Knowledge = new LocationMirror(l, km);
                km.Locations.Add(l, l.Knowledge);
            }
            l.Knowledge.SetKnown(null, prop);
        }
        var partitionDictionary = locs.SelectMany(l => l.Partitions).ToDictionary(p => p.dbRef, p => p);
        var partResult = this.PullDataFromView("session_partitions_knowledge");
        foreach(DataRow row in partResult.Rows)
        {
            PartitionGameModel p = partitionDictionary[Convert.ToInt32(row["partition"])];
            // The partition knowledge view names its column known_property, not prop as the other
            // knowledge views do.
            string prop = (string)row["known_property"];
            if (p.Knowledge == null)
            {
                p.Knowledge = new PartitionMirror(p, km);
                km.Partitions.Add(p, p.Knowledge);
            }
            p.Knowledge.SetKnown(null, prop);
        }

    }

    /// <summary>
    /// Wires enemy templates to artifacts in four passes over session views: accessible artifacts,
    /// start-marker enemies, totem control and portal spawns. Rows whose template is not one of the
    /// enemy types are skipped in every pass. currentEnemy caches the last template looked up and
    /// is switched when a row's id differs.
    /// </summary>
    private void AssociateThreatsToArtifacts(Dictionary<AgentTemplate.Morphologies,AgentTemplate> enemyTypes, Dictionary<int, ArtifactGameModel> allArtifactLookup, IEnumerable<LocationGameModel> locs)
    {
        // Materialized once because the start-marker and totem passes search the locations again
        // for each row.
        locs = locs.ToList();
        var templateDictionary = enemyTypes.Values.ToDictionary(e => e.dbRef, e => e);

        // Exactly four enemy morphology templates are required. Any other count throws and lists
        // the morphologies found.
        if (enemyTypes.Count != 4)
        {
            throw new Exception("Not enough enemy morph templates: "+enemyTypes.Values.Select(t=>t.Morphology).JoinAsString(",", true));
        }
        AgentTemplate currentEnemy = templateDictionary.First().Value;
        var artResult = this.PullDataFromView("vw_session_agent_templates_accessible_artifacts");
        foreach (DataRow row in artResult.Rows)
        {
            int dbr = Convert.ToInt32(row["agent"]);
            if(!templateDictionary.ContainsKey(dbr))
            {
                continue;
            }
            if (dbr != currentEnemy.dbRef && templateDictionary.ContainsKey(dbr))
            {
                currentEnemy = templateDictionary[dbr];
            }
            var art = allArtifactLookup[Convert.ToInt32(row["artifact"])];
            // Each accessible artifact is recorded on the template with a fixed value of 100.
            currentEnemy.accessibleArtifacts.Add(art,100);
        }

        // Tracks the start-marker enemies created in each location that are not yet claimed by a
        // totem.
        var locationAssociations = new Dictionary<LocationGameModel, HashSet<EnemyAgentGameModel>>();
        var startMarkerAssociations = this.PullDataFromView("vw_session_artifacts_starting_agents");
        foreach (DataRow row in startMarkerAssociations.Rows)
        {
            int aRef = Convert.ToInt32(row["agent_template_dbref"]);
            if (!templateDictionary.ContainsKey(aRef))
            {
                continue;
            }
            if (aRef != currentEnemy.dbRef)
            {
                currentEnemy = templateDictionary[aRef];
            }
            var sm = allArtifactLookup[Convert.ToInt32(row["start_marker_dbref"])];
            // Every start-marker row creates a new enemy instance. The row's location is the one
            // whose ArtifactPositions contain the marker, and no such location throws.
            var newEnemy = new EnemyAgentGameModel(currentEnemy);
            sm.AttachAgentToStartMarker(newEnemy);
            var sector = locs.FirstOrDefault(l => l.ArtifactPositions.Values.Contains(sm));
            if (sector != null)
            {
                if (!locationAssociations.ContainsKey(sector))
                {
                    locationAssociations.Add(sector, new HashSet<EnemyAgentGameModel>());
                }
                locationAssociations[sector].Add(newEnemy);
            }
            else
            {
                throw new Exception("Could not find location reference for start marker: " + sm.dbRef + " | template " + currentEnemy.Morphology);
            }
        }


        var totemAssociations = this.PullDataFromView("vw_session_artifacts_totem_agents");
        foreach(DataRow row in totemAssociations.Rows)
        {
            int aTemplateRef = Convert.ToInt32(row["agent_template_dbref"]);
            if (!templateDictionary.ContainsKey(aTemplateRef))
            {
                continue;
            }
            if (aTemplateRef != currentEnemy.dbRef)
            {
                currentEnemy = templateDictionary[aTemplateRef];
            }

            var totemArt = allArtifactLookup[Convert.ToInt32(row["totem_marker_dbref"])];
            LocationGameModel totemSector = locs.FirstOrDefault(l=>l.ArtifactPositions.Values.Contains(totemArt));
            // A totem takes control of one unclaimed enemy of the same template in its own
            // location. That enemy is then removed from the set, so two totems never share one
            // enemy. For example, two totems for one template in a location need two matching
            // start-marker rows there, or the second throws.
            if(totemSector != null && locationAssociations.ContainsKey(totemSector))
            {
                var target = locationAssociations[totemSector].FirstOrDefault(t => t.template.dbRef == aTemplateRef);
                if(target != null)
                {
                    
                    totemArt.AttachEnemyForControl(target);
                    locationAssociations[totemSector].Remove(target);
                }
                else
                {
                    throw new Exception("Tried to add enemy to totem, couldn't find one");
                }
            }
            else
            {
                throw new Exception("Could not find location for totem or added enemies not found");
            }
            
        }

        

        var portalAssociations = this.PullDataFromView("vw_session_artifacts_portral_agents");
        foreach (DataRow row in portalAssociations.Rows)
        {
            int aRef = Convert.ToInt32(row["agent_template_dbref"]);
            if (!templateDictionary.ContainsKey(aRef))
            {
                continue;
            }
            if (aRef != currentEnemy.dbRef)
            {
                currentEnemy = templateDictionary[aRef];
            }
            var pm = allArtifactLookup[Convert.ToInt32(row["portal_marker_dbref"])];
            // Portal markers record each enemy template they can spawn along with the integer
            // weight from the row.
            pm.AddSpawnedAgentTemplate(currentEnemy, Convert.ToInt32(row["weight"]));
        }
    }

    /// <summary>
    /// Attaches crew logs and corpse clues to the crew agents created by LoadDeadCrew. Crew log
    /// data is imported row by row into a CrewLog created on the agent's first row. Corpse rows
    /// attach a new CrewClue for the named agent to an artifact.
    /// </summary>
    private void LoadCrewLogsAndCorpses(IEnumerable<LocationGameModel> locs, Dictionary<int, ArtifactGameModel> allArtifactLookup, KnowledgeManager km)
    {
        var agentDictionary = locs.SelectMany(l => l.Crew).ToDictionary(c => c.dbRef, c => c);
        // First throws if no location has crew, so this step needs LoadDeadCrew to have added at
        // least one agent.
        var currentHostRef = agentDictionary.First().Key;
        AlienAgentGameModel currentHostAgent = agentDictionary[currentHostRef];

        var entryResult = this.PullDataFromView("vw_session_agents_crewlogs");
        foreach (DataRow row in entryResult.Rows)
        {
            int aRef = Convert.ToInt32(row["agent"]);
            if (aRef != currentHostAgent.dbRef)
            {
                currentHostAgent = agentDictionary[aRef];
            }
            if (currentHostAgent.CrewLog == null)
            {
                currentHostAgent.CrewLog = new CrewLog(currentHostAgent);
            }
            currentHostAgent.CrewLog.ImportCrewLogData(row);
        }

        var corpseResult = this.PullDataFromView("session_artifacts_corpses");
        foreach(DataRow row in corpseResult.Rows)
        {
            currentHostAgent = agentDictionary[Convert.ToInt32(row["agent"])];
            var cc = new CrewClue(km);
            var art = allArtifactLookup[Convert.ToInt32(row["artifact"])];
            art.AttachClue(cc, currentHostAgent);
        }
        var crewLogResult = this.PullDataFromView("session_artifacts_crewlogs");
        foreach (DataRow row in crewLogResult.Rows)
        {
            // A crew log can be placed on an artifact only if its agent received crew log rows in
            // the first pass above.
            currentHostAgent = agentDictionary[Convert.ToInt32(row["agent_of_log"])];
            if (currentHostAgent.CrewLog == null)
            {
                throw new Exception("Could not attach crew log to corpse; no crew log reference");
            }
            var art = allArtifactLookup[Convert.ToInt32(row["artifact"])];

            currentHostAgent.CrewLog.AttachToArtifact(art);
        }

        
    }

    /// <summary>
    /// Creates the dead crew agents from the host template, adds each one to its location's Crew
    /// list, and gives each an AlienAgentMirror registered with the knowledge manager. It then
    /// marks their known properties. The cached location starts at the first location, so at least
    /// one location must exist.
    /// </summary>
    private void LoadDeadCrew(IEnumerable<LocationGameModel> locs, AgentTemplate hostTemplate, KnowledgeManager km)
    {

        var locationsById = locs.ToDictionary(l=>l.dbRef,l=>l);
        var currentLocation = locs.First();

        //Load Agents that are Home Reality Dead Crew - under assumption agents will be loaded in order of ID.
        Dictionary<int, AlienAgentGameModel> deadCrewById = new Dictionary<int, AlienAgentGameModel>();
        var entryResult = this.PullDataFromView("vw_session_agents_deadcrew");
        foreach (DataRow row in entryResult.Rows)
        {
            int id = Convert.ToInt32(row["location_dbref"]);
            // The cached location is switched whenever the row names another location, and an id
            // not among the locations throws.
            if(currentLocation.dbRef != id)
            {
                currentLocation = locationsById[id];
            }
            AgentGameModel agm = this.LoadAgent(row, hostTemplate);
            currentLocation.Crew.Add(agm as AlienAgentGameModel);
            (agm as AlienAgentGameModel).Knowledge = new AlienAgentMirror(agm as AlienAgentGameModel, km);
            km.HostAgentIndividuals.Add(agm as AlienAgentGameModel, (agm as AlienAgentGameModel).Knowledge);
            // Duplicate agent ids throw here.
            deadCrewById.Add((int)(agm as AlienAgentGameModel).dbRef, agm as AlienAgentGameModel);
            (agm as AlienAgentGameModel).AssignedTo = currentLocation;
        }

        //And now load the crew knowledge
        var crewLogResult = this.PullDataFromView("session_agents_knowledge");
        foreach (DataRow row in crewLogResult.Rows)
        {
            int id = Convert.ToInt32(row["agent"]);
            // Every knowledge row must name an agent loaded above, or the lookup throws.
            AlienAgentGameModel agm = deadCrewById[id];
            string prop = (string)row["prop"];
            agm.Knowledge.SetKnown(null, prop);
        }

    }

}
