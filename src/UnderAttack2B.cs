using System;
using System.Linq;
using System.Text;

/// <summary>
/// Follow-up card in which the drone's signal is traced to a battle site and salvageable cargo is
/// found.
/// </summary>
public class UnderAttack2B : EventCardTemplate
{
    public UnderAttack2B()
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


        // Throws unless at least one non-author crew member is available, because First() is read.
        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();
        var crewPresident = crewAvail.First();
        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"We don't know the contents of the message yet. But we know its destination. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"The signals are heavily encrypted, but we know where the receiver was located. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"But it looks like something got here before us. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"But whoever got that message is no longer around. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"It's a warzone. Looks like a small fleet of ships was destroyed. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"Some kind of battle took place. If the drone was sent from here, then its controllers are long gone. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"I've sent out some shuttles to examine the debris. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"It'll take a while to sift through the debris. But there must be something here that can tell us what's going on. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"It looks like there's some cargo we can salvage. It's curiously still intact. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"Some of the cargo is curiously still intact. Even more mysterious is that we can't seem to scan it. ");
        }

        newEvent.EventCardText = textBuilder.ToString();
        // Not used; only crewPresident writes a log in this card, so a second crew member is
        // optional.
        var crewLeadAttacker = crewAvail.ElementAtOrDefault(1);
        if (Coin.Toss())
        {
            // Exactly one log entry, at 12 minutes; the text is already set above.
            var log1 = crewPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"We're bringing some of the cargo on board. Maybe it'll tell us what's going on here. ");
        }
        else
        {
            var log1 = crewPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"I'm glad we missed this fight. But it feels weird sifting through the carnage like this. ");
        }

        return newEvent;
    }
}
