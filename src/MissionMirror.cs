/*
 * Exposes what the player has learned about a mission. Each displayed getter returns mission data
 * only once its property is in the inherited knownProps set, and otherwise returns null, or -1 for
 * Level. Mission name, briefing and ship log are built on the first known read and cached in
 * private fields, so later changes to the mission do not show. Goals is rebuilt on every read. The
 * constructor registers all readable properties as knowables and marks Level known from the start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

public class MissionMirror : Mirror, IKnowledgeMirror {
	/// <summary>
	/// Reused by every Goals read; it is cleared first, so no earlier report leaks into the next.
	/// </summary>
	private StringBuilder goalSB = new StringBuilder(512);
	
	private Mission referenceMission;

	private string _missionName;

	public string _briefing;

	private string _goalReport;

	private string _shipLog;

	#region Displayed Properties
	public string MissionName {
		get {
		
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("MissionName"))) {
				if(_missionName == null)
					_missionName = Mission.DNMissionTitle[referenceMission.GetPrimaryMissionTitle()].Replace ("%ship_name%", referenceMission.Location.Name);
				return _missionName; 
			}
			return null;


		}
	}

	
	public DateTime? DeadnautDiscoverDate {
		get {
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("DeadnautDiscoverDate")))
				return referenceMission.DeadnautDiscoveryDate;
			return null;
		}
	}

	public string Briefing {
		get { 
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("Briefing"))) {
				if(_briefing == null)
					_briefing = referenceMission.MissionBriefing();
				return _briefing;
			}
			return null;
		}

	}

	public string Goals {
		get {
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("Goals"))) {
				goalSB.Length = 0;
				// Each enabled goal adds one line: its description, any named rooms or enemies,
				// then a [COMPLETE] or [INCOMPLETE] tag from the matching mission check.
				if(referenceMission.EnterRooms.Any()) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.ENTER_ROOMS] + " "
					              + referenceMission.EnterRooms.Select(r => r.FullName).JoinAsString(",","and") + " ");
					goalSB.Append((referenceMission.RequiredRoomsEntered() ? "[COMPLETE]" : " [INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.KillAllPortals) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.KILL_ALL_PORTALS] + " ");
					goalSB.Append((referenceMission.PortalsDestroyed() ? "[COMPLETE]" : " [INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.KillAllArtifacts) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.KILL_ALL_ARTIFACTS] + " ");
					goalSB.Append((referenceMission.ArtifactsDestroyed() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.InvestigateAllClues) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.INVESTIGATE_ALL] + " ");
					goalSB.Append((referenceMission.AllCluesDiscovered() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.KillAllThreats) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.KILL_THREATS] + " ");
					goalSB.Append((referenceMission.AllEnemiesKilled() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.KillSpecificEnemy.Any()) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.KILL_SPECIFIC] + " "
					              + referenceMission.KillSpecificEnemy.Select(t => t.template.name).JoinAsString(",","and") + " ");
					goalSB.Append((referenceMission.SpecificEnemiesKilled() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}

				
				if(referenceMission.KnowledgeTarget != null) {
					goalSB.Append(
						Mission.GoalDescription[MissionGoalTypes.ACCUMULATE_KNOWLEDGE] + " "
						+ referenceMission.KnowledgeTarget + " ");
					goalSB.Append((referenceMission.KnowledgeAchieved() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.RecoverShipLog) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.RECOVER_LOG] + " ");
					goalSB.Append((referenceMission.ShipLogRecovered() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				}
				
				if(referenceMission.Purify) {
					goalSB.Append(Mission.GoalDescription[MissionGoalTypes.PURIFY] + " ");
					goalSB.Append((referenceMission.IsPurified() ? "[COMPLETE]" : "[INCOMPLETE]") + "\n");
				} 
				
				// Each goal line ends with a newline; trimming the last one means two active goals
				// give exactly one line break between them.
				if(goalSB.Length > 0)
					goalSB.Length -= 1;

				_goalReport = goalSB.ToString();
				return _goalReport;
			}
			return null;
		}
	}
	
	public int Level {
		get {
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("Level")))
				return referenceMission.Level;

			// -1 marks an unknown level, since int cannot return null.
			return -1;
		}
	}
	
	public List<string> Transcript {
		get {
			if(knownProps.Contains (typeof(MissionMirror).GetProperty ("Transcript")))
				return referenceMission.Transcript;
			return null;
		}
	}
	
	public string ShipLog {
		get {
			if(knownProps.Contains(typeof(MissionMirror).GetProperty ("ShipLog")))
			{
				// Entries are joined with no separator between them.
				if(_shipLog == null) { 
				var sb = new StringBuilder();
				foreach (var s in referenceMission.ShipLog) {
					sb.AppendFormat(s);
				}
				_shipLog = sb.ToString();
				}
				return _shipLog;
			}
			return null;
			
		}
	}
	
	#endregion Displayed Properties

	public MissionMirror(Mission mission, KnowledgeManager km) {
		//set up displayed properties
	
		foreach (var p in typeof(MissionMirror).GetProperties().Where(p => p.CanRead).Shuffle()) {
			// ShipLog is the only weighted knowable, so revealing it earns 1000 through
			// EarnKnowledge. GetKnowledgeRatio therefore reads 0 before it is known and 1 after,
			// whatever else is known.
			if(p.Name == "ShipLog")
				knowables.Add(p,1000);
			else
				knowables.Add(p,0);
		}
		
		referenceMission = mission;
		// Added directly rather than through SetKnown, so the level is visible from the start
		// without earning knowledge or a discoverer bonus.
		knownProps.Add(typeof(MissionMirror).GetProperty("Level"));

		this.KnowledgeManager = km;
	}
	
}
