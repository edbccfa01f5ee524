/*
 * Builds a narrative event card in which the author orders the crew to regroup and retreat. Two
 * coin tosses each pick one of two sentences for the card text. A third toss chooses whether the
 * first or the second crew member from GetKnownSubordinatesOrAny writes a reaction to the order in
 * their own log. Each log call is given the card's date plus one minute for the log and plus
 * twelve minutes for the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Invasion1B : EventCardTemplate
{
    public Invasion1B() {
        // One day and three hours, since the four-argument TimeSpan takes days, hours, minutes and
        // seconds in that order.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<AlienAgentGameModel> knownCrewmembers = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable); // get all crew on mission (other than author)
        AlienAgentGameModel first = knownCrewmembers.First();
        // Indexing throws ArgumentOutOfRangeException when fewer than two crew come back, so the
        // location needs at least two crew who qualify besides the author.
        var second = knownCrewmembers[1];

        if (Coin.Toss())
            sb.AppendLine($"{knownCrewmembers.First().SecondNameAndRank} suggested we retreat. ");
        else
            sb.AppendLine($"I ordered {knownCrewmembers.First().SecondNameAndRank} to coordinate with the crew and retreat to a safe position. ");
        

        if(Coin.Toss())
            sb.AppendLine($"This seems like the best strategy for now. ");
        else
            sb.AppendLine($"I'm not sure it's possible, but I can't allow us to get separated. ");

        // The text is fixed here; the crew log that follows writes to a crew member's log, not to
        // this card.
        eventCard.EventCardText = sb.ToString();

        // Heads gives the first crew member's supportive log; tails gives the second crew member's
        // doubtful one.
        if (Coin.Toss())
        {
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} ordered us to regroup. It's better than the alternative. If we split up, they'll just pick us off. ");
        }
        else
        {
            second.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Looks as though {eventCard.Author.SecondNameAndRank} wants us to just wait until they come for us. Crazy. ");
        }

        return eventCard;
    }
}
