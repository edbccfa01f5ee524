/*
 * Builds a campaign's missions from the first sector of a domain, one mission per location, and
 * stages each location for play. The constructor drives the whole process. For each location it
 * picks an event-template chain with SelectEventTemplates, turns the chain into cards, sets
 * morphology weights, runs SanityCheck, and then picks an objective. SanityCheck calls
 * PlaceMissionCriticals, which chooses placement helpers by campaign category. These helpers and
 * GetWoundDescription read mission.MorphologyWeights, so AssignMorphologyWeights has to run first.
 * The template and PrimaryThreatVector are set at the start of the constructor and are shared by
 * the later steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A campaign is primarily a set of Missions, which the player works through.
/// Missions are auto generated at first.  In this way, the early game can feel a lot more 
/// predictable.
/// </summary>
public class Campaign
{

    /// <summary>
    /// Supplies the category, the threat-vector weights and the default event deck. The
    /// parameterless constructor leaves it null, so AssignedCategory and SecondaryThreatVectors
    /// dereference null until something assigns it.
    /// </summary>
    public CampaignTemplate template;

    public string Name { get; set;  }
   
    /// <summary>
    /// Neither constructor assigns this, so it stays at -1 unless set from outside.
    /// </summary>
    public long dbRef = -1 ;

	/// <summary>
	/// The constructor appends missions in location-processing order, then replaces this list with
	/// a new list sorted by Level.
	/// </summary>
	public List<Mission> Missions = new List<Mission>();

    /// <summary>
    /// Returns the campaign type, this just makes it a little easier to know what the 
    /// campaign type is.
    /// </summary>
    public CampaignTemplateManager.CampaignCategories AssignedCategory { get { 
            // PlaceMissionCriticals and AssignMorphologyWeights both switch on this value, so it
            // decides which placement and weighting rules a mission gets.
            return template.category;
    } }

    // This is the first unfinished mission.
    public int CurrentMissionIndex
    {
        get
        {
            // Scans from the front, so the result is the lowest-indexed incomplete mission. For
            // [complete, incomplete, incomplete] it returns 1; an empty list or an all-complete
            // list gives -1.
            for (int i = 0; i < this.Missions.Count; i++)
            {
                if (!this.Missions[i].IsComplete)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public Mission CurrentMission
    {
        get
        {
            // A result of -1 is mapped to null, so callers get null when no unfinished mission
            // remains.
            int missionIndex = CurrentMissionIndex;
            if (missionIndex >= 0)
            {
                return this.Missions[missionIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// Chosen by weight in the constructor; SelectEventTemplates only follows successor cards that
    /// allow this vector.
    /// </summary>
    public ThreatVectors PrimaryThreatVector { get; set; }
    

    private List<ThreatVectors> _secondaryThreatVectors = null;
    public List<ThreatVectors> SecondaryThreatVectors
    {
        get
        {
            // Computed once and cached. If PrimaryThreatVector changes afterwards, the list is not
            // rebuilt. With weight keys {A, B, C} and primary B, the list is [A, C].
            if (this._secondaryThreatVectors == null)
            {
                this._secondaryThreatVectors = (from tv in template.threatVectorWeights.Keys
                        where tv != PrimaryThreatVector
                        select tv).ToList();
            }
            return this._secondaryThreatVectors;
        }

    }

    /// <summary>
    /// A static initializer, so it is evaluated once for the type and shared by every campaign. It
    /// lies 200 years plus a D6 roll of years, and a D12 roll of months, beyond the machine clock.
    /// </summary>
    public static DateTime GameStartDate = DateTime.Now.RandomDateYearsAndMonthsInFuture(200 + Dice.RollD6(), Dice.RollD12());

    public Campaign()
    {

    }

    /// <summary>
    /// Every location of the domain's first sector becomes exactly one mission. A non-null
    /// singleLevelStart forces that same level on every mission.
    /// </summary>
    public Campaign(DomainGameModel domain, CampaignTemplate template, int? singleLevelStart = null)
    {

        // Choose primary thret vector
        PrimaryThreatVector = NumericUtilities.RandomElementByWeight(template.threatVectorWeights, kvp => kvp.Value).Key;

        // Note that the threat-vector pick above reads the template parameter, because the field
        // is only assigned here.
        this.template = template;

        this.Name = "Instanced campaign";

        // This is a list of locations to put a mision on
        bool descend = false;
        // The locations are reversed, and descend stays false, so level = Count - i, which equals
        // the location's original position + 1. With 4 locations, the sector's last location (i =
        // 0) gets level 4 and its first gets level 1.
        List<LocationGameModel> locationQueue = domain.sectors.First().locations.Reverse().ToList<LocationGameModel>();
	    for (int i = 0; i < locationQueue.Count; i++)
	    {
            LocationGameModel loc = locationQueue[i];
            int missionIndex;

            if (descend)
            {
                missionIndex = i+1;
            }
            else
            {
                missionIndex = locationQueue.Count-i;
            }

            // With every level equal, the stable OrderBy sort at the end keeps the processing
            // order.
            if (singleLevelStart.HasValue)
            {
                missionIndex = singleLevelStart.Value;
            }

            // do not put peripheral missions in the first mission
            bool needsPeriph = i > 0;
            PeripheralMissionTemplate peripheralTemplate = null;
            if (needsPeriph)
            {
                // pick a peripheral mission template randomly
                peripheralTemplate = NumericUtilities.Random(Singleton<RootTemplateManager>.Instance.campaigns.PeripheralMissionLookup.Values.Where(p => p.eventCardTemplateDeck.Any()));
            }

            // A null peripheralTemplate makes SelectEventTemplates fall back to the campaign
            // template's own deck.
            List<EventCardTemplate> selectedTemplates = SelectEventTemplates(peripheralTemplate);

            Mission m = new Mission();
            m.Campaign = this;
			m.Location = loc;
			
			m.Title = "A NEW MISSION";
			m.Desc = "Some kind of mission briefing.";

            m.Level = missionIndex;

            // PeripheralMissionType stays at its default for the mission without a peripheral
            // template.
            if(peripheralTemplate != null)
            {
                m.PeripheralMissionType = peripheralTemplate.MissionType;
            }
			
            //replace ship log in case it was removed earlier
            MissionBuilder.AddShipLogToBridge(m.Location, null);

            // Produce mission start date
            Mission lastMission = Missions.LastOrDefault();
            // Start dates follow processing order, not level order. The first processed mission
            // lands 100 years plus a D6 roll of years, and a D12 roll of months, ahead of now.
            // Each later one lands a D6 roll of months after the previous one, so start dates run
            // later as level falls.
            if (lastMission == null)
                m.HistoricalStartDate = DateTime.Now.RandomDateYearsAndMonthsInFuture(100 + Dice.RollD6(), Dice.RollD12());
            else
                m.HistoricalStartDate = lastMission.HistoricalStartDate.RandomDateMonthsInFuture(Dice.RollD6());

            OutputMissionFlow(selectedTemplates);
			// Cards are generated in chain order, and each one receives the card before it.
			m.Events = this.ProduceEventsForMission(selectedTemplates, m);
            // Must come before SanityCheck: the placement helpers and wound descriptions read the
            // weights set here.
            this.AssignMorphologyWeights(m);
            this.SanityCheck(m);

            Missions.Add(m);

            DomainGameEntity.CurrentDomain.KnowledgeManager.Register<Mission>(m);
            
            // Back-link so the location can reach the mission created for it.
            loc.CampaignMission = m;

            // On a coin toss the objective comes from this cascade, where the first condition that
            // holds wins: spawners with agent templates, then controlling artifacts, then a broken
            // power controller, then more than 3 enemies or markers. Any other case falls back to
            // RecoverShipLog.
            if (Coin.Toss())
            {
                if (loc.ArtifactPositions.Values.Any(a => a.GetSpawnedAgentTemplates().Any()))
                {
                    m.KillAllPortals = true;
                }
                else if (loc.ArtifactPositions.Values.Any(a => a.GetControlledEnemies() != null))
			    {
				    m.KillAllArtifacts = true;
			    }
			    else if(loc.GetPowerControllersAtPoints().Values.Any(pc => !pc.IsSystemFunctional()))
			    {
				    m.Purify = true; 
			    }
			    else if(loc.GetAllEnemiesOrStartMarkers().Count > 3)
			    {
				    m.KillAllThreats = true;
			    } else {
				    m.RecoverShipLog = true;
			    }
            }
            else
            {
                m.RecoverShipLog = true;
            }


		}

       

        // Sort missions by location index
        this.Missions = this.Missions.OrderBy(m => m.Level).ToList();

        // After sorting, index 0 is the lowest level. If the sector has no locations, the list is
        // empty and this indexer throws.
        Missions[0].DeadnautDiscoveryDate = GameStartDate; // first mission ever is found at the game start
        Debug.Log("Gamestart: " + GameStartDate);
        Debug.Log("Generating starting mission discovery date: " + Missions[0].DeadnautDiscoveryDate);

		

        // randomize discovery date for rest
        for (int i = 1; i < Missions.Count; i++)
        {
            // Discovery dates are chained in level order, each one a D6 roll of months after the
            // level before it.
            Missions[i].DeadnautDiscoveryDate = Missions[i-1].DeadnautDiscoveryDate.RandomDateMonthsInFuture(Dice.RollD6());
            Debug.Log("Generating next mission discovery date: " + Missions[i].DeadnautDiscoveryDate);
        }


    }
    private void OutputMissionFlow(List<EventCardTemplate> selectedTemplates)
    {
        StringUtilities.JoinAsString(selectedTemplates.Select(t => t.GetType().ToString()), " -> ", false);
    }
    /// <summary>
    /// Builds one card per template, in deck order. LastOrDefault passes null to the first template
    /// and the previous card to each later one, so cards can depend on their predecessor.
    /// </summary>
    private List<EventCard> ProduceEventsForMission(List<EventCardTemplate> eventTemplateDeck, Mission mission)
    {

		List<EventCard> selectedCards = new List<EventCard> ();
		
		foreach (var t in eventTemplateDeck)
		{
            EventCard c = t.GenerateEvent(mission, selectedCards.LastOrDefault());
			selectedCards.Add (c);
		}
        return selectedCards;

    }

    /// <summary>
    /// Walks a chain through the deck. It starts at a template with no predecessors. It then keeps
    /// picking a random template that follows the current one and allows PrimaryThreatVector. The
    /// loop ends when Random() yields null, so it depends on that result when no successor
    /// qualifies.
    /// </summary>
    public List<EventCardTemplate> SelectEventTemplates(PeripheralMissionTemplate peripheralTemplate)
    {
        List<EventCardTemplate> selectedTemplates = new List<EventCardTemplate>();

        HashSet<EventCardTemplate> allTemplates;
        if (peripheralTemplate != null)
        {
            allTemplates = peripheralTemplate.eventCardTemplateDeck;
        }
        else
        {
            allTemplates = template.eventCardTemplateDeck;
        }

        // Templates with an empty FollowsFromEvents are chain heads. First() throws if the deck
        // has none. If there are several, which one is chosen depends on HashSet enumeration
        // order.
        HashSet<EventCardTemplate> starts = allTemplates.Where(e => e.FollowsFromEvents.Count == 0).ToHashSet();
        EventCardTemplate currentCard = starts.First();
        while (currentCard != null)
        {
            selectedTemplates.Add(currentCard);
            // The threat-vector filter applies only to successors, never to the head card. A deck
            // where several cards follow one card makes the chain branch at random.
            currentCard = allTemplates.Where(e => e.FollowsFromEvents.Contains(currentCard) && e.AllowableThreatVectors.Contains(PrimaryThreatVector)).Random();
        }
        return selectedTemplates;
    }



    /// <summary>
    /// Removes spawners, start markers in occupiable spaces and 
    /// opens doors.
    /// 
    /// Then ensures power factors are met, security criticalities are met and starting
    /// enemies meet criticalities
    /// </summary>
    /// <param name="mission"></param>
    public void SanityCheck(Mission mission)
    {
        // Strip out un-needed artifacts
        foreach (KeyValuePair<Point, ArtifactGameModel> kvp in mission.Location.ArtifactPositions.ToList())
        {
            // Removes start markers, plus artifacts that match the furniture-with-offensive check.
            // ToList() takes a snapshot, so the removals do not disturb the loop.
            if (kvp.Value.HasComponentProperty(typeof(StartMarkerProperty)) ||
                kvp.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty)))
            {
                mission.Location.RemoveArtifact(kvp.Value);
            }
        }

        // Open some doors
        mission.Location.OpenDoors(0.1f);

        // Runs after the strip above, so the start markers, portals, sentinels and totems placed
        // by the category rules survive. The power and security adjustments below then see the
        // location in its placed state.
        PlaceMissionCriticals(mission);

        // Adjust the security and power levels

        KeyValuePair<PlacesTemplateManager.PowerFactors, int> powerFactor = NumericUtilities.Random(mission.Location.PowerFactors);
        // One random power factor gets the value 90; on a coin toss a different second factor gets
        // 20.
        MissionBuilder.AdjustPower(mission.Location, powerFactor.Key, 90);
        if (Coin.Toss()) // chance of picking a second random power factor
        {
            KeyValuePair<PlacesTemplateManager.PowerFactors, int> powerFactor2 = NumericUtilities.Random(mission.Location.PowerFactors.Where(p => p.Key != powerFactor.Key));
            MissionBuilder.AdjustPower(mission.Location, powerFactor2.Key, 20);
        }

        List<PlacesTemplateManager.SecurityFactors> remainingChoices;
        // SENTINEL_POWER is offered only if some artifact passes the offensive-furniture check.
        // Sentinels placed by PlaceMissionCriticals count here.
        if (!mission.Location.ArtifactPositions.Any(kvp => kvp.Value.HasComponentProperty(typeof(OffensiveProperty), typeof(FurnitureProperty))))
        {
            remainingChoices = mission.Location.SecurityFactors.Keys.Where(factor => factor != PlacesTemplateManager.SecurityFactors.SENTINEL_POWER).ToList();
        }
        else
        {
            remainingChoices = mission.Location.SecurityFactors.Keys.ToList();
        }

        PlacesTemplateManager.SecurityFactors firstFactor = NumericUtilities.Random(remainingChoices);
        // Same pattern as power: the first security factor gets 90 and an optional distinct second
        // one gets 20.
        MissionBuilder.AdjustSecurity(mission.Location, firstFactor, 90);
        if (Coin.Toss()) // chance of picking a second random security factor
        {
            PlacesTemplateManager.SecurityFactors secondFactor = NumericUtilities.Random(remainingChoices.Where( p => p != firstFactor));
            MissionBuilder.AdjustSecurity(mission.Location, secondFactor,20);
        }

        // Place some corpses including enemies
        int corpsesPlaced = 0;
        // Takes at most ceil(accessible rooms × 2) crew members in random order. With 5 rooms that
        // is up to 10 corpses.
        foreach (AlienAgentGameModel agent in mission.Location.Crew.Shuffle().Take(Mathf.CeilToInt(mission.Location.PartitionsAccessibleRoomsOnly.Count * 2.0f)))
        {
            // Only living crew get a generated cause of death; crew already dead keep their
            // HowDied.
            if (!agent.IsDead)
                agent.HowDied = GetWoundDescription(mission);

            // each corpse has a 1/3 chance to have no log at all
            if (Dice.RollD6() >= 5)
            {
                if(MissionBuilder.PlaceCorpse(mission.Location, agent, false, true, false))
                    corpsesPlaced++;
                continue;
            }
            else
            {
                // The other 4 of 6 rolls place the corpse with its second flag set. A coin toss
                // then decides whether the corpse also carries a crew log.
                if(MissionBuilder.PlaceCorpse(mission.Location, agent, true, true, false))
                    corpsesPlaced++;
                if (Coin.Toss())
                {
                    CrewLog cl = agent.OpenCrewLog(mission.HistoricalStartDate);
                    // Half of the logs carry enemy knowledge. The rest carry a door code, a
                    // knowledge cache or a layout reveal, chosen by Dice.Roll(3).
                    if (Coin.Toss())
                    {
                        cl.LoadLogEvent(5, "", CrewLog.SECRETS.ENEMY_KNOWLEDGE);
                    }
                    else
                    {
                        switch (Dice.Roll(3))
                        {
                            case 1:
                                cl.LoadLogEvent(5, "", CrewLog.SECRETS.DOOR_CODE);
                                break;
                            case 2:
                                cl.LoadLogEvent(5, "", CrewLog.SECRETS.KNOWLEDGE_CACHE);
                                break;
                            case 3:
                                cl.LoadLogEvent(5, "", CrewLog.SECRETS.LAYOUT_REVEAL);
                                break;
                        }
                    }
                }
            }
        }
    }

    private void AssignMorphologyWeights(Mission mission)
    {
        // Cleared first so each call rebuilds the weights from scratch rather than adding keys on
        // top of old ones.
        mission.MorphologyWeights.Clear();

        // Each category unlocks one more morphology per level: level 1 gets TYPE_A only and level
        // 4 or higher gets all four. Level 0 and categories not listed here leave the weights
        // empty.
        switch (AssignedCategory)
        {
            case CampaignTemplateManager.CampaignCategories.PORTAL:
                if(mission.Level > 0)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 30);
                if (mission.Level > 1)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 15);
                if (mission.Level > 2)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 7);
                if (mission.Level > 3)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);
                break;
            case CampaignTemplateManager.CampaignCategories.TRANSCENDENCE:

                // Scales with accessible room count and doubles when the TYPE_A template's base
                // variant is DISEASED. With 15 rooms the factor is 0.5, giving A 15, B
                // round(7.5)=8, C min(2, round(3.5)=4)=2 and D min(1, round(1.5)=2)=1.
                float perMorphFactor = (mission.Location.PartitionsAccessibleRoomsOnly.Count / 30.0f);
                if (DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType == AgentTemplate.AgentVariants.DISEASED)
                {
                    perMorphFactor *= 2;
                }

                if (mission.Level > 0)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, Mathf.RoundToInt(perMorphFactor * 30.0f));
                if (mission.Level > 1)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, Mathf.RoundToInt(perMorphFactor * 15.0f));
                if (mission.Level > 2)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, Mathf.Min(2, Mathf.RoundToInt(perMorphFactor * 7.0f)));
                if (mission.Level > 3)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, Mathf.Min(1, Mathf.RoundToInt(perMorphFactor * 3.0f)));
                break;
            // MANHATTAN and KILLEDTHECAT use the same fixed weights.
            case CampaignTemplateManager.CampaignCategories.MANHATTAN:
                if(mission.Level > 0)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 15);
                if (mission.Level > 1)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 10);
                if (mission.Level > 2)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 5);
                if (mission.Level > 3)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);
                break;

            case CampaignTemplateManager.CampaignCategories.KILLEDTHECAT:

                if (mission.Level > 0)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_A, 15);
                if (mission.Level > 1)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_B, 10);
                if (mission.Level > 2)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_C, 5);
                if (mission.Level > 3)
                    mission.MorphologyWeights.Add(AgentTemplate.Morphologies.TYPE_D, 2);

                break;
        }
    }

    /// <summary>
    /// Picks a random existing enemy or start marker as the killer. It then describes the wound
    /// from one of that killer's positive damage methods, plus one positive damage effect if the
    /// weapon has any.
    /// </summary>
    private string GetWoundDescription(Mission mission)
    {
        // Choose a threat, with a given morphology
        AgentGameModel threat = mission.Location.GetAllEnemiesOrStartMarkers().Random();
        // If the location has no enemies, a new enemy is built from a random key of the mission's
        // morphology weights, so those weights must be non-empty here.
        if (threat == null)
        {
            threat = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetEnemyTemplate(mission.MorphologyWeights.Keys.Random()));
        }

        if (threat == null)
            throw new System.Exception("Could not find any threats whatsover for mission: " + mission.Level);

        // Find their weapon
        ArtifactGameModel weapon = threat.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];

        // Throws when the threat has no primary weapon, and below when the weapon has no positive
        // damage method. Effects are optional and may stay null.
        if (weapon == null)
            throw new System.Exception("Could not find an attacking item on " + threat.template.name + " " + threat.template.Morphology);

        // Find the damage methods
        var methods = weapon.GetOffensiveDamageMethodBonuses().Where(kvp => kvp.Value > 0);

        if (!methods.Any())
            throw new System.Exception("Could not find a damage method on an attacking item: " + weapon.name);

        ArtifactTemplateManager.DamageMethods chosenMethod = methods.Random().Key;

        // find the damage effects
        ArtifactTemplateManager.DamageEffects? chosenEffects = null;
        var effects = weapon.GetOffensiveDamageEffectBonuses().Where(kvp => kvp.Value > 0);
        if (effects.Any())
        {
            chosenEffects = effects.Random().Key;
        }

        return ChatterBox.GetWoundsOnAliens(chosenMethod, chosenEffects);
    }

    private void PlaceMissionCriticals(Mission mission)
    {
        // Category dispatch. TRANSCENDENCE always places starting enemies. PORTAL always places
        // portals and sentinels. MANHATTAN and KILLEDTHECAT follow the TYPE_A base variant: GHOST
        // or POSSESSED get totems, and GHOST alone also gets sentinels.
        switch (AssignedCategory)
        {
            case CampaignTemplateManager.CampaignCategories.TRANSCENDENCE:

                PlaceStartingEnemies(mission);

                if (DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType == AgentTemplate.AgentVariants.DISEASED)
                {
                    // Closed down all the power controllers and place some sentinels
                    foreach (ArtifactGameModel powerController in mission.Location.GetPowerControllersAtPoints().Values)
                    {
                        // For the DISEASED variant, every power controller is switched off before
                        // the sentinels are placed.
                        powerController.SetSystemFunctional(false);
                    }

                    PlaceSentinels(mission);
                }
                break;

            case CampaignTemplateManager.CampaignCategories.PORTAL:

                PlacePortals(mission);
                PlaceSentinels(mission);

                break;

            case CampaignTemplateManager.CampaignCategories.KILLEDTHECAT:
                var baseVariantType = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;

                if (baseVariantType == AgentTemplate.AgentVariants.GHOST ||
                    baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
                {
                    PlaceTotems(mission);
                }
                if (baseVariantType == AgentTemplate.AgentVariants.GHOST)
                {
                    PlaceSentinels(mission);
                }
                break;
            case CampaignTemplateManager.CampaignCategories.MANHATTAN:
                var baseVariantType2 = DomainGameEntity.CurrentDomain.GetEnemyTemplate(AgentTemplate.Morphologies.TYPE_A).baseVariantType;

                if (baseVariantType2 == AgentTemplate.AgentVariants.GHOST ||
                    baseVariantType2 == AgentTemplate.AgentVariants.POSSESSED)
                {
                    PlaceTotems(mission);
                }

                if (baseVariantType2 == AgentTemplate.AgentVariants.GHOST)
                {
                    PlaceSentinels(mission);
                }
                break;
        }

    }

    /// <summary>
    /// Sentinels have no assigned morphologies, so are done separately.
    /// </summary>
    /// <param name="mission"></param>
    private void PlaceSentinels(Mission mission)
    {

        // D6 ≥ 2 gives one sentinel. Above level 1, Random.Range with integers excludes its
        // maximum, so the count is Level to 2×Level−1: level 3 gives 3, 4 or 5.
        int numSentinels = 0;

        // 5/6 chance of at least 1 sentinel
        if (Dice.RollD6() >= 2)
        {
            numSentinels = 1;
            // more sentinels on later levels
            if (mission.Level > 1)
            {
                numSentinels = UnityEngine.Random.Range(mission.Level, mission.Level * 2);
            }
        }
        
        // create a list of partition weights
        var partitionWeights = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false).Where(kvp => !kvp.Key.partitionForm.IsJoiningPartition).ToDictionary(kvp=>kvp.Key, kvp=>kvp.Value);
        
        // don't drop any sentinels at the origin or destination
        partitionWeights.Remove(mission.Location.MissionOrigin);
        // Joining partitions, the origin and the destination are all excluded. Each sentinel is
        // then placed by weighted pick, so one partition can receive several.
        partitionWeights.Remove(mission.Location.MissionDestination);

        

        for (int i = 0; i < numSentinels; i++)
        {
            PartitionGameModel pmax = NumericUtilities.RandomElementByWeight(partitionWeights, p => p.Value).Key;
            MissionBuilder.PlaceSentinel(mission.Location, pmax, 0, 2);
        }

        // Hatch rooms are cleared of offensive furniture. Both loops iterate over array copies
        // because RemoveArtifact changes the collections.
        foreach(PartitionGameModel hatchRoom in mission.Location.HatchRooms.ToArray())
        {
            foreach (ArtifactGameModel obstruction in mission.Location.GetArtifactsInPartition(hatchRoom).ToArray())
            {
                if (obstruction.HasComponentProperty(typeof(FurnitureProperty),typeof(OffensiveProperty)))
                {
                    mission.Location.RemoveArtifact(obstruction);
                }
            }
        }

        


    }


    private void PlaceStartingEnemies(Mission mission)
    {
        // create a list of partition weights
        var partitionWeights = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false);
        partitionWeights.Remove(mission.Location.MissionOrigin);
        partitionWeights.Remove(mission.Location.MissionDestination);

        // A copy of the weights that tracks how many of each morphology still need a home. Every
        // successful placement below decrements it.
        var remainingMorphologies = mission.MorphologyWeights.ToDictionary(x=>x.Key,x=>x.Value);

        foreach (var kvp in mission.MorphologyWeights)
        {
            var template = DomainGameEntity.CurrentDomain.GetEnemyTemplate(kvp.Key);

            for (int i = 0; i < kvp.Value; i++)
            {
                // Each morphology's weight is used as an attempt count. Every attempt goes to a
                // partition picked by criticality, excluding the origin and destination.
                if (MissionBuilder.AddGeneratedEnemy(template, mission.Location, NumericUtilities.RandomElementByWeight(partitionWeights,p=>p.Value).Key))
                {
                    remainingMorphologies[kvp.Key]--;
                }
            }
        }

        // Partitions that hold offensive furniture. These are the rooms that decide which start
        // markers get pruned and where the leftover enemies go.
        HashSet<PartitionGameModel> occupiedPartitions = mission.Location.ArtifactPositions.Where(s => s.Value.HasComponentProperty(typeof(FurnitureProperty), typeof(OffensiveProperty))).Select(s => mission.Location.PointsToPartitions[s.Key]).ToHashSet();

        // remove start markers in inaccessible places and in places that are already occupied
        int startMarkersRemoved = 0;
        foreach (var kvp in mission.Location.ArtifactPositions.ToList())
        {
            if (kvp.Value.HasComponentProperty(typeof(StartMarkerProperty)))
            {
                PartitionGameModel p = mission.Location.PointsToPartitions[kvp.Key];
                if (p.InAccessible)
                {
                    mission.Location.RemoveArtifact(kvp.Value);
                    continue;
                }
                else if (occupiedPartitions.Contains(p))
                {
                    // In occupied rooms, markers whose agent is not TYPE_A are always removed.
                    // TYPE_A markers are removed only while startMarkersRemoved is below 2, and
                    // that counter covers the whole location, not each room.
                    if (kvp.Value.GetAgentOnStartMarker().template.Morphology != AgentTemplate.Morphologies.TYPE_A)
                    {
                        mission.Location.RemoveArtifact(kvp.Value);
                        continue;
                    }
                    else // If the room contains a TYPE_A, then remove up to 2 TYPE_A start markers
                    {
                        if (startMarkersRemoved < 2)
                        {
                            mission.Location.RemoveArtifact(kvp.Value);
                            startMarkersRemoved++;
                            continue;
                        }
                    }
                }
                
            }
        }

        // collect validroomcandidates (occupied rooms that are accessible)
        var validRoomCandidates = occupiedPartitions.Where(r => !r.InAccessible).ToList();
        occupiedPartitions.Add(mission.Location.MissionOrigin);
        occupiedPartitions.Add(mission.Location.MissionDestination);

        // place the remaining enemies in the valid rooms
        if (validRoomCandidates.Count == 0)
            return;

        // Leftovers go to random accessible occupied rooms, lowest remaining count first. The
        // ToList snapshot lets the loop decrement values in the dictionary it was built from.
        foreach (var kvp in remainingMorphologies.OrderBy(x => x.Value).ToList())
        {
            AgentTemplate template = DomainGameEntity.CurrentDomain.GetEnemyTemplate(kvp.Key);
            for (int i = 0; i < kvp.Value; i++)
            {
                if(MissionBuilder.AddGeneratedEnemy(template, mission.Location, validRoomCandidates.Random()))
                {
                    remainingMorphologies[kvp.Key]--;
                }
            }
        }



    }

    /// <summary>
    /// This adds in a handful of totem rooms with the remaining types as defenders.  
    /// The totems need to be disabled first.
    /// </summary>
    /// <param name="mission"></param>
    private void PlaceTotems(Mission mission)
    {
        // About one totem room per three knowable accessible rooms: 7 rooms gives round(2.33)=2.
        // Random.Range(2, 4) gives 2 or 3 defenders, and that number is shared by every totem.
        int numberOfTotemRooms = Mathf.RoundToInt(mission.Location.PartitionsKnowableAccessibleRoomsOnly.Count / 3f);
        int numberofDefendersPerTotem = UnityEngine.Random.Range(2, 4);
        int enemiesASsigned = 0;

        // place groups of defenders, each controlled by a totem
        for (int i = 0; i < numberOfTotemRooms; i++)
        {
            List<EnemyAgentGameModel> addedLockingEnemies = new List<EnemyAgentGameModel>();
            // choose a random morphology weighted by the mission's morphology weights

            for (int y = 0; y < numberofDefendersPerTotem; y++)
            {
                AgentTemplate.Morphologies morph = NumericUtilities.RandomElementByWeight(mission.MorphologyWeights, kvp => kvp.Value).Key;
                EnemyAgentGameModel locking = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph));
                // Only defenders that were actually added are handed to the controller artifact,
                // so a totem can control fewer than the rolled number.
                if (MissionBuilder.AddEnemy(locking, mission.Location))
                {
                    enemiesASsigned++;
                    addedLockingEnemies.Add(locking);
                }

            }

            MissionBuilder.AddControllerArtifact(mission.Location, addedLockingEnemies);
        }

        // Prepare the totems if any remain
        var availableTotems = mission.Location.ArtifactPositions
            .Where(kvp => kvp.Value.HasComponentProperty(typeof(ControllerProperty)))
            .Shuffle()
            .Take(4);

        // Up to 4 controller artifacts are drawn. The method throws if none exist, because every
        // morphology below needs a totem to attach to.
        if (!availableTotems.Any())
            throw new System.Exception("Could not find any totems");

        foreach (AgentTemplate.Morphologies morph in mission.MorphologyWeights.Keys)
        {

            // Each morphology key adds one more enemy, tied to a random totem from the drawn set.
            KeyValuePair<Point, ArtifactGameModel> entry = availableTotems.Random();

            var closerLockingArtifact = new EnemyAgentGameModel(DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph));
            if (MissionBuilder.AddEnemy(closerLockingArtifact, mission.Location))
            {
                entry.Value.AttachEnemyForControl(closerLockingArtifact);
            }

        }

    }

	private void PlacePortals(Mission mission, int roamersPerPartition = 2)
	{
        // create a list of partition weights
        var partitionWeights = mission.Location.GetPartitionCriticality(mission.Location.MissionOrigin, mission.Location.MissionDestination, false);
        partitionWeights.Remove(mission.Location.MissionOrigin);
        partitionWeights.Remove(mission.Location.MissionDestination);

        // First, remove all the existing (if any) spawners 
        foreach (KeyValuePair<Point, ArtifactGameModel> startMarker in mission.Location.ArtifactPositions.ToList())
        {
            // Any spawners already present are removed, so the portal set is rebuilt from nothing.
            if (startMarker.Value.HasComponentProperty(typeof(SpawnProperty)))
                mission.Location.RemoveArtifact(startMarker.Value);
        }

        //Then add in a bunch of new ones.  about 1 per 2 rooms
        int portalCount = Mathf.RoundToInt(mission.Location.PartitionsKnowableAccessibleRoomsOnly.Count / 2f);
        for (int i = 0; i < portalCount; i++)
        {
            MissionBuilder.AddSpawner(mission.Location, null);
        }

        // Associate roamers with each portal
        foreach (KeyValuePair<Point, ArtifactGameModel> spawner in mission.Location.ArtifactPositions.ToList())
        {
            if (spawner.Value.HasComponentProperty(typeof(SpawnProperty)))
            {
                // A spawner that ends up in the origin partition is removed. Every other spawner
                // gets every morphology, with its mission weight attached.
                if (mission.Location.PointsToPartitions[spawner.Key] == mission.Location.MissionOrigin)
                {
                    mission.Location.RemoveArtifact(spawner.Value);
                    continue;
                }

                // randomly add from the selcted agents
                foreach (var kvp in mission.MorphologyWeights)
                {
                    spawner.Value.AddSpawnedAgentTemplate(DomainGameEntity.CurrentDomain.GetEnemyTemplate(kvp.Key), kvp.Value);
                }
            }
        }

        // One generated enemy per morphology, lowest weight first, placed by criticality weight
        // away from the origin and destination.
        foreach (AgentTemplate.Morphologies morph in mission.MorphologyWeights.OrderBy(x => x.Value).Select(x => x.Key))
        {
            MissionBuilder.AddGeneratedEnemy(DomainGameEntity.CurrentDomain.GetEnemyTemplate(morph), mission.Location, partitionWeights.RandomElementByWeight(r=>r.Value).Key);
        }

        var validRooms = mission.Location.PartitionsAccessibleRoomsAndCorridors.Where(p => p != mission.Location.MissionOrigin).Select(p => p).ToList();

        // Roamers are drawn only from TYPE_A and TYPE_B. The attempt budget is roamersPerPartition
        // times the number of accessible rooms and corridors: the default 2 with 10 partitions
        // gives up to 20.
        var morphologies = mission.MorphologyWeights.Where(m => m.Key == AgentTemplate.Morphologies.TYPE_A || m.Key == AgentTemplate.Morphologies.TYPE_B ).ToDictionary(x => x.Key, x => x.Value);
        
        TryAddMorphsToPartitions(morphologies, mission.Location, validRooms, roamersPerPartition * mission.Location.PartitionsAccessibleRoomsAndCorridors.Count, 0.02f);
	}

    private void TryAddMorphsToPartitions(Dictionary<AgentTemplate.Morphologies, int> morphologies, LocationGameModel location, IEnumerable<PartitionGameModel> partitions, int count, float perRoomSq = 0.02f)
    {
        // count is only an upper bound. The method returns early once no listed room is under its
        // marker cap.
        for (int i = 0; i < count; i++)
        {
            // Recounted each iteration after the previous add. A room takes more markers while
            // below max(2, area*perRoomSq). A 20x10 room at 0.02 allows up to 4. Only rooms in
            // the partitions argument are considered.
            IEnumerable<KeyValuePair<PartitionGameModel, int>> validrooms = GetEnemyStartMarkersPerRoom(location).Where(room => partitions.Contains(room.Key) && room.Value < Mathf.Max(2, ((room.Key.w * room.Key.h) *perRoomSq)));

            if (!validrooms.Any())
                return;

            // The morphology is picked by weight, independently of the room, which is picked
            // uniformly from the rooms still under their cap.
            var enemy = morphologies.RandomElementByWeight(m=>m.Value).Key;
            
            var theRoom = validrooms.Random().Key;
            MissionBuilder.AddGeneratedEnemy(DomainGameEntity.CurrentDomain.GetEnemyTemplate(enemy), location, theRoom);
        }
    }

	/// <summary>
	/// Counts start markers per partition. A partition appears only if it holds at least one
	/// artifact of any kind, so an empty room has no entry and TryAddMorphsToPartitions never picks
	/// it. Two markers plus a crate give that room 2, and a room with only a crate gives 0.
	/// </summary>
	private Dictionary<PartitionGameModel, int> GetEnemyStartMarkersPerRoom(LocationGameModel loc)
	{
		var dic = new Dictionary<PartitionGameModel, int>();
		foreach (var kvp in loc.ArtifactPositions) {
			PartitionGameModel p = loc.PointsToPartitions [kvp.Key];
			if(!dic.ContainsKey(p)) dic.Add(p, 0);
			if (kvp.Value.HasComponentProperty (typeof(StartMarkerProperty))) {
				dic [p]++;			
			}
		}
        return dic;
	}

}
