/*
 * Builds an event card about the crew's renewed motivation near the end of a tour. Two independent
 * coin tosses each choose one of two sentences, and the result becomes the card text. There are no
 * crew picks, logs or location changes.
 */
using System;
using System.Text;

public class KillCat3: EventCardTemplate
{
    public KillCat3()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"The past week has tested us, but the crew is starting to seem eager again. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"It might be just me, but the crew seem more motivated now than they have all week. ");
        }



        // Either closing sentence can follow either opening sentence, giving four possible card
        // texts.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"We're due to leave the sector shortly. I hope this keeps up until the tour is over. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"We have a few more missions up our sleeves, so let's hope we can keep it up. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        return card;
    }
}
