/*
 * Describes a quiet ship with heavily powered security in three sentences, each picked by
 * Coin.Toss between two fixed lines. A final toss chooses a crew log by the first non-author crew
 * member. That log either agrees that the security system needs decrypters or argues for preparing
 * for anything.
 */
using System;
using System.Linq;
using System.Text;

public class Distress1AB : EventCardTemplate
{
    public Distress1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // The author is left out so the log speaks about the author. First needs at least one
        // other crew member, or it throws.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Three tosses give eight text combinations. For example, true, false, true gives the
        // lifeless line, the no-life-signs line and the tech suits line.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The ship seems lifeless, but there's a lot of power running to the security system. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"Aside from the overpowered security systems, the ship looks quiet. No signs of damage or conflict. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"We're not detecting any hostiles, but the ship's security system may be interfering with our signals. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"There are no life signs, but the security system could be trouble. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"I've ordered a team to suit up. We'll need some tech suits for this mission. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The away team is prepared. They'll need to take some hacking equipment. ");
        }

        // All three sentences are in the builder before its text is stored.
        eventCard.EventCardText = paragraphBuilder.ToString();

        if (Coin.Toss())
        {
            // The log opens one minute after the card's Date, and the entry is timed twelve
            // minutes after it.
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"{eventCard.Author.SecondNameAndRank} thinks the ship's security system could be difficult. The away team will need to take some decrypters. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} is focused too much on the ship's security system. We don't know what else is in there. We should be prepared for anything. ");
        }

        return eventCard;
    }
}
