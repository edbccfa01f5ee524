/*
 * Static helpers that build short, randomized English phrases for event cards and crew logs from
 * game state. Attribute descriptions compare one attribute's maximum against the rounded-up
 * average of all maxima, then pick an intensity word and an adjective. Relationship helpers
 * average relationship scores, round them up to whole numbers and map them to comparison or mood
 * sentences. Each phrase is chosen from small local arrays through a Random() extension, so
 * repeated calls can return different text. Lookups use dictionary indexers, so a key missing from
 * a table throws instead of yielding a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EventCardHelpers
{
    /// <summary>
    /// Maps a damage method to a past-tense verb such as "shot"; MELEE has two verbs to choose
    /// from. A method outside the four listed keys throws KeyNotFoundException.
    /// </summary>
    public static string GetDamageMethodDescription(this ArtifactTemplateManager.DamageMethods meth)
    {
        Dictionary<ArtifactTemplateManager.DamageMethods, string[]> messingers = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>()
        {
            {ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[] { "shot" } },
            { ArtifactTemplateManager.DamageMethods.BEAM, new string[]{ "zapped" } },
            { ArtifactTemplateManager.DamageMethods.BLAST, new string[]{ "blasted" } },
            { ArtifactTemplateManager.DamageMethods.MELEE, new string[]{ "eviscerated", "hacked"} },
        };

        return messingers[meth].Random();
    }

    /// <summary>
    /// Builds a formal phrase such as "highly perceptive" for the given attribute. It grades the
    /// attribute by comparing the template's upper bound for it with the rounded-up average upper
    /// bound across all attributes.
    /// </summary>
    public static string GetFormalVAWGBiasDescription(this AgentTemplate.Attributes focusAttribute, AgentTemplate template)
    {
        Dictionary<AgentTemplate.Attributes, string[]> attributeDescripors = new Dictionary<AgentTemplate.Attributes, string[]>()
        {
            {AgentTemplate.Attributes.VIGOR, new string[] {"quick", "fast", "manuoverable"} },
            {AgentTemplate.Attributes.ACUITY, new string[] {"perceptive"} },
            {AgentTemplate.Attributes.WITS, new string[] {"intelligent", "smart" } },
            {AgentTemplate.Attributes.GRIT, new string[] {"brave" } },
        };

        var high = new string[] { "very", "highly" };
        var mod = new string[] { "moderately", "marginally" };
        var low = new string[] { "not very" };

        // Index 1 of each MinMaxAttributes entry is used as the maximum, and the average is
        // rounded up. For maxima 3, 4, 5 and 6 the average is 4.5, which becomes 5. An attribute
        // whose maximum is 5 is then "moderately", 6 is "very" or "highly", and 4 is "not very".
        var madAvgAttr = Mathf.CeilToInt((float)(template.MinMaxAttributes.Average((a) => a.Value[1])));

        if (template.MinMaxAttributes[focusAttribute][1] - madAvgAttr == 0)
        {
            return mod.Random() + " " + attributeDescripors[focusAttribute].Random();
        }
        else if (template.MinMaxAttributes[focusAttribute][1] - madAvgAttr > 0)
        {
            return high.Random() + " " + attributeDescripors[focusAttribute].Random();
        }
        else
        {
            return low.Random() + " " + attributeDescripors[focusAttribute].Random();
        }



    }

    /// <summary>
    /// Uses the same grading as the formal version; only the word tables differ, giving casual
    /// wording.
    /// </summary>
    public static string GetInFormalVAWGBiasDescription(this AgentTemplate.Attributes focusAttribute, AgentTemplate template)
    {
        Dictionary<AgentTemplate.Attributes, string[]> attributeDescripors = new Dictionary<AgentTemplate.Attributes, string[]>()
        {
            {AgentTemplate.Attributes.VIGOR, new string[] {"fast", "nimble"} },
            {AgentTemplate.Attributes.ACUITY, new string[] {"sharp", "aware"} },
            {AgentTemplate.Attributes.WITS, new string[] {"smart" } },
            {AgentTemplate.Attributes.GRIT, new string[] {"gutsy" } },
        };

        var high = new string[] { "damn", "very" };
        var mod = new string[] { "fairly" };
        var low = new string[] { "not very" };

        var madAvgAttr = Mathf.CeilToInt((float)(template.MinMaxAttributes.Average((a) => a.Value[1])));

        if (template.MinMaxAttributes[focusAttribute][1] - madAvgAttr == 0)
        {
            return mod.Random() + " " + attributeDescripors[focusAttribute].Random();
        }
        else if (template.MinMaxAttributes[focusAttribute][1] - madAvgAttr > 0)
        {
            return high.Random() + " " + attributeDescripors[focusAttribute].Random();
        }
        else
        {
            return low.Random() + " " + attributeDescripors[focusAttribute].Random();
        }
    }

    /// <summary>
    /// Averages the author's relationship values toward agents whose Rank.reportsTo equals the
    /// author's Rank, rounded up to an int. Each relationship key is cast to AlienAgentGameModel.
    /// An author with no such agents leaves Average with an empty sequence, which throws
    /// InvalidOperationException.
    /// </summary>
    public static int GetAverageSubordinateRelationships(AlienAgentGameModel author)
    {
        return Mathf.CeilToInt((float)(
                                      author.Relationships
                                                .Where((otherC) => ((AlienAgentGameModel)(otherC.Key)).Rank.reportsTo == author.Rank)
                                                .Average((s) => s.Value)));
    }

    //it's important to convert these numbers int because they're a little messed up with precision offfs.
    public static string GetSubordinateRelationshipsComparedToAllCrew(AlienAgentGameModel author, LocationGameModel loc)
    {
        int relAverage = EventCardHelpers.GetAverageSubordinateRelationships(author);

        // Crew-wide average: each crew member's mean relationship value, averaged across the crew
        // and rounded up.
        int totalAverage = Mathf.CeilToInt((float)(loc.Crew.Average((c) => c.Relationships.Values.Average())));

        var diff = Math.Abs(relAverage - totalAverage);

        if (relAverage == totalAverage)
        {
            return "My relationship with my commanding officers is similar. ";
        }
        if (relAverage > totalAverage)
        {
            // A gap below 2 reads "somewhat", otherwise "much". For example, 4 against 2 gives a
            // gap of 2 and "much better", while 3 against 2 gives "somewhat better".
            return "My relationship with my commanding officers is " + (diff < 2 ? "somewhat" : "much") + " better, however. ";
        }

        return "Unfortunately, my relationship with my commanding officers is " + (diff < 2 ? "somewhat" : "much") + " worse. ";
    }

    public static string GetCrewStatus(LocationGameModel location)
    {


        // Uses the same rounded-up crew-wide average as the comparison helper.
        int totalAverage = Mathf.CeilToInt((float)(location.Crew.Average((c) => c.Relationships.Values.Average())));

        Dictionary<int, string[]> descriptors = new Dictionary<int, string[]>()
        {
            {1, new string[] {"The crew's relationships are terrible", "The crew's relationships couldn't be worse", "The crew is at each other's throats" } },
            {2, new string[] {"The crew's relationships are very low", "The crew isn't getting along", "Few in the ship are getting along" } },
            {3, new string[] {"The crew is getting along ok", "The crew seem happy enough working together, for the moment", "Relationships among the crew are ok" } },
            {4, new string[] {"The crew is generally positive to one another", "The crew seem happy enough working together", "The crew is getting along well with each other" } },
            {5, new string[] {"The crew is getting along like a house on fire", "The crew seem to genuinely enjoy each other's company", "Everyone on the ship appears to be getting along" } },
        };

        // Only rounded averages 1 to 5 have entries; any other value, such as 0 or 6, throws
        // KeyNotFoundException.
        return descriptors[totalAverage].Random() + ". ";
    }

    public static string GetCrewLogHappyToBeHere(AlienAgentGameModel crewMember, AlienAgentGameModel cOfficer)
    {
        var cheer = Coin.Toss();
        var happyObjects = cheer ? new string[] { "thrilled", "excited", "interested", "motivated" } : new string[] { "thrilled", "excited", "interested", "motivated" };
        var jobdescriptors = cheer ? new string[] { "routine", "run-of-the-mill" } : new string[] { "dull", "boring" };

        // A relationship score above 3 toward the officer counts as good and picks the
        // "Fortunately" branch with praise; 3 or less picks the unflattering wording. The indexer
        // throws if the officer is not among the crew member's relationships.
        var rep = crewMember.Relationships[cOfficer] > 3;

        return $"{(cheer ? "I'm" : "I'm not")} {happyObjects.Random()} to be here. It's a {jobdescriptors.Random()} kind of job. {(rep ? "Fortunately" : "Unfortunately")} {cOfficer.SecondNameAndRank} {(rep ? "is " + new string[] { "a capable", "a hands-on", "an inspiring" }.Random() + " leader. I'm happy to work alongside " + cOfficer.HimHerIt() : "isn't the most " + new string[] { "inspired", "engaging" }.Random() + " leader to work with")}. ";

    }
}
