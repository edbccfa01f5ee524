/*
 * Builds an event card in which a crew member steps through a split in the ship and is marked
 * dead. On a freighter, the scene is a cargo hold and the victim is the first crew member who is
 * not the author. Elsewhere, a lab is preferred and crew from research or engineering branches are
 * favoured. The text blames either the cargo or the engines, depending on location type, and is
 * stored on the card. After that, the first available crew member other than the author, if any,
 * logs the sighting.
 */
using System;
using System.Linq;
using System.Text;

public class Portal2b : EventCardTemplate
{
    public Portal2b()
    {
        // Five hours and four minutes.
        TimeToAdd = new TimeSpan(0, 5, 4, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        var isFreighterMission =
            mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        StringBuilder log = new StringBuilder();

        // Both variables are set on each branch and used by the shared text and log below.
        PartitionGameModel witnessedPartition;
        AlienAgentGameModel firstAlien;

        if (isFreighterMission)
        {
            witnessedPartition = mission.Location.Partitions.OrderByDescending(
                p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).FirstOrDefault();
            // First throws if the author is the only crew member.
            firstAlien = mission.Location.Crew.Where(c =>
                c != thisCard.Author
                ).First();
        }
        else
        {
            // Tech labs come first, then weapon labs, then medical labs, then any other partition
            // in original order. The result is null only when there are no partitions.
            witnessedPartition = mission.Location.Partitions.OrderByDescending(
                p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB).
                    ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB).
                        ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.MEDICAL_LAB).FirstOrDefault();
            // Prefers crew other than the author whose branch name contains research or engineer,
            // ignoring case. With no match, the original crew order decides.
            firstAlien = mission.Location.Crew.OrderByDescending(c =>
                c != thisCard.Author
                && (c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer"))
                ).First();
        }

        log.Append(string.Format("The mystery deepens. {0} was in {1} where {2} says {3} saw a kind of split in the ship. " +
            "As impossible as it sounds, the ship's security detected nothing, nor was there any hull breach recorded.", 
            firstAlien.SecondNameAndRank, 
            witnessedPartition.FullName,
            firstAlien.HeSheIt(), firstAlien.HeSheIt()
            )
        );

        // The first pronoun opens a sentence, so it goes through StringToTitleCase.
        log.AppendLine(string.Format("{0} was instructed to leave immediately, but either {1} didn't hear, or ignored the order because {2} entered and never came back. ",
            firstAlien.HeSheIt().StringToTitleCase(), firstAlien.HeSheIt(), firstAlien.HeSheIt()
            ));

        // Marked dead after the text is built; the log below still names this member.
        firstAlien.IsDead = true;

        if (isFreighterMission)
        {
            log.AppendLine(string.Format("Whatever's going on, it appears related to something in our cargo hold. We've sealed all storage areas. "));
        }
        else
        {
            log.AppendLine(string.Format("Whatever's going on, it appears related to our new engine technology. The engines are now off limits. "));
        }

        thisCard.EventCardText = log.ToString();

        // Draws from CrewAvailable rather than Crew, and a null result skips the log entirely.
        var crewWhoReported = mission.Location.CrewAvailable.Where(c => c != thisCard.Author).FirstOrDefault();

        if (crewWhoReported != null)
        {
            CrewLog theCrewLog = crewWhoReported.OpenCrewLog(thisCard.Date.AddMinutes(1));
            // The entry is stamped five minutes after the card, and the log is opened at one
            // minute.
            theCrewLog.LoadLogEvent(thisCard.Date.AddMinutes(5),
                string.Format("I was standing in {0} with {1} when {2} slipped through what I can only describe as a hole in the ship. " +
                    "I reported it to {3} and I've been ordered to report to medical. At least it wasn't the brig. ", 
                    witnessedPartition.FullName,
                    firstAlien.SecondNameAndRank, firstAlien.HeSheIt(),
                    thisCard.Author.SecondNameAndRank
                ));
        }
        return thisCard;
    }
}
