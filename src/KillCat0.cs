/*
 * Builds a mission's opening event card from helper calls. It adds an opening line for the author,
 * the mission's general purpose for its sector, location and campaign category, and a crew status
 * line.
 */
using System;
using System.Text;

public class KillCat0: EventCardTemplate
{
    public KillCat0()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard generatedEvent = new EventCard(mission,this,predecessorEvent);
        var textBuilder = new StringBuilder();
        textBuilder.AppendLine(MissionBuilder.GetOpeningLine(generatedEvent.Author, mission.Location));
        textBuilder.AppendLine(MissionBuilder.GetGeneralMissionPurpose(mission.Location.sector, mission.Location,mission.Campaign.AssignedCategory));
        // The crew status and the author's subordinate relationships are joined with no separator
        // into one line.
        textBuilder.AppendLine($"{EventCardHelpers.GetCrewStatus(mission.Location)}{EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(generatedEvent.Author, mission.Location)}");
        generatedEvent.EventCardText = textBuilder.ToString();

        return generatedEvent;
    }
}
