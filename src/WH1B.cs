/*
 * Builds the event card where a lasting portal opens. It chooses a room, a crew member other than
 * the author who saw it, and a subordinate of the author who responds, then writes the card text.
 * Two independent coin flips shape the outcome. The first picks the witness's reaction and which
 * pair of crew-log entries is written. The second picks the countermeasure, and when that is
 * bulkhead power it also raises the door-lock security factor.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;



public class WH1B : EventCardTemplate {

	public WH1B() {
		// The four-argument TimeSpan is days, hours, minutes, seconds, so this is one hour.
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
		EventCard eventCard = new EventCard(mission, this, predecessorEvent);

		StringBuilder sb = new StringBuilder();

		// Sorting descending on a bool puts true first, so accessible SMALL partitions come first,
		// then MEDIUM, then every other form, with ties kept in Partitions order.
		List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
        );

		// Last takes from the final group: a partition that is neither small nor medium when one
		// exists. It throws if no partition is accessible.
		PartitionGameModel target = volumesWithBigSpace.Last();

		sb.Append(String.Format("I spoke too soon. A large portal has opened in {0}. This one is different: it's sticking around. ",  target.FullName
            ));

		AlienAgentGameModel troubledCrewman = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();

		bool rushedOutIntoCorridor = Coin.Toss();
		if (!rushedOutIntoCorridor) {
			sb.Append(String.Format("{0} did the sensible thing and sealed the door. ", troubledCrewman.SecondNameAndRank));
		} else {
			sb.Append(String.Format("{0} was spooked and rushed out into the corridor. Hard to blame {1}. ", troubledCrewman.SecondNameAndRank, troubledCrewman.HimHerIt()));
		}

		// The int overload of Range excludes the upper bound, so this yields 0 or 1 and is true
		// half the time.
		bool damageControl = UnityEngine.Random.Range(0,2)==0;

		// Excluding both the author and the witness means at least one other subordinate must
		// remain for Random to draw from.
		AlienAgentGameModel responder = eventCard.Author.GetSubordinates(true).Except(new HashSet<AlienAgentGameModel>{eventCard.Author, troubledCrewman}).Random();

		sb.AppendLine(String.Format(
			"{0} is assembling a team to go and take a look. " + 
			"In the meantime {1}. ", responder.SecondNameAndRank, 
			damageControl ? "I've boosted power to the bulkheads" : "I've deployed a few more sentinels around the ship"
			));

		if (damageControl) {
			int doorLocks = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
			// The current door-lock value is passed doubled, along with 20 and 80; a value of 30
			// goes in as 60.
			mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, (doorLocks*2), 20, 80);
		} 

		eventCard.EventCardText = sb.ToString();

		//Add crew log
		if (rushedOutIntoCorridor) {
			// Each log opens two minutes after the card, and its entry is dated later: 20 minutes
			// for the witness and 30 for the responder.
			troubledCrewman.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(20), 
					String.Format("I was the first person to see a fully formed portal. " +
						"I didn't take time to seal the door - I just ran out and reported it. ",
					target.FullName
                     )
				);
			responder.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(30), 
					String.Format("Heading to {0} to investigate the portal. " +
						"It would have helped if {1} had the foresight to seal the door. ",
					target.FullName, troubledCrewman.SecondNameAndRank
                      )
			);
		} else {
			troubledCrewman.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(20), 
					String.Format("Looks like I was the first person to see a fully formed portal. " +
						"I sealed the door to {0}. ",
					target.FullName
                      )
				);
			responder.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(30), 
					String.Format("Heading to the {0} to investigate the portal. " +
						"Thankfully, {1} had the foresight to seal the door. ",
					     target.FullName, troubledCrewman.SecondNameAndRank
                      )
				);
		}

		return eventCard;

	}
}
