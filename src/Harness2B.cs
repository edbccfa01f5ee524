/*
 * Builds an event card about the crew starting to speak an unknown language. Two independent coin
 * tosses each pick one of two sentences, giving four possible texts. Only one of these sentences
 * names a crew member. No log entries are written and no location values change.
 */
using System;
using System.Linq;
using System.Text;

public class Harness2B: EventCardTemplate
{
    public Harness2B()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // One non-author crew member is required, or First() throws; the second is optional and
        // does not appear in the text.
        var crewMemberExperimenting = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var crewMemberExperimenting1 = crewMemberExperimenting.First();
        var crewMemberExperimenting2 = crewMemberExperimenting.ElementAtOrDefault(1);

        // If this branch is not taken, the selected crew member is still picked but never appears
        // on the card.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"We had some kind of visitor. It was the body of {crewMemberExperimenting1.SecondNameAndRank}, but not {crewMemberExperimenting1.HisHerIts()} voice. The crew can't help but listen to {crewMemberExperimenting1.HimHerIt()} - myself included. ");
        }
        else
        {
            cardTextBuilder.AppendLine($"There's something happening to the crew. It's like they're starting to speak a new language. ");
        }


        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"It's strange. While I don't know the language, the words are registering somehow. ");
        }
        else
        {
            cardTextBuilder.AppendLine($"It's a mix of words and gibberish. But I can make out that something, or someone, is coming. ");
        }

        // AppendLine adds a line break after each sentence, so the card text holds two lines.
        card.EventCardText = cardTextBuilder.ToString();


        return card;
    }
}
