/*
 * Generates the drone version of the attack card: a randomized text from coin tosses, followed by
 * three crew log entries about hacking the disabled craft. Two non-author crew are drawn from the
 * available crew. The first writes the 12- and 36-minute entries and the second writes the
 * 24-minute entry. The text is assigned to the card before the logs are written, and each log toss
 * is independent of the text tosses.
 */
using System;
using System.Linq;
using System.Text;

public class UnderAttack1BB : EventCardTemplate
{
    public UnderAttack1BB()
    {
        // TimeToAdd is one day and three hours, or 27 hours in total, given the TimeSpan argument
        // order of days, hours, minutes, seconds and milliseconds.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random
        var newEvent = new EventCard(mission, this, predecessorEvent);

        var textBuilder = new StringBuilder();


        // Two non-author crew are required. First() throws if none are available, and crewAvail[1]
        // throws if only one is.
        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();
        var attackersPresident = crewAvail.First();
        // There are five two-way tosses plus the fixed closing line, giving 32 possible card
        // texts.
        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"Our pursuers have caught up with us. They won't identify themselves. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"The craft has locked onto us, but so far hasn't attacked. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"The ship won't respond to voice communications. The craft is unmanned. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"Looks like the craft is a drone. There are no life signs on board. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"It wants us to hand over our cargo. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"It wants our classified cargo, but won't specify what. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"It will attack us if we don't comply. It would be foolish - they're completely outgunned. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"It's clearly mistaken us for someone else. Luckily it doesn't have any weapons that could penetrate our shields. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"The fight was over quickly. Their ship took a lot of damage. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"We took some damage, but they fared the worst. ");
        }

        // This closing line is always appended whatever the tosses chose, so every variant
        // mentions the encrypted signals.
        textBuilder.AppendLine(
            $"We'll try and hack its network from here and see if we can find out what it wanted. One thing we know is that it's been sending some heavily encrypted signals to someone. ");

        newEvent.EventCardText = textBuilder.ToString();

        //spam different logs
        var craftPresident = attackersPresident;
        var crewLeadAttacker = crewAvail[1];
        // Each log is opened at the card date plus one minute. Entries are stamped at 12, 24 and
        // 36 minutes, so the second crew member's entry falls between the president's two entries.
        if (Coin.Toss())
        {
            var log1 = craftPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"The drone was clearly outgunned. It must have thought we were worth the risk. ");
        }
        else
        {
            var log1 = craftPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"The fight was over quickly. Their craft was disabled, but the security system is still functional. ");
        }
        if (Coin.Toss())
        {
            var log2 = crewLeadAttacker.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log2.LoadLogEvent(newEvent.Date.AddMinutes(24),
                $"The network is full of Watchers. We're barely getting anywhere. ");
        }
        else
        {
            var log2 = crewLeadAttacker.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log2.LoadLogEvent(newEvent.Date.AddMinutes(24),
                $"The drone's security system is unusually lightweight. A bit of signal damping, but nothing a few firewalls can't fix. ");
        }

        // A fresh OpenCrewLog call is needed because the earlier log1 variables are scoped to
        // their branches.
        if (Coin.Toss())
        {
            var log1 = craftPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(36),
                $"We've extracted some data. The drone had been in constant communication with what looks like a small fleet, but it's heavily encrypted. ");
        }
        else
        {
            var log1 = craftPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(36),
                $"The data is heavily encrypted. But we know it's been in contact with several ships nearby. ");
        }

        return newEvent;
    }
}
