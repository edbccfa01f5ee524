/*
 * Builds an event card, one hour twenty minutes of TimeToAdd, in which the author's first
 * subordinate leads a detail that traps the creature. The creature is described from the domain's
 * FinalEnemyTemplate: its first size and composition entries, the body part with the largest
 * second bound, and two shuffled attributes. A third attribute goes into the officer's own crew
 * log. That way the log never repeats what the card says.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class WH2BA : EventCardTemplate
{
    public WH2BA()
    {
        TimeToAdd = new TimeSpan(0, 1, 20, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        // The ordering prefers SMALL and then MEDIUM partitions, but the pick is then taken at
        // random from the whole ordered sequence.
        PartitionGameModel partition = NumericUtilities.Random(mission.Location.Partitions.Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM));

        StringBuilder event_card_text = new StringBuilder();

        // First() throws if the author has no subordinates for GetSubordinates(true).
        AlienAgentGameModel characterOfficer = event_card.Author.GetSubordinates(true).First();
        IEnumerable<AlienAgentGameModel> members_of_security_team = mission.Location.CrewAvailable.Where(c => c != event_card.Author && c != characterOfficer).Shuffle().ToList().Take(2);

        event_card_text.Append($"I sent {characterOfficer.SecondNameAndRank} to form a security detail and, if possible, try to capture the thing. ");

        AlienAgentGameModel last_victim = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != event_card.Author));

        var threat_template = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        // The first dictionary entry is used as is, with no weighting applied.
        string threat_size = threat_template.bodySizeWeights.First().Key.name;
        string threat_composition = threat_template.bodyCompositionWeights.First().Key.name;
        // The parts are ranked by index 1 of their bounds. For example, parts with [1,2] and [0,4]
        // give the second, and the text then reads "it has 4 ..." with that part's name.
        var threat_notable_bodypart = threat_template.bodyPartsMinMax.OrderByDescending(kvp => kvp.Value[1]).First();

        // Each random array here holds a single option, so the phrasing is fixed.
        event_card_text.AppendLine($"They tracked it into {partition.FullName} and trapped it. {NumericUtilities.Random(new[] { "It's a " + threat_size.ToLower() + ", " + threat_composition.ToLower() + " creature" })}. {new[] { $"Notably, it has {threat_notable_bodypart.Value[1]} {threat_notable_bodypart.Key.name.ToLower()}" }[0]}.");

        // The keys are distinct attributes, and ElementAt(0), (1) and (2) need at least three of
        // them, otherwise an ArgumentOutOfRangeException is thrown.
        List<AgentTemplate.Attributes> abilities = threat_template.AttributeBiases.Keys.Shuffle().ToList();
        string threat_ability_1 = EventCardHelpers.GetFormalVAWGBiasDescription(abilities.ElementAt(0), threat_template);
        string threat_ability_2 = EventCardHelpers.GetFormalVAWGBiasDescription(abilities.ElementAt(1), threat_template);

        event_card_text.AppendLine($"Though they didn't have much time to study its behaviour, it seems {threat_ability_1} and {threat_ability_2}. ");

        event_card.EventCardText = event_card_text.ToString();


        CrewLog cOfficer_log = characterOfficer.OpenCrewLog(event_card.Date.AddMinutes(2));
        // Index 2 is used so that the informal description never repeats either ability stated on
        // the card.
        cOfficer_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"I guess I'll go down as the first person to see one of those things and live to tell the tale. Didn't get a good look at it, but it seemed {EventCardHelpers.GetInFormalVAWGBiasDescription(abilities.ElementAt(2), threat_template)}. ");

        return event_card;
    }
}
