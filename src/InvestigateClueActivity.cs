/*
 * Once no move is running, checks whether the agent is in place at the investigated entity. If so,
 * it rolls discovery for every clue the entity's model holds, using the agent's download or
 * investigate bonus, then records any finds in the matching stat. It returns false only while a
 * move is running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves to and investigates a <see cref="IGameEntityInvestigateable"/>. This represents the Deadnaut investigating the entity.
/// </summary>
public class InvestigateClueActivity : Activity<AgentGameEntity>
{
	IGameEntityInvestigateable entityToExamine;

	bool download = false;
    
	public InvestigateClueActivity (IGameEntityInvestigateable entity, bool isDownload = false)
		: base ()
	{
		entityToExamine = entity;
		download = isDownload;
	}
    
	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = 0f;
	}
    
	#region Updating
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (list.IsPerformingActivity<MoveActivity>())
			return false;
		
		Point entityPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition (entityToExamine.Position);
		Point targetPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(activityTarget.transform.position);

		bool performSkillCheck = false;

		IGameEntityPathCollider pathCollider = entityToExamine as IGameEntityPathCollider;
		// Entities that don't block paths must be stood on; collidable ones count as reached from
		// any accessible tile around them.
		if (pathCollider == null || !pathCollider.IsCollidable) {
			if(targetPosition == entityPosition)
				performSkillCheck = true;
		} else if (LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint (entityPosition, false).Contains (targetPosition))
			performSkillCheck = true;

		if (performSkillCheck) {
			int clueModifier = 0;
			if(download)
			{
				clueModifier = activityTarget.GetActionBonus(ActionManager.ACTIONS.DOWNLOAD);
			}
			else
			{
				clueModifier = activityTarget.GetActionBonus(ActionManager.ACTIONS.INVESTIGATE);
			}
		

			HashSet<IClue> availableClues = entityToExamine.Model.GetClues ();
			int cluesFound = 0;
			// Iterates a copy, so the clue set can change during Discover without breaking the
			// loop.
			foreach (IClue clue in availableClues.ToList<IClue>()) {
				// The cast requires a DeadnautAgentGameEntity; other agent types throw.
				if (clue.Discover ((DeadnautAgentGameEntity)activityTarget, clueModifier))
					cluesFound++;
			}
			// Called after every check, even when no clue was found.
			entityToExamine.CluesFound ();
				
			// With no finds no stat is touched; otherwise the count goes to TECH_DOWNLOADS or
			// CLUES_FOUND, matching the bonus used.
			if (cluesFound > 0) {
				if(download)
				{
					DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.TECH_DOWNLOADS,cluesFound);
				}
				else
				{
					DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.CLUES_FOUND,cluesFound);
				}
			}
		}
		
		return true;
	}
    
	#endregion
}
