/*
 * Reports unknown life signs aboard a ship through three sentences, each picked by Coin.Toss
 * between two lines. It closes with a crew log by the first non-author crew member. That log
 * either supports the author's call for an assault team with a caution about the hull, or proposes
 * a stealthier squad.
 */
using System;
using System.Linq;
using System.Text;

public class Distress1BA : EventCardTemplate
{
    public Distress1BA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // The author is excluded so the log talks about the author. First throws if no one else is
        // present.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Three tosses give eight texts. For example, false, true, false reads external damage,
        // then energy pulses, then the assault team line.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"Something is on the ship. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"There's some external damage and we're picking up some odd signals. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"There are signs of life, but they don't match anything in our database. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"There are strange energy pulses and unusual biological readings. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"I've ordered a security team to suit up. We have to assume there are hostiles on board. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The assault team is prepared. They'll need to take some heavy weapons. ");
        }

        // The card text is fixed here, before the crew log is written.
        eventCard.EventCardText = paragraphBuilder.ToString();

        if (Coin.Toss())
        {
            // The log opens at Date plus one minute, and the entry is stamped at Date plus twelve
            // minutes.
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"{eventCard.Author.SecondNameAndRank} wants a fully equipped assualt team to investigate the ship. But they'll need to be careful. The ship's hull probably won't cope with too many stray bullets. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants an assault team? What about cloaks and tech suits? A squad of ghosts and hackers could be just as useful, and they're less likely to damage the ship. ");
        }

        return eventCard;
    }
}
