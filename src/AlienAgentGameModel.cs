/*
 * Holds crew data for an alien agent on top of AgentGameModel: rank, branch, superior, assigned
 * location, a mirror of its knowledge, how and where it died, and a crew log created on demand.
 */
using System;
using Combat;
using Crew;
using Crew.Backstory;
using UnityEngine;

public class AlienAgentGameModel : AgentGameModel
{
	public string HowDied = "Undetermined";

	public CrewRank Rank { get; set; }

	public CrewBranch Branch { get; set; }

	public AlienAgentGameModel ReportingTo { get; set; }

	public LocationGameModel AssignedTo { get; set; }

	public AlienAgentMirror Knowledge { get; set; }

	CrewLog _crewLog { get; set; }
	public CrewLog CrewLog
	{ 
		get{ return _crewLog; }
		set { _crewLog = value; }
	}
	public bool IsDead { get ; set ; } 
	public string FullNameAndRank { get { return Rank.name + " " + FullName; } }
	public string SecondNameAndRank { get { return Rank.name + " " + SecondName; } }

	public PartitionGameModel DiedInPartition { get; set; }

	/// <summary>
	/// Creates the log only on the first call, stamped with the given time; later calls return the
	/// same log and ignore time.
	/// </summary>
	public CrewLog OpenCrewLog(DateTime time)
	{
		if (_crewLog == null) 
			_crewLog = new CrewLog(time, this);

		return _crewLog;
	}
}
