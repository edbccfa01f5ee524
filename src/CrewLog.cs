/*
 * Keeps one crew member's log as three dictionaries (text, secret effect, timestamp) that share
 * the same integer keys. The constructors that take a start time add a first entry naming the crew
 * member, and the artifact constructor also gives the artifact a crew-log component and registers
 * the log as its clue. Further entries come from the LoadLogEvent overloads or are restored row by
 * row through ImportCrewLogData. Discover applies each entry's secret effect, deletes entries
 * whose effect failed or was not reached, and detaches the log from its artifact. CrewLogData and
 * the two timestamp-keyed views expose what remains.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Random = UnityEngine.Random;

public class CrewLog : IClue 
{
	/// <summary>
	/// Builds a new table on every read, with one row per description key. Functions and TimeStamps
	/// are read with the same key, so all three dictionaries must hold the same keys. Dates use the
	/// yyyy.MM.dd HH:mm pattern that ImportCrewLogData parses back.
	/// </summary>
	public DataTable CrewLogData
	{
		get
		{
			DataTable d = new DataTable();
			d.Columns.Add("entry");
			d.Columns.Add("desc");
			d.Columns.Add("function");
			d.Columns.Add("date");

			foreach (KeyValuePair<int, string> pair in Descriptions)
			{
				DataRow r = d.NewRow();
				r[0] = pair.Key;
				r[1] = pair.Value;
				r[2] = Functions[pair.Key].ToString();
				r[3] = TimeStamps[pair.Key].ToString("yyyy.MM.dd HH:mm");
				d.Rows.Add(r);
			}

			return d;
		}
	}

	private Dictionary<DateTime, string> _discoveredLog;
	/// <summary>
	/// Filled on the first read and returned as is on later reads. Entries are keyed by time, so
	/// two entries that share a timestamp throw here instead of one replacing the other.
	/// </summary>
	public Dictionary<DateTime, string> GetDiscoveredLog
	{
		get
		{
			if (_discoveredLog == null)
			{
				_discoveredLog = new Dictionary<DateTime, string>();
				foreach (KeyValuePair<int, DateTime> pair in TimeStamps)
				{
					if (_discoveredLog.ContainsKey(pair.Value))
					{
						throw new Exception("Could not add timestamp, already exists: " + Descriptions[pair.Key] + "\n Old one: " + _discoveredLog[pair.Value]);
					}
					else
					{
						_discoveredLog.Add(pair.Value, Descriptions[pair.Key]);	
					}
					
				}
			}

			return _discoveredLog;
		}
	}

	public ArtifactGameModel AttachedTo { get; set; }
	public AlienAgentGameModel CrewMember { get; set; }

	/// <summary>
	/// Adds no entries, unlike the constructors that take a start time.
	/// </summary>
	public CrewLog(AlienAgentGameModel crewMember)
	{
		CrewMember = crewMember;
	}

	public CrewLog(DateTime startTime, AlienAgentGameModel crewMember)
	{
		AssociateWithAlienAgentGameModel(startTime, crewMember);
    }

    public CrewLog(DateTime startTime, ArtifactGameModel attachToArtifact, AlienAgentGameModel crewMember)
    {
		AssociateWithAlienAgentGameModel(startTime, crewMember);
		AttachToArtifact(attachToArtifact);
    }

	/// <summary>
	/// Discover compares its bonus against this value. A bonus below it drops every effect entry
	/// except the crew reveal.
	/// </summary>
	public int Difficulty { get; set; }

    /// <summary>
    /// Keys are assigned in insertion order by LoadLogEvent, so entry n lives under key n in all
    /// three dictionaries.
    /// </summary>
    private Dictionary<int, string> Descriptions = new Dictionary<int, string>();
	private Dictionary<int, SECRETS> Functions = new Dictionary<int, SECRETS>();
	private Dictionary<int, DateTime> TimeStamps = new Dictionary<int, DateTime>();

    // Format: "Findable Message"
	public static Dictionary<SECRETS, List<string>> SecretDescriptions = new Dictionary<SECRETS, List<string>>
	{
		{ SECRETS.DOOR_CODE, new List<string> { "Found some access codes for %ROOM_NAME%", "Here's a security override for %ROOM_NAME%", "These codes should reduce the security around %ROOM_NAME%" } },
		{ SECRETS.WATCHER_FREEZE, new List<string> { "Found a bug with the Watcher code", "Here's how to freeze the Watchers", "I found a way to force the Watchers to freeze" } },
		{ SECRETS.KNOWLEDGE_CACHE, new List<string> {
			"I think I've found some valuable research",
			"I discovered something interesting in the archives",
			"I wonder if my new dataset will be useful"
		} },
		{ SECRETS.LAYOUT_REVEAL, new List<string> { "Here's a new blueprint of the ship's layout" } },
		{ SECRETS.ENEMY_KNOWLEDGE, new List<string> { "I've uploaded some new information about those... things" } },
	};

    public enum SECRETS
	{
		NONE,
		CREW_MEMBER_REVEAL, // just the name of the alien who wrote the crew log
		DOOR_CODE, // reduces door/security tier/lock level of a certain room by 20
		WATCHER_FREEZE,
		KNOWLEDGE_CACHE, // gives ~1000 knowledge
		LAYOUT_REVEAL, // reveals a random unexplored partition
		ENEMY_KNOWLEDGE, // triggers 'decode' partial reveal on a random enemy
	}

    /// <summary>
    /// Runs in both start-time constructors. On a new log this entry gets key 0.
    /// </summary>
    private void AssociateWithAlienAgentGameModel(DateTime time, AlienAgentGameModel crewMember)
    {
		CrewMember = crewMember;

		// Every crewlog automatically gets the CREW_MEMBER_REVEAL log
		LoadLogEvent(time, "Personal log of " + crewMember.FullNameAndRank, SECRETS.CREW_MEMBER_REVEAL);
	}

	public void AttachToArtifact(ArtifactGameModel attachToArtifact)
    {
		// First throws InvalidOperationException if no component template has isCrewLog set.
		ComponentTemplate crewLogTemplate = Singleton<RootTemplateManager>.Instance.artifacts.ComponentTemplates.Where(ct => ct.isCrewLog).First();
		ComponentGameModel crewLogModel = new ComponentGameModel();
		crewLogModel.FromTemplate(crewLogTemplate);
		attachToArtifact.AddComponent(crewLogModel, false);

		attachToArtifact.AttachClue(this);
	}

	/// <summary>
	/// The key is the current entry count. With entries at keys 0, 1 and 2, the next one goes to
	/// key 3. A secret with a null or empty description gets one of that secret's stock phrases
	/// followed by ". ". A NONE entry keeps its description unchanged.
	/// </summary>
	public void LoadLogEvent(DateTime time, string description, SECRETS secret)
	{
		if (secret != SECRETS.NONE && string.IsNullOrEmpty(description))
		{
			description = SecretDescriptions[secret].Random() + ". ";
		}

		int nextIdx = Descriptions.Count;

		Descriptions.Add(nextIdx, description);
		Functions.Add(nextIdx, secret);
		TimeStamps.Add(nextIdx, time);
	}

    public void LoadLogEvent(DateTime time, string description)
    {
		LoadLogEvent(time, description, SECRETS.NONE);
    }

    public void LoadLogEvent(int minutes, string description)
    {
		// Times are relative to the latest stored timestamp, not the most recently added entry.
		// For example, a latest time of 09:30 with minutes = 15 gives 09:45. First throws if the
		// log has no entries yet.
		DateTime lastTimeStamp = TimeStamps.Values.OrderByDescending(ts => ts).First();
		lastTimeStamp = lastTimeStamp.AddMinutes(minutes);

		LoadLogEvent(lastTimeStamp, description, SECRETS.NONE);
	}

	public void LoadLogEvent(int minutes, string description, SECRETS secret)
	{
		DateTime lastTimeStamp = TimeStamps.Values.OrderByDescending(ts => ts).First();
		lastTimeStamp = lastTimeStamp.AddMinutes(minutes);

		LoadLogEvent(lastTimeStamp, description, secret);
	}

	public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus)
	{
		List<int> removed = new List<int>();

		// Entries are looked up by position, which assumes the keys run from 0 to Count - 1.
		for (int i = 0; i < Descriptions.Count; i++)
		{
			if (Functions[i] == SECRETS.NONE)
			{
				continue;
			}

			// The crew reveal runs whatever the bonus is and is never queued for removal. The
			// surname and rank are spoken only while the agent's name is still unknown.
			if (Functions[i] == SECRETS.CREW_MEMBER_REVEAL)
			{
				string talkAboutIt = "Found a personal log. ";
				if (CrewMember.Knowledge.AgentName == null)
				{
					talkAboutIt += CrewMember.SecondNameAndRank + ". ";
				}

				if (discoveredBy != null)
				{
					discoveredBy.Say(talkAboutIt);
				}
				RevealCrewMemberNameAndRank(discoveredBy);
				
                continue;
			}

			// For example, bonus 2 against Difficulty 3 discards the entry without trying its
			// effect.
			if (bonus < Difficulty)
			{
				removed.Add(i);
				continue;
			}

			bool success = false;
			// KNOWLEDGE_CACHE and WATCHER_FREEZE always report success. DOOR_CODE, LAYOUT_REVEAL
			// and ENEMY_KNOWLEDGE fail when there is no suitable target.
			switch (Functions[i])
			{
				case SECRETS.DOOR_CODE:
					success = DecreaseDoorChallenge(discoveredBy, i);
					break;

				case SECRETS.KNOWLEDGE_CACHE:
					success = AddKnowledgeCache(discoveredBy);
					break;

				case SECRETS.LAYOUT_REVEAL:
					success = RevealPartition(discoveredBy);
					break;

				case SECRETS.WATCHER_FREEZE:
					success = FreezeWatchersTemporarily(discoveredBy);
					break;

				case SECRETS.ENEMY_KNOWLEDGE:
					success = TryEnemyKnowledge(discoveredBy);
					break;
			}

			if (!success)
            {
				// Remove the description if the secret wasn't applied
				removed.Add(i);
			}
		}

		// Deletion is deferred until after the loop so the positional lookups above stay valid
		// while iterating.
		foreach (int index in removed)
		{
			Descriptions.Remove(index);
			Functions.Remove(index);
			TimeStamps.Remove(index);
		}

		// Detaches the log from its artifact after every call and reports true whatever the
		// outcome was.
		AttachedTo.RemoveClue(this);
		return true;
	}

	/// <summary>
	/// Discovery through a property is not handled and always reports false.
	/// </summary>
	public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop)
	{
		return false;
    }

	/// <summary>
	/// Unlike GetDiscoveredLog, this view is rebuilt on every call. An entry with a duplicate
	/// timestamp overwrites the earlier one instead of throwing.
	/// </summary>
	public Dictionary<DateTime, string> GetTimestampsAndStrings()
	{
		Dictionary<DateTime, string> ret = new Dictionary<DateTime, string>();

		foreach (KeyValuePair<int, DateTime> kvp in TimeStamps)
		{
			int i = kvp.Key;
			ret[kvp.Value] = Descriptions[i];
		}

		return ret;
	}

	/// <summary>
	/// Chooses a random unexplored partition that has a knowledge mirror, and returns false when
	/// there is none. The chosen room's name fills the %ROOM_NAME% placeholder in this entry's
	/// text, and the doors around it are adjusted by -20.
	/// </summary>
	public bool DecreaseDoorChallenge(DeadnautAgentGameEntity discoveredBy, int descriptionIdx)
	{
		PartitionGameEntity random = LocationGameEntity.CurrentLocation.GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates.Unexplored)
			.Where(p => p.GetGameModel<PartitionGameModel>().Knowledge != null).Random();

		if (random == null)
		{
			return false;
		}

		Descriptions[descriptionIdx] = Descriptions[descriptionIdx].Replace("%ROOM_NAME%", random.GetGameModel<PartitionGameModel>().FullName);

		MissionBuilder.AdjustDoorsAroundPartition(LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>(), 
			random.GetGameModel<PartitionGameModel>(), -20);


		if (discoveredBy != null)
		{
			discoveredBy.Say("This log has some access codes for " + random.GetGameModel<PartitionGameModel>().FullName);
		}

		return true;
	}

	public bool FreezeWatchersTemporarily(DeadnautAgentGameEntity discoveredBy)
	{
		if (discoveredBy != null)
		{
			discoveredBy.Say("Some code in the log has managed to freeze the Watchers. Probably won't last long");
		}
		return true;
	}

	/// <summary>
	/// Adds a fixed 1000 to the current domain's incidental knowledge.
	/// </summary>
	public bool AddKnowledgeCache(DeadnautAgentGameEntity discoveredBy)
	{
		if (discoveredBy != null)
		{
			discoveredBy.Say("Looks like this log is carrying some useful data: 1000 knowledge");
		}

		DomainGameEntity.CurrentDomain.KnowledgeManager.ReceiveIncidentalKnowledge(1000);
		return true;
	}

	/// <summary>
	/// Uses the same candidate filter as DecreaseDoorChallenge. The chosen partition is marked
	/// explored and all of its knowledge is set as known by the discoverer.
	/// </summary>
	public bool RevealPartition(DeadnautAgentGameEntity discoveredBy)
	{
		PartitionGameEntity random = LocationGameEntity.CurrentLocation.GetPartitionsByExplorationState(PartitionGameEntity.ExplorationStates.Unexplored)
			.Where(p => p.GetGameModel<PartitionGameModel>().Knowledge != null).Random();

		if (random == null)
		{
			return false;
		}

		random.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored, null);
		random.GetGameModel<PartitionGameModel>().Knowledge.SetKnownAll(discoveredBy);

		if (discoveredBy != null)
		{
			discoveredBy.Say("Found some information about the ship's layout. We've discovered " + random.GetGameModel<PartitionGameModel>().FullName);
		}
		return true;
	}

	/// <summary>
	/// Tries threat entries in shuffled order and stops at the first one with a species name where
	/// SetKnownRandom succeeds. Returns false if none succeeds.
	/// </summary>
	public bool TryEnemyKnowledge(DeadnautAgentGameEntity discoveredBy)
	{
		foreach (var kvp in DomainGameEntity.CurrentDomain.KnowledgeManager.GetThreatKnowledge().Shuffle())
		{
			if (kvp.SpeciesName != null && kvp.SetKnownRandom(discoveredBy))
			{

				if (discoveredBy != null)
				{
					discoveredBy.Say("This log has some new data on the " + ChatterBox.MorphologyToName[kvp.GetReferenceTemplate().Morphology] + "s");
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Besides the crew member's own knowledge, this also marks the species name on the template's
	/// species mirror as known.
	/// </summary>
	public bool RevealCrewMemberNameAndRank(DeadnautAgentGameEntity discoveredBy)
	{
		if (CrewMember.Knowledge == null)
		{
			throw new Exception("Crew member on crew log does not have knowledge mirror. ");
		}

		CrewMember.Knowledge.SetKnownAll(discoveredBy);
		(CrewMember.template.Knowledge as AlienSpeciesMirror).SetKnown(discoveredBy, "SpeciesName");

		return true;
	}

	/// <summary>
	/// The key comes from the row's entry_number column. The function name is parsed
	/// case-insensitively. Indexer assignment replaces any existing entry with the same key instead
	/// of throwing.
	/// </summary>
	public void ImportCrewLogData(DataRow r)
	{
		int index = Convert.ToInt32(r["entry_number"]);
		string desc = (string)r["desc"];
		SECRETS function = (SECRETS)Enum.Parse(typeof(SECRETS), (string)r["function"], true);
		DateTime date = DateTime.ParseExact((string)r["date"], "yyyy.MM.dd HH:mm", null);

		Descriptions[index] = desc;
		Functions[index] = function;
		TimeStamps[index] = date;
	}
}
