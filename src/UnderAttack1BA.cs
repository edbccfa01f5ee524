/*
 * Builds one randomized story card: GenerateEvent creates an EventCard linked to the predecessor
 * and fills its text from a chain of independent coin tosses. It then writes crew log entries
 * timed after the card's date. Two crew members other than the card's author are drawn from the
 * location's available crew and reused across the logs; the first gets two entries and the second
 * gets one. The card text is set before any log is written, and the log tosses are separate from
 * the text tosses, so which log variant is chosen does not depend on which card sentences were
 * picked.
 */
using System;
using System.Linq;
using System.Text;

public class UnderAttack1BA : EventCardTemplate
{
    public UnderAttack1BA()
    {
        // TimeToAdd is three hours, because the TimeSpan arguments are days, hours, minutes,
        // seconds and milliseconds.
        TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random
        var newEvent = new EventCard(mission, this, predecessorEvent);

        var textBuilder = new StringBuilder();


        // Removing the author and then shuffling makes index 0 and index 1 the two actors. At
        // least two non-author crew must be available: First() throws on an empty list, and
        // crewAvail[1] throws when only one remains.
        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();
        var attackersPresident = crewAvail.First();
        // Five tosses each pick one of two sentences, and a fixed line closes the text, so the
        // card has 2^5 = 32 possible texts. AppendLine puts each sentence on its own line.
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
                $"They're demanding we hand over our cargo. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"They seem to think we're carrying something special because they want us to jettison something. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"Perhaps they've confused us with someone else. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"We sent them our manifest and asked them to specify exactly what we should hand over. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"If we don't let them board, they'll attack. If worse comes to worst, they'll ram us. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"They charged up their weapons to try and disable our engines, but they couldn't penetrate the shields. ");
        }

        if (Coin.Toss())
        {
            textBuilder.AppendLine(
                $"The fight was over quickly. Their ship took a lot of damage. No life signs detected. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"We took some damage, but they fared the worst. ");
        }

        textBuilder.AppendLine(
            $"I've ordered an away mission to investigate their ship and extract their logs. ");

        newEvent.EventCardText = textBuilder.ToString();

        //spam different logs
        var crewLeadAttacker = crewAvail[1];
        // Every entry opens its log at one minute past the card date and is stamped at 12, 24 or
        // 36 minutes. The entries therefore read in the order president, lead, president.
        if (Coin.Toss())
        {
            var log1 = attackersPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"They were clearly outgunned. Why attack? ");
        }
        else
        {
            var log1 = attackersPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
                $"The fight was over quickly. Their craft is disabled. No life signs detected. Should be a straightforward extraction. ");
        }
        if (Coin.Toss())
        {
            var log2 = crewLeadAttacker.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log2.LoadLogEvent(newEvent.Date.AddMinutes(24),
                $"No signs of life, but we can't be too sure. We'll take some cloaks and scanners. Get in, get out. ");
        }
        else
        {
            var log2 = crewLeadAttacker.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log2.LoadLogEvent(newEvent.Date.AddMinutes(24),
                $"The ship is heavily damaged. Some of the rooms will probably collapse around us. We'll take some personal shields to stop us getting injured. ");
        }

        // The president's log is opened again here for the 36-minute entry. The earlier log1
        // variables are declared inside their if/else blocks and are out of scope at this point.
        if (Coin.Toss())
        {
            var log1 = attackersPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            // This variant names both the second crew member and the author, while the other
            // variant names the ship through mission.Location.Name.
            log1.LoadLogEvent(newEvent.Date.AddMinutes(36),
                $"Got the logs. Luckily {crewLeadAttacker.SecondName} found a hatch near the bridge. {newEvent.Author.SecondNameAndRank} is sending a shuttle. ");
        }
        else
        {
            var log1 = attackersPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
            log1.LoadLogEvent(newEvent.Date.AddMinutes(36),
                $"The logs are a mess. We could only extract data on the last few days. We'll need to decrypt them back on the {mission.Location.Name}. ");
        }

        return newEvent;
    }
}
