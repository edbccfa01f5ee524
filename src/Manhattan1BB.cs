/*
 * Builds a card about the crew doubting the author and picks one crew member to appear in both the
 * text and a log. It then either places sentinels or raises signal damping. The two text tosses
 * only change wording. The third toss, in the log section, decides both the log line and the state
 * change, so the log describes what was done to the ship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan1BB : EventCardTemplate
{
    public Manhattan1BB()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        List<PartitionGameModel> appropriatePartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        string lieAboutTech = MissionBuilder.GetRandomTechJargon(true);
        PartitionGameModel partitionInQuestion = appropriatePartitions.First();


        // The crew member comes from GetKnownSubordinatesOrAny for the author over the available
        // crew; First needs that result to be non-empty.
        AlienAgentGameModel crewMember = MissionBuilder.GetKnownSubordinatesOrAny(newEvent.Author, mission.Location.CrewAvailable, null, true).First();


        if (Coin.Toss())
        {
            // The pronoun is title-cased because it starts the second sentence.
            stringBuilder.AppendLine($"{crewMember.SecondNameAndRank} challenged me outright. {StringUtilities.StringToTitleCase(crewMember.HeSheIt())} said the crew is worried about the mission. ");
        }
        else
        {
            stringBuilder.AppendLine($"The crew is starting to get concerned. Not about the mission, but about me. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"This kind of mission needs strong leadership, and I haven't been as committed as I should. ");
        }
        else
        {
            stringBuilder.AppendLine($"I'll need to reassure them. ");
        }


        newEvent.EventCardText = stringBuilder.ToString();

        

        if (Coin.Toss())
        {
            crewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"That's more like it. {newEvent.Author.SecondNameAndRank} has ordered us to prepare some sentinels. Just a precaution. ");

            // Five calls with identical arguments 0, 2 and true, so the loop bound alone sets how
            // many placements happen.
            for (int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }
        else
        {
            crewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"{newEvent.Author.SecondNameAndRank} says we're getting close to the experimental phase. {StringUtilities.StringToTitleCase(newEvent.Author.HeSheIt())} wants us to boost the signal dampeners. {StringUtilities.StringToTitleCase(newEvent.Author.HeSheIt())} said omething about keeping a lid on things. ");

            // Only this branch raises signal damping, by 20; the sentinel branch leaves it
            // unchanged.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
        }



        return newEvent;
    }
}
