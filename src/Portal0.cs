/*
 * Builds the mission's opening card from MissionBuilder and EventCardHelpers text. It then adds a
 * log from one subordinate, chosen by how well the author gets on with subordinates overall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal0 : EventCardTemplate
{
    public Portal0()
    {

        TimeToAdd = new TimeSpan(1,3,0,0,0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.AppendLine(MissionBuilder.GetOpeningLine(newEvent.Author, mission.Location));
        stringBuilder.AppendLine(MissionBuilder.GetGeneralMissionPurpose(mission.Location.sector, mission.Location, mission.Campaign.AssignedCategory));
        stringBuilder.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(newEvent.Author, mission.Location));

        newEvent.EventCardText = stringBuilder.ToString();

        // The test is strictly greater than 3: an average of 4 picks the top of the ranked list,
        // while exactly 3 picks the bottom. Either way, ranked needs at least one subordinate.
        bool isFirst = EventCardHelpers.GetAverageSubordinateRelationships(newEvent.Author) > 3;
        List<AlienAgentGameModel> ranked = newEvent.Author.GetFavouriteSubordinates(true);
        AlienAgentGameModel aboutCrew = isFirst ? ranked.First() : ranked.Last();

        // The log opens 20 minutes after the card and its entry is stamped at 30 minutes.
        CrewLog crewMemberLog = aboutCrew.OpenCrewLog(newEvent.Date.AddMinutes(20));
        string log = EventCardHelpers.GetCrewLogHappyToBeHere(aboutCrew, newEvent.Author);
        crewMemberLog.LoadLogEvent(newEvent.Date.AddMinutes(30), log);

        return newEvent;
    }
}
