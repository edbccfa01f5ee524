/*
 * Builds the event card reporting the salvage team's result, then gives one crew member other than
 * the author a log entry doubting that the crash was accidental. Coin.Toss calls independently
 * choose the salvage line, the follow-up line and the log text. That crew member is named in the
 * card only when the second toss comes up false, but writes the log on every path.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite2A : EventCardTemplate
{
    public CrashSite2A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Only the first crew member of the shuffled, author-free list is taken. First throws if
        // the author is the only available crew member.
        var firstInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList()
                                          .First();

        if(Coin.Toss())
        {
            sb.AppendLine($"The salvage team have done all they can. Unfortunately, they couldn't find the ship's log. We're bringing some of the containers up to the ship. ");
        }
        else
        {
            sb.AppendLine($"The salvage team were unable to find anything of note, other than those impenetrable containers. The ship's scanners are more powerful and should be able penetrate the hull. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"But there's something not quite right about this. We were in the vicinity - why was there no distress call? If only we could have found a ship's log. ");
        }
        else
        {
            // The pronoun starts a sentence once, so it goes through SentenceToTitleCase there,
            // and it is used unchanged mid-sentence.
            sb.AppendLine($"{firstInOrder.SecondNameAndRank} pointed out something about the angle of impact. {firstInOrder.HeSheIt().SentenceToTitleCase()} isn't being specific, but I'm getting the sense that {firstInOrder.HeSheIt()} doesn't think it was an accident. ");
        }

        eventCard.EventCardText = sb.ToString();

        // Log opened at one minute, entry at twelve minutes after the card's date. For example,
        // 14:00 gives 14:01 and 14:12.
        if (Coin.Toss())
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm guessing that the ship didn't crash, nor was it attacked. It looks like someone intended to hit the asteroid. ");
        }
        else
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Nothing indicates any sort of battle. And if the ship was in trouble, why was there no distress call? Why are the ship's logs missing? ");
        }

        return eventCard;
    }
}
