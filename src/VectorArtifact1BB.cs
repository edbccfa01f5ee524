/*
 * Writes the card where an affected crew member locked themselves in a room, then adjusts doors
 * and security to match. One partition is drawn from rooms and corridors. It is reused in the card
 * text and in whichever log the toss selects, so every mention names the same place. The doors
 * around that partition are first set to open and then given the value 15. After that, the
 * ship-wide DOOR_LOCKS factor is raised by 20, matching the boosted door security the text
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// We need to study these things
/// </summary>
public class VectorArtifact1BB : EventCardTemplate
{

    public VectorArtifact1BB() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    /// <summary>
    /// Each element should have an end person reacting (ideally one discussing something with someone else)
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        
        var partitionsPreferred = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD ,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            
        };
        var partition = mission.Location.PartitionsAccessibleRoomsAndCorridors.Random();

        var text = new StringBuilder();
        // crew excludes the author, and person and other need at least two entries.
        var crew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var person = crew.First();
        var other = crew[1];

        text.AppendLine($"Well, we still don't know much about the artifacts, other than they seem to have a strange effect on some crew members. {person.SecondNameAndRank}, who was assisting the research team, had some kind of episode. Locked {person.HimselfHerselfItself()} in {partition.FullName}. Security subdued {person.HimHerIt()}, but not easily. ");
        text.AppendLine($"It must be related to the artifact. We can't have the crew overriding the security and locking themselves in rooms. I've boosted door security just in case. ");

        eventCard.EventCardText = text.ToString();

        // Only one log is written: the toss picks either the bystander's account or the affected
        // person's own.
        if (Coin.Toss())
        {
            other.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"So {person.SecondName} decided to lock {person.HimselfHerselfItself()} in {partition.FullName}. It was easy enough to get into, but {eventCard.Author.SecondNameAndRank} ordered us to boost door security anyway. ");
        }
        else
        {
            person.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"I don't know what came over me. I just panicked. I don't remember it, but {other.SecondNameAndRank} said I locked myself in {partition.FullName}. ");
        }



        // Both door calls target the partition named in the text. The state overload runs before
        // the numeric overload.
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partition, HackableStates.OPEN);
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partition, 15);
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);

        return eventCard;
    }
}
