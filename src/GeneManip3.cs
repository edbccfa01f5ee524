/*
 * Builds the event card in which the modified subjects break free, and fills the location with
 * hostile agents. It repeats the sibling setup of picking a doctor and a scientist and placing the
 * scientist's corpse. Three coin tosses compose the card text. It then places 40 sentinels and
 * adds 20 enemies generated from the domain's final enemy template. Unlike the sibling templates,
 * it writes no crew log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip3 : EventCardTemplate
{

    public GeneManip3() : base()
    {
        // One day and three hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Set up of the event to create the initial event card and output string
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();

        // Generating key elements
        List<AlienAgentGameModel> alienAgents = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList();
        // At least two available crew other than the author are required, or First or the index
        // throws.
        AlienAgentGameModel doctor = alienAgents.First();
        AlienAgentGameModel scientist = alienAgents[1];

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MORGUE,
            PlacesTemplateManager.PartitionTypes.SICK_BAY
        };
        var locationList = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>().ToList();
        // Priority partitions sort ahead of the rest, and the stable sort keeps the shuffle's
        // order within each group.
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // First throws on a location with no accessible rooms.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"Our attempts to destroy, or just contain them, have failed. ");
        }
        else
        {
            outputText.AppendLine($"They've broken free. We now have a serious threat on board. ");
        }

        if (Coin.Toss())
        {
            outputText.AppendLine($"They're strong and faster than us. And they're getting smarter by the minute. ");
        }
        else
        {
            outputText.AppendLine($"We knew of their physical capabilities, but we could not predict how quickly they would adapt. " +
                $"They cooperate, they build strategies, and they're coming for us. ");
        }

        // With three independent tosses, there are eight possible card texts.
        if (Coin.Toss())
        {
            outputText.AppendLine($"Worse still, some of the crew appear to be changing. The testing environment wasn't as controlled as it should have been. " +
                $"If they're infected, then this ship is as good as lost. ");
        }
        else
        {
            outputText.AppendLine($"Fortunately, the crew is motivated. In fact, I've never seen them like this. We may stand a chance. ");
        }

        // The text is set before the location is populated, and nothing below reads or changes it.
        myNewEventCard.EventCardText = outputText.ToString();

        // Populating the location with the threat
        for (int i = 0; i < 40; i++)
        {
            // All 40 passes use the same arguments, with one call per pass.
            MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
        }

        // Fetched once, outside the loop, from the single DomainGameEntity, so all 20 enemies
        // below share one template.
        AgentTemplate finalEnemyTemplate = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        for (int i = 0; i < 20; i++)
        {
            MissionBuilder.AddGeneratedEnemy(finalEnemyTemplate, mission.Location);
        }

        return myNewEventCard;
    }
}
