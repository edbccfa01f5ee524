/*
 * Builds a distress-call card that names the first non-author crew member as the one who detected
 * the signal. Two tosses set the card wording, and a third toss selects that member's crew log
 * line.
 */
using System;
using System.Linq;
using System.Text;

public class Distress1B : EventCardTemplate
{
    public Distress1B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0); 
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // Filtering on the author before First means the named crew member is never the author. An
        // empty result makes First throw.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Each toss chooses between two fixed sentences, so the card has four possible texts.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"{firstCrewMember.SecondNameAndRank} picked up a distress call. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"All seemed quiet until {firstCrewMember.SecondNameAndRank} picked up a strange signal in the sector. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"We decoded the message, but it was a standard emergency broadcast. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The message was heavily corrupted. We boosted our signals, but still couldn't piece it together. ");
        }

        eventCard.EventCardText = paragraphBuilder.ToString();

        // The same crew member who found the signal writes the log. It is opened one minute after
        // the card's Date, and the entry is stamped twelve minutes after it.
        if (Coin.Toss())
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"We've no choice but to investigate the distress call. Let's hope it's a quiet one this time. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"I hope we're better prepared for this than the last time. We lost the whole squad last time because they didn't take the right gear. ");
        }

        return eventCard;
    }
}
