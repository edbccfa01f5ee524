/*
 * Builds an event card about a fresh, inexperienced crew. Two coin tosses choose the author's two
 * sentences. A third toss chooses the log entry of one other crew member, and both possible
 * entries name the author. Nothing else in the mission is changed.
 */
using System;
using System.Linq;
using System.Text;

public class KillCat1B: EventCardTemplate
{
    public KillCat1B()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"In some ways, it's unfortunate to have such an inexperienced crew. But they seem enthusiastic about the most mundane things. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"Yet another fresh crew. Feels like a new ship. At least they're motivated. ");
        }



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"Can't imagine why Command insists on rotating the fleet so regularly. It's one thing to give the crew experience, but it takes weeks before they feel comfortable with each other. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I wouldn't mind being rotated to a new ship. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        // This needs one available crew member other than the author. First() throws on an empty
        // list.
        var bottomsOut = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList().First();

        if (Coin.Toss())
        {
            // The log opens one minute after the card's date, and the entry is stamped twelve
            // minutes after it.
            bottomsOut.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"If I didn't know any better, I'd say {card.Author.SecondNameAndRank} was bored senseless. I can't be good for morale. ");
        }
        else
        {
            bottomsOut.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"It's tough working with a crew you've only just met. At least {card.Author.SecondNameAndRank} has a lot of experience with this kind of mission. ");
        }

        return card;
    }
}
