/*
 * Builds a follow-up event card whose text depends on whether the mission location is a freighter.
 * On a freighter, the subordinate the author rates highest leads up to three of their own
 * favourites into a chosen partition. The first crew member outside that group, if there is one,
 * then writes a private log about a navigation glitch. Elsewhere, the drive fails to move the
 * ship, two crew other than the author may add strange reports, and the first of them writes a
 * log. The assembled narrative becomes the card's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Portal1ba : EventCardTemplate
{
    public Portal1ba()
    {
        // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so TimeToAdd
        // is five hours and three minutes.
        TimeToAdd = new TimeSpan(0, 5, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // The card is created first because its Author and Date drive the crew choices and log
        // timestamps below.
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        var isFreighterMission =
            mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        StringBuilder log = new StringBuilder();

        if (isFreighterMission)
        {
            // Sorting on a boolean in descending order puts cargo holds first. The sort is stable,
            // so with no cargo hold the first partition in original order is used. FirstOrDefault
            // yields null only when there are no partitions.
            PartitionGameModel targetWitnessedPartition = mission.Location.Partitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).FirstOrDefault();
            // Picks the subordinate the author rates highest; for example, scores 1, 4 and 2
            // choose the one at 4. First throws if the author has no subordinates.
            AlienAgentGameModel firstAlienSent = thisCard.Author.GetSubordinates().OrderByDescending(s => thisCard.Author.Relationships[s]).First();
            // Keeps up to three of that subordinate's favourites, or fewer if they have fewer.
            List<AlienAgentGameModel> crewSentAfter = firstAlienSent.GetFavouriteSubordinates().Take(3).ToList();

            log.Append(string.Format("We detected more signals coming from {0}. {1} took {2} to investigate. " +
                "Just as they entered, they reported feeling {3}, but they didn't see anything capable of producing the signal we detected. ",
                targetWitnessedPartition.FullName,
                firstAlienSent.SecondNameAndRank,
                crewSentAfter.Select(c => c.SecondNameAndRank).JoinAsString(",", "and"),
                NumericUtilities.Random<string>( new string[] { "nauseous", "anxious", "frightened", "euphoric" } )
                ));

            // Everyone already named in the text, plus the author, is excluded so that the witness
            // is someone not yet mentioned.
            List<AlienAgentGameModel> excludingAliens = new List<AlienAgentGameModel>(crewSentAfter);
            excludingAliens.Add(firstAlienSent);
            excludingAliens.Add(thisCard.Author);

            // Except also drops duplicates. FirstOrDefault gives null when the whole crew was
            // excluded, which skips both the witness paragraph and the log.
            var isWitness = mission.Location.Crew.Except(excludingAliens).FirstOrDefault();
            if (isWitness != null)
            {
                log.AppendLine(string.Format("Stranger still, {0} noticed a glitch in the navigation. " +
                "If the system is reporting accurately, the entire ship vanished and reappeared an instant later. ", isWitness.SecondNameAndRank));

            // The log is opened one minute after the card and its entry is stamped ten minutes
            // after, so it follows the captain's account.
            CrewLog theCrewLog = isWitness.OpenCrewLog(thisCard.Date.AddMinutes(1));
            theCrewLog.LoadLogEvent(thisCard.Date.AddMinutes(10),
                string.Format("I must be seeing things, but the navigation system appears to functioning properly. The ship completely vanished and then reappeared an instant later. "
                + "I must be tired. ", 
                thisCard.Author.SecondNameAndRank
                ));
            }
        }
        else
        {
            log.Append(string.Format("We fired up the drive, but it looks like there was still some interference. We haven't moved an inch. "));

            var phenomenaList = new string[] { "the walls just disappeared for an instant, as though everything inside the ship was just floating in space",
                "everything and everyone vanished except the walls" };
            var symptomList = new string[] { "smelled a strange odour in the air", "saw a flash of light", "heard an odd clicking sound" };

            // This is a lazy query of up to two crew other than the author, and it is re-evaluated
            // by each of Count, First and Last.
            var crewWhoReported = mission.Location.Crew.Where(c => c != thisCard.Author).Take(2);
            // Both named reports need two distinct people, so with fewer the paragraph is left
            // out.
            if (crewWhoReported.Count() == 2)
            {
                log.AppendLine(string.Format("But some of the crew have reported some bizarre happenings. {0}. {1}. ",
                    crewWhoReported.First().SecondNameAndRank + " says " + NumericUtilities.Random<string>(phenomenaList),
                    crewWhoReported.Last().SecondNameAndRank + " " + NumericUtilities.Random<string>(symptomList)
                    ));
            }

            CrewLog theCrewLog = crewWhoReported.First().OpenCrewLog(thisCard.Date.AddMinutes(1));
            theCrewLog.LoadLogEvent(thisCard.Date.AddMinutes(10),
                string.Format("Not what we expected. We turned on the engines, didn't move an inch, and a few of us started hallucinating that things were disappearing. I need to lie down. ", 
                thisCard.Author.SecondNameAndRank
                ));

        }

        thisCard.EventCardText = log.ToString();

        return thisCard;

    }

}
