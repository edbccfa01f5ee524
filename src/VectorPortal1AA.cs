/*
 * Builds an event card in which three named crew vanish. They are marked dead, Watcher power is
 * raised by 40 and Sentinel power lowered by 10 through security factors. The shuffled list must
 * hold at least five crew besides the author, since indices 1 to 4 are read directly, and the
 * fourth of them writes the log. A coin toss picks the log. One version places the writer and the
 * fifth crew member in a random room; the other questions the Watcher boost.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPortal1AA : EventCardTemplate
{
    public VectorPortal1AA()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // pick characters and places

        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        var actingChar = charactersList.First();
        var secondChar = charactersList[1];
        var thirdChar = charactersList[2];
        var fourChar = charactersList[3];
        // Indices 0 to 4 must all exist; with fewer than five non-author crew, the indexer throws
        // before any mission change is made.
        var fiveChar = charactersList[4];


        cText.AppendLine($"There's no doubting it. {actingChar.SecondName}, {secondChar.SecondName}, {thirdChar.SecondName} and several others have just vanished. I've ordered all crew to gather and not let each other out of sight. I'm boosting the Watchers to see if we can detect any trace of them. ");

        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 40);
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, -10);


        // Only the three named in the card text are marked dead; the fourth and fifth stay alive
        // so they can appear in the log.
        actingChar.IsDead = true;
        secondChar.IsDead = true;
        thirdChar.IsDead = true;

        currentEvent.EventCardText = cText.ToString();


        // Rooms are shuffled but not ranked here, and at least two accessible rooms are needed or
        // rooms[1] throws.
        var rooms = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList();

        var firstRoom = rooms.First();
        var secondRoom = rooms[1];


        if (Coin.Toss())
        {
            // secondChar was marked dead above, so this log has the writer recalling a crew member
            // who has already vanished.
            fourChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"The crew are disappearing and no-one knows how. I remember talking to {secondChar.SecondName} just a few hours ago. {currentEvent.Author.SecondNameAndRank} has ordered us to gather together. Me, {fiveChar.SecondName} and a few others are in {firstRoom.FullName}. ");
        } else
        {
            fourChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"Not sure why {currentEvent.Author.SecondNameAndRank} has ordered a boost to the Watchers. The crew has just gone. The Watchers are just going to draw power away from the sentinels. ");
        }


        return currentEvent;
    }
}
