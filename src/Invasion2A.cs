/*
 * Builds a card in which the author, outgunned, brings more sentinels online, and unlike the
 * narrative-only cards it changes the location's state. Two coin tosses pick the card's two
 * sentences, then three sentinels are placed and the sentinel power security factor is raised. No
 * crew log is written, so crew lookups do not depend on how many crew are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Invasion2A : EventCardTemplate
{
    public Invasion2A() {
        // One day and three hours (days, hours, minutes, seconds).
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList(); // use only accessible partitions (no corridors or bulkheads)
        // Unlike sibling cards this list comes from GetKnownOrAnyCrewMembers and is shuffled;
        // neither first nor second is used, so fewer than two entries are tolerated.
        List<AlienAgentGameModel> knownCrewmembers = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.CrewAvailable, null, true).Shuffle().ToList();
        AlienAgentGameModel first = knownCrewmembers.FirstOrDefault();
        var second = knownCrewmembers.ElementAtOrDefault(1);

        // Each coin toss picks one of two sentences, giving four possible card texts.
        if (Coin.Toss())
            sb.AppendLine($"They're all over the place. We're losing ground. ");
        else
            sb.AppendLine($"They're everywhere. We're outgunned and we've got nowhere to hide. ");

        if (Coin.Toss())
            sb.AppendLine($"Only thing left is to try and get as many sentinels online as possible. ");
        else
            sb.AppendLine($"If we can boost the sentinels, we might stand a chance. ");

        eventCard.EventCardText = sb.ToString();

        // Three separate PlaceSentinel calls with the same arguments.
        for (int i = 0; i < 3; i++)
            MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
        // Raises SENTINEL_POWER by 20 after the sentinels are placed, matching the text's promise
        // to boost them.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, 20);

        return eventCard;
    }
}
