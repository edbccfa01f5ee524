/*
 * Builds a card in which the crew splits up and the author routes power to life support. Two coin
 * tosses pick one of two sentences each for the card text. A third toss has either the first crew
 * member repeat the order or the second crew member question it in their own log, quoting the
 * author's name and rank. Only text and crew logs are produced; no power or security values
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Invasion1BA : EventCardTemplate
{
    public Invasion1BA() {
        // One day and three hours (TimeSpan days, hours, minutes, seconds).
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList(); // use only accessible partitions (no corridors or bulkheads)
        List<AlienAgentGameModel> knownCrewmembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable); // get all crew (other than author) that is either known by narrator, or any crew if it's not known by author
        AlienAgentGameModel first = knownCrewmembers.First();
        // Throws ArgumentOutOfRangeException if the list holds fewer than two crew, so two
        // qualifying crew besides the author are required.
        var second = knownCrewmembers[1];

        if (Coin.Toss())
            sb.AppendLine($"We were forced to split up. ");
        else
            sb.AppendLine($"We decided to split up. We're too big a target. ");
        
        // Both variants describe the power choice that the crew log below reacts to.
        if(Coin.Toss())
            sb.AppendLine($"But even if we can hold out, we'll start losing power. Life support is a priority right now. ");
        else
            sb.AppendLine($"We need to prioritise. Our security systems have been ineffective, so I'm routing power to life support. It's the only chance we have. ");

        eventCard.EventCardText = sb.ToString();

        // The log entry is given a date twelve minutes after the card's date, passed through the
        // log opened at plus one minute.
        if (Coin.Toss())
        {
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants us to redirect power to life support. ");
        }
        else
        {
            second.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Why are we redirecting power to life support? {eventCard.Author.SecondNameAndRank} should start bringing more sentinels online. ");
        }
        return eventCard;
    }
}
