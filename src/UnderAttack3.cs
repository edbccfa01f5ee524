using System;
using System.Linq;
using System.Text;

/// <summary>
/// Closing card of the attack line: two coin-tossed sentences and no crew logs or ship changes.
/// </summary>
public class UnderAttack3 : EventCardTemplate
{
    public UnderAttack3()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random
        var newEvent = new EventCard(mission, this, predecessorEvent);

        var textBuilder = new StringBuilder();

        // First() still throws when no crew other than the author is available, even though no log
        // uses the result.
        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();
        var crewPresident = crewAvail.First();
        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"I contacted Command and they've ordered us to secure the cargo. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"We'll need to secure the cargo. But damn if we aren't all curious about what's inside. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"We're still trying to decode that signal. We don't know who it was for, but it looks like they were trying to warn someone about us. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"That signal we picked up is still a mystery. We should send it to Command, but I'll see if we can extract some information first. ");
        }

        newEvent.EventCardText = textBuilder.ToString();
        return newEvent;
    }
}
