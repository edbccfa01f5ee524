/*
 * Writes the communications-failure card and lowers the signal dampening. Two tosses assemble the
 * card text. A third toss picks whether the first crew member logs agreement with the author or
 * the second logs doubt. Both branches then call AdjustSecurity on SIGNAL_DAMP with -40, so the
 * toss changes only the log, not the effect.
 */
using System;
using System.Text;
using System.Linq;

/// <summary>
/// More support
/// </summary>
public class Invasion1AB : EventCardTemplate
{

    public Invasion1AB() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        // The crew are put into a list after Shuffle. person1 and person2 need at least two
        // entries, otherwise First or the indexer throws.
        var underlings = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.CrewAvailable).Shuffle().ToList();

        var person1 = underlings.First();
        var person2 = underlings[1];

        if (Coin.Toss())
        {
            text.AppendLine($"Damn communications are down. ");
        }
        else
        {
            text.AppendLine($"We're struggling to coordinate. Comms are down again. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"Our signal dampeners might be malfunctioning. ");
        }
        else
        {
            text.AppendLine($"Might be due to interference from our signal dampeners. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            // The author's pronoun is title-cased because it begins a sentence in the log text.
            person1.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"There's too much static in the comms. {eventCard.Author.SecondNameAndRank} thinks it might be the signal dampeners. {eventCard.Author.HeSheIt().StringToTitleCase()} wants to lower their power. ");

            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -40);
        }
        else
        {
            person2.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"I don't know about this. Just because the comms are dropping out, doesn't mean we should be tampering with the signal dampeners. ");
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -40);
        }

        return eventCard;
    }
}
