/*
 * Builds the narrative event cards for a mission: one set follows unpowered escape pods that
 * approach the ship, and another follows an unidentified vessel near the ship. Each template's
 * constructor sets the inherited TimeToAdd span. GenerateEvent then creates an EventCard linked to
 * the predecessor card and picks crew from the mission's location relative to the card's author.
 * It joins paragraphs with a StringBuilder into EventCardText and writes crew log entries stamped
 * a few minutes after the card's Date. Some cards also change the location's power or security
 * factors or place sentinels. The classes share no fields; all state arrives through the mission
 * and the predecessor card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Narrates the pods being pulled in by a reconfigured tractor beam, logs the reactions of two crew
/// members, and adjusts the location's SIGNAL_DAMP security factor.
/// </summary>
public class Escape1AB : EventCardTemplate
{
    public Escape1AB()
    {
        // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so 1, 3, 0,
        // 0, 0 is 1 day 3 hours, or 27 hours.
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // The card is built first because its Author picks the crew below and its Date anchors
        // every log timestamp.
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        // Crew are chosen relative to the card's author from the location's roster. The code reads
        // three positions, so the result must hold at least three entries or the indexing fails.
        var allCrew = MissionBuilder.GetKnownOrAnyCrewMembers(thisEvent.Author, mission.Location.Crew);


        // First() and [1] read positions 0 and 1, so crewA, crewB and crewC are simply the first
        // three entries of the result.
        var crewA = allCrew.First();
        var crewB = allCrew[1];
        var crewC = allCrew[2];


        // AppendLine ends each formatted paragraph with a newline, so the card text comes out as
        // two lines.
        eventText.AppendLine(String.Format(
            "Looks like drifters. Not uncommon around here. Strangely, scans by {0} didn't show any wreckage, nor could {1} find out where they came from. ",
            crewA.SecondNameAndRank, crewB.SecondName));

        // crewC fills both slots: {0} is its rank and surname and {1} is its pronoun from
        // HeSheIt().
        eventText.AppendLine(String.Format(
            "We'd ordinarily send a shuttle out, but {0} suggested {1} reconfigure our tractor beam to lock onto them. It didn't take long to bring them in, and it was far safer than a shuttle. ",
            crewC.SecondNameAndRank, crewC.HeSheIt()));


        thisEvent.EventCardText = eventText.ToString();

        // The log is opened one minute after the card date and the entry is stamped twelve minutes
        // after. The text has no placeholders, so String.Format returns it unchanged.
        crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                String.Format(
                    "This is eerie. We've encountered pods before, but the wreckage is never far away. No debris, no ship, just the pods. "));



        // crewC's entry uses the same 1- and 12-minute offsets as crewA's, so both entries carry
        // the same timestamp.
        crewC.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                String.Format(
                    "Finally had a chance to try out those changes to the tractor beam. It's usually only used for docking at port, but boosting the power to the ship's signal detection system can help focus the beam wherever we want. "));


        // This is the card's only change to location state: the SIGNAL_DAMP security factor is
        // adjusted by 30.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 30);

        return thisEvent;
    }
}

/// <summary>
/// Narrates the gathered pods resisting scans and the diversion of power to the sensors, then
/// adjusts one power factor and one security factor.
/// </summary>
public class Escape2A : EventCardTemplate
{
    public Escape2A()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        // As in Escape1AB, the three positions read below require at least three entries in the
        // result.
        var allCrew = MissionBuilder.GetKnownOrAnyCrewMembers(thisEvent.Author, mission.Location.Crew);


        var crewA = allCrew.First();
        var crewB = allCrew[1];
        var crewC = allCrew[2];


        eventText.AppendLine(String.Format(
            "We've gathered up all the pods. Damn things are creeping out the crew. {0} says there's a faint signal, but can't get a lock on it. Strangely, {1} still can't get a definite reading on whether they contain a life sign or not. ",
            crewA.SecondNameAndRank, crewB.SecondNameAndRank));

        eventText.AppendLine(String.Format(
            "I want to see if we can pierce their shells one last time before opening them up. {0} has diverted as much power as we can to the sensors.",
            crewC.SecondNameAndRank));


        // Two adjustments of 20 each are made, to the SECURITY power factor and to the
        // WATCHER_POWER security factor. Neither call reads eventText, so their place before the
        // text is stored does not matter.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20);

        thisEvent.EventCardText = eventText.ToString();

        // Only crewA writes a log on this card; crewB appears only in the card text. The entry
        // names crewC as the one boosting power, which matches the second paragraph.
        crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                          String.Format(
                              "Still can't peer into the pods. Something's blocking me. I can't tell if the pod has some kind of security system, or if something's interfering with it. {0} is boosting power to signal detection, so let's see if that works. ", crewC.SecondNameAndRank));



        return thisEvent;
    }
}

/// <summary>
/// Narrates the first detection of small powered craft moving toward the ship, told through two
/// crew members, with one log entry.
/// </summary>
public class Escape1B : EventCardTemplate
{
    public Escape1B()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        // Crew come from GetKnownSubordinatesOrAny rather than the call used on the earlier cards.
        // Positions 0 and 1 are read, so at least two entries are needed.
        var allCrew = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew);

        var crewA = allCrew.First();


        // StringToTitleCase is applied to the pronoun because it opens a new sentence after the
        // first one.
        eventText.AppendLine(String.Format("{0} alerted me to some unusual readings. {1} said they looked like ships, but too small to be out on their own. ", crewA.FullNameAndRank, StringUtilities.StringToTitleCase(crewA.HeSheIt())));

        // crewB is read between the paragraphs, but allCrew does not change in between, so reading
        // it earlier would give the same member.
        var crewB = allCrew[1];

        eventText.AppendLine(String.Format("{0} traced their paths. Seems as though they're powered, but not broadcasting. They're moving erratically toward us, but they don't seem threatening. {1} suggested we track them and raise shields just in case. ", crewB.SecondNameAndRank, StringUtilities.StringToTitleCase(crewB.HeSheIt())));

        thisEvent.EventCardText = eventText.ToString();

        // Logs on this card are stamped ten minutes after the card date, not twelve. The {1} slot
        // takes the author's rank and surname, so the entry refers to the card's narrator.
        crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "Picked up some kind of {0} on the sensors. We're too far away to see what they are, but they're far too small to be out here without a mothership. Oddly, they seem to moving toward us. {1} ordered us to raise the shields. ", NumericUtilities.Random(new[] { "threat" }), thisEvent.Author.SecondNameAndRank));


        return thisEvent;
    }
}

/// <summary>
/// Narrates the decision to send an armed shuttle to collect the pods and logs the views of the two
/// crew members who go along.
/// </summary>
public class Escape1BA : EventCardTemplate
{
    public Escape1BA()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        // crewA and crewB come from positions 0 and 1 of this result, so it needs at least two
        // entries.
        var allCrew = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew);


        var crewA = allCrew.First();
        eventText.AppendLine(String.Format("Escape pods. It's hard to tell if they were coming for us, but it wouldn't be unusual for them to lock onto a nearby ship. "));
        eventText.AppendLine(String.Format("But the crew is uneasy. The pods have power and life support, but they aren't broadcasting a signal. {0} thinks they look threatening, and I happen to agree. Something is controlling them. ", crewA.SecondNameAndRank));


        var crewB = allCrew[1];

        eventText.AppendLine(String.Format("We've got no choice. We have to open them up. The question is how to safely get a hold of them. {0} suggests sending an armed shuttle. It's an aggressive posture, but until we can get a reading on whatever's inside, we'll have to take that chance. ", crewB.SecondNameAndRank));

        // A second call passes crewA and crewB in a list as a third argument. crewC and crewD are
        // positions 0 and 1 of that second result, which therefore also needs two entries. The
        // shuttle party is crewB leading crewC and crewD.
        var allCrewOthersAndA = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew, new List<AlienAgentGameModel> { crewA, crewB }); var crewC = allCrewOthersAndA.First();
        var crewD = allCrewOthersAndA[1];

        eventText.AppendLine(String.Format(
            "{0} took {1} and {2}. They moved out to intercept and shepherd them back. ", crewB.SecondNameAndRank, crewC.SecondName, crewD.SecondName));




        thisEvent.EventCardText = eventText.ToString();

        // crewC's entry names crewB with rank and crewD by surname only, using the same 1- and
        // 10-minute offsets as crewD's entry.
        crewC.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "Heading out with {0} and {1}. I've retrieved pods before, but there's something about these things. The way they move... it's not natural. ", crewB.SecondNameAndRank, crewD.SecondName));


        // Slots {2} and {3} both refer to crewC, once by surname and once by the pronoun from
        // HimHerIt(), so crewD's entry talks about crewC twice.
        crewD.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "Joining {0} and {1} to scoop up the pods. {2} looks jumpy. I'll keep {3} away from the fire controls. ", crewB.SecondNameAndRank, crewC.SecondName, crewC.SecondName, crewC.HimHerIt()));


        return thisEvent;
    }
}

/// <summary>
/// Narrates pods flying erratically and a plan to catch them with the tractor beam, and adjusts the
/// SECURITY power factor.
/// </summary>
public class Escape1BB : EventCardTemplate
{
    public Escape1BB()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        var allCrew = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew);


        var crewA = allCrew.First();

        // crewB is drawn at random from allCrew after the != filter removes the author and crewA.
        // At least one other member must remain for the draw.
        var crewB = NumericUtilities.Random(allCrew.Where(c => c != thisEvent.Author && c != crewA));



        eventText.AppendLine(String.Format("Escape pods. Damn things are flying all over the place. {0} scanned for weapons and they're unarmed. But that doesn't mean they won't fly into us. ", crewA.SecondNameAndRank));
        // crewA appears here by surname only, since its rank was given in the previous sentence.
        // crewB gets rank, surname and the pronoun that refers back to it.
        eventText.AppendLine(String.Format("{0} suggested raising the shields, but we don't want to destroy them. {1} thinks {2} can adjust the tractor beam to lock onto the pods. It's worth a try. ", crewA.SecondName, crewB.SecondNameAndRank, crewB.HeSheIt()));

        thisEvent.EventCardText = eventText.ToString();

        // The log belongs to crewB, the member who proposed the tractor beam, and it names the
        // card's author as the one worried about the shields.
        crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "{0} thinks the shields will just destroy the pods on impact. If I divert power away from the security systems, I should be able to focus the beam to try and 'catch' them. ", thisEvent.Author.SecondNameAndRank));
        // The SECURITY power factor is adjusted by 0.5f, much smaller than the 20 that Escape2A
        // uses on the same factor.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 0.5f);



        return thisEvent;
    }
}


/// <summary>
/// Narrates pods that won't power down and places six sentinels at the location before they are
/// opened.
/// </summary>
public class Escape2B : EventCardTemplate
{
    public Escape2B()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();

        var allCrew = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew);


        var crewA = allCrew.First();

        var crewB = NumericUtilities.Random(allCrew.Where(c => c != thisEvent.Author && c != crewA));



        // crewA fills both slots, as rank and surname and then as the pronoun from HeSheIt().
        eventText.AppendLine(String.Format("Incredible. The pods just won't power down. {0} says it feels like {1} is wrangling an animal. ", crewA.SecondNameAndRank, crewA.HeSheIt()));
        eventText.AppendLine(String.Format("There's no way we're going to pop them open without some active sentinels around the place. "));

        thisEvent.EventCardText = eventText.ToString();

        // GetRandomSpeciesName is called while the entry text is built, so each generated card can
        // name a different species.
        crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "These things are vibrating around like a bunch of {0} jumping beans. Feeling more comfortable with all these sentinels popping up. ", MissionBuilder.GetRandomSpeciesName()));
        // Each pass places one sentinel with identical arguments, so the loop bound of 6 sets the
        // count directly.
        for (var i = 0; i < 6; i++)
            MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);

        return thisEvent;
    }
}


/// <summary>
/// Narrates the decision to open the pods and records two crew members' unease in their logs; it
/// changes no location state.
/// </summary>
public class Escape3 : EventCardTemplate
{
    public Escape3()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();




        // The card text is fixed and names no crew, so it is stored before any crew member is
        // chosen.
        eventText.AppendLine(String.Format("We've done all we can to prepare. These damn things are a mystery. There's no way they're staying on the ship once we get at whatever's inside. "));

        thisEvent.EventCardText = eventText.ToString();

        // Shuffle reorders the result before ToList, so crewA and crewB are a random pair rather
        // than the first two positions. At least two entries are still needed.
        var allCrew = MissionBuilder.GetKnownSubordinatesOrAny(thisEvent.Author, mission.Location.Crew).Shuffle().ToList();

        var crewA = allCrew.First();

        var crewB = allCrew[1];


        // Both entries use the 1- and 10-minute offsets, so they share a timestamp.
        crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "It's the day of reckoning. {0} says we're going to open up the pods. ", thisEvent.Author.SecondNameAndRank));
        // crewB's entry names crewA by surname and the author with rank, as the one who will open
        // the pods.
        crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
            .LoadLogEvent(thisEvent.Date.AddMinutes(10),
                          String.Format(
                              "Everyone's nervous. {0} says {1} is going to pop the lid on them. I don't care what's inside them anymore - I just want them gone. ", crewA.SecondName, thisEvent.Author.SecondNameAndRank));



        return thisEvent;
    }
}


/// <summary>
/// Builds an opening card from helper text only. It writes no crew logs and changes no location
/// state.
/// </summary>
public class UnderAttack0 : EventCardTemplate
{
    public UnderAttack0()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();


        // The opening line depends on the card's author and the location.
        eventText.AppendLine(MissionBuilder.GetOpeningLine(thisEvent.Author, mission.Location));


        // The second line comes from the mission's PeripheralMissionType.
        eventText.AppendLine(MissionBuilder.GetPeripheralMissionPurpose(mission.PeripheralMissionType, mission.Location));


        // When Coin.Toss() returns true, crew status and relationship text are joined with + into
        // a single AppendLine, so they share one line. That gives three lines in total, or two
        // when the toss is false.
        if (Coin.Toss())
            eventText.AppendLine(EventCardHelpers.GetCrewStatus(mission.Location) +
                                 EventCardHelpers.GetSubordinateRelationshipsComparedToAllCrew(thisEvent.Author, mission.Location));


        thisEvent.EventCardText = eventText.ToString();
        return thisEvent;
    }
}


/// <summary>
/// Narrates the detection of a small ship that won't communicate, told through one randomly chosen
/// crew member's report and log entry.
/// </summary>
public class UnderAttack1A : EventCardTemplate
{
    public UnderAttack1A()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();



        // someone is any available crew member other than the author, picked by shuffling and
        // taking the first. If no such member exists, First() throws.
        var someone = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().First();

        // Two independent tosses each pick one of two sentences, which gives four possible card
        // texts.
        if (Coin.Toss())
            eventText.AppendLine(String.Format("{0} detected a small vessel. Looks like a light freighter. ", someone.SecondNameAndRank));
        else
            eventText.AppendLine(String.Format("{0} picked up an unidentified ship in our vicinity. ", someone.SecondNameAndRank));

        if (Coin.Toss())
            eventText.AppendLine(String.Format("It isn't responding on any frequency. Our attempts to communicate are being actively blocked. "));
        else
            eventText.AppendLine(String.Format("It's unarmed, but that's all we know about it. It's strange to see such a small vessel all the way out here. "));


        thisEvent.EventCardText = eventText.ToString();

        // A third, separate toss picks the log entry, so the entry's wording does not depend on
        // which sentences the card text received.
        if (Coin.Toss())
            someone.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "I detected a small hauler nearby. The moment we started scanning it, the ship adjusted course. Suspicious much? "));
        else
            someone.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "Not sure why {0} is so curious about that hauler. It's unarmed and doesn't want company. Maybe we should oblige. ", thisEvent.Author.SecondNameAndRank));


        return thisEvent;
    }
}

/// <summary>
/// Narrates closing in on the small ship and boarding it, with a four-step sequence of alternating
/// log entries from two crew members.
/// </summary>
public class UnderAttack1AA : EventCardTemplate
{
    public UnderAttack1AA()
    {
        // TimeSpan(0, 3, 0, 0, 0) is three hours, against 27 hours on most other cards in this
        // set.
        this.TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();


        // Available crew other than the author are shuffled into a list. crewA and crewB are
        // positions 0 and 1, so at least two such members are required.
        var allCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();

        var crewA = allCrew.First();

        // The first two paragraphs each come from their own toss, giving four combinations, and
        // the third paragraph is always added.
        if (Coin.Toss())
            eventText.AppendLine(String.Format("As we approached the ship, it raised its shields. They definitely don't want us around. "));
        else
            eventText.AppendLine(String.Format("We closed in on the ship, but it's still not communicating. We're detecting life signs on board - it looks like a mixed species crew. "));

        if (Coin.Toss())
            eventText.AppendLine(String.Format("We punctured their shields easily enough and disabled their engines. "));
        else
            eventText.AppendLine(String.Format("As we came into firing range, the ship cut its engines and dropped its shields. They know they're outgunned. "));

        eventText.AppendLine(String.Format("We've seen their type before. Most likely outlaws shipping illegal cargo. We've given them an ultimatum. If they don't respond, we'll send in a security team. "));

        thisEvent.EventCardText = eventText.ToString();

        // crewB is read after the text is stored, but allCrew is unchanged, so the member it
        // returns is the same either way.
        var crewB = allCrew[1];

        // The four entries below alternate crewA, crewB, crewA and crewB, stamped at 12, 24, 36
        // and 48 minutes after the card date. Each one reopens its writer's log at minute 1, and
        // each entry's wording has its own toss.
        if (Coin.Toss())
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "It's an illegal hauler. They're stealthy and usually slip under the radar. But this must be carrying some unusual cargo. "));
        else
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "We've boarded the hauler. There's no active security systems on board. The crew shouldn't give us much resistance. "));


        if (Coin.Toss())
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(24),
                              String.Format(
                                  "We're meeting some resistance on the hauler. The crew is untrained, but they're fighting to the death. "));
        else
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(24),
                              String.Format(
                                  "The hauler crew is well trained. This isn't a typical squad of couriers. "));

        if (Coin.Toss())
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "Fools. They've done too much structural damage to their ship. We'll have to evacuate. "));
        else
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "They've barricaded themselves in the Bridge. We won't get in there unless we blow the door. But all this fighting has lowered the hauler's structural integrity to dangerous levels. "));

        if (Coin.Toss())
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(48),
                              String.Format(
                                  "If we can get to the cargo hold and dump the load, at least it won't be for nothing. "));
        else
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(48),
                              String.Format(
                                  "We've no choice but to leave. I'll dump their cargo first and the {0} can scoop it up. ", mission.Location.Name));



        return thisEvent;
    }
}

/// <summary>
/// Narrates a standoff in which the small ship threatens to destroy itself, logged in three steps
/// by two crew members.
/// </summary>
public class UnderAttack1AB : EventCardTemplate
{
    public UnderAttack1AB()
    {
        // Three hours, the same as UnderAttack1AA.
        this.TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();


        // As in UnderAttack1AA, positions 0 and 1 are used, so at least two available crew besides
        // the author are needed.
        var allCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();

        var crewA = allCrew.First();

        if (Coin.Toss())
            eventText.AppendLine(String.Format("As we approached the ship, it cut its engines. "));
        else
            eventText.AppendLine(String.Format("We closed in on the ship. We're detecting life signs on board - it looks like a mixed species crew. "));

        // Two tosses pick the opening sentences, and the closing question is always added, for
        // four possible texts.
        if (Coin.Toss())
            eventText.AppendLine(String.Format("They eventually contacted us. They won't say who they are, but they warned us they'll blow up their ship and the cargo along with it. "));
        else
            eventText.AppendLine(String.Format("We were contacted on a side band. Someone on board the ship is pleading with us to leave. Their captain is willing to destroy their ship if we try to board. "));

        eventText.AppendLine(String.Format("They're most likely outlaws shipping illegal cargo. But there's something different about this. Why would they want to destroy their ship? "));

        thisEvent.EventCardText = eventText.ToString();

        var crewB = allCrew[1];

        // The entries run crewA at 12 minutes, crewB at 24 and crewA at 36, each chosen by its own
        // toss.
        if (Coin.Toss())
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "So they're threatening to self destruct? Must be something valuable on that ship. "));
        else
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "Things are getting stranger. The hauler is threatening to blow itself up. I wonder what they're carrying. "));


        // Both variants name the author, either proposing a hack or proposing a shield.
        if (Coin.Toss())
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(24),
                              String.Format(
                                  "{0} thinks we can hack their systems to block the self destruct command. ", thisEvent.Author.SecondNameAndRank));
        else
            crewB.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(24),
                              String.Format(
                                  "{0} wants us to cast a shield around the ship. This might minimise the damage they can do and help us salvage something. ", thisEvent.Author.SecondNameAndRank));


        if (Coin.Toss())
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "Damn it. They went through with it. No escape pods. Most of the cargo is destroyed. We'll scoop up what we can. "));
        else
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "We couldn't stop them. The ship's gone. Fortunately, most of the cargo is intact. Let's see what was so special about it. "));



        return thisEvent;
    }
}


/// <summary>
/// Narrates the retrieval of the remaining cargo and an encrypted signal, with a single log entry.
/// </summary>
public class UnderAttack2A : EventCardTemplate
{
    public UnderAttack2A()
    {
        this.TimeToAdd = new TimeSpan(0, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();


        // Only position 0 is used, so one available crew member besides the author is enough,
        // although the whole list is still shuffled.
        var allCrew = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().ToList();

        var crewA = allCrew.First();


        // Two independent tosses give four possible card texts, each two lines long.
        if (Coin.Toss())
            eventText.AppendLine(String.Format("We've retrieved the cargo, or what's left of it. Some of the containers are enormous. "));
        else
            eventText.AppendLine(String.Format("It will take us a while to retrieve all the cargo. Most of it is contraband, but we can't scan the larger cargo. "));

        if (Coin.Toss())
            eventText.AppendLine(String.Format("What were they trying to protect? Why was it worth dying for? "));
        else
            eventText.AppendLine(String.Format("Before the ship was destroyed, it sent out some kind of encrypted signal. We're working on it now. "));


        thisEvent.EventCardText = eventText.ToString();


        // Whichever variant is chosen, it is the card's only entry, stamped 36 minutes after the
        // card date.
        if (Coin.Toss())
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "{0} asked me to work on that encrypted signal. It's a weak signal and there's no-one in the vicinity. Who would they be contacting? ", thisEvent.Author.SecondNameAndRank));
        else
            crewA.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(36),
                              String.Format(
                                  "They sent some kind of signal right before the ship was destroyed. This might be part of a larger operation. "));


        return thisEvent;
    }
}


/// <summary>
/// Narrates a large ship approaching fast, reported by one randomly chosen crew member, with a
/// single log entry.
/// </summary>
public class UnderAttack1B : EventCardTemplate
{
    public UnderAttack1B()
    {
        this.TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var thisEvent = new EventCard(mission, this, predecessorEvent);


        var eventText = new StringBuilder();



        // Same selection as UnderAttack1A: at least one available crew member besides the author
        // must exist, or First() throws.
        var someone = mission.Location.CrewAvailable.Where(c => c != thisEvent.Author).ToList().Shuffle().First();

        // Two tosses pick the card text from four combinations, one about the ship's size or
        // identity and one about its speed or weapons.
        if (Coin.Toss())
            eventText.AppendLine(String.Format("{0} detected a large vessel closing in on our position. ", someone.SecondNameAndRank));
        else
            eventText.AppendLine(String.Format("{0} picked up an unidentified ship in our vicinity. ", someone.SecondNameAndRank));

        if (Coin.Toss())
            eventText.AppendLine(String.Format("It's moving fast. We'll never outrun it. "));
        else
            eventText.AppendLine(String.Format("It's armed, but we'll be able to take it down if it comes to that. "));


        thisEvent.EventCardText = eventText.ToString();

        // The log's variant depends on its own toss, so it can differ in tone from the sentences
        // chosen for the card.
        if (Coin.Toss())
            someone.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "Some kind of ship is bearing down on us. It's not responding to our communications. "));
        else
            someone.OpenCrewLog(thisEvent.Date.AddMinutes(1))
                .LoadLogEvent(thisEvent.Date.AddMinutes(12),
                              String.Format(
                                  "Not sure why {0} is so worried about that ship. Scans show our shields will handle whatever they throw at us. ", thisEvent.Author.SecondNameAndRank));


        return thisEvent;
    }
}
