/*
 * Builds or restores the campaign universe when this game state activates, then hands over to the
 * mid-mission state. A static flag set before activation picks the path. A new game generates a
 * domain if none exists, creates the deadnaut crew and saves the card each one docks on as a hash
 * in the domain's game state data. A restore loads the domain and uses those saved hashes to put
 * each deadnaut back on its card, pairing any left-over ones with empty cards. Most remaining
 * methods are debug routines that exercise combat, crew logs, campaigns, text generation, power,
 * hacking and enemy templates, and log the results.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mime;
using UnityEngine;

using EquipTypes = ArtifactTemplateManager.EquipTypes;
using Attributes = AgentTemplate.Attributes;

public class UniverseGameState : GameState
{

    private bool runTests = false;

    /// <summary>
    /// Static so it can be set through EnableDomainLoadMode before the state is activated. True
    /// selects the restore path in OnPostGameStateActivation, which resets it to false after setup,
    /// so the next activation generates a new universe unless the mode is enabled again.
    /// </summary>
    private static bool loadingDomain;

    public static void EnableDomainLoadMode()
    {
        loadingDomain = true;
    }

    public override void OnInitialisation()
    {
        KeepAlive = true;
        AgentConversation.SetConversationTextOutputProvider(ChatterboxWorldControl.Instance);
    }

    /// <inheritdoc />
    public override void OnPostGameStateActivation()
    {
        CameraManager.ClearValidCameraControls();

        // GenerateNewUniverse and RestorePreviousUniverse both return early when a domain entity
        // already exists, so a domain that is already live is reused on either path.
        if (!loadingDomain)
        {
            GenerateNewUniverse();
        }
        else
        {
            RestorePreviousUniverse();
        }

       // The difficulty round-trips through game state data as an int string. A new game saves the
       // selected mode's numeric value under game_difficulty, and a restore parses it back and
       // casts it to DifficultyModes; a mode with value 2 is stored as "2" and read back as 2.
       if (!loadingDomain) DomainGameEntity.SetGameStateData("game_difficulty",((int) CampaignConfigurationUI.SelectedDifficulty).ToString());
       else CampaignConfigurationUI.SetDifficulty((DomainGameEntity.DifficultyModes)Convert.ToInt32(DomainGameEntity.GetGameStateData("game_difficulty")));

       // Card views are sorted by OrderID. Both paths rely on this order: the new game docks onto
       // cards[0] again and again, and the restore indexes with the number saved in each card key.
       var cards = GameObject.FindGameObjectsWithTag("Cards")
            .Select(x => x.GetComponent<CardViewControl>()).OrderBy(x => x.OrderID).ToList();

       AgentConversation.ClearChat();
       CharacterGenerationWorldControl.ClearUsedPortraits();
       // Star map data is read from game state data on both paths, after the domain has been
       // generated or loaded above.
       LibraryWorldControl.ResetLibraryForNewCampaign(DomainGameEntity.GetGameStateData("starMapData"));
       MissionClock.ResetMissionClock();
       // Hull snapshots are cleared only for a new game; a restore leaves them as they are.
       if (!loadingDomain) LocationUserInterfaceObject.ClearLocationHullSnapshots();
       GlitchManager.ResetGlitchManagerForNewGame();
       EquipmentCamera.ClearActiveEquipment();
       MFDWorldControl.ResetMFD();
       TransitionManager.ResetTransitions();
       // On restore the mission is marked completed and the plot-course button is shown, placed
       // after the resets above so those resets run first.
       if (loadingDomain)
       {
           TransitionManager.MarkMissionCompleted();
           LibraryWorldControl.ShowPlotCourseButton();
       }
       UserInterfaceManager.ClearGameObjectSelection();
       if (!loadingDomain)
       {
           // Create a deadnaut for each card-slot
           foreach (DeadnautAgentGameModel model in Singleton<RootTemplateManager>.Instance.rosterManager.GenerateDeadnautCrew(true))
           {
               // A first name equal to the second name is cleared to null; the restore path below
               // applies the same rule.
               if (model.FirstName == model.SecondName)
               {
                   model.FirstName = null;
               }

               DeadnautAgentGameEntity entity = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>();

               entity.GenerateDeadnaut(model);
               entity.RefreshPowerState(false);

               // Each deadnaut docks on the first remaining card, and that card is then removed,
               // so the generated crew must not outnumber the tagged cards.
               cards[0].SetDockedGameObject(entity.gameObject);

               // The key index counts the cards used so far, assuming five cards. With five cards
               // the first deadnaut is saved as card0 (5 - 5), the next as card1 (5 - 4), and so
               // on, matching its position in OrderID order. The value is the model hash that the
               // restore path searches for.
               DomainGameEntity.SetGameStateData("card" + (5 - cards.Count), model.GetHash());

               cards.RemoveAt(0);

               // Every generated deadnaut is added to the current sector as living, and the stat
               // tracker below is built from the deadnauts of all sectors.
               SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().AddLivingDeadnaut(entity.GetGameModel<AgentGameModel>());
           }

           IEnumerable<AgentGameModel> launchThisListOfDNs = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().sectors.SelectMany(s => s.AllDeadnauts);

           DomainGameEntity.CurrentDomain.KnowledgeManager.AssignStatTracker(new StatTracker(launchThisListOfDNs));
       }
       else
       {
           // On restore the crew comes from the loaded domain's sectors, not from the roster
           // manager.
           IEnumerable<AgentGameModel> launchThisListOfDNs = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().sectors.SelectMany(s => s.AllDeadnauts);

           // Deadnauts listed here by the knowledge manager are docked like the rest and then
           // killed with KillPostLoad.
           List<AgentGameModel> haveToDieAfterTheMissionIsOver = DomainGameEntity.CurrentDomain.KnowledgeManager.GetDeadDeanauts();
           // Collects deadnauts whose hash has no saved card entry; they are docked in the
           // fallback pass below.
           List<DeadnautAgentGameEntity> noCardAvailable = new List<DeadnautAgentGameEntity>(5);

           // Deferred query over every game state key that starts with card. It is evaluated
           // afresh for each deadnaut and holds hash values written by either path.
           var cardSaves =
               DomainGameEntity.GetAllGameStateData().Where(x => x.Key.StartsWith("card"));

           foreach (DeadnautAgentGameModel model in launchThisListOfDNs)
           {
               if (model.FirstName == model.SecondName)
               {
                   model.FirstName = null;
               }

               DeadnautAgentGameEntity entity = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>();
               entity.GenerateDeadnaut(model);
               entity.RefreshPowerState(false);

               // will fail unless card saves have been loaded 
               var card = cardSaves.Where(x => x.Value == model.GetHash());
               if (card.Any())
               {
                   // The card index is the key with "card" removed, used directly as an index into
                   // the OrderID-sorted list: card2 becomes 2 and docks on the third card. The
                   // list is not shrunk on this path, so the indexes stay stable.
                   var @cardId = Convert.ToInt32(card.First().Key.Replace("card", ""));
                   cards[@cardId].SetDockedGameObject(entity.gameObject);
               }
               else
               {
                   Debug.LogWarning("No card found for DN -- no hash found in session -- will be assigned to a left-over one!");
                   noCardAvailable.Add(entity);
               }

               // Death is applied after docking, so a dead deadnaut still occupies its saved card.
               if (haveToDieAfterTheMissionIsOver.Contains(model))
               {
                   entity.KillPostLoad();
               }
           }

           // The fallback runs only when some deadnauts had no saved card; cards.Count > 0 here
           // just means tagged cards exist.
           if (noCardAvailable.Count > 0 && cards.Count > 0)
           {
               // most likely this is a restart mission game scenario
               cards.Clear();

               // repopulate just the empty cards
               cards.AddRange(GameObject.FindGameObjectsWithTag("Cards")
                       .Select(x => x.GetComponent<CardViewControl>()).Where(x => x.DockedGameObject == null));

               // The rebuilt list holds only the cards still empty after the saved assignments, in
               // the order FindGameObjectsWithTag returns them rather than by OrderID. Cards and
               // left-over deadnauts are paired front to front. The loop ends when both lists
               // empty together and throws if either runs out first, so at least one empty card
               // must exist and the counts must match. Example: two empty cards and two left-over
               // deadnauts leave through the break on the second pass.
               do
               {
                   // pick a card
                   var c = cards[0];
                   // pick a DN
                   var e = noCardAvailable[0];
                   c.SetDockedGameObject(e.gameObject);

                    // The new pairing is saved under "card" plus the card's OrderID, and the
                    // restore path reads that number back as an index into the OrderID-sorted
                    // list.
                    DomainGameEntity.SetGameStateData("card" + c.OrderID, e.GetGameModel<DeadnautAgentGameModel>().GetHash());

                   // pop them both from their lists
                   cards.RemoveAt(0);
                   noCardAvailable.RemoveAt(0);
                   if (cards.Count == 0 && noCardAvailable.Count == 0) break;
                   if (cards.Count == 0) throw new Exception("Ran out of cards to assign to no-card deadnauts?");
               } while (noCardAvailable.Count != 0);

               if (cards.Count != 0) throw new Exception("Ran out of no-card deadnauts to assign to cards?");
           }
       }

       // Cleared before switching state, so the next activation defaults to a new universe.
       loadingDomain = false;
       GameStateManager.SetGameState<MidMissionGameState>();

       DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission, false);

       // Logs the encoded domain status between [CAMPSTR] tags framed by dashed lines, so the
       // block can be found in the log by its tags.
       var campaignReport = new StringBuilder(256);
       campaignReport.Append("---------------------------------------------\n");
       campaignReport.Append("[CAMPSTR]\n");
       campaignReport.Append(StringUtilities.Encode(DomainGameEntity.CurrentDomain.DomainStatus()));
       campaignReport.Append("\n[/CAMPSTR]\n");
       campaignReport.Append("---------------------------------------------\n");

       Debug.Log(campaignReport);
    }
        
    private void GenerateNewUniverse()
    {
        // Creates nothing when a domain is already alive. Otherwise a new domain entity is created
        // under WorldNode and generated from scratch.
        if (DomainGameEntity.CurrentDomain != null) return; // don't generate a new domain if there's one already alive in the scene

        DomainGameEntity newDomain = EntityManager.GetNewGameEntityForWorld<DomainGameEntity>(WorldNode.transform);
        newDomain.GenerateDomain();
    }

    private void RestorePreviousUniverse()
    {
        // Same guard as GenerateNewUniverse, but the new entity calls LoadDomain, so saved data is
        // read instead of generated.
        if (DomainGameEntity.CurrentDomain != null) return; // don't generate a new domain if there's one already alive in the scene

        DomainGameEntity newDomain = EntityManager.GetNewGameEntityForWorld<DomainGameEntity>(WorldNode.transform);
        newDomain.LoadDomain();
    }

    private void RunDebugTests()
    {
        if (runTests)
        {
        }
    }

    /// <summary>
    /// For every deadnaut entity, logs its equipped primary and passive items, attack penetrations
    /// and effects, armour, resistances and melee figures. It then logs details of the first enemy
    /// and builds a test weapon from the market.
    /// </summary>
    public void TestCombatStats()
    {
        foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
        {
            DeadnautAgentGameModel model = deadnaut.GetGameModel<DeadnautAgentGameModel>();

            StringBuilder report = new StringBuilder();
            report.AppendLine(deadnaut.FullName + " - " + model.template.name);
            report.AppendLine("Equipped: " + model.EquippedItems[EquipTypes.PRIMARY].name);
            report.AppendLine("Primary: " + deadnaut.GetEquippedWeapon().ToString());

            // Attack penetrations and effects are logged only when an active item is used for
            // ATTACK; otherwise the report says there is no primary weapon.
            if (deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK) != null)
            {
                report.AppendLine("Active item: " + deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK).name);
                report.AppendLine("Penetrations: " + deadnaut.GetDamagePenetrationsForAttack().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));
                report.AppendLine("Effects: " + deadnaut.GetDamageEffectsForAttack().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));
            }
            else
            {
                report.AppendLine("No primary weapon");
            }

            if (model.EquippedItems[EquipTypes.PASSIVE]!=null)
            {
                report.AppendLine("Passive item: " + model.EquippedItems[EquipTypes.PASSIVE].name);
            }

            report.AppendLine("Armour: " + deadnaut.GetPenetrationResistances().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));
            report.AppendLine("Resistances: " + deadnaut.GetDamageResistances().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));

            report.AppendLine("NOW WITH MELEE! " + deadnaut.GetBestMeleeWeapon());

            deadnaut.ForceMelee(true);

            report.AppendLine("Penetrations: " + deadnaut.GetDamagePenetrationsForMeleeAttack().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));
            report.AppendLine("Effects: " + deadnaut.GetDamageEffectsForMeleeAttack().Select(kvp => kvp.Key + " - " + kvp.Value).JoinAsString(" | "));

            Debug.Log(report);
        }

        // The enemy lines use First(), so at least one EnemyAgentGameEntity must exist or LINQ
        // throws InvalidOperationException.
        Watcher.Log(EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetGameModel<AgentGameModel>().template.GetReporter().GetOutput(), Watcher.TextColours.White);

        foreach (KeyValuePair<ArtifactTemplateManager.DetectionTypes, int> kvp in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetDetectionThreshold())
        {
            Debug.Log("Detection: " + kvp.Key + ": " + kvp.Value);
        }

        Debug.Log(Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetArmamentDescription(ChatFormat.LIBRARY, EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().First().GetGameModel<AgentGameModel>()));

        // The market manager is initialised before its artifact and component queries below.
        MarketManager.Initialise();

        var hs = new HashSet<ArtifactTemplateManager.DamageMethods>();
        hs.Add(ArtifactTemplateManager.DamageMethods.BEAM);

        var abc = new HashSet<ArtifactTemplateManager.DamageEffects>()
        {
            ArtifactTemplateManager.DamageEffects.BASE
        };

        // Finds market artifacts matching exactly the BEAM method set and the BASE effect set,
        // keeps those equippable as PRIMARY, and adds the first COLD offensive component to the
        // first match. Both First() calls need a non-empty result.
        var things = MarketManager.GetArtifactWithThisAndOnlyThisTemplate(hs, abc, true).Where(t => t.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY));
        var components = MarketManager.GetOffensiveComponents(ArtifactTemplateManager.DamageEffects.COLD);

        Debug.Log("Adding component: " + components.First().name + " to base " + things.First().name);
        var newThing = things.First();
        newThing.AddComponent(components.First());
        Debug.Log("NEW ARTIFACT: " + MarketManager.GenerateWeaponName(newThing));
    
        NumericUtilities.Random(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());
    }

    /// <summary>
    /// Builds a corpse artifact from the first corpse template and attaches a crew clue for a
    /// random crew member. It gives that member a log entry dated one day ahead with the
    /// LAYOUT_REVEAL secret, then discovers every clue on the artifact and logs the domain's
    /// knowledge before and after.
    /// </summary>
    public void TestCrewLog()
    {
        AlienAgentGameModel agent = NumericUtilities.Random(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Crew);
        ArtifactTemplate template = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();
        ArtifactGameModel artifactGameModel = new ArtifactGameModel();
        artifactGameModel.FromTemplate(template);

        var clue = new CrewClue(DomainGameEntity.CurrentDomain.KnowledgeManager);

        artifactGameModel.AttachClue(clue, agent);

        agent.OpenCrewLog(DateTime.Now);

        Debug.Log("Testing crew log discover");

        agent.CrewLog.LoadLogEvent(DateTime.Now.AddDays(1), "This is the description of a log entry", CrewLog.SECRETS.LAYOUT_REVEAL);
        agent.CrewLog.AttachToArtifact(artifactGameModel);

        Debug.Log("TOTAL KNOWLEDGE: " + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable);

        artifactGameModel.GetClues().ForEach(attachedClue => attachedClue.Discover(null, 10));

        Debug.Log("NEW KNOWLEDGE: " + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable);

        // Lists the knowables the agent holds after the discovery.
        foreach (var kvp in agent.Knowledge.knowables)
        {
            Debug.Log("Knoweable: " + kvp.Key.Name);
        }
    }

    public void TestCampaign()
    {
        // For each mission in the current campaign, prints its merged ship log, then its discovery
        // and historical dates, description and title.
        foreach (Mission m in EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().CurrentCampaign.Missions)
        {
            DumpShipLogToConsole(m);

            Debug.Log("DN discover date: " + m.DeadnautDiscoveryDate.ToLongDateString());
            Debug.Log("Historical date: " + m.HistoricalStartDate.ToLongDateString());
            Debug.Log("Desc: " + m.Desc);
            Debug.Log("Name: " + m.Title);
        }
    }

    /// <summary>
    /// Merges the mission's event cards and each crew member's log into one timeline sorted by
    /// timestamp. OrderBy is stable, so entries with equal times keep insertion order: captain's
    /// log entries first, then crew entries in crew order. Crew members with no CrewLog are
    /// skipped.
    /// </summary>
    private void DumpShipLogToConsole(Mission mission)
    {
        List<Tuple<DateTime, string>> buffer = new List<Tuple<DateTime, string>>();

        foreach (EventCard ec in mission.Events)
        {
            buffer.Add(Tuple.New(ec.Date, " (CAPTAIN'S LOG) " + ec.EventCardText));
        }

        foreach (AlienAgentGameModel cMod in mission.Location.Crew)
        {
            if (cMod.CrewLog != null)
            {
                foreach (KeyValuePair<DateTime, string> kvp in cMod.CrewLog.GetTimestampsAndStrings())
                {
                    buffer.Add(Tuple.New(kvp.Key, " (" + cMod.SecondNameAndRank + ") " + kvp.Value));
                }
            }
        }

        StringBuilder output = new StringBuilder();

        foreach (var tuple in buffer.OrderBy(entry => entry.First))
        {
            // Timestamps are printed only to the minute, so entries that differ only in seconds
            // show the same printed time but are still sorted by their full value.
            output.AppendLine("\n[" + tuple.First.ToString("yyyy-MM-dd HH:mm") + "] " + tuple.Second);
        }

        Debug.Log(output);
    }

    /// <summary>
    /// Logs samples from several text generators: 20 AlmostEnglish words, 100 themed names from
    /// word family 1, a passage garbled with 0.5f, 50 minerals, 50 tech jargon terms and 5 chants.
    /// It then logs the threat knowledge count and each mission profile.
    /// </summary>
    private void TestWordGeneration()
    {
        var words = new List<string>();

        for (int i = 0; i < 20; i++)
        {
            words.Add(TextGenerator.AlmostEnglish.GenerateWord(2,3));
        }

        Debug.Log("SLIGHTY BETTER RANDOM: " + words.JoinAsString(",", true));

        TextGenerator.ThemedWords lovecraftThemedWords = new TextGenerator.ThemedWords(Singleton<RootTemplateManager>.Instance.wordFamilies[1].ToList());

        var names = new List<string>();

        for (int i = 0; i < 100; i++)
        {
            names.Add(lovecraftThemedWords.GenerateWord(4, 10, true));
        }

        Debug.Log("LOVECRAFT THEMED NAMES: " + names.JoinAsString(",", true));
        
        var bogus = TextGenerator.Garbler.Garble("So far as the labour-process is purely individual, one and the same labourer unites in himself all the functions, that later on become separated. When an individual appropriates natural objects for his livelihood, no one controls him but himself. Afterwards he is controlled by others. ", 0.5f);

        Debug.Log("GARBLED PHRASE (AT 50% GARBLE): " + bogus);

        var minerals = new List<string>();

        for (int i = 0; i < 50; i++)
        {
            minerals.Add(MissionBuilder.GetRandomMineral());
        }

        Debug.Log("MINERAL NAMES: " + minerals.JoinAsString(",", true));

        var tech = new List<string>();

        for (int i = 0; i < 50; i++)
        {
            tech.Add(MissionBuilder.GetRandomTechJargon(true));
        }

        Debug.Log("TECH JARGON: " + tech.JoinAsString(",", true));

        var chants = new List<string>();

        for (int i = 0; i < 5; i++)
        {
            chants.Add(MissionBuilder.GenerateCultistChant());
        }

        Debug.Log("CHANT: " + chants.JoinAsString(" ", true));

        Debug.Log("ENEMY SPECIES RECORDED: " + DomainGameEntity.CurrentDomain.KnowledgeManager.GetThreatKnowledge().Count);

        // InitialiseMission is called here before the mission profiles are logged.
        DomainGameEntity.CurrentDomain.KnowledgeManager.InitialiseMission(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().CampaignMission, false);

        foreach (Mission m in DomainGameEntity.CurrentDomain.CurrentCampaign.Missions)
        {
            Debug.Log(m.GetMissionProfile());
        }
    }

    /// <summary>
    /// Attaches a crew clue for a random crew member to a corpse artifact. It uses a fresh
    /// KnowledgeManager with the agent registered on it, so the domain's own knowledge manager is
    /// not involved.
    /// </summary>
    private void TestCorpseCreation()
    {
        LocationGameModel location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

        KnowledgeManager KM = new KnowledgeManager(true);

        AlienAgentGameModel agent = NumericUtilities.Random(location.Crew);

        KM.Register(agent);

        ArtifactTemplate template = Singleton<RootTemplateManager>.Instance.artifacts.templatesOfCorpses().FirstOrDefault();

        var artifact = new ArtifactGameModel();
        artifact.FromTemplate(template);

        var clue = new CrewClue(KM);

        artifact.AttachClue(clue, agent);
    }

    /// <summary>
    /// Runs once for each requested line, and each time picks a deadnaut through
    /// NumericUtilities.Random, so one deadnaut may speak several times.
    /// </summary>
    private void TestChatter(int lines = 15, ChatType chatType = ChatType.ORDER_RECEIVE)
    {
        for (int i = 0; i < lines; ++i)
        {
            var dn = NumericUtilities.Random(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());

            dn.Say(ChatType.ORDER_RECEIVE);
        }
    }

    /// <summary>
    /// Looks up the first partition whose FullName contains Bridge, using an ordinal,
    /// case-sensitive match, and reads its zone layout and readable layout when one is found.
    /// </summary>
    private void TestLayoutZone()
    {
        var partition = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Partitions.Where(p => p.FullName.Contains("Bridge")).FirstOrDefault();

        if (partition != null)
        {
            var layout = partition.ZoneLayout;
            var asCSV = partition.ZoneLayoutReadable;
        }
    }

    /// <summary>
    /// Logs the current location's crew size, then the head count in each branch and in each rank,
    /// printing each group's key name.
    /// </summary>
    private void TestCrewGeneration()
    {
        var crew = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().Crew;

        Watcher.Log("=== Crew: " + crew.Count + " ===");

        Watcher.Log("== by branch ");

        foreach (var groupByBranch in crew.GroupBy(c => c.Branch).Select(g => new { branch = g.Key, count = g.Count() }))
        {
            Watcher.Log(groupByBranch.branch.name + ": " + groupByBranch.count);
        }

        Watcher.Log("== by rank ");

        foreach (var groupByRank in crew.GroupBy(c => c.Rank).Select(g => new { rank = g.Key, count = g.Count() }))
        {
            Watcher.Log(groupByRank.rank.name + ": " + groupByRank.count);
        }

        Watcher.Log("\n");
    }

    /// <summary>
    /// Reads a random deadnaut's passive power, uses its active power and reads its reserve. It
    /// then recharges the deadnaut by the RESERVE power value of a random knowable, accessible
    /// partition, passing 1.0f as the second argument.
    /// </summary>
    private void TestDNPower()
    {
        LocationGameModel location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();

        DeadnautAgentGameEntity dn = NumericUtilities.Random(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());

        var preValue = dn.PassivePower;

        dn.TryAndUseActivePower();

        var postValue = dn.CurrentReserve;

        PartitionGameModel p1 = NumericUtilities.Random(location.PartitionsKnowableAccessibleRoomsOnly);

        var increment = location.GetPowerDistributionInPartition(p1)[PlacesTemplateManager.PowerFactors.RESERVE];

        dn.RechargePowerIncrement(increment, 1.0f);
    }

    /// <summary>
    /// Logs how fast a random deadnaut would hack a random door: its HACK action bonus divided by
    /// the door's HACK manipulation value.
    /// </summary>
    private void TestHack()
    {
        DeadnautAgentGameEntity dn = NumericUtilities.Random(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());

        if (dn == null)
        {
            throw new Exception("Can't find a deadnaut");
        }

        KeyValuePair<Point, ArtifactGameModel> door = NumericUtilities.Random(LocationGameEntity.CurrentLocation.GetDoorsAtPoints());

        var artifact = door.Value;

        var totalManipulationSpeed = dn.GetActionBonus(ActionManager.ACTIONS.HACK);
        var totalDoorManipulation = artifact.GetManipulations()[ActionManager.ACTIONS.HACK];

        // The float cast makes the division fractional: a bonus of 6 against a door value of 4
        // gives 1.5, not 1. A door value of 0 gives infinity or NaN instead of throwing.
        var speed = totalManipulationSpeed / (float)totalDoorManipulation;

        // The flip is followed by SetHackState(OPEN), and the logged state is read after both
        // calls.
        artifact.FlipHackState();

        artifact.SetHackState(HackableStates.OPEN);

        Debug.Log(dn.FullName + " is hacking door at " + door.Key + " with a speed of " + speed + " resulting in new state: " + artifact.GetHackState());
    }
        
    /// <summary>
    /// Logs a deadnaut's name, age and VAWGBase values on one line, then each backstory option
    /// under its phase name and each skill bonus.
    /// </summary>
    private void OutputDNDetails(AgentGameModel deadnaut)
    {
        StringBuilder stats = new StringBuilder();

        stats.AppendLine("CUSTOM DEADNAUT: " + deadnaut.FullName + " (" + deadnaut.age + ") > " + deadnaut.VAWGBase.Select(kvp => kvp.Key + ": " + kvp.Value).JoinAsString(" |", true));

        stats.AppendLine(".. Backstory options ");
        foreach (KeyValuePair<BackstoryPhase, List<BackstoryOption>> bgo in deadnaut.BackstoryOptions)
        {
            foreach (BackstoryOption option in bgo.Value)
            {
                stats.AppendLine(bgo.Key.name + ": " + option.GetDescription());
            }
        }

        stats.AppendLine(".. Skill bonuses ");
        foreach (KeyValuePair<BackstorySkill, int> kvp in deadnaut.SkillBonuses)
        {
            stats.AppendLine(kvp.Key.name + ": " + kvp.Value);
        }

        Debug.Log(stats);
    }

    /// <summary>
    /// Takes the first ENHANCED base template, or throws if there is none, and logs its offensive
    /// effect weights. It then evolves the template through the domain, logs the evolved weights
    /// and lists the equipment that matches the evolved template, found in three ways.
    /// </summary>
    private void TestEnemyTemplates()
    {
        var template = Singleton<RootTemplateManager>.Instance.agents.GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants.ENHANCED).FirstOrDefault();

        if (template == null)
        {
            throw new Exception("Could not find enhanced template");
        }

        Debug.Log("Testing offensive effect weights: ");
        foreach (var pair in template.damageEffectOffenseWeights)
        {
            var temp = pair.Key.label;
            Debug.Log(temp+ ": " + pair.Value);
        }

        var newTemplate = DomainGameEntity.CurrentDomain.EvolveAgent(template, true);

        Debug.Log("Testing evolved... offensive effect weights: ");
        foreach (var pair in newTemplate.damageEffectOffenseWeights)
        {
            var temp = pair.Key.label;
            Debug.Log(temp + ": " + pair.Value);
        }

        Debug.Log("Testing evolved... offensive method weights: ");
        foreach (var pair in newTemplate.damageMethodOffenseWeights)
        {
            var method = pair.Key.label;

            Debug.Log(method + ": " + pair.Value);
        }

        ArtifactTemplateManager ATM = Singleton<RootTemplateManager>.Instance.artifacts;
        var primaryWeapons = ATM.templatesWithEquipType(ArtifactTemplateManager.EquipTypes.PRIMARY);

        List<ArtifactTemplate> offensiveMethods = new List<ArtifactTemplate>();

        foreach (var method in newTemplate.damageMethodOffenseWeights.Keys)
        {
            offensiveMethods.AddRange(ATM.templatesWithOffensiveDamageMethod(method.label));
        }

        List<ArtifactTemplate> offensiveEffects = new List<ArtifactTemplate>();

        foreach (var effect in newTemplate.damageEffectOffenseWeights.Keys)
        {
            offensiveEffects.AddRange(ATM.templatesWithOffensiveDamageEffect(effect.label));
        }

        // Keeps templates that are primary, have any of the evolved offensive methods and have any
        // of the evolved offensive effects. Intersect returns distinct items, which drops the
        // duplicates AddRange collected when one template matched several methods or effects.
        var weps1 = primaryWeapons.Intersect(offensiveMethods).Intersect(offensiveEffects);

        Debug.Log("Weapons available 1 ");
        foreach (var t in weps1)
        {
            Debug.Log(t.name);
        }

        // Checks components directly instead. An effect or method counts only if the first value
        // of its min-max entry is above zero, and a primary weapon is kept when it shares at least
        // one effect and one method with the evolved template. Example: an entry of [0, 5] is
        // ignored, while [2, 5] counts.
        var weps2 = primaryWeapons.Select(t => new {t, damageEffects = t.components.SelectMany(c => c.offensiveDamageEffectMinMax.Where(kvp=> kvp.Value[0] > 0).Select(kvp=>kvp.Key))}).Select(a => new { a, damageMethods = a.t.components.SelectMany(c => c.offensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)) }).Where(a => newTemplate.damageEffectOffenseWeights.Keys.Intersect(a.a.damageEffects).Any() && newTemplate.damageMethodOffenseWeights.Keys.Intersect(a.damageMethods).Any()).Select(a => a.a.t).ToList();

        Debug.Log("Weapons available 2 ");
        foreach (var t in weps2)
        {
            Debug.Log(t.name);
        }

        // Same test for PASSIVE items, using the components' defensive min-max entries against the
        // evolved template's defence weights.
        var weps3 = ATM.ArtifactTemplates.Where(t => t.equipTypes.Contains(EquipTypes.PASSIVE)).Select(t => new { t, damageEffects = t.components.SelectMany(c => c.defensiveDamageEffectMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)) }).Select(a => new { a, damageMethods = a.t.components.SelectMany(c => c.defensiveDamageMethodMinMax.Where(kvp => kvp.Value[0] > 0).Select(kvp => kvp.Key)) }).Where(a => newTemplate.damageEffectDefenseWeights.Keys.Intersect(a.a.damageEffects).Any() && newTemplate.damageMethodDefenseWeights.Keys.Intersect(a.damageMethods).Any()).Select(a => a.a.t).ToList();

        Debug.Log("Passives available  ");
        foreach (var t in weps3)
        {
            Debug.Log(t.name);
        }
    }
}
