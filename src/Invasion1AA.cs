/*
 * Writes the defenses card and then changes the ship through one of two outcomes. Accessible rooms
 * and the crew from GetKnownOrAnyCrewMembers are each passed through Shuffle into lists. The first
 * two crew may be named in the text. A separate toss picks whose log is written, and that same
 * toss picks the effect: three sentinels in the three rooms the log names, or security power
 * adjusted by 20.
 */
using System;
using System.Text;
using System.Linq;

/// <summary>
/// How do we beat them
/// </summary>
public class Invasion1AA : EventCardTemplate
{

    public Invasion1AA() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        // The first log branch reads partitions[0] to [2], so that branch needs at least three
        // accessible rooms. The other branch needs two.
        var partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList();
        var underlings = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.CrewAvailable).Shuffle().ToList();

        var person1 = underlings.First();
        // person1 and person2 come from different list positions, so at least two crew are
        // required.
        var person2 = underlings[1];

        if (Coin.Toss())
        {
            text.AppendLine($"We need to get our defenses online. ");
        }
        else
        {
            text.AppendLine($"We don't have enough firepower on our own. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"{person1.SecondNameAndRank} and {person2.SecondNameAndRank} are preparing sentinels in key locations. ");
        }
        else
        {
            text.AppendLine($"I've ordered the crew to set up sentinels throughout the ship. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            // The room names in this log come from the same partitions[0] to [2] that are passed
            // to PlaceSentinel below, so the narrated rooms and the placed sentinels match.
            person1.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} wants to get more sentinels online. We're to put them in {partitions[0].FullName}, {partitions[1].FullName} and {partitions[2].FullName}. Hopefully we can get there in time. ");
            
            //Slam 3 sentinels down in as few turns as possible.
            MissionBuilder.PlaceSentinel(mission.Location, partitions[0], 0, 2);
            MissionBuilder.PlaceSentinel(mission.Location, partitions[1], 0, 2);
            MissionBuilder.PlaceSentinel(mission.Location, partitions[2], 0, 2);
        }
        else
        {
            person2.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"More sentinels? Even if could easily get to {partitions[0].FullName} and {partitions[1].FullName}, I doubt we'd have the power to run them. I'll need to boost power to the security network first. ");
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        }

        return eventCard;
    }
}
