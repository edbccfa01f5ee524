/*
 * Builds an event card about two crew members neglecting their shifts, with a third crew member's
 * log describing the author's response. Three non-author crew members come from different
 * positions in the shuffled list. The first two are named on the card and in the log, and the
 * third only writes the log. Three coin tosses choose the two card sentences and the log text.
 */
using System;
using System.Linq;
using System.Text;

public class KillCat1BB: EventCardTemplate
{
    public KillCat1BB()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // Reading index 2 needs at least three available crew members besides the author, or it
        // throws.
        var lovelyJubbly = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var theirInQuestion = lovelyJubbly.First();
        var byTheNetties = lovelyJubbly[1];
        var reported = lovelyJubbly[2];

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"I'm getting too old for this. {theirInQuestion.SecondNameAndRank} and {byTheNetties.SecondNameAndRank} were late to their shift today. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"Apparently, the job is optional for some. {theirInQuestion.SecondNameAndRank} and {byTheNetties.SecondNameAndRank} seem to be coming and going as they please. ");
        }



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"I don't know why, exactly. But the whispers from the rest of the crew tell me all I need to know. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"There are protocols for this. I'll need to speak to them. If only to send a message to the crew. ");
        }



        card.EventCardText = cardTextBuilder.ToString();



        if (Coin.Toss())
        {
            // The author's pronoun is read twice: once through StringToTitleCase at the start of a
            // sentence, and once unchanged mid-sentence.
            reported.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{card.Author.SecondNameAndRank} seems to know about {theirInQuestion.SecondName} and {byTheNetties.SecondName}. {StringUtilities.StringToTitleCase(card.Author.HeSheIt())} doesn't look angry. I'd say {card.Author.HeSheIt()}'s just disappointed. ");
        }
        else
        {
            // The entry is stamped twelve minutes after the card, in a log opened one minute after
            // it.
            reported.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{card.Author.SecondNameAndRank} spoke to {theirInQuestion.SecondName} and {byTheNetties.SecondName} about their relationship. They denied it, but that only made it worse. They've been taken off duty. ");
        }

        return card;
    }
}
