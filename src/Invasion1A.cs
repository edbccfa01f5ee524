/*
 * Writes the contain-or-retreat card and one crew reaction. A list comes from
 * MissionBuilder.GetKnownSubordinatesOrAny for the author and the available crew. Its first entry
 * is named in the card text, and its first two entries are candidates for the log entry. A final
 * Coin.Toss decides whether the first person logs support for fighting or the second person logs a
 * call to retreat, so exactly one log is written.
 */
using System;
using System.Text;
using System.Linq;

/// <summary>
/// Fight vs Flight is needed
/// </summary>
public class Invasion1A : EventCardTemplate
{

    public Invasion1A() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        // The list is used in the order it is returned. First() throws on an empty result, and
        // underlings[1] needs at least two entries.
        var underlings = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable);

        var person1 = underlings.First();
        var person2 = underlings[1];

        if (Coin.Toss())
        {
            text.AppendLine($"{underlings.First().SecondNameAndRank} suggested we try and contain them. ");
        }
        else
        {
            text.AppendLine($"I ordered {underlings.First().SecondNameAndRank} to round up a few fire teams to try and contain them. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"This seems like the best strategy for now. ");
        }
        else
        {
            text.AppendLine($"I'm not sure it's possible, but we'll be sitting ducks if we retreat. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            person1.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(
                eventCard.Date.AddMinutes(12),
                $"{eventCard.Author.SecondNameAndRank} wants us to take the fight to them. Better than sitting around waiting to die. ");
        }
        else
        {
            person2.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(
                eventCard.Date.AddMinutes(12),
                $"This is madness. We should retreat, regroup and coordinate a proper strategy. ");
        }

        return eventCard;
    }
}
