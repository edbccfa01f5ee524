/*
 * Creates an event card in which a test subject wakes and dies. It drops the card's author from
 * the crew and shuffles the rest. It places a corpse for one member in a preferred room, then
 * writes narrative text and a crew log entry for another member. Coin tosses choose between fixed
 * sentence variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Diseased1BA : EventCardTemplate
{
    public Diseased1BA()
    {
        // One day and three hours, or 27 hours, kept in the inherited TimeToAdd.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // Index 1 needs at least two crew besides the author; with fewer, the list indexer throws
        // ArgumentOutOfRangeException.
        AlienAgentGameModel dead = crewMembers[1];
        AlienAgentGameModel survivor = crewMembers.First();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes =
            new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MORGUE,
            PlacesTemplateManager.PartitionTypes.SICK_BAY
        };

        // Sorting the shuffled list by a bool is stable, so listed room types come first and the
        // random order is kept within each group. Shuffled [A, MORGUE, CELL], with A unlisted,
        // becomes [MORGUE, CELL, A].
        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // First() throws InvalidOperationException when the location has no accessible room.
        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), dead);
        if (Coin.Toss())
        {
            text.AppendLine(
                $"One of the sleepers woke up during the first stage of experiments. ");
        }
        else
        {
            text.AppendLine(
                $"I was told the subjects could not wake up until we triggered it, but I was wrong. ");
        }

        text.AppendLine(
            $"{StringUtilities.StringToTitleCase(survivor.HeSheIt())} woke up, {NumericUtilities.Random(new[] { "blind", "crying", "vomiting" })} and {NumericUtilities.Random(new[] { "angry", "confused" })}. Said {survivor.HeSheIt()} had done nothing wrong. We tried to restrain {survivor.HimHerIt()}, but {survivor.HeSheIt()} died. ");

        newEvent.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            // The log opens one minute after the card's Date, and its entry is dated twelve
            // minutes after it.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"Apparently our sleepers weren't so sleepy. One of them woke up during the injections. But any result is a good result, right? ");
        }
        else
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"I can't put my finger on it, but some of the crew seem to be more diligent lately. ");
        }

        return newEvent;
    }
}
