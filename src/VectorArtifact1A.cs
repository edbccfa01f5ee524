/*
 * Generates the quarantine card. It ranks accessible rooms so that storage and lab types come
 * first, words the card text around how many crew have died, and has two non-author crew log the
 * quarantine order. It then changes the ship either by adjusting doors around the top rooms or by
 * raising signal dampening. One coin toss decides both which change is made and what the second
 * crew member's log says, so the two match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class VectorArtifact1A : EventCardTemplate
{
    public VectorArtifact1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random
        var newEvent = new EventCard(mission, this, predecessorEvent);

        var textBuilder = new StringBuilder();

        var priorityTypes = new HashSet<PartitionTypes>
        {
            PartitionTypes.CARGO_HOLD, PartitionTypes.STOREROOM, PartitionTypes.TECH_LAB, PartitionTypes.MEDICAL_LAB, PartitionTypes.WEAPON_LAB
        };
        // Shuffle followed by OrderByDescending on a bool puts rooms of priority types first,
        // since true sorts above false. The ordering is stable, so rooms keep their shuffled order
        // within each group. The text reads priorityRooms[1], so at least two accessible rooms are
        // needed.
        var priorityRooms = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();
        // Dead crew are counted across all crew, not only the available ones. With three dead, the
        // text says "deaths" but names only the first two because of Take(2).
        var deadCrew = mission.Location.Crew.Where(c => c.IsDead).ToList();
        if (deadCrew.Any())
        {
            textBuilder.AppendLine(
                $"The {(deadCrew.Count > 1? "deaths" : "death")} of {deadCrew.Take(2).Select(c => c.SecondName).JoinAsString(",", "and", true, true)} is a reminder of how dangerous this mission has become. I've given the order to quarantine the artifacts in {priorityRooms.First().FullName}, {priorityRooms[1].FullName}, and anywhere else that can be secured. ");
        }
        else
        {
            textBuilder.AppendLine(
                $"While there haven't been any serious tragedies yet, we can't be too complacent. I've given the order to quarantine the artifacts in {priorityRooms.First().FullName}, {priorityRooms[1].FullName}, and anywhere else that can be secured. ");
        }

            //output event text
            newEvent.EventCardText = textBuilder.ToString();

        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();

        // This entry names priorityRooms.First(), the same room the card text lists first.
        crewAvail.First().OpenCrewLog(newEvent.Date.AddMinutes(1))
            .LoadLogEvent(newEvent.Date.AddMinutes(60), $"{newEvent.Author.SecondNameAndRank} ordered me to take one of those things to {priorityRooms.First().FullName} for quarantining. {NumericUtilities.Random(new[] { "Seemed pretty harmless", "Can't explain it, but when I dropped it off, it felt like the room was full of people" })}. ");
        // Reading crewAvail[1] requires at least two non-author crew.
        var crewSecond = crewAvail[1];
        var increaseDoorSecurity = Coin.Toss();
        crewSecond.OpenCrewLog(newEvent.Date.AddMinutes(1))
            .LoadLogEvent(newEvent.Date.AddMinutes(60), $"{newEvent.Author.SecondNameAndRank} wants the things quarantined. We've {(increaseDoorSecurity? "increased door security" : "boosted security's signal detection")} for good measure. ");

        if (increaseDoorSecurity)
        {
            // Take(3) applies the door adjustment of 20 around up to three rooms, priority types
            // first. With fewer rooms, fewer adjustments are made.
            foreach (var partition in priorityRooms.Take(3))
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partition, 20);
        }
        else
            MissionBuilder.AdjustSecurity(mission.Location, SecurityFactors.SIGNAL_DAMP, 20);

        return newEvent;
    }

}
