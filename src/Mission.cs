using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// One campaign mission: a derelict location, the story that happened aboard it (event cards and
/// the ship's log built from them), the goals set for the boarding crew and the logs kept while
/// they are aboard. Goal checks read the live state of the location's model, so they can be
/// polled during play.
/// </summary>
public class Mission
{
    /// <summary>
    /// Row id in the session database; -1 until saved or loaded.
    /// </summary>
    public long dbRef = -1;

    public Campaign Campaign { get; set; }

    public LocationGameModel Location { get; set; }

    public string Title { get; set; }

    public string Desc { get; set; }

    /// <summary>
    /// Position in the campaign, from 1 (first mission) upwards.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// Set only for missions built from a peripheral mission template.
    /// </summary>
    public PeripheralMissionTypes? PeripheralMissionType { get; set; }

    /// <summary>
    /// When the story aboard began; the first event card is dated here.
    /// </summary>
    public DateTime HistoricalStartDate { get; set; }

    /// <summary>
    /// When the deadnauts find the derelict.
    /// </summary>
    public DateTime DeadnautDiscoveryDate { get; set; }

    /// <summary>
    /// The knowledge mirror of this mission; null until registered with a KnowledgeManager.
    /// </summary>
    public MissionMirror Knowledge { get; set; }

    public bool IsComplete { get; private set; }

    #region Goals

    public bool KillAllPortals { get; set; }

    public bool KillAllArtifacts { get; set; }

    public bool KillAllThreats { get; set; }

    public bool RecoverShipLog { get; set; }

    public bool InvestigateAllClues { get; set; }

    /// <summary>
    /// Repair every broken power controller aboard.
    /// </summary>
    public bool Purify { get; set; }

    /// <summary>
    /// Rooms a deadnaut must step into; the goal is active while the list is not empty.
    /// </summary>
    public List<PartitionGameModel> EnterRooms = new List<PartitionGameModel>();

    /// <summary>
    /// Enemies that must die; the goal is active while the list is not empty.
    /// </summary>
    public List<EnemyAgentGameModel> KillSpecificEnemy = new List<EnemyAgentGameModel>();

    /// <summary>
    /// Knowledge to have earned in total; the goal is active when set.
    /// </summary>
    public int? KnowledgeTarget { get; set; }

    #endregion Goals

    private List<EventCard> events = new List<EventCard>();

    /// <summary>
    /// The event cards of the story aboard, in date order. Setting them rewrites the ship's log,
    /// which is the captain's record of those events.
    /// </summary>
    public List<EventCard> Events
    {
        get { return events; }
        set
        {
            events = value ?? new List<EventCard>();
            WriteShipLogFromEvents();
        }
    }

    /// <summary>
    /// Entries of the ship's log, each "[yyyy.MM.dd HH:mm] text" followed by a blank line. The
    /// mirror reads each entry as a composite format string, so braces in the text are stored
    /// doubled.
    /// </summary>
    public List<string> ShipLog = new List<string>();

    /// <summary>
    /// Every line spoken by the crew while aboard, as "Speaker: line".
    /// </summary>
    public List<string> Transcript = new List<string>();

    public List<ChatEntry> ChatLog = new List<ChatEntry>();

    /// <summary>
    /// Traps still waiting to fire; a trap is removed once it has fired.
    /// </summary>
    public List<TrapTrigger> TrapTriggers = new List<TrapTrigger>();

    /// <summary>
    /// Relative weights of the enemy morphologies met on this mission.
    /// </summary>
    public Dictionary<AgentTemplate.Morphologies, int> MorphologyWeights = new Dictionary<AgentTemplate.Morphologies, int>();

    /// <summary>
    /// Rooms that a deadnaut has been seen standing in, for the enter-rooms goal.
    /// </summary>
    private HashSet<PartitionGameModel> enteredRooms = new HashSet<PartitionGameModel>();

    private static readonly PropertyInfo shipLogProperty = typeof(MissionMirror).GetProperty("ShipLog");

    /// <summary>
    /// The goal line shown for each goal type; list goals (rooms, enemies, knowledge) are followed
    /// by their items.
    /// </summary>
    public static Dictionary<MissionGoalTypes, string> GoalDescription = new Dictionary<MissionGoalTypes, string>()
    {
        { MissionGoalTypes.ENTER_ROOMS, "Enter" },
        { MissionGoalTypes.KILL_ALL_PORTALS, "Destroy every portal aboard" },
        { MissionGoalTypes.KILL_ALL_ARTIFACTS, "Destroy every controlling artifact aboard" },
        { MissionGoalTypes.INVESTIGATE_ALL, "Investigate every clue aboard" },
        { MissionGoalTypes.KILL_THREATS, "Eliminate every threat aboard" },
        { MissionGoalTypes.KILL_SPECIFIC, "Kill" },
        { MissionGoalTypes.ACCUMULATE_KNOWLEDGE, "Accumulate knowledge to" },
        { MissionGoalTypes.RECOVER_LOG, "Recover the ship's log from the bridge" },
        { MissionGoalTypes.PURIFY, "Repair every power controller aboard" }
    };

    /// <summary>
    /// Mission titles by primary goal; "%ship_name%" is replaced with the location's name.
    /// </summary>
    public static Dictionary<MissionGoalTypes, string> DNMissionTitle = new Dictionary<MissionGoalTypes, string>()
    {
        { MissionGoalTypes.ENTER_ROOMS, "Survey the %ship_name%" },
        { MissionGoalTypes.KILL_ALL_PORTALS, "Seal the portals of the %ship_name%" },
        { MissionGoalTypes.KILL_ALL_ARTIFACTS, "Break the hold on the %ship_name%" },
        { MissionGoalTypes.INVESTIGATE_ALL, "Investigate the %ship_name%" },
        { MissionGoalTypes.KILL_THREATS, "Purge the %ship_name%" },
        { MissionGoalTypes.KILL_SPECIFIC, "Hunt aboard the %ship_name%" },
        { MissionGoalTypes.ACCUMULATE_KNOWLEDGE, "Study the %ship_name%" },
        { MissionGoalTypes.RECOVER_LOG, "Recover the log of the %ship_name%" },
        { MissionGoalTypes.PURIFY, "Restore the %ship_name%" }
    };

    /// <summary>
    /// Goal types in the order they rank as the mission's primary goal; it follows the order in
    /// which the campaign picks a goal.
    /// </summary>
    private static readonly MissionGoalTypes[] goalPriority = new MissionGoalTypes[]
    {
        MissionGoalTypes.KILL_ALL_PORTALS,
        MissionGoalTypes.KILL_ALL_ARTIFACTS,
        MissionGoalTypes.PURIFY,
        MissionGoalTypes.KILL_THREATS,
        MissionGoalTypes.KILL_SPECIFIC,
        MissionGoalTypes.INVESTIGATE_ALL,
        MissionGoalTypes.ENTER_ROOMS,
        MissionGoalTypes.ACCUMULATE_KNOWLEDGE,
        MissionGoalTypes.RECOVER_LOG
    };

    public void CompleteMission()
    {
        IsComplete = true;
    }

    /// <summary>
    /// The goals set on this mission, in priority order.
    /// </summary>
    public IEnumerable<MissionGoalTypes> GetActiveGoals()
    {
        return goalPriority.Where(IsGoalActive);
    }

    public bool IsGoalActive(MissionGoalTypes goal)
    {
        switch (goal)
        {
            case MissionGoalTypes.ENTER_ROOMS: return EnterRooms.Any();
            case MissionGoalTypes.KILL_ALL_PORTALS: return KillAllPortals;
            case MissionGoalTypes.KILL_ALL_ARTIFACTS: return KillAllArtifacts;
            case MissionGoalTypes.INVESTIGATE_ALL: return InvestigateAllClues;
            case MissionGoalTypes.KILL_THREATS: return KillAllThreats;
            case MissionGoalTypes.KILL_SPECIFIC: return KillSpecificEnemy.Any();
            case MissionGoalTypes.ACCUMULATE_KNOWLEDGE: return KnowledgeTarget != null;
            case MissionGoalTypes.RECOVER_LOG: return RecoverShipLog;
            case MissionGoalTypes.PURIFY: return Purify;
        }
        return false;
    }

    public bool IsGoalMet(MissionGoalTypes goal)
    {
        switch (goal)
        {
            case MissionGoalTypes.ENTER_ROOMS: return RequiredRoomsEntered();
            case MissionGoalTypes.KILL_ALL_PORTALS: return PortalsDestroyed();
            case MissionGoalTypes.KILL_ALL_ARTIFACTS: return ArtifactsDestroyed();
            case MissionGoalTypes.INVESTIGATE_ALL: return AllCluesDiscovered();
            case MissionGoalTypes.KILL_THREATS: return AllEnemiesKilled();
            case MissionGoalTypes.KILL_SPECIFIC: return SpecificEnemiesKilled();
            case MissionGoalTypes.ACCUMULATE_KNOWLEDGE: return KnowledgeAchieved();
            case MissionGoalTypes.RECOVER_LOG: return ShipLogRecovered();
            case MissionGoalTypes.PURIFY: return IsPurified();
        }
        return false;
    }

    /// <summary>
    /// True when every goal set on this mission is met; a mission with no goals is achieved at
    /// once.
    /// </summary>
    public bool GoalAchieved()
    {
        foreach (MissionGoalTypes goal in GetActiveGoals())
        {
            if (!IsGoalMet(goal))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Records the rooms the deadnauts stand in now, then checks that every required room has
    /// been entered at some point.
    /// </summary>
    public bool RequiredRoomsEntered()
    {
        if (Location != null)
        {
            foreach (var kvp in Location.Deadnauts)
            {
                PartitionGameModel room;
                if (Location.PointsToPartitions.TryGetValue(kvp.Value, out room))
                {
                    enteredRooms.Add(room);
                }
            }
        }
        return EnterRooms.All(r => r == null || enteredRooms.Contains(r));
    }

    /// <summary>
    /// Destroyed portals are removed from the location, so no spawner with agents may remain.
    /// </summary>
    public bool PortalsDestroyed()
    {
        return !Location.ArtifactPositions.Values.Any(a => a != null && a.GetSpawnedAgentTemplates().Any());
    }

    /// <summary>
    /// Destroyed controlling artifacts are removed from the location, so none may remain.
    /// </summary>
    public bool ArtifactsDestroyed()
    {
        return !Location.ArtifactPositions.Values.Any(a => a != null && a.GetControlledEnemies() != null);
    }

    /// <summary>
    /// A discovered clue is detached from its artifact, so no artifact aboard may still hold one.
    /// </summary>
    public bool AllCluesDiscovered()
    {
        return !Location.ArtifactPositions.Values.Any(a => a != null && a.GetClues().Count > 0);
    }

    /// <summary>
    /// Every enemy aboard, placed or still waiting on a start marker, is dead.
    /// </summary>
    public bool AllEnemiesKilled()
    {
        return Location.GetAllEnemiesOrStartMarkers().OfType<EnemyAgentGameModel>().All(e => e.IsDead);
    }

    public bool SpecificEnemiesKilled()
    {
        return KillSpecificEnemy.All(e => e == null || e.IsDead);
    }

    public bool KnowledgeAchieved()
    {
        if (KnowledgeTarget == null)
        {
            return true;
        }

        KnowledgeManager km = Knowledge != null ? Knowledge.KnowledgeManager : null;
        if (km == null && DomainGameEntity.CurrentDomain != null)
        {
            km = DomainGameEntity.CurrentDomain.KnowledgeManager;
        }

        return km != null && km.KnowledgeEarned >= KnowledgeTarget.Value;
    }

    /// <summary>
    /// The log counts as recovered once the ship's log is known, which happens when the bridge
    /// clue is discovered.
    /// </summary>
    public bool ShipLogRecovered()
    {
        return Knowledge != null && Knowledge.knownProps.Contains(shipLogProperty);
    }

    /// <summary>
    /// Every power controller aboard is working again.
    /// </summary>
    public bool IsPurified()
    {
        return Location.GetPowerControllersAtPoints().Values.All(pc => pc.IsSystemFunctional());
    }

    /// <summary>
    /// The goal type that names the mission: the highest-ranked goal set, or the ship's log when
    /// none is.
    /// </summary>
    public MissionGoalTypes GetPrimaryMissionTitle()
    {
        foreach (MissionGoalTypes goal in GetActiveGoals())
        {
            return goal;
        }
        return MissionGoalTypes.RECOVER_LOG;
    }

    /// <summary>
    /// The briefing given to the crew: the derelict, when and where it was found, what it was
    /// doing, and the goals of the mission.
    /// </summary>
    public string MissionBriefing()
    {
        StringBuilder sb = new StringBuilder();

        string shipType = Location.template != null ? Location.template.name : "ship";
        sb.Append("The " + shipType + " " + Location.Name + " was found adrift");
        if (Location.sector != null)
        {
            sb.Append(" in " + Location.sector.Name);
        }
        sb.Append(" on " + DeadnautDiscoveryDate.ToString("yyyy.MM.dd") + ". ");

        if (Events.Any())
        {
            sb.Append("Its log begins on " + Events.First().Date.ToString("yyyy.MM.dd") + " and falls silent after " + Events.Last().Date.ToString("yyyy.MM.dd") + ". ");
        }
        else if (HistoricalStartDate != default(DateTime))
        {
            sb.Append("Its last voyage began on " + HistoricalStartDate.ToString("yyyy.MM.dd") + ". ");
        }

        if (PeripheralMissionType.HasValue)
        {
            sb.Append("It was last assigned to " + PeripheralMissionType.Value.ToString().ToLower().Replace('_', ' ') + " duty. ");
        }

        int crewCount = Location.Crew.Count;
        if (crewCount > 0)
        {
            sb.Append(crewCount + (crewCount == 1 ? " crew member is" : " crew members are") + " unaccounted for.");
        }

        sb.Append("\n\nObjectives:");
        foreach (MissionGoalTypes goal in GetActiveGoals())
        {
            sb.Append("\n- " + GetGoalText(goal));
        }

        return sb.ToString();
    }

    /// <summary>
    /// One goal line with its items, as shown in the briefing.
    /// </summary>
    private string GetGoalText(MissionGoalTypes goal)
    {
        string text = GoalDescription[goal];
        switch (goal)
        {
            case MissionGoalTypes.ENTER_ROOMS:
                return text + " " + EnterRooms.Where(r => r != null).Select(r => r.FullName).JoinAsString(",", "and");
            case MissionGoalTypes.KILL_SPECIFIC:
                return text + " " + KillSpecificEnemy.Where(e => e != null).Select(e => e.template.name).JoinAsString(",", "and");
            case MissionGoalTypes.ACCUMULATE_KNOWLEDGE:
                return text + " " + KnowledgeTarget;
        }
        return text;
    }

    /// <summary>
    /// A plain-text summary of the mission for the debug log.
    /// </summary>
    public string GetMissionProfile()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Mission " + Level + ": " + Title + (IsComplete ? " (complete)" : ""));
        if (Location != null)
        {
            sb.AppendLine("Location: " + Location.Name + (Location.template != null ? " (" + Location.template.name + ")" : ""));
        }
        if (PeripheralMissionType.HasValue)
        {
            sb.AppendLine("Peripheral mission: " + PeripheralMissionType.Value);
        }
        sb.AppendLine("Historical start: " + HistoricalStartDate.ToString("yyyy.MM.dd HH:mm"));
        sb.AppendLine("Discovered: " + DeadnautDiscoveryDate.ToString("yyyy.MM.dd HH:mm"));
        sb.AppendLine("Goals: " + GetActiveGoals().Select(g => g.ToString()).JoinAsString(", ", true));
        sb.AppendLine("Morphologies: " + MorphologyWeights.Select(kvp => kvp.Key + " " + kvp.Value).JoinAsString(", ", true));
        sb.AppendLine("Events: " + Events.Count + ", ship log entries: " + ShipLog.Count + ", transcript lines: " + Transcript.Count + ", traps: " + TrapTriggers.Count);
        return sb.ToString();
    }

    public override string ToString()
    {
        return "Mission " + Level + ": " + (Title ?? "untitled") + (IsComplete ? " (complete)" : "");
    }

    /// <summary>
    /// Rewrites the ship's log from the event cards, one dated entry per card.
    /// </summary>
    private void WriteShipLogFromEvents()
    {
        ShipLog.Clear();
        foreach (EventCard card in events)
        {
            if (card == null || string.IsNullOrEmpty(card.EventCardText))
            {
                continue;
            }

            string text = card.EventCardText.Replace("{", "{{").Replace("}", "}}");
            ShipLog.Add("[" + card.Date.ToString("yyyy.MM.dd HH:mm") + "] " + text + "\n\n");
        }
    }
}
