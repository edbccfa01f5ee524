/*
 * Tracks one sector: its template fields, a lazily generated coordinate, its locations, and its
 * deadnauts split into a living set and a dead set, each capped at 5. The add, kill and revive
 * methods move an agent between the sets, and killing also drops it from every location holding
 * it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using DeadDeadnauts = System.Collections.Generic.HashSet<AgentGameModel>;
using LivingDeadnauts = System.Collections.Generic.HashSet<AgentGameModel>;
using DeadnautList = System.Collections.Generic.List<AgentGameModel>;

public class SectorGameModel : GameModel
{
	#region PROPS
	public long dbRef = -1;
	public int templateID {get; set;}
	public string templateName {get; set;}
	public string templateDesc {get; set;}


	private string _coord {get; set;}

	public string Name
	{
		get { return "Sector " + this.Coord; }
	}

	public string Coord
	{
		get 
		{
			// Generated on first read and then kept. Name reads this too, so reading either
			// property fixes the value.
			if (this._coord == null) {
				this._coord = UnityEngine.Random.Range (1,10).ToString () + StringUtilities.GenerateRandomString (1).ToUpper ();
			}
			return this._coord;
		}
		set 
		{
			this._coord = value;
		}
	}


	public HashSet<LocationGameModel> locations = new HashSet<LocationGameModel>();
	private LivingDeadnauts LivingDeadnauts = new LivingDeadnauts();
	private DeadDeadnauts DeadDeadnauts = new DeadDeadnauts();
	public HashSet<AgentGameModel> AllDeadnauts
	{
		// A new set is built on each read, so changing it does not touch the sector.
		get{ return this.DeadDeadnauts.Concat(this.LivingDeadnauts).ToList().ToHashSet(); }
	}
	#endregion


	#region STATUS
	
    // Living
	public void AddLivingDeadnaut(AgentGameModel dn)
	{
		// The cap counts only the living set. The agent is removed from the dead set before it is
		// added.
		if (this.LivingDeadnauts.Count == 5) {
			throw new Exception ("Can't add living deadnaut, already have 5");

		}
		this.DeadDeadnauts.Remove (dn);
		this.LivingDeadnauts.Add (dn);
	}


	// Killing
	public void KillDeadnaut(AgentGameModel dn, bool checkLocation = true)
	{
		if (!this.LivingDeadnauts.Contains (dn)) {
			throw new Exception ("Can't remove from living deadnauts, not in living set");
		}
		if (this.DeadDeadnauts.Count == 5) {
			throw new Exception ("Can't add dead deadnaut, already have 5");
		}

		// The sets change before the location search, so the throw below leaves the agent already
		// in the dead set.
		this.LivingDeadnauts.Remove (dn);
		this.DeadDeadnauts.Add (dn);

		// Get rid of dead guy everywhere
		bool dnLocationFound = false;
		foreach (var location in this.locations)
		{
			if (location.Agents.ContainsKey (dn) ) {
				location.Agents.Remove ((DeadnautAgentGameModel)dn);
				dnLocationFound = true;
			}
		}

		if (checkLocation && !dnLocationFound) {
			throw new Exception (
				"Tried to kill " 
				+ dn.FullName + " but couldn't find " 
				+ dn.HimHerIt() + " on any location. " 
			);
		}




	}
	public void ReviveDeadnaut(AgentGameModel dn)
	{
		if (!this.DeadDeadnauts.Contains (dn)) {
			throw new Exception ("Can't revive deadnaut, not in dead set");
		}
		// If 5 are already living, AddLivingDeadnaut throws after this removal, leaving the agent
		// in neither set.
		this.DeadDeadnauts.Remove (dn);
		this.AddLivingDeadnaut (dn);
	}
	public DeadDeadnauts BringOutTheDead()
	{
		return this.DeadDeadnauts;
	}
	#endregion


	#region TEMPLATE FUNCTIONS
	public override void FromTemplate (ModelTemplate template)
	{
		var ct = (SectorTemplate) template;
		this.templateID = ct.id;
		this.templateName = ct.name;
		this.templateDesc = ct.desc;
	}

	#endregion
}
