/*
 * Builds an event card about a crew losing enthusiasm. Two independent coin tosses each pick one
 * of two sentences, giving four possible texts. No crew member is selected, no log is written and
 * no location value is changed.
 */
using System;
using System.Text;

public class KillCat2B: EventCardTemplate
{
    public KillCat2B()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();


		if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"I'm starting to lose the crew. They aren't insubordinate, but they're riding a fine line. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I believe I've unwittingly extinguished the enthusiasm that much of the crew had for this mission. ");
        }


        // The second sentence does not depend on the first toss, so any pairing can appear.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"I'm going to give the crew a break. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I think we all need a break. Get to know one another properly. Otherwise, things will only get worse. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        return card;
    }
}
