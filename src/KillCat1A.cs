/*
 * Builds an event card about a bored, experienced crew. Two coin tosses each pick one of two
 * sentences for the author's text. A third toss then picks what one other crew member writes in
 * their own log. No location values are changed.
 */
using System;
using System.Linq;
using System.Text;

public class KillCat1A: EventCardTemplate
{
    public KillCat1A()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"I'm fortunate to have an experienced crew, but it may not last long. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I wouldn't call the crew demotivated, though they're certainly not enthusiastic about the mission. ");
        }



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"Perhaps we're too familiar with one another. Same faces, same ship, same job. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I suspect half the crew will want to move on soon, and I don't blame them. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        // First() needs at least one available crew member besides the author and throws
        // InvalidOperationException on an empty list. Only this one member is taken from the
        // shuffled list.
        var randomWittering = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList().First();

        // For a card at time T, the log opens at T plus 1 minute and the entry is stamped at T
        // plus 12 minutes.
        if (Coin.Toss())
        {
            randomWittering.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{card.Author.SecondNameAndRank} seems concerned about something. Can't imagine what. We're all working hard, no surprises. Maybe that's the problem. ");
        }
        else
        {
            randomWittering.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"Once this mission is over, I'm requesting a transfer. Or a promotion. Maybe a demotion. Anything would be more interesting than this. ");
        }

        return card;
    }
}
