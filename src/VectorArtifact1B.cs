/*
 * Writes the card where the artifacts are taken away for study. The wording depends on whether any
 * crew member is already dead. Accessible rooms are ordered so that cargo hold, storeroom and lab
 * types come first, and the first two are named as study rooms. Two crew other than the author
 * each get a log. One toss drives both the second log and the effect: sentinels in up to three
 * rooms, or signal dampening adjusted by 20.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// We need to study these things
/// </summary>
public class VectorArtifact1B : EventCardTemplate
{

    public VectorArtifact1B() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    /// <summary>
    /// Text should support a few paths:
    /// - if the artifacts caused deaths, the explanation should reflect that.
    /// - Can sentry / security the rooms, or garbage / storage / lab rooms
    /// 
    /// Each element should have an end person reacting (ideally one discussing something with someone else)
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        var partitionsPreferred = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD ,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
        };
        // OrderByDescending is a stable sort on a bool key, so preferred rooms come first and the
        // Shuffle order is kept within each group. For example, [Bridge, Storeroom, Dormitory,
        // TechLab] becomes [Storeroom, TechLab, Bridge, Dormitory]. First() and options[1] need at
        // least two rooms.
        var options = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().OrderByDescending(p => partitionsPreferred.Contains(p.partitionTemplate.partitionType)).ToList();

        var deadVictims = mission.Location.Crew.Where(c => c.IsDead).ToList();

        if (deadVictims.Any())
        {
            // The plural is chosen from the full count, but Take(2) names at most two people, so
            // three deaths still list only two names.
            text.AppendLine($"We can't let the {(deadVictims.Count() > 1 ? "deaths" : "death")} of {deadVictims.Take(2).Select(c => c.SecondName).JoinAsString(",", "and")}, no matter how tragic, stop us from trying to figure out what these things are. Destroying them may have even more adverse effects. We've taken the artifacts to {options.First().FullName} and {options[1].FullName} so we can study them. ");
        }
        else
        {
            text.AppendLine($"The artifacts are certainly mysterious, but we need to prepare ourselves. I've given the order for the artifacts to be taken to {options.First().FullName} and {options[1].FullName} for study. ");
        }

        eventCard.EventCardText = text.ToString();

        //Add in the log events that the crew will see.
        var crew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        crew.First().OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"{eventCard.Author.SecondNameAndRank} ordered me to take one of those things to {options.First().FullName} so we can study it. {NumericUtilities.Random(new[] { "Not sure what the big deal is", "Can't explain it, but when I dropped it off, it felt like it was... hiding something. Very strange." })}. ");

        var other = crew[1];
        // This single toss feeds both the log wording and the branch below, so the second log
        // describes the effect that is actually applied.
        var tossForSentryOrSecurity = Coin.Toss();

        other.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"{eventCard.Author.SecondNameAndRank} wants the things studied. We've {(tossForSentryOrSecurity ? "prepared some sentinels" : "boosted security's signal detection")} for good measure. ");

        if (tossForSentryOrSecurity)
        {
            // Take(3) places one sentinel per room for up to three rooms, or fewer if the list is
            // shorter.
            foreach (var room in options.Take(3))
            {
                MissionBuilder.PlaceSentinel(mission.Location, room, 0, 2);
            }
        }
        else
        {
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
        }
        
        return eventCard;
    }
}
