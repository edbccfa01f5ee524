/*
 * Builds a mission's opening event card from helper calls. It adds an opening line for the author,
 * the mission purpose for its sector, location and campaign category, and the crew status followed
 * directly by the author's subordinate relationships.
 */
using System;
using System.Text;

public class Manhattan0: EventCardTemplate
{
    public Manhattan0()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard generatedEvent = new EventCard(mission,this,predecessorEvent);
        var textBuilder = new StringBuilder();
        generatedEvent.EventCardText = textBuilder.ToString();

        textBuilder.AppendLine(MissionBuilder.GetOpeningLine(generatedEvent.Author, mission.Location));
        textBuilder.AppendLine(MissionBuilder.GetGeneralMissionPurpose(mission.Location.sector, mission.Location,mission.Campaign.AssignedCategory));
        textBuilder.AppendLine($"{EventCardHelpers.GetCrewStatus(mission.Location)}{EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(generatedEvent.Author, mission.Location)}");
        // The card text is taken from the builder after all three lines are appended.
        generatedEvent.EventCardText = textBuilder.ToString();
        return generatedEvent;
    }
}
