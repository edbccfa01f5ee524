/*
 * Builds a card in which the sealed-in crew plan to weaken the invaders by taking power away from
 * life support. Two coin tosses each choose one of two sentences for the card text. A third toss
 * decides whether the first crew member backs the plan or the second warns about the environment
 * suits in their log. The card describes the plan only and changes no power, door or security
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Invasion1BB : EventCardTemplate
{
    public Invasion1BB() {
        // One day and three hours, in TimeSpan's days, hours, minutes, seconds order.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList(); // use only accessible partitions (no corridors or bulkheads)
        List<AlienAgentGameModel> knownCrewmembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable); // get all crew (other than author) that is either known by narrator, or any crew if it's not known by author
        AlienAgentGameModel first = knownCrewmembers.First();
        // Indexing needs at least two crew besides the author, otherwise
        // ArgumentOutOfRangeException is thrown.
        var second = knownCrewmembers[1];

        if (Coin.Toss())
            sb.AppendLine($"The crew is surprisingly organised. ");
        else
            sb.AppendLine($"We've sealed ourselves in and the doors seem to be holding. ");
        
        // Either sentence leads to the power decision that the crew log below comments on.
        if(Coin.Toss())
            sb.AppendLine($"If we can get our environment suits to all the crew, we might be able to lower the life support system and weaken them, if not suffocate them entirely. ");
        else
            sb.AppendLine($"Before we can take the fight to them, we can try and weaken them by routing power away from the life support system. ");

        eventCard.EventCardText = sb.ToString();

        // Heads writes the first crew member's hopeful entry naming the author; tails writes the
        // second crew member's objection.
        if (Coin.Toss())
        {
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants us to rout power away from life support. Maybe it will weaken them enough so we stand a chance. ");
        }
        else
        {
            second.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"If we rout power away from life support, we'll just make ourselves vulnerable. Our environment suits won't last forever. ");
        }
        return eventCard;
    }
}
