using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Story card that boosts door security.
/// </summary>
public class Invasion2B : EventCardTemplate
{
    public Invasion2B() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList(); // use only accessible partitions (no corridors or bulkheads)
        // Tolerates fewer than two crew, since neither first nor second is used
        // afterwards.
        List<AlienAgentGameModel> knownCrewmembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable); // get all crew (other than author) that is either known by narrator, or any crew if it's not known by author
        AlienAgentGameModel first = knownCrewmembers.FirstOrDefault();
        var second = knownCrewmembers.ElementAtOrDefault(1);

        if (Coin.Toss())
            sb.AppendLine($"They're tearing the ship apart. Soon they'll get to us. ");
        else
            sb.AppendLine($"It won't be long until they get to us. We're running out of options. ");
        
        if(Coin.Toss())
            sb.AppendLine($"I'll try to buy some time by boosting power to the doors. ");
        else
            sb.AppendLine($"If the doors can hold out a little longer, we might stand a chance. ");

        eventCard.EventCardText = sb.ToString();

        // Door lock security rises by 30, the largest single adjustment among these cards.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 30);

        return eventCard;
    }
}
