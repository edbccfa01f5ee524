/*
 * Creates the event card in which the subjects break loose. It places a corpse in a preferred room
 * and writes three narrative lines from independent coin tosses. It then adds 40 sentinels and 20
 * enemies built from the domain's final enemy template to the location. No crew log entry is
 * written, and the text is set before any entities are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Diseased3 : EventCardTemplate
{
    public Diseased3()
    {
        // 27 hours: one day plus three hours, stored in TimeToAdd.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // Here the first shuffled member is bound to dead and the second to survivor.
        // crewMembers[1] still needs two non-author crew, or it throws.
        AlienAgentGameModel dead = crewMembers.First();
        AlienAgentGameModel survivor = crewMembers[1];

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes =
            new HashSet<PlacesTemplateManager.PartitionTypes>
            {
                PlacesTemplateManager.PartitionTypes.CELL,
                PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
                PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
                PlacesTemplateManager.PartitionTypes.TECH_LAB,
                PlacesTemplateManager.PartitionTypes.MORGUE,
                PlacesTemplateManager.PartitionTypes.SICK_BAY
            };

        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // The corpse placed is that of the member at index 1, in the first room of the
        // priority-sorted list.
        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), survivor);

        if (Coin.Toss())
        {
            text.AppendLine(
                $"Our attempts to destroy, or just contain them, have failed. ");
        }
        else
        {
            text.AppendLine(
                $"They've broken free. We now have a serious threat on board. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine(
                $"They're strong, but weaker. We could out try to outsmart them, but they don't seem to go down easily. ");
        }
        else
        {
            text.AppendLine(
                $"We knew of their physical capabilities, but we could not predict how quickly they would adapt. ");
        }

        // The three tosses are independent, giving 2×2×2 = 8 possible narrative texts.
        if (Coin.Toss())
        {
            text.AppendLine(
                $"Worse still, some of the crew appear to be changing. The testing environment wasn't as controlled as it should have been. If they're infected, then this ship is as good as lost. ");
        }
        else
        {
            text.AppendLine(
                $"Fortunately, the crew is motivated. In fact, I've never seen them like this. We may stand a chance. ");
        }

        newEvent.EventCardText = text.ToString();

        // Called 40 times with only the location as argument; where each sentinel goes is left to
        // MissionBuilder.
        for (int i = 0; i < 40; i++)
        {
            MissionBuilder.PlaceSentinel(mission.Location);
        }

        // The template is looked up once before the loop, so all 20 generated enemies share it.
        var enemy = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        for (int i = 0; i < 20; i++)
        {
            MissionBuilder.AddGeneratedEnemy(enemy, mission.Location);
        }

        return newEvent;
    }
}
