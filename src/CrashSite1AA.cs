/*
 * Builds the event card for identifying the asteroid crash site, then gives three crew members
 * other than the author staggered crew-log entries. All three are taken from one shuffled list.
 * The first names the reporter and writes the log at twelve minutes, the second reacts at
 * twenty-four, and the third writes about scanning the containers at thirty-six. The card text
 * comes only from the three tossed paragraphs, and none of the log text reaches it.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite1AA : EventCardTemplate
{
    public CrashSite1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // The list must hold at least three crew besides the author. First throws
        // InvalidOperationException on an empty list, and the indexes 1 and 2 below throw
        // ArgumentOutOfRangeException when there are fewer than three.
        var crewInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList();

        var firstInOrder = crewInOrder.First();

        if (Coin.Toss())
        {
            // One of the four ship descriptions is chosen and placed into the sentence.
            var shipType = NumericUtilities.Random(new string[] { "a cargo ship", "a freighter", "a mining ship", "a troop transport" });
            sb.AppendLine($"It's {shipType}. One of ours. It crashed here not long ago, but we're not detecting any life signs. ");
        }
        else
        {
            sb.AppendLine($"The wreckage is severe. Even up close, we can't tell what kind of ship it was. But {firstInOrder.SecondNameAndRank} is convinced it was one of ours. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"But not everything was destroyed. Some sealed containers survived intact. Incredibly, they have some kind of functioning power source. ");
        }
        else
        {
            sb.AppendLine($"Interestingly, we're receiving some faint signals. They're coming from the site. Apparently, not everything's been destroyed. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"I can't risking sending the crew down there just yet. Once we know what's inside, we'll send down a salvage team. ");
        }
        else
        {
            sb.AppendLine($"Once we've worked out what's in the containers, we'll send a salvage crew down to try and figure out what's happened. ");
        }

        eventCard.EventCardText = sb.ToString();

        // The first crew member gets the same two log texts CrashSite1A offers, at the same
        // twelve-minute stamp.
        if (Coin.Toss())
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Something crashed into one of the asteroids. Can't get a visual on it yet, but it's not your typical impact zone. ");
        }
        else
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Something struck that asteroid recently. Judging by the debris, I'd say it was only a few days ago. There could be survivors. ");
        }

        // Positions 1 and 2 of the same shuffled list give two more crew, both different from the
        // author and from position 0.
        var secondInOrder = crewInOrder[1];
        var thirdInOrder = crewInOrder[2];

        // Entries are spaced twelve minutes apart by list position, although every log opens at
        // one minute. With a card dated 08:00, the first entry is at 08:12, the second at 08:24
        // and the third at 08:36.
        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"{firstInOrder.SecondNameAndRank} thinks there might be survivors on the asteroid. Is {firstInOrder.SecondNameAndRank} kidding? ");
        }
        else
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"I'd prefer to go down to the surface. Why bring them on board the ship? ");
        }

        if (Coin.Toss())
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"Every time I try to scan one of those containers, I lose the data feed. It's like they have their own security systems. But why? ");
        }
        else
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"It's hard to scan those containers from this distance. They seem to have their own internal security system. They're busting right through my firewalls. ");
        }

        return eventCard;
    }
}
