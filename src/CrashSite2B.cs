/*
 * Builds a crash-site event card and one crew log entry. Two Coin.Toss calls each pick one of two
 * fixed sentences for the card text. The log is written by the first crew member other than the
 * author, taken from the location's available crew after Shuffle. Its wording depends on whether a
 * second such member exists.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite2B : EventCardTemplate
{
    public CrashSite2B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // Filtering out the author keeps the log voice separate from the card's writer. First on
        // the next line throws if no other crew member is available.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Two independent tosses give four possible card texts. AppendLine puts a newline after
        // each sentence's trailing space.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The away team have secured some of the containers. Unfortunately, they couldn't find any more information about the site. We're bringing some of the containers up to the ship. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The away team disabled the defensive security systems, but that's about as far as they can go. We're bringing the containers up to the ship. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"I'll need to contact Command. If the containers are worth protecting, why leave them out here? If they're being guarded, why not destroy them? ");
        }
        else
        {
            paragraphBuilder.AppendLine($"It's clear the site was hastily built, but by who? It was built very recently, yet there's dead space all around. ");
        }

        eventCard.EventCardText = paragraphBuilder.ToString();

        // && skips the toss when only one non-author member exists, so a count of 1 always takes
        // the rumour entry. With a count of 3 and a true toss, the member at index 1 is named.
        if (crewAvailable.Count > 1 && Coin.Toss())
        {
            // Indexing [1] needs at least two non-author crew, so this branch is only taken then.
            var secondCrewMember = crewAvailable[1];

            // The log is opened one minute after the card's Date, and the entry is stamped twelve
            // minutes after it. The relative is one of seven words passed to
            // NumericUtilities.Random.
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"I haven't told {eventCard.Author.SecondNameAndRank} yet, but I think this was built by Command itself. {secondCrewMember.SecondName} says {secondCrewMember.HisHerIts()} {NumericUtilities.Random(new[] { "brother", "sister", "cousin", "mother", "father", "uncle", "aunt" })} worked on some kind of salvage operation in a camp just like this. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"The rumour going around the ship is that this is a Command site. Someone discovered something worth keeping, and keeping others out. They'll be back for it. ");
        }

        return eventCard;
    }
}
