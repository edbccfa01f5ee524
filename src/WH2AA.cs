/*
 * Builds the card where a crew member other than the author corners the alien in the seventh
 * accessible partition. The description comes from the domain's final enemy template. Its body
 * size and composition names and two attribute biases go into the card text. A third bias goes
 * into the officer's crew log, so the card and the log never repeat a bias.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class WH2AA : EventCardTemplate {

	public WH2AA() {
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
		EventCard eventCard = new EventCard(mission, this, predecessorEvent);

		StringBuilder sb = new StringBuilder();

		List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
			);

		AlienAgentGameModel securityOfficer = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();

		//Adjust domain
		DomainGameEntity domainGameEntity = EntityManager.GetSingleEntityOfType<DomainGameEntity>();
		DomainGameModel domainGameModel = domainGameEntity.GetGameModel<DomainGameModel>();
		AgentTemplate domainCombatant = domainGameModel.FinalEnemyTemplate;

		// First takes the first entry of each weight table, so the weights play no part in the
		// choice.
		string bodySize = domainCombatant.bodySizeWeights.First().Key.name;
		string bodyComposition = domainCombatant.bodyCompositionWeights.First().Key.name;

		// Title-casing the pronoun lets it start a sentence.
		sb.Append(String.Format("{0} cornered it in {1} and sealed it in. " +
			"{2} managed to get a glimpse of the thing, {3}. ",
			securityOfficer.SecondNameAndRank,
			volumesWithBigSpace.ElementAt(6).FullName,
			StringUtilities.StringToTitleCase(securityOfficer.HeSheIt()),
			new string[] {"describing it as a " + bodySize.ToLower() + " " + bodyComposition.ToLower() + " creature"} .Random()
			)
		);

		// Describe bias
		List<AgentTemplate.Attributes> attributes = domainCombatant.AttributeBiases.Keys.Shuffle().ToList();
		string attribute1 = attributes.ElementAt(0).GetFormalVAWGBiasDescription(domainCombatant);
		string attribute2 = attributes.ElementAt(1).GetFormalVAWGBiasDescription(domainCombatant);
		sb.AppendLine(String.Format("It wasn't too long before we subdued it properly. " +
			"A cursory examination showed it be {0} and {1}. ",
			attribute1, attribute2
			));

		eventCard.EventCardText = sb.ToString();

		// The log opens two minutes after the card, and the entry is dated twenty minutes after
		// it.
		securityOfficer.OpenCrewLog(eventCard.Date.AddMinutes(2))
			.LoadLogEvent(eventCard.Date.AddMinutes(20), 
				String.Format("I guess I'll go down as the first person to see one of those things. " +
                    "Didn't get a good look at it, but it seemed {0}. ", 
                 attributes.ElementAt(2).GetInFormalVAWGBiasDescription(domainCombatant)
                 )
			);

		return eventCard;
	}

}
