/*
 * Opens an escape mission card with MissionBuilder's opening line for the author and location,
 * then the peripheral mission purpose. A Coin.Toss decides whether a crew status line is added.
 */
using System;
using System.Text;

public class Escape0 : EventCardTemplate
{
    public Escape0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        paragraphBuilder.AppendLine(MissionBuilder.GetOpeningLine(eventCard.Author, mission.Location));
        paragraphBuilder.AppendLine(MissionBuilder.GetPeripheralMissionPurpose(mission.PeripheralMissionType, mission.Location));

        if (Coin.Toss())
        {
            // Crew status and subordinate relationships are joined into one line, so both appear
            // or neither does.
            paragraphBuilder.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(eventCard.Author, mission.Location));
        }

        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
