/*
 * Builds an event card with one line of author text chosen by a single coin toss. It reads no crew
 * members, writes no logs and changes no location values.
 */
using System;
using System.Text;

public class KillCat2A: EventCardTemplate
{
    public KillCat2A()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();


		if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"The crew's getting inspired. I'll need to find a way to tap into this. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"While the crew seem happier, I'll need to keep them focused. ");
        }


        card.EventCardText = cardTextBuilder.ToString();

        return card;
    }
}
