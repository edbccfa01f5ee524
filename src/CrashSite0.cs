/*
 * Builds an event card whose text opens with a line addressed by the card's author about the
 * mission location, follows with the peripheral mission purpose, and sometimes adds crew details.
 */
using System;
using System.Text;

public class CrashSite0 : EventCardTemplate
{
    public CrashSite0()
    {
        // One day and three hours, the same span every template here sets.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();
        sb.AppendLine(MissionBuilder.GetOpeningLine(eventCard.Author, mission.Location));
        sb.AppendLine(MissionBuilder.GetPeripheralMissionPurpose(mission.PeripheralMissionType, mission.Location));

        // On a true toss the crew-status string and the relationships string are joined into one
        // appended line; on false the card carries only the opening and purpose lines.
        if (Coin.Toss())
        {
            sb.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(eventCard.Author, mission.Location));
        }

        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}
