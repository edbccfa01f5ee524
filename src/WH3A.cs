/*
 * Builds the card where half the crew is dead and one of two countermeasures is chosen on an even
 * chance. The first is more signal dampening, which triples the signal-damp security factor. The
 * second is more sentinels, which here changes only the text. A crew member drawn with Random
 * writes a log entry reacting to whichever measure was chosen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class WH3A : EventCardTemplate {

	public WH3A() {
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
		EventCard eventCard = new EventCard(mission, this, predecessorEvent);

		StringBuilder sb = new StringBuilder();

		List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
			);

		sb.Append(String.Format("Half the crew is dead. " + 
			"These damn portals are everywhere. " +
			"We're being invaded. The crew won't hold out for much longer. " +
			"A few have even tried to escape through the portals, preferring that to certain death. "
			));

		// Range(0,2) returns 0 or 1, so each branch has a one-in-two chance. The same bool drives
		// the text, the factor change and the log entry.
		bool signalDampOrSentinels = UnityEngine.Random.Range(0,2)==0;

		sb.AppendLine(String.Format("If we can {0}. " +
			"It's our only chance. ",
			signalDampOrSentinels ? "ramp up the signal dampening it may break whatever is causing the wormholes to lock onto us" : "get more sentinels online, we could pick them off and thin them out"
			));

		if (signalDampOrSentinels) {
			int signalDamp = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];
			// The current signal-damp value is passed tripled, along with 20 and 80; 25 goes in as
			// 75.
			mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, (signalDamp*3), 20, 80);
		}

		eventCard.EventCardText = sb.ToString();

		// Unlike the other portal cards, this draw does not exclude the author. The log opens two
		// minutes after the card, and its entry is dated ten minutes after it.
		CrewLog log = mission.Location.CrewAvailable.Random().OpenCrewLog(eventCard.Date.AddMinutes(2));

		if (signalDampOrSentinels) {
			log.LoadLogEvent(eventCard.Date.AddMinutes(10), 
				String.Format("{0} ordered that we increase signal dampening. " +
					"Maybe it will mess with the portals, but it'll definitely make it hard " +
					"send out a distress call. ",
					eventCard.Author.SecondNameAndRank
                   )
			);
		} else {
			log.LoadLogEvent(eventCard.Date.AddMinutes(10), 
				String.Format("{0} deployed more sentinels. " +
					"It might have been better boost the signal dampening - stop the portals before they appear. ",
					eventCard.Author.SecondNameAndRank
                    )
			);
		}

		return eventCard;
	}

}
