/*
 * Builds an opening event card from a standard opening line, one of two randomly chosen mission
 * descriptions, a crew status summary, and a comparison of the author's subordinate relationships
 * with the whole crew.
 */
using System;
using System.Linq;
using System.Text;

public class Trans0 : EventCardTemplate
{
    public Trans0()
    {
        // One day and three hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder log = new StringBuilder();
        log.AppendLine(MissionBuilder.GetOpeningLine(thisCard.Author, mission.Location));

        if (Coin.Toss())
        {
            // The sector coordinate is concatenated into the format string before formatting, so
            // {0} is the only placeholder filled by Format.
            log.AppendLine(string.Format("We're travelling to sector " + mission.Location.sector.Coord + " to conduct some {0} research. ",
                NumericUtilities.Random<string>(new string[] { "genetic", "biological", "medical" })
                ));
        }
        else
        {
            log.AppendLine(string.Format("We're due to receive a further briefing from central command about our research mission, " +
                "but for now the crew will be conducting routine {0} research. ",
                NumericUtilities.Random<string>(new string[] { "medical", "biological" })
                ));
        }

        // Both helper results are joined onto one line ahead of the closing remark.
        log.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location)
            + EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(thisCard.Author, mission.Location)
            );
        log.AppendLine("Despite that, the crew seem unconvinced about our mission. I'll need to keep on top of this. ");

        thisCard.EventCardText = log.ToString();

        return thisCard;

    }

}
