/*
 * Builds the closing card, in which the author signs off and the location is set to its end state.
 * Every crew member gets a corpse placed. The location then receives ten sentinels, five spawners
 * and five generated enemies of the domain's final enemy template. Finally, one power factor is
 * raised by 20 and another lowered by 10.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class WH4 : EventCardTemplate {

	public WH4() {
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
		EventCard eventCard = new EventCard(mission, this, predecessorEvent);

		StringBuilder sb = new StringBuilder();

		List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
		);

		// The location name is title-cased before it is used as the ship's name.
		sb.Append(String.Format("This is the final log entry of The {0}. " + 
			"The crew is either dead or missing. " +
			"Some managed to get into escape pods, but it seems they weren't safe from the portals - some of the pods just crumpled and vanished. " +
			"Perhaps some will survive. ",
			StringUtilities.StringToTitleCase(mission.Location.Name)
			));

		sb.AppendLine(String.Format("I've put out a distress signal to anyone in range, ordering them to stay away. " + 
			"This is " + eventCard.Author.FullNameAndRank + " signing off. "
			));

		eventCard.EventCardText = sb.ToString();

		//Place dead crew
		Queue<ArtifactGameModel> artifactsForPlacingCorpsesNear = new Queue<ArtifactGameModel>(mission.Location.ArtifactPositions.Values.Where(a => 
            !a.HasComponentProperty(typeof(CrewLogProperty))
		    && !a.HasComponentProperty(typeof(CorpseProperty))
            && a.Profile != ArtifactTemplateManager.FurnitureProfiles.DOOR
            && !a.GetHackableStates().Any()
            ).ToList().Shuffle());

		// This loop goes over Crew rather than CrewAvailable, so unavailable crew get corpses too.
		foreach(AlienAgentGameModel p in mission.Location.Crew) {
			bool place2crewlogs = true;
			// Only the log-opening line belongs to this if; PlaceCorpse below runs for every crew
			// member.
			if (p.CrewLog == null)
                p.OpenCrewLog(eventCard.Date.AddMinutes(2));
				
                // A failed placement is only written to the Unity console, and the loop moves on.
                if (!MissionBuilder.PlaceCorpse(mission.Location, p, place2crewlogs, false, false)) {
                    Debug.Log ("Failed to place a corpse");
                }

			if (!place2crewlogs && artifactsForPlacingCorpsesNear.Any()) {
				if (p.CrewLog == null)
					p.OpenCrewLog(eventCard.Date.AddMinutes(2));
				p.CrewLog.AttachToArtifact(artifactsForPlacingCorpsesNear.Dequeue());
			}

		}

		//Place a bunch of sentinels
		for(int i = 0; i < 10; i ++) {
			MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
		}

		//Add loads more 'advanced' enemies
		AgentTemplate domainCombatant = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
		for(int i = 0; i < 5; i ++) {
			MissionBuilder.AddSpawner(mission.Location, domainCombatant);
		}
		for(int i = 0; i < 5; i ++) {
			MissionBuilder.AddGeneratedEnemy(domainCombatant, mission.Location);
		}

		//Adjust power
		List<PlacesTemplateManager.PowerFactors> factorsToAdjust = new List<PlacesTemplateManager.PowerFactors>(mission.Location.PowerFactors.Keys.Shuffle());

		MissionBuilder.AdjustPower(mission.Location, factorsToAdjust.First(), 20);
		MissionBuilder.AdjustPower(mission.Location, factorsToAdjust[1], -10);

		return eventCard;
	}

}
