/*
 * Defines event card templates for missions. Each subclass of EventCardTemplate sets TimeToAdd in
 * its constructor and overrides GenerateEvent to produce one EventCard. Every GenerateEvent builds
 * the card from the mission, the template and the predecessor event, then gathers the location's
 * available crew other than the card's author. It then joins lines picked by Coin.Toss() into
 * EventCardText. Most templates also add an entry to a non-author crew member's log a few minutes
 * after the card's date, and two templates change game state: one marks a crew member dead,
 * another adjusts the location's power or security.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Data.SQLite;

/// <summary>
/// Card reporting a lost crew member. It names one non-author crew member in the card text and
/// marks them dead, and a second non-author crew member records the loss in their log.
/// </summary>
public class GraveRob1AB : EventCardTemplate {

    /// <summary>
    /// TimeSpan(days 1, hours 3, minutes 0, seconds 0) is 1 × 24 + 3 = 27 hours, the value every
    /// template in this file uses except GraveRob1B.
    /// </summary>
    public GraveRob1AB() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    /// <summary>
    /// Needs at least two crew members other than the author. First() throws
    /// InvalidOperationException on an empty list, and crewList[1] throws
    /// ArgumentOutOfRangeException when only one remains.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        // The filter reads generatedEvent.Author, so the card must be constructed before this
        // query. ToList materialises the sequence once, so First() and crewList[1] read positions
        // 0 and 1 of the same list rather than two separate enumerations.
        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Position 0 of the list is the crew member who writes the log entry below.
        var otherCrew = crewList.First();

        // Position 1 is the crew member lost in this event. They are named in the card text and
        // log and marked dead at the end.
        var otherCrew2 = crewList[1];

        // Each toss picks one of two sentences. AppendLine ends each with a line break after its
        // trailing space, so the card text gets one line per toss.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"Empty. That's the initial assessment from the exploration team. ");
        } else {
            eventCardText.AppendLine($"Despite the apparent wreckage, the ship's interior is vacant. ");
        }

        // Both variants name otherCrew2 by SecondNameAndRank. The second also fills in pronouns
        // from HeSheIt() and HimHerIt().
        if (Coin.Toss()) {
            eventCardText.AppendLine($"But the place isn't safe. We lost {otherCrew2.SecondNameAndRank} when a bulkhead collapsed. The team hasn't been able to recover the body. ");
        } else {
            eventCardText.AppendLine($"{otherCrew2.SecondNameAndRank} won't be coming home with us. The ship's in such a poor state that {otherCrew2.HeSheIt()} slid down a shaft, which collapsed after {otherCrew2.HimHerIt()}. ");
        }

        // Assigned once, after both tosses, so this card's text always has exactly two lines.
        generatedEvent.EventCardText = eventCardText.ToString();

        // OpenCrewLog gets the card date plus one minute and LoadLogEvent gets plus twelve. A card
        // dated 08:00 therefore opens otherCrew's log at 08:01 with an entry at 08:12.
        // StringToTitleCase() is applied to the pronoun where it starts a sentence, and each
        // branch draws its own room name from the four-item array.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"We lost {otherCrew2.SecondName}. There was no sound. No scream. {otherCrew2.HeSheIt().StringToTitleCase()} was just gone. The only explanation is {otherCrew2.HeSheIt()} became trapped when the {new[] { "bridge", "archives", "vault", "cargo hold" }.Random()} collapsed. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"We were exploring the {new[] { "bridge", "archives", "vault", "cargo hold" }.Random()} when {otherCrew2.SecondName} went missing. {generatedEvent.Author.SecondNameAndRank} ordered us to return. Seems strange to leave {otherCrew2.HimHerIt()} here. ");
        }

        // Set last, after the card text and the log entry have both used otherCrew2's names and
        // pronouns.
        otherCrew2.IsDead = true;

        return generatedEvent;
    }
}

/// <summary>
/// Card about bringing items back and locking them up. Two tossed lines make up the card text, and
/// one non-author crew member logs a reaction.
/// </summary>
public class GraveRob2A : EventCardTemplate {

    public GraveRob2A() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires at least one non-author crew member, because First() throws
        // InvalidOperationException on an empty list.
        var otherCrew = crewList.First();

        // ElementAtOrDefault(1) gives the default when there is no second non-author crew; this
        // card never names or changes it, so the card runs with a single spare crew member.
        var otherCrew2 = crewList.ElementAtOrDefault(1);

        // The two tosses are independent, giving 2 × 2 = 4 possible card texts.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"The crew brought some items back with them. ");
        } else {
            eventCardText.AppendLine($"I ordered the crew to return, bringing back anything notable. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"We locked up the artifacts for now. ");
        } else {
            eventCardText.AppendLine($"There's not much we can do here. We'll have to take them back to command to see if they can make sense of what might have happened. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // Neither log variant inserts a name, so the crew list only decides who writes the entry.
        // The +1 and +12 minute offsets match the other templates.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I'm glad we're leaving. I'm not even sure why we brought that junk on board. At least they're locked up. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"It's hard to believe we're just going to leave. We have no idea what happened. Are all the ships like the one we saw? Surely it's worth investigating. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card describing the source of a signal. It has three tossed lines of card text and one tossed
/// log line.
/// </summary>
public class GraveRob1B : EventCardTemplate {

    /// <summary>
    /// The longest delay in this file: TimeSpan(2, 3, 0, 0) is 2 × 24 + 3 = 51 hours, against 27
    /// for every other template here.
    /// </summary>
    public GraveRob1B() {
        TimeToAdd = new TimeSpan(2, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // First() throws InvalidOperationException when no crew member other than the author is
        // available.
        var otherCrew = crewList.First();

        // Three independent tosses give 2 × 2 × 2 = 8 possible card texts.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"We pinpointed the source to a long abandoned starbase. ");
        } else {
            eventCardText.AppendLine($"The signal led us to a lifeless mining colony. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"We don't know who built it, or when. ");
        } else {
            eventCardText.AppendLine($"This is a well-travelled sector. It's remarkable that we're the first to discover it. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"It appears to be structurally solid. I'll send an away team to explore it. ");
        } else {
            eventCardText.AppendLine($"There's no atmosphere inside, so it's unsurprising that we haven't detected any lifeforms. It appears safe enough for an away team to investigate. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // Whichever branch runs, the log opens at the card date plus one minute and the entry is
        // stamped at plus twelve.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Why is it such a mystery? It's been here for years, maybe centuries. It's probably just a malfunctioning comm system. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"If this has been here for years, why have we just discovered it now? ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card in which the away team reports seeing or hearing things. It has three tossed lines of text
/// plus one log entry from a non-author crew member.
/// </summary>
public class GraveRob1BA : EventCardTemplate {

    public GraveRob1BA() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires a non-empty crew list after the author is removed, since First() throws
        // otherwise.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Initial reports from the away team are disturbing. ");
        } else {
            eventCardText.AppendLine($"The away team has reported something odd. ");
        }

        // The tosses are independent, so a hearing line or a seeing line can be followed by either
        // closing line below.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"The location is silent and there's no atmosphere, yet they're certain they're hearing things. ");
        } else {
            eventCardText.AppendLine($"The descriptions are vague, but they seem to be seeing things. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"However, their suit sensors aren't picking up anything out of the ordinary. We'll run a full scan when they get back. ");
        } else {
            eventCardText.AppendLine($"If true, then their suits should have recorded something. If not, then we may be dealing with something even more peculiar. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // The two log variants describe sight and sound respectively. No toss ties them to the
        // card text, so the log may describe a different sense than the card.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I'm part of the away mission. I can't believe I'm saying this, but I just saw someone. The suit glitched out - the station's security system might still be interfering. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I'm hearing things, I know it. But I can't get a recording. What is this place? ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card in which the away team finds the location untouched. It has three tossed lines of text and
/// one log entry naming a room.
/// </summary>
public class GraveRob1BB : EventCardTemplate {

    public GraveRob1BB() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // First() needs at least one non-author crew member and throws InvalidOperationException
        // on an empty list.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"The away team haven't reported anything unusual so far. ");
        } else {
            eventCardText.AppendLine($"The location appears to be completely untouched. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Whoever lived here left the place in a pristine condition. ");
        } else {
            eventCardText.AppendLine($"Either they spent years cleaning the place before abandoning it, or there's some kind of caretaker. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Despite that, the team seem eager to leave. ");
        } else {
            eventCardText.AppendLine($"The team are sounding tired, almost sad. I'll pull them out shortly. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // Drawn once, before the toss, so whichever log variant is chosen names the same room. The
        // card text itself never mentions it.
        var place = new[] { "morgue", "dining hall", "living quarters", "warehouse" }.Random();

        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"We're heading down to the {place}, then we're out of here. There's something sinister about this place. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Our last stop is the {place}. Maybe it'll shed some light on what happened. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card reporting bodies found by the away team. It has three tossed lines and one fixed line, and
/// it writes no crew log.
/// </summary>
public class GraveRob2B : EventCardTemplate {

    public GraveRob2B() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires at least one non-author crew member: First() throws InvalidOperationException
        // on an empty list.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"The away team delivered some terrible news. ");
        } else {
            eventCardText.AppendLine($"We now have some indication of what happened. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"They discovered bodies. Too many to count. ");
        } else {
            eventCardText.AppendLine($"There were corpses, floating, in various stages of decomposition. ");
        }

        // The two variants offer opposite explanations, slaughter or epidemic. Only one is
        // appended per card.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"They were slaughtered, then presumably placed here. That doesn't explain why the rest of the place is untouched. ");
        } else {
            eventCardText.AppendLine($"It doesn't sound like a struggle took place. Perhaps it was a some kind of epidemic ran through the station. ");
        }

        // Appended unconditionally, so every card from this template ends with this fourth line.
        eventCardText.AppendLine($"I ordered the team to take samples, items, or anything else that can help figure out what happened. ");

        generatedEvent.EventCardText = eventCardText.ToString();

        return generatedEvent;
    }
}

/// <summary>
/// Card for leaving the location. It has two tossed lines and an optional third, and it writes no
/// crew log.
/// </summary>
public class GraveRob3 : EventCardTemplate {

    public GraveRob3() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
           .Where(c => c != generatedEvent.Author)
           .Shuffle()
           .ToList();

        // First() throws InvalidOperationException when the author is the only available crew
        // member or the list is empty.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"We're glad to finally leave this place. ");
        } else {
            eventCardText.AppendLine($"The crew was getting restless the longer we stayed, so it's a relief to get moving again. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"We've secured anything of interest. I'd like to investigate them personally, but it's best that we get them back to Command untouched. ");
        } else {
            eventCardText.AppendLine($"I'm not sure how to explain any of this to Command. ");
        }

        // This toss has no else branch. The text has two lines when it comes up false and three
        // when true.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"On a personal note, I've not been able to sleep since the away team came back. I'm looking forward to some time off. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        return generatedEvent;
    }
}

/// <summary>
/// Card introducing research on the totems. It has three tossed lines and one log entry from a
/// non-author crew member.
/// </summary>
public class Harness0 : EventCardTemplate {

    public Harness0() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires at least one crew member other than the author, since First() throws on an
        // empty list.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Command has been researching some old artifacts. ");
        } else {
            eventCardText.AppendLine($"Our work goes back millions of years. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Archaeologists first discovered the totems a century ago, but Command has taken the research even further. ");
        } else {
            eventCardText.AppendLine($"Not much was known about the totems, until now. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"These artifacts could point to a new source of power. ");
        } else {
            eventCardText.AppendLine($"It's up to us to run through the final phase of experiments to try and discover their secrets. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"We're investigating statues? I thought this was some kind of military project. ");
        } else {
            // This variant quotes the author's SecondNameAndRank. The author is the one crew
            // member excluded from crewList, so the writer and the person named always differ.
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I don't know what {generatedEvent.Author.SecondNameAndRank} has planned, but there's something not quite right about those things. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card about powering or listening to the artifacts. Its second toss both chooses a sentence and
/// applies the matching change to the location.
/// </summary>
public class Harness1A : EventCardTemplate {

    public Harness1A() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // First() throws InvalidOperationException if no non-author crew member is available.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"When connected to a power source, the artifacts emit a signal. ");
        } else {
            eventCardText.AppendLine($"There's a theory that the artifacts are a type of beacon. If that's true, we should be able to detect some kind of signal. ");
        }

        // The sentence and the adjustment sit in the same branch, so the text always matches the
        // change made. One branch calls AdjustPower with RESERVE and 40, the other calls
        // AdjustSecurity with WATCHER_POWER and 40. Exactly one of the two runs per card, before
        // EventCardText is assigned.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"If we can boost our reserve power, we may be able to energise the artifacts directly. ");
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.RESERVE, 40);
        } else {
            eventCardText.AppendLine($"By boosting our internal signal detectors, we may be able to intercept it. ");
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 40);
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // The log lines refer to signals but do not depend on which adjustment branch ran above.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"If the statues emit signals, then who or what is listening? ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Statues, millions of years old, broadcasting signals. What could go wrong? At least we can dampen the signals so they can't penetrate the hull. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card reporting the first round of statue experiments. It has two tossed lines and one log entry.
/// </summary>
public class Harness1AA : EventCardTemplate {

    public Harness1AA() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        var otherCrew = crewList.First();

        // The first toss chooses between no result and a faint signal, and the second is
        // independent of it. That gives four combinations.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"So far, we've not had any success with the statues. I'm relieved, in a way. ");
        } else {
            eventCardText.AppendLine($"As expected, we detected a faint signal from the statues. It won't leave the ship, so we should be safe. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"But the research team seems to be spooked by something. Might be time for a rotation. ");
        } else {
            eventCardText.AppendLine($"But we'll need to complete all our tests. Hopefully we'll have something we can send back to Command. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // The log uses the same +1 and +12 minute offsets from the card date as the other
        // templates.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I can't put my finger on it. It's like the shadows are getting darker. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"The first round of experiments are over, but I can't shake the feeling that someone's watching us. Not the statues, something else. Something far away. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card closing the experiment. It has two tossed lines about analysis and sounds heard, and one
/// log entry.
/// </summary>
public class Harness1AB : EventCardTemplate {

    public Harness1AB() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires at least one non-author crew member: First() throws InvalidOperationException
        // otherwise.
        var otherCrew = crewList.First();

        if (Coin.Toss()) {
            eventCardText.AppendLine($"The experiment's complete. Now it's time to analyse the data. ");
        } else {
            eventCardText.AppendLine($"I think the artifacts have told us all we're going to know. The signals are faint and like nothing we've seen. It'll take time to analyse them. ");
        }

        if (Coin.Toss()) {
            eventCardText.AppendLine($"This might sound strange, but ever since the experiment, I've been hearing music. It's not here, but somewhere else. Somewhere off in the distance. ");
        } else {
            eventCardText.AppendLine($"I'll also need to speak to the crew. They're getting too rowdy. Last night, I heard drumming all through the night. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // The log branch is tossed separately from the card text. Drums in the log can therefore
        // pair with music in the card, or the reverse.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"I know the drums are in my head because when I tried recording it, there was only silence. ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Someone was playing music late last night. It was coming from all around me, but way off in the distance. Perhaps someone's tapped into the internal comms. ");
        }

        return generatedEvent;
    }
}

/// <summary>
/// Card of sensor errors, whispers and noises. It writes no crew log.
/// </summary>
public class Harness2A : EventCardTemplate {

    public Harness2A() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // First() throws InvalidOperationException on an empty non-author list.
        var otherCrew = crewList.First();

        // The first variant names otherCrew by SecondNameAndRank. The second draws one of four
        // titles with Random() and names no crew member.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"Our sensors seem to be going crazy. {otherCrew.SecondNameAndRank} reported that the ship's mass has tripled, which is impossible. ");
        } else {
            eventCardText.AppendLine($"The crew is behaving strangely. I'm hearing whispers everywhere I go, something about {new[] { "the old one", "the dark one", "the great one", "the small one" }.Random()}. ");
        }

        // One of four noise names is drawn, but only when this branch runs.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"And then there's the damn {new[] { "music", "rattling", "drumming", "humming" }.Random()}. Hard to get any peace around here. ");
        } else {
            eventCardText.AppendLine($"And then there's the strange writing I'm seeing everywhere. Looks like gibberish, but somehow... familiar. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        return generatedEvent;
    }
}

/// <summary>
/// Card introducing a book said to hold the key to the artifacts. A generated title appears in both
/// opening variants, and one log entry follows.
/// </summary>
public class Harness1B : EventCardTemplate {

    public Harness1B() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard generatedEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder eventCardText = new StringBuilder();

        List<AlienAgentGameModel> crewList = mission.Location.CrewAvailable
            .Where(c => c != generatedEvent.Author)
            .Shuffle()
            .ToList();

        // Requires a non-empty crew list after the author is removed, because First() throws
        // otherwise.
        var otherCrew = crewList.First();

        // Built once, before the toss, so both variants quote the same title. The title is one of
        // four prefixes, a space, then a word from themedWordGenerators[1].GenerateWord(4, 10,
        // true) on Singleton<RootTemplateManager>.Instance. For example, it could be "Behind the"
        // followed by that word.
        var book = $"{new[] { "The Inner World of", "Behind the", "Outsiders of", "Inscriptions of" }.Random()} {Singleton<RootTemplateManager>.Instance.themedWordGenerators[1].GenerateWord(4, 10, true)}";

        if (Coin.Toss()) {
            eventCardText.AppendLine($"Apparently, the key to unlocking the artifacts is in a book called {book}. ");
        } else {
            eventCardText.AppendLine($"We're not the first to examine the statues. Recently, a book - {book} - was discovered that appeared to hold the key to activating the statues. ");
        }

        // Independent of the first toss, so either book sentence can be followed by either remark
        // about the ritual.
        if (Coin.Toss()) {
            eventCardText.AppendLine($"I'm not happy about the crew calling it a ritual, but there's no other word for it. ");
        } else {
            eventCardText.AppendLine($"The crew are joking about the instructions, which seem to refer to dancing, chanting and bowing. It's absurd, of course. ");
        }

        generatedEvent.EventCardText = eventCardText.ToString();

        // The log text is fixed and names no one. Only the writer, otherCrew, depends on the crew
        // list.
        if (Coin.Toss()) {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Singing and dancing? What kind of experiment is this? ");
        } else {
            otherCrew.OpenCrewLog(generatedEvent.Date.AddMinutes(1)).LoadLogEvent(generatedEvent.Date.AddMinutes(12), $"Actually, it's not the first time I've sung and danced around a statue to try and unlock the power within. ");
        }

        return generatedEvent;
    }
}
