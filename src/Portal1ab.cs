/*
 * Builds a card in which a random crew member other than the author loses an arm, hand, foot, leg,
 * eye or ear with no visible cause. The part is actually removed from that crew member's body
 * parts. A witness, a room where it happened and, if one exists, a room for recovery are chosen,
 * and the narrative is assembled from them. A coin toss then decides whether the injured member or
 * the witness writes a log entry about it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1ab : EventCardTemplate
{
    public Portal1ab()
    {
        // Five hours.
        this.TimeToAdd = new TimeSpan(0,5,0,0,0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var isCargoVessel = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        var injuredCrew = mission.Location.Crew.Where(c => c != eventCard.Author).Random();

        PartitionGameModel room;

        if (isCargoVessel)
        {
            // Stable ordering on a bool gives the first cargo hold in list order, or the first
            // partition if there is no cargo hold.
            room = mission.Location.Partitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).FirstOrDefault();
        }
        else
        {
            // A tech lab is preferred, then a weapon lab, then a medical lab, and failing all of
            // these the first partition.
            room = mission.Location.Partitions.OrderByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.TECH_LAB).ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.WEAPON_LAB).ThenByDescending(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.MEDICAL_LAB).FirstOrDefault();
        }

        var vanishedPart = injuredCrew.bodyParts
                                      .Where(p => (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.ARM) ||
                                             (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.HAND) ||
                                             (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.FOOT) ||
                                             (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.LEG) ||
                                             (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.EYE) ||
                                             (p.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.EAR))
                                              .Random();

        // Removing the part changes the crew member's state beyond this card, so the loss stays
        // for anything that later reads bodyParts.
        injuredCrew.bodyParts.Remove(vanishedPart);

        // The witness must differ from both the author and the injured member, so the person who
        // finds them in the story is a third person.
        var witness = mission.Location.Crew
                                      .Where(c => c != eventCard.Author && c != injuredCrew)
                                      .Random();


        // Unlike the room above, this has no fallback: it takes the first medical lab, sick bay,
        // living quarters or dormitory in list order, or null if there is none.
        var injuryRoom = mission.Location.Partitions.Where(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.MEDICAL_LAB ||
                                                            p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.SICK_BAY ||
                                                            p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS ||
                                                            p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.DORMITORY).FirstOrDefault();

        StringBuilder storyText = new StringBuilder();

        storyText.Append("This isn't the first crew injury we've had, but it's certainly the most peculiar. ");
        // The arguments follow placeholder order. {7} gets the part name lowercased and passed
        // through AorAn, and {9} joins the capitalised possessive pronoun with the lowercase part
        // name.
        storyText.Append(String.Format("{0} was in {1} when {2} felt a slight breeze. That was the last {3} remembered before collapsing. {4} discovered {5} only to find {6} was missing {7}. It didn't look like {8} was struck by anything. {9} was just gone. ",
            injuredCrew.SecondNameAndRank,
            room.FullName,
            injuredCrew.HeSheIt(),
            injuredCrew.HeSheIt(),
            witness.SecondNameAndRank,
            injuredCrew.HimHerIt(),
            injuredCrew.HeSheIt(),
            vanishedPart.name.ToLower().AorAn(),
            injuredCrew.HeSheIt(),
            injuredCrew.HisHerIts().StringToTitleCase() + " " + vanishedPart.name.ToLower()
          ));

        // Without a recovery room, the sentence leaves out the location instead of naming one.
        if (injuryRoom == null) storyText.Append(String.Format("{0} is not critical and slowly recuperating, but no-one has any explanation for this. ", injuredCrew.HeSheIt().StringToTitleCase()));
        else storyText.Append(String.Format("{0} is not critical and slowly recuperating in {1}, but there's no explanation for this. ", injuredCrew.HeSheIt().StringToTitleCase(), injuryRoom.FullName));

        if (Coin.Toss())
        {
            // The injured member's entry is timed one minute after the card's date, while the
            // witness's alternative entry is at thirty minutes.
            injuredCrew.OpenCrewLog(eventCard.Date.AddMinutes(1))
                      .LoadLogEvent(eventCard.Date.AddMinutes(1), String.Format("It's not every day you lose {0}. People have asked if it hurt, but it didn't, at least not immediately. " +
            "I guess I passed out when my body figured out what happened. ", vanishedPart.name.AorAn()));
        }
        else
        {
            witness.OpenCrewLog(eventCard.Date.AddMinutes(1))
                   .LoadLogEvent(eventCard.Date.AddMinutes(30), String.Format("It's not every day you see someone lose {0}. ", vanishedPart.name.AorAn().ToLower()));
        }

        eventCard.EventCardText = storyText.ToString();

        return eventCard;
    }               
}
