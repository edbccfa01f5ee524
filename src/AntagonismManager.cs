/*
 * Picks one living antagonist and target from the worst relationship among deadnauts, then on
 * request has the antagonist taunt the target and resolves the target's reply. All state is static
 * and tied to the current location: reading LocEntity after the location changes re-runs
 * Initialise, which resets the cooldown, clears the one-time taunt counts and chooses a new pair.
 * DoAntagonism checks the cooldown and shared visibility, gathers candidate taunts, says one at
 * random, then DoDefense rolls against cohesion to choose between a defence, a bystander's
 * interjection or relationship buffs on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AntagonismManager
{
	static DeadnautAgentGameEntity antagonist;
	static DeadnautAgentGameEntity target;
	static DeadnautAgentGameEntity thirdParty;

	static LocationGameEntity _locEntity;
	static LocationGameEntity LocEntity
	{
		get
		{
			// Re-initialising on a location change keeps the pair and counts from carrying over
			// between locations.
			if (_locEntity == null || LocationGameEntity.CurrentLocation != _locEntity)
				Initialise();

			return _locEntity;
		} 
	}

	static LocationGameModel locModel { get { return LocEntity.GetGameModel<LocationGameModel>(); } }

	static float lastAntagUtterance;

	/// <summary>
	/// Taunts in this set are offered only until antagCounts holds them, so each is said at most
	/// once per location.
	/// </summary>
	static HashSet<ChatType> oneTimeAntags = new HashSet<ChatType>()
	{
		ChatType.ANTAG_KNOWLEDGE,
		ChatType.ANTAG_HOME,
		ChatType.ANTAG_ENVIRO_ISOLATED_DISLIKE,
		ChatType.ANTAG_ENVIRO_ISOLATED_LIKE,
		ChatType.ANTAG_ENVIRO_CONFINED_DISLIKE,
		ChatType.ANTAG_ENVIRO_CONFINED_LIKE,
		ChatType.ANTAG_ENVIRO_DEATH_DISLIKE,
		ChatType.ANTAG_ENVIRO_DEATH_LIKE,
		ChatType.ANTAG_ENVIRO_COMBAT_DISLIKE,
		ChatType.ANTAG_ENVIRO_COMBAT_LIKE,
		ChatType.ANTAG_ENVIRO_DESTRUCTION_LIKE,
		ChatType.ANTAG_ENVIRO_DESTRUCTION_DISLIKE,
		ChatType.ANTAG_FLAW_BAD_VIBES,
		ChatType.ANTAG_FLAW_SUSPICION,
		ChatType.ANTAG_FLAW_SIPHON,
		ChatType.ANTAG_FLAW_SHORT_CIRCUIT,
		ChatType.ANTAG_FLAW_SIGNAL_TO_NOISE,
		ChatType.ANTAG_FLAW_STIMULATED,
		ChatType.ANTAG_FLAW_PORCELAIN,
		ChatType.ANTAG_FLAW_ATTENTION_SEEKER,
		ChatType.ANTAG_FLAW_SELECTIVE_DEAFNESS,
		ChatType.ANTAG_FLAW_MEMORY_LAPSE
	};

	/// <summary>
	/// Times each taunt has been said; only key presence matters for the filter, and Initialise
	/// clears it.
	/// </summary>
	static Dictionary<ChatType, int> antagCounts = new Dictionary<ChatType, int>();

	/// <summary>
	/// Compared with TimeManager.TimeInMilliseconds, so 180000 gives three minutes between taunts.
	/// </summary>
	static float antagDelay = 180000;

	/// <summary>
	/// Reused buffer that GetDeadnautVisibilityGroups fills on each call.
	/// </summary>
	static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();

	static void Initialise()
	{
		_locEntity = LocationGameEntity.CurrentLocation;

		// Starting the clock here makes the first taunt in a location wait the full delay.
		lastAntagUtterance = TimeManager.TimeInMilliseconds;

		antagCounts.Clear();
		ConfigureAntagPair();

		thirdParty = null;
	}

	/// <summary>
	/// Returns false when there is no pair, either of them is dead, the subject is neither of them
	/// or the cooldown has not passed (the last two skipped when force is set), or the two do not
	/// share a visibility group; otherwise true, even if every taunt was filtered out.
	/// </summary>
	public static bool DoAntagonism(DeadnautAgentGameEntity subject, bool force = false)
	{
		if (LocEntity == null)
			Initialise();

		if (antagonist == null || target == null)
			return false;

		if (antagonist.IsDead || target.IsDead)
			return false;

		if (!force)
		{
			if (antagonist != subject && target != subject)
				return false;

			if (TimeManager.TimeInMilliseconds < lastAntagUtterance + antagDelay)
				return false;
		}

		// The cooldown restarts before the visibility check, so a call that fails that check still
		// waits another full delay.
		lastAntagUtterance = TimeManager.TimeInMilliseconds;

		LocEntity.GetDeadnautVisibilityGroups(sharedVisDict, true);

		IEnumerable<HashSet<DeadnautAgentGameEntity>> groupings;
		using (var groupLists = PooledList<HashSet<DeadnautAgentGameEntity>>.GetFreeCollection(sharedVisDict.Values))
			groupings = groupLists.MergeSetsAndUnion();

		// Only a merged group holding both antagonist and target lets the taunt happen; its other
		// members are the possible interjectors.
		var mergedGroup = groupings.FirstOrDefault(g => { return g.Contains(antagonist) && g.Contains(target); });

		if (mergedGroup == null)
			return false;

		var antags = new List<ChatType>();

		// Offered only when the antagonist is above 95% health and healthier than the target.
		if (antagonist.HealthAsPercentage > 0.95f && antagonist.HealthAsPercentage > target.HealthAsPercentage)
			antags.Add(ChatType.ANTAG_GETTING_HURT);

		if (Combat.Encounter.Log.Records.Any(r => r.AttackerAsAgent == target))
		{
			antags.Add(ChatType.ANTAG_MISSED_SHOT);
			antags.Add(ChatType.ANTAG_STRAY_BULLETS);
		}

		antags.Add(ChatType.ANTAG_SIGNALS);

		if (target.GetGameModel<DeadnautAgentGameModel>().Mutation > 0)
			antags.Add(ChatType.ANTAG_CLONE);

		// Any dead deadnaut counts, not only those in the group; thirdParty stays set across calls
		// until Initialise.
		var decesased = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn => { return dn.IsDead; });

		if (decesased.Any())
		{
			antags.Add(ChatType.ANTAG_BLAME_DEATH);
			thirdParty = decesased.Random();
		}

		antags.Add(ChatType.ANTAG_HOME);
		antags.Add(ChatType.ANTAG_KNOWLEDGE);

		// For each situation factor where the two disagree, the taunt follows the target's value:
		// 0 gives the dislike variant, anything else the like one. Indexing the antagonist's
		// dictionary throws if it lacks a key the target has.
		foreach(var sp in target.GetGameModel<AgentGameModel>().SituationPreference) 
		{
			if (sp.Value != antagonist.GetGameModel<AgentGameModel>().SituationPreference[sp.Key])
			{
				switch(sp.Key)
				{
					case AgentManager.SituationFactors.COLLAPSE:
						if (sp.Value == 0)
							antags.Add(ChatType.ANTAG_ENVIRO_DESTRUCTION_DISLIKE);
						else
							antags.Add(ChatType.ANTAG_ENVIRO_DESTRUCTION_LIKE);
						break;
					case AgentManager.SituationFactors.COMBAT:
						if (sp.Value == 0)
							antags.Add(ChatType.ANTAG_ENVIRO_COMBAT_DISLIKE);
						else
							antags.Add(ChatType.ANTAG_ENVIRO_COMBAT_LIKE);
						break;
					case AgentManager.SituationFactors.CONFINEMENT:
						if (sp.Value == 0)
							antags.Add(ChatType.ANTAG_ENVIRO_CONFINED_DISLIKE);
						else
							antags.Add(ChatType.ANTAG_ENVIRO_CONFINED_LIKE);
						break;
					case AgentManager.SituationFactors.DEATH:
						if (sp.Value == 0)
							antags.Add(ChatType.ANTAG_ENVIRO_DEATH_DISLIKE);
						else
							antags.Add(ChatType.ANTAG_ENVIRO_DEATH_LIKE);
						break;
					case AgentManager.SituationFactors.ISOLATION:
						if (sp.Value == 0)
							antags.Add(ChatType.ANTAG_ENVIRO_ISOLATED_DISLIKE);
						else
							antags.Add(ChatType.ANTAG_ENVIRO_ISOLATED_LIKE);
						break;
				}
			}
		}

		// Only flaws the target has and the antagonist lacks give a flaw taunt.
		foreach(var flaw in target.GetGameModel<AgentGameModel>().Flaws)
		{
			if (!antagonist.GetGameModel<AgentGameModel>().Flaws.Contains(flaw))
			{
				switch (flaw.flawType)
				{
					case FLAWS.ATTENTION_SEEKER:
						antags.Add(ChatType.ANTAG_FLAW_ATTENTION_SEEKER);
						break;
					case FLAWS.BAD_VIBES:
						antags.Add(ChatType.ANTAG_FLAW_BAD_VIBES);
						break;
					case FLAWS.MEMORY_LAPSE:
						antags.Add(ChatType.ANTAG_FLAW_MEMORY_LAPSE);
						break;
					case FLAWS.PORCELAIN:
						antags.Add(ChatType.ANTAG_FLAW_PORCELAIN);
						break;
					case FLAWS.SELECTIVE_DEAFNESS:
						antags.Add(ChatType.ANTAG_FLAW_SELECTIVE_DEAFNESS);
						break;
					case FLAWS.SHORT_CIRCUIT:
						antags.Add(ChatType.ANTAG_FLAW_SHORT_CIRCUIT);
						break;
					case FLAWS.SIGNAL_TO_NOISE:
						antags.Add(ChatType.ANTAG_FLAW_SIGNAL_TO_NOISE);
						break;
					case FLAWS.SIPHON:
						antags.Add(ChatType.ANTAG_FLAW_SIPHON);
						break;
					case FLAWS.STIMULATED:
						antags.Add(ChatType.ANTAG_FLAW_STIMULATED);
						break;
					case FLAWS.SUSPICION:
						antags.Add(ChatType.ANTAG_FLAW_SUSPICION);
						break;
				}
			}
		}

		// Repeatable taunts always pass; one-time ones pass only while they have no count entry.
		var antagPhrases = antags.Where(u => { return !oneTimeAntags.Contains(u) || (oneTimeAntags.Contains(u) && !antagCounts.ContainsKey(u)); });

		if (antagPhrases.Any())
		{
			var phrase = antagPhrases.Random();

			if (!antagCounts.ContainsKey(phrase))
				antagCounts.Add(phrase, 1);
			else
				antagCounts[phrase] += 1;

			antagonist.Say(phrase, target.GetGameModel<AgentGameModel>(), thirdParty == null ? null : thirdParty.GetGameModel<AgentGameModel>());

			// The interjector is the group member other than the pair with the highest cohesion
			// bonus, or null when only the pair is present.
			DoDefense(mergedGroup.Where(dn => { return dn != target && dn != antagonist; }).OrderByDescending(dn => { return dn.GetGameModel<AgentGameModel>().SkillBonuses.First(sb => { return sb.Key.label == Skills.COHESION; }).Value; }).FirstOrDefault());
		}

		return true;
	}

	/// <summary>
	/// Fails when a roll in 0..1 exceeds the target's cohesion chance; for example a cohesion of 40
	/// gives 0.4, so a roll of 0.7 fails and 0.3 succeeds.
	/// </summary>
	static bool DoDefense(DeadnautAgentGameEntity interjector)
	{
		var model = target.GetGameModel<AgentGameModel>();
		var aModel = antagonist.GetGameModel<AgentGameModel>();

		var percentage = CohesionAsPercent(model);

		if (UnityEngine.Random.Range(0.0f, 1.0f) > percentage)
		{
			// An interjection replaces the buffs, so neither side is buffed when a bystander
			// speaks up.
			if (interjector != null && TryInterject(interjector))
				interjector.Say(ChatType.ANTAG_INTERJECT, null, null);
			else
			{
				// Each side gets a buff whose set holds only the other agent, so the quarrel is
				// recorded on both models.
				var localBuff = new RelationshipBuff(model, "Antagonised by " + aModel.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>() { antagonist }, true);
				model.TryApplyBuff(localBuff);

				var localBuffA = new RelationshipBuff(aModel, "Antagonising " + model.SecondName, -1, 60000, new HashSet<DeadnautAgentGameEntity>() { target }, true);
				aModel.TryApplyBuff(localBuffA);
			}
				

			return false;
		}

		target.Say(ChatType.ANTAG_DEFENSE, antagonist.GetGameModel<AgentGameModel>(), null);

		return true;
	}

	/// <summary>
	/// Rolls against the target's cohesion, not the interjector's, so both rolls use the same
	/// chance.
	/// </summary>
	static bool TryInterject(DeadnautAgentGameEntity interjector)
	{
		if (interjector == null)
			return false;

		var percentage = CohesionAsPercent(target.GetGameModel<AgentGameModel>());

		if (UnityEngine.Random.Range(0.0f, 1.0f) > percentage)
			return false;

		return true;
	}

	static float CohesionAsPercent(AgentGameModel agent)
	{
		// The cohesion bonus over 100, held between 0.1 and 0.9: a bonus of 5 gives 0.1 and 120
		// gives 0.9, so no roll is ever certain.
		return Mathf.Clamp(agent.SkillBonuses.First(s => { return s.Key.label == Skills.COHESION; }).Value / 100.0f, 0.1f, 0.9f);
	}

	/// <summary>
	/// Scans the relationships of every living deadnaut with other living agents, keeping the
	/// lowest score below the running worst, which starts at 6; ties keep the first pair found. A
	/// pair is used only if that score is 3 or less.
	/// </summary>
	static bool ConfigureAntagPair()
	{
		var aliveDeads = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(dn => { return !dn.IsDead; });

		if (!aliveDeads.Any())
			return false;

		Tuple<DeadnautAgentGameEntity, DeadnautAgentGameEntity> antagPair = null;
		var worstRelScore = 6;

		foreach (var dn in aliveDeads)
		{
			var stinkingRotten = dn.GetRelationships().Where(kvp => { return !kvp.Key.IsDead && kvp.Value < worstRelScore; }).OrderBy(kvp => { return kvp.Value; });

			if(stinkingRotten.Any())
			{
				var entry = stinkingRotten.First();
				antagPair = new Tuple<DeadnautAgentGameEntity, DeadnautAgentGameEntity>(dn, entry.Key as DeadnautAgentGameEntity);
				worstRelScore = entry.Value;
			}
		}

		if (worstRelScore > 3)
			return false;

		var antagCohesionScore = antagPair.First.GetGameModel<AgentGameModel>().SkillBonuses.First(s => { return s.Key.label == Skills.COHESION; }).Value;
		var targetCohesionScore = antagPair.Second.GetGameModel<AgentGameModel>().SkillBonuses.First(s => { return s.Key.label == Skills.COHESION; }).Value;

		// The agent with the lower cohesion becomes antagonist; on a tie the second agent of the
		// pair does.
		if (antagCohesionScore < targetCohesionScore)
		{
			antagonist = antagPair.First;
			target = antagPair.Second;
		}
		else
		{
			antagonist = antagPair.Second;
			target = antagPair.First;
		}

		return true;
	}
}
