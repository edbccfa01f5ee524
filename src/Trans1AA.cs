/*
 * Builds an event card that escalates the crew's demand for answers, with a random crew member
 * other than the author confronting the author. Two independent coin tosses combine into four
 * variants of opening and reaction. The crew member is introduced with name and rank, and the
 * short name is used afterwards. A third toss picks which of two private logs that crew member
 * writes.
 */
using System;
using System.Linq;
using System.Text;

public class Trans1AA : EventCardTemplate
{
    public Trans1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder log = new StringBuilder();

        // Random among available crew other than the author; First throws if nobody qualifies.
        AlienAgentGameModel alien = mission.Location.CrewAvailable.Where(c =>
            c != thisCard.Author
            ).Shuffle().ToList().First();

        if (Coin.Toss())
        {
            log.AppendLine(string.Format("It was bound to happen. {0} asked me straight out what was happening. ",
                alien.SecondNameAndRank
                ));
        }
        else
        {
            log.AppendLine(string.Format("This is starting to get out of hand. {0} says the crew think I'm being secretive. ",
                alien.SecondNameAndRank
                ));
        }

        if (Coin.Toss())
        {
            // Uses SecondName only, since the rank was given in the preceding sentence.
            log.AppendLine(string.Format("Then it turned sour. {0} started making threats, saying the technicians would throw down their tools. ",
                alien.SecondName
                ));
        }
        else
        {
            log.AppendLine(string.Format("{0} stopped short of making a threat, but suggested that he and other crew members " +
                "may just stop working until their actual mission is revealed. ",
                alien.SecondName
                ));
        }

        log.AppendLine(string.Format("Where is that damn briefing from Command? What are we doing out here? "
            ));

        thisCard.EventCardText = log.ToString();

        if (Coin.Toss())
        {
            // The pronouns come from the author, in title case where one starts a sentence. The
            // log is opened one minute after the card, with the entry at twelve minutes.
            alien.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("I asked {0} straight out: what are doing here? {1} had nothing. I believe {2} too. {3}'s just as clueless as we are. ",
                    thisCard.Author.SecondNameAndRank, thisCard.Author.HeSheIt().StringToTitleCase(), thisCard.Author.HimHerIt(),
                        thisCard.Author.HeSheIt().StringToTitleCase()
                    ));
        }
        else
        {
            alien.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("I think I went too far. I may have hinted to {0} that we'll stop work unless {1} tells " +
                "us why we're here. Now I have a security detail shadowing me. ",
                    thisCard.Author.SecondNameAndRank, thisCard.Author.HeSheIt()
                    ));
        }

        return thisCard;

    }

}
