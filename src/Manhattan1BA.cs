/*
 * Builds a card reporting either a faulty piece of tech or power fluctuations near a room, adds a
 * log from the crew member named, and always raises atmosphere power. One crew member is chosen
 * before any text is written. That lets the same person be named in the card and write the log.
 * The room list puts medical labs, cargo holds, storerooms and weapon labs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan1BA : EventCardTemplate
{
    public Manhattan1BA()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        // The stable OrderByDescending keeps shuffled order inside each group. For example, with
        // two priority rooms and three others, First returns whichever priority room the shuffle
        // put earlier.
        List<PartitionGameModel> appropriatePartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        string lieAboutTech = MissionBuilder.GetRandomTechJargon(true);
        PartitionGameModel partitionInQuestion = appropriatePartitions.First();

        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel aboutCrewMember = crewMembers.First();


        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"{aboutCrewMember.SecondNameAndRank} reported that the {lieAboutTech} is malfunctioning. ");
        }
        else
        {
            stringBuilder.AppendLine($"We picked up some odd power fluctations near the {partitionInQuestion.FullName}. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"I can't say I'm disappointed by the delay. ");
        }
        else
        {
            stringBuilder.AppendLine($"This might cause some contamination, so we'll need to boost life support. ");
        }

        newEvent.EventCardText = stringBuilder.ToString();



        if (Coin.Toss())
        {
            // The author's pronoun is title-cased because it opens the second sentence.
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"I told {newEvent.Author.SecondNameAndRank} about the {lieAboutTech}. {StringUtilities.StringToTitleCase(newEvent.Author.HeSheIt())} seemed strangely ambivalent about it. ");
        }
        else
        {
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"I've taken the {lieAboutTech} offline. I'll need to increase power to life support to clear the air. ");
        }

        // This sits outside both tosses, so atmosphere power rises by 20 whichever lines were
        // chosen.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);

        return newEvent;
    }
}
