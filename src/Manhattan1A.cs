/*
 * Builds an event card about crew unease over the mission. Two coin tosses pick the author's two
 * sentences. One randomly ordered crew member other than the author then writes a log entry chosen
 * by a third toss. Nothing but the card text and that log is changed.
 */
using System;
using System.Linq;
using System.Text;

public class Manhattan1A: EventCardTemplate
{
    public Manhattan1A()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"The crew have some of idea about the mission. But some aren't happy about the potential consequences. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I can't say that the crew is completely on board for this mission. Several are starting to voice their concerns. ");
        }



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"As long as they keep their voices quiet, we should be ok. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"If they start actively challenging me, I'll need to take action. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        // At least one available crew member besides the author is required. First() throws if the
        // filtered list is empty.
        var chattyCrewMember = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList().First();

        if (Coin.Toss())
        {
            chattyCrewMember.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"I'm not sure where I stand on this mission. This kind of research is always risky. ");
        }
        else
        {
            // This branch names the author and uses the author's pronoun twice: title-cased at the
            // start of a sentence and unchanged in the middle.
            chattyCrewMember.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{card.Author.SecondNameAndRank} had a word to some of the crew. {StringUtilities.StringToTitleCase(card.Author.HeSheIt())} isn't going to stand for anyone questioning the mission. I wish {card.Author.HeSheIt()} would give us more details, otherwise we'll just fill in the blanks ourselves. ");
        }



        return card;
    }
}
