/*
 * Writes the card where a lifeform is detected and the crew breaks down, with two separate choices
 * shaping both text and effects. The mutinyPlotter toss selects the crew's state in the text and
 * which set of logs is written, and those logs decide who, if anyone, dies. The warnPlotter toss
 * selects between a bridge lockdown line and a distress-call line, and only the lockdown choice is
 * followed by door changes. Four crew other than the author play fixed roles taken by position
 * from a list after Shuffle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// Events that raise the stakes
/// </summary>
public class VectorArtifact3 : EventCardTemplate
{

    public VectorArtifact3() : base()
    {
        // new TimeSpan(0, 3, 0, 0, 0) is three hours, while the other templates here use one day
        // and three hours.
        TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);

    }

    /// <summary>
    /// Text should support a few paths:
    /// - if the artifacts start killing crew members
    /// 
    /// Each element should have an end person reacting (ideally one discussing something with someone else)
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        text.AppendLine($"There's no denying it anymore. The sensors have picked up some kind of lifeform, but the signal is inconsistent. One moment it's there, the next it's gone. ");

        var mutinyPlotter = Coin.Toss();

        if (mutinyPlotter)
        {
            text.AppendLine($"The crew is spooked. Some have locked themselves in a room, others seem to be talking gibberish. ");
        }
        else
        {
            text.AppendLine($"The crew is divided. Some seem entranced by the artifacts, others are fearful. Yet their extreme states seem to switch in an instant. It's not like anything I've seen. ");
        }

        var warnPlotter = Coin.Toss();
        if (warnPlotter)
        {
            text.AppendLine($"I've locked down the bridge until we get a better idea what we're up against. ");
        }
        else
        {
            text.AppendLine($"I've sent out several distress calls now, hopefully help is on the way. ");
        }

        eventCard.EventCardText = text.ToString();

        // crew[3] requires at least four available crew besides the author. The text above names
        // none of them.
        var crew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();


        var person = crew.First();
        var other = crew[1];

        var vic = crew[2];
        var sec = crew[3];

        var partitionsPreferred = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD ,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,

        };
        var danger = mission.Location.PartitionsAccessibleRoomsAndCorridors.Random();
        // corpse defaults to person and hasCorpse to true. The branches below either keep person,
        // switch to other, or clear hasCorpse.
        var corpse = person;
        var hasCorpse = true;

        if (mutinyPlotter)
        {
            // In the mutiny branch, person's entry is dated 60 minutes after the card, other's is
            // dated 45, and vic's is dated 45 or 70 depending on the nested toss.
            person.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"These things are driving me nuts. {other.SecondName} suggested we coordinate to gather them up and blow them out an airlock and I almost murdered {other.HimHerIt()}. A few minutes later I asked someone else the same thing. ");
            other.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(45), $"Something's wrong with {person.SecondName}. One moment we're on the same side, the next we're arguing. ");

            // This nested toss decides whether the argument ends with security only being called,
            // so no corpse is placed, or with person dead in danger, so the default corpse stands.
            if (Coin.Toss())
            {
                vic.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(45),
                    $"Fascinating watching {person.SecondName} and {other.SecondName} argue about the artifacts, but this is probably going to get ugly. I've asked {sec.SecondNameAndRank} to round up a security team. ");
                hasCorpse = false;

            }
            else
            {
                vic.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(70),
                    $"Unbelievable. {person.SecondName} and {other.SecondName} were arguing about the artifacts. It was the strangest argument too, like they just changed their mind every minute. It got heated and I asked {sec.SecondNameAndRank} to get security, but they were too late. They went at each other like animals. {person.SecondName} died right there in {danger.FullName}, {other.SecondName} is in a critical condition. ");
            }
        }
        else
        {
            // isLifeForm is shared by both logs, so the two crew members cite the same cause.
            var isLifeForm = Coin.Toss();
            person.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"Not sure what's wrong with {other.SecondName}. {StringUtilities.SentenceToTitleCase(other.HeSheIt(), ' ')}'s talking about locking {other.HimselfHerselfItself()} in a room. Said something about {(isLifeForm ? "a lifeform on board the ship" : "the crew starting to go mad")}. I've no idea what {other.HeSheIt()}'s talking about. ");
            other.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"{person.SecondName} thinks I'm mad. But the ship isn't safe and I'm not staying out in the open while {(isLifeForm ? "there's some lifeform lurking on the ship" : "the crew goes mad")}. ");
            vic.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(70), $"{other.SecondName} locked {other.HimselfHerselfItself()} in {danger.FullName}. I called a security team, they opened the door, and {other.HeSheIt()} just ran at them. {sec.SecondNameAndRank} killed {other.HimHerIt()}.");
            // In this outcome sec kills other, so the corpse moves from person to other.
            corpse = other;
        }

        // The corpse is whoever the logs say died, if anyone.
        if (hasCorpse)
            MissionBuilder.PlaceCorpse(mission.Location, corpse, true, false, false);


        if (warnPlotter)
        {
            // FirstOrDefault takes only the first BRIDGE partition and yields null when there is
            // none, and then the door changes are skipped. When a bridge exists, its doors are set
            // to closed and then given the value 20.
            var bridge = mission.Location.Partitions.FirstOrDefault(p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.BRIDGE);

            if (bridge != null)
            {
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, bridge, HackableStates.CLOSED);
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, bridge, 20);
            }
        }

        return eventCard;
    }
}
