/*
 * Produces the closing crash-site card from two sentences, each chosen by a Coin.Toss between two
 * fixed lines. It writes no crew log.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite3 : EventCardTemplate
{
    public CrashSite3()
    {
        // TimeToAdd is one day and three hours, which is 27 hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Two tosses give four texts. For example, true then false yields the line about the
        // containers being aboard, followed by the line about the message from Command.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The containers are aboard the ship. I wish we knew more about what happened on the site. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The salvage crew have dug up the containers. They'll be on the ship shortly. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"We don't have the means to open them, so we'll need to take them back to Command. The crew seem particularly happy about this. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"Coincidentally, I just received a message from Command to return as soon as possible. I can't see how it would be related to recent events. Nonetheless, the crew seem relieved. ");
        }

        // The builder's text is stored once, after both sentences have been appended.
        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
