/*
 * Builds the card where small portals open in three rooms. It names the fourth, fifth and sixth
 * accessible partitions, using the same small, then medium, then other ordering as the other
 * portal cards. It lowers each of those rooms' structural integrity and reports a lifeform on
 * board. A crew member other than the author, drawn with Random, gets a log entry holding one of
 * three rumours.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class WH2A : EventCardTemplate {

	public WH2A() {
		// Days, hours, minutes, seconds: four hours, where the other portal cards add one hour.
		TimeToAdd = new TimeSpan(0, 4, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
		EventCard eventCard = new EventCard(mission, this, predecessorEvent);

		StringBuilder sb = new StringBuilder();

		List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
			);

		// ElementAt on the list needs at least six accessible partitions, or it throws.
		sb.Append(String.Format("Portals are starting to open all over the ship. Crew have reported small wormholes in {0}, {1} and {2}. ",
                 volumesWithBigSpace.ElementAt(3).FullName,
                 volumesWithBigSpace.ElementAt(4).FullName,
                 volumesWithBigSpace.ElementAt(5).FullName)
		);

		// Each of the three portal rooms loses 10 from its own integrity,
		// with a floor of 10; a value of 50 becomes 40.
		volumesWithBigSpace.ElementAt(3).StructuralIntegrity = Math.Max(10, volumesWithBigSpace.ElementAt(3).StructuralIntegrity-10);
		volumesWithBigSpace.ElementAt(4).StructuralIntegrity = Math.Max(10, volumesWithBigSpace.ElementAt(4).StructuralIntegrity-10);
		volumesWithBigSpace.ElementAt(5).StructuralIntegrity = Math.Max(10, volumesWithBigSpace.ElementAt(5).StructuralIntegrity-10);

		sb.AppendLine("But that's not the least of it: internal security systems have detected another lifeform on board the ship. ");

		eventCard.EventCardText = sb.ToString();

		// The log opens two minutes after the card, and its rumour entry is dated twenty minutes
		// after it.
		mission.Location.CrewAvailable.Where(c => c != eventCard.Author)
			.Random()
			.OpenCrewLog(eventCard.Date.AddMinutes(2))
                .LoadLogEvent(eventCard.Date.AddMinutes(20), 
                    String.Format("Heard a rumour that {0}. ",
                     new string[] {"more portals have opened through the ship",
                            "the hull is starting to deteriorate",
                            "there's an alien on the ship"}.Random()
                     )
				);

		return eventCard;
	}

}
