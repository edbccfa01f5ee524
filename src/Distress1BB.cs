/*
 * Describes a badly damaged ship in three sentences, each chosen by Coin.Toss between two fixed
 * lines. It ends with a log by the first non-author crew member. That log either recommends
 * defensive gear or welcomes the chance to try defensive fields.
 */
using System;
using System.Linq;
using System.Text;

public class Distress1BB : EventCardTemplate
{
    public Distress1BB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // Without the author in the list, the log can refer to the author in the third person.
        // First needs one remaining member, or it throws.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Three independent tosses yield eight card texts. For example, true, true, true gives
        // critical state, falling apart and the careful security team.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The ship is in a critical state. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"That ship has taken a beating. Structural integrity is low. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"It looks like it could fall apart any moment. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"We're getting strange readings from it, too. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"I've ordered a security team to suit up. But they'll have to be careful not to damage the ship. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The assault team is prepared. They'll need to take some light weapons to avoid doing any further structural damage. ");
        }

        // The text is stored after all three sentences have been appended.
        eventCard.EventCardText = paragraphBuilder.ToString();

        if (Coin.Toss())
        {
            // The entry is stamped twelve minutes after the card's Date, in a log opened one
            // minute after it.
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"{eventCard.Author.SecondNameAndRank} wants an assault team to investigate. We should suit them up with some defensive gear. Any wrong move and the ship would explode. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"The assault team is ready. It's a good chance to try out our new defensive fields. We can even throw them onto hostiles to slow them down. And at least they won't damage that ship any further. ");
        }

        return eventCard;
    }
}
