/*
 * Builds one event card for a mission. It picks a room and a crew member who reports objects
 * vanishing there, writes the author's narrative into the card, and adds matching crew log entries
 * for the reporter and, when one exists, a responder. Whether the location is a freighter decides
 * the choices: cargo holds and support staff on a freighter, labs and research staff elsewhere.
 * The card is created first because its Author is needed to keep the author out of the reporter
 * pool and to find the responder among the author's subordinates.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1a : EventCardTemplate
{
    public Portal1a()
    {
        // One day and four hours, so 28 hours in total.
        this.TimeToAdd = new TimeSpan(1,4,0,0,0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var isCargoVessel = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        PartitionGameModel room;
        
        if (isCargoVessel)
        {
            // Ordering by a bool puts true first, and OrderByDescending is stable. This yields the
            // first cargo hold in list order, or else the first partition of any kind, and it is
            // null only when the location has no partitions.
            room = mission.Location.Partitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).FirstOrDefault();
            
        }
        else
        {
            // The same stable bool ordering, with tie-breaks: a tech lab beats a weapon lab, which
            // beats a medical lab, and with none of them the first partition is used. For
            // partitions [Bridge, MedicalLab, WeaponLab] the result is WeaponLab.
            room = mission.Location.Partitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB).ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB).ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.MEDICAL_LAB).FirstOrDefault();
        }
        
        AlienAgentGameModel possibleReporter; 
        
        if (isCargoVessel)
        {
            // The author is excluded so the report comes from someone else. A crew member whose
            // branch name contains "support" is preferred, matched without regard to case through
            // ToLower; otherwise the first remaining crew member is taken.
            possibleReporter = mission.Location.Crew
                .Where(c => c != eventCard.Author)
                .OrderByDescending(c => c.Branch.name.ToLower().Contains("support"))
                .FirstOrDefault();
        }
        else
        {
            possibleReporter = mission.Location.Crew
                .Where(c => c != eventCard.Author)
                .OrderByDescending(c => c.Branch.name.ToLower().Contains("research"))
                .FirstOrDefault();
        }

        // Both values are needed for the story text below, so the exception is raised here rather
        // than as a null dereference inside the formatting.
        if (possibleReporter == null || room == null) throw new Exception("Could not find room or reporter");

        StringBuilder storyText = new StringBuilder();

        String reporterPronoun = RootTemplateManager.Instance.agents.ChatterBox.GetPronoun(possibleReporter.gender, PronounTypes.SUBJECT, PronounPerspectives.THIRD_PERSON, PronounGroups.SINGULAR);

        storyText.AppendLine(
            String.Format("We're closing in on {0}. {1} reported something strange going on in {2}. Apparently, {3} saw some {4} just vanish. ",
                mission.Location.sector.Name,
                possibleReporter.FullNameAndRank,
                room.FullName,
                reporterPronoun,
                isCargoVessel ? "crates" : "equipment"));

        /* select someone who isn't the reporter */
        AlienAgentGameModel possibleResponder = eventCard.Author.GetSubordinates().Where(s => s != possibleReporter).FirstOrDefault();

        // When the author has no subordinate other than the reporter, the author narrates the
        // detection in the first person.
        storyText.AppendLine(
            String.Format("About the same time, {0} detected a faint energy pulse. This isn't unusual, but it might be connected. Sensors are being recalibrated to try and zero in on the signal. ",
                possibleResponder == null ? "I" : possibleResponder.SecondNameAndRank));

        eventCard.EventCardText = storyText.ToString();


        // The reporter's log entry is timed ten minutes after the card's date and names the author
        // as the person the sighting was reported to.
        possibleReporter.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(10), String.Format("Just saw the {0} thing in {1}. {2} {3}. {4}.",
                                                                                          NumericUtilities.Random(new string[] { "weirdest", "strangest", "oddest" }),
                                                                                          room.FullName,
                                                                                          isCargoVessel ? "A bunch of crates" : "Some equipment",
                                                                                          NumericUtilities.Random(new string[] {"just... vanished", "disappeared into thin air" }),
                                                                                          NumericUtilities.Random(new string[] { "Felt like a fool, but I reported it to " + eventCard.Author.SecondNameAndRank + " anyway" })
                                                                                          ));

        if (possibleResponder != null)
        {
            possibleResponder.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(10), String.Format("I {0} a {1} {2}. I reported it to {3}. {4} asked me to recalibrate the sensors. ",
                                                                                                                           NumericUtilities.Random(new string[] { "detected", "picked up", "found" }),
                                                                                                                           NumericUtilities.Random(new string[] { "weak", "faint" }),
                                                                                                                           NumericUtilities.Random(new string[] { "energy pulse", "signal" }),
                                                                                                                           eventCard.Author.SecondNameAndRank,
                                                                                                                           eventCard.Author.HeSheIt().StringToTitleCase()));
        }

        return eventCard;
    }     
}
