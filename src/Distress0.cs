/*
 * Opens a distress mission card with MissionBuilder's opening line for the author and location,
 * then the peripheral mission purpose. A Coin.Toss decides whether a crew status line follows.
 */
using System;
using System.Text;

public class Distress0 : EventCardTemplate
{
    public Distress0()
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
            // Status and subordinate relationships are concatenated into one line, so either both
            // appear or neither does.
            paragraphBuilder.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(eventCard.Author, mission.Location));
        }

        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
