/*
 * Holds the knowledge shared by every mirror: knowables maps each revealable property to the
 * knowledge it is worth, and knownProps holds those already revealed. The SetKnown overloads add
 * properties to knownProps, report them to KnowledgeManager and pay the discoverer bonus. The
 * Forget methods only remove entries and earn nothing back. Score and ratio are read from the two
 * collections together.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

public class Mirror : IKnowledgeMirror { 
	public Dictionary<PropertyInfo, int> knowables = new Dictionary<PropertyInfo, int>();
	public PropertyInfo initialProp;
	public HashSet<PropertyInfo> knownProps = new HashSet<PropertyInfo>();

	public KnowledgeManager KnowledgeManager;

	public bool Created { get; set; }

	public int GetKnowledgeScore() {
		return knowables.Where(kvp => knownProps.Contains(kvp.Key)).Select(kvp => kvp.Value).Sum();
	}

	public float GetKnowledgeRatio() {
		return this.GetKnowledgeScore() / (float)knowables.Values.Sum();
	}
	
	public void ForgetAll() {
		knownProps.Clear();
	}
	
	public void Forget(PropertyInfo prop) {
		if(knownProps.Contains(prop))
			knownProps.Remove(prop);
	}

	public void ForgetRandom() {
		PropertyInfo toRemove = NumericUtilities.Random(knownProps);
		if(toRemove != null)
			knownProps.Remove(toRemove);
	}

	public bool SetKnownAll(AgentGameEntity discoveredBy = null, params string[] exclusions) {
		bool changed = false;
		foreach (var prop in knowables.Keys) {
			//if exclusions do not contain it
			if(!exclusions.Contains(prop.Name)) {
				// SetKnown is the left operand, so it still runs for every property after changed
				// becomes true.
				if(SetKnown(discoveredBy,prop) && !changed)
					changed = true;
			}
		}
		return changed;
	}

	public bool SetKnown(AgentGameEntity discoveredBy, string propertyName) {
		if(propertyName == "Created")
			return SetKnown(null, typeof(Mirror).GetProperty("Created"));

		return SetKnown(discoveredBy,base.GetType().GetProperty(propertyName));
	}

	public bool SetKnown(AgentGameEntity discoveredBy, PropertyInfo prop) {
		// Created is handled before KnowledgeManager is touched because the constructor calls this
		// while KnowledgeManager is still unassigned.
		if(prop == typeof(Mirror).GetProperty("Created")) {
			knownProps.Add(prop);
			return true;
		}

		bool changed = false;
		// A pending initialProp is revealed the first time any not-yet-known property is set, then
		// cleared so this happens only once.
		if(initialProp != null) {

			if(!knownProps.Contains(prop)) {
				knownProps.Add(initialProp);
				initialProp = null;
				changed = true;
				this.KnowledgeManager.EarnKnowledge(this.GetType(),knowables[prop]);
				DoDiscovererBonus(discoveredBy, knowables[prop]);
			}

		}

		if(!knownProps.Contains(prop)) {
			knownProps.Add(prop);
			changed = true;
			this.KnowledgeManager.EarnKnowledge(this.GetType(), knowables[prop]);
			DoDiscovererBonus(discoveredBy, knowables[prop]);
		}
		return changed;
	}

	public bool SetKnownRandom(AgentGameEntity discoveredBy) {
		var unknowns = knowables.Where(prop => !knownProps.Contains(prop.Key));
		if(unknowns.Any())
			return SetKnown(discoveredBy, unknowns.RandomElementByWeight(p => p.Value).Key);
		return false;

	}


	public Mirror() {
		PropertyInfo created = typeof(Mirror).GetProperty("Created");
		knowables.Add(created, 0);
		SetKnown(null, created);
	}

	private void DoDiscovererBonus(AgentGameEntity discoverer, int discoveredKnowledge) {
		if(discoverer != null) {	
			float amount = discoveredKnowledge;
			CampaignConfigurationUI.ApplyKnowledgeBonusModifer(ref amount);
			// An investigate bonus of 40 gives 0.4, halved to 0.2; with an amount of 12 that
			// grants CeilToInt(2.4) = 3. The clamp keeps the factor between 0.005 and 0.5 after
			// halving.
			float discoveryFactor = Mathf.Clamp(discoverer.GetActionBonus(ActionManager.ACTIONS.INVESTIGATE)/100f,0.01f,1f);
			float partialBonusFactor = .5f; //What percentage of the available knowledge each agent has a chance to gain
			discoveryFactor *= partialBonusFactor;
			this.KnowledgeManager.ReceiveIncidentalKnowledge(Mathf.CeilToInt(discoveryFactor * amount));
		}
	}
}
