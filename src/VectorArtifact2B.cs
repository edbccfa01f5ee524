/*
 * Writes the card where the artifacts are being dumped and crew turn violent, then places five
 * sentinels. Four crew other than the author are taken by position from a list after Shuffle: an
 * affected crew member, one ordered to help, and two who kill each other. A toss picks between two
 * accounts of the first person's reaction, and the fight line is always added. No crew logs are
 * written here, only the card text and the sentinel placements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// We're chucking it out
/// </summary>
public class VectorArtifact2B : EventCardTemplate
{

    public VectorArtifact2B() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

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

        // crew[3] is read, so at least four available crew besides the author are needed,
        // otherwise the indexer throws.
        var crew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var victim = crew.First();
        var sent = crew[1];
        var firstFighter = crew[2];
        var secondFighter = crew[3];

        text.AppendLine($"We couldn't take the risk. The crew was becoming more agitated the longer these things stay aboard. We needed to dump them. ");

        if (Coin.Toss())
        {
            // NumericUtilities.Random chooses one of five reactions for the victim's line.
            text.AppendLine($"It's as though they knew. {victim.SecondNameAndRank} was the first to be affected. {victim.HeSheIt().StringToTitleCase()} {NumericUtilities.Random(new[] { "just froze", "started panicking", "began hyperventilating", "ran out of the room", "tried to stop us" })}. ");
        }
        else
        {
            text.AppendLine($"There must be something alive in these things. When {victim.SecondNameAndRank} tried to move them, he collapsed. I ordered {sent.SecondNameAndRank} to take {victim.HimHerIt()} away for treatment, but {sent.HeSheIt()} refused. ");
        }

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

        // The fight location is picked from both rooms and corridors, so it can be a corridor.
        var partition = mission.Location.PartitionsAccessibleRoomsAndCorridors.Random();
        text.AppendLine($"But that's not the worst of it. {firstFighter.SecondNameAndRank} and {secondFighter.SecondNameAndRank} turned on each other. What started as an argument eventually led to them tearing each other apart. Both died in {partition.FullName} before security could get there. ");


        text.AppendLine($"There's no way the crew can find out about this. I've ordered the security team to keep quiet. They're already concerned about the sentinels popping up all over the ship. ");
        
        for (int i = 0; i < 5; i++)
        {
            // This overload takes no partition. The loop makes five calls with the same arguments.
            MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
        }
        

        eventCard.EventCardText = text.ToString();

        return eventCard;
    }
}
