using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Builds the event-card decks of the campaign stories and the peripheral missions.
///
/// The EventCardTemplate classes come in families, one chain of events each, named family + step +
/// branch letters: Trans0, Trans1A, Trans1B, Trans1AA, Trans1AB, Trans1BA, Trans1BB, Trans2A,
/// Trans2B, Trans3. A card whose branch has two or more letters follows the card whose branch it
/// extends (1AB follows 1A). Any other card follows the last cards of the previous step on its
/// branch (2A follows 1AA and 1AB; 3 follows 2A and 2B), or the last cards of the previous step when
/// nothing there is on its branch (1A follows 0).
///
/// A story's deck is the chain of its category followed by the chain its name calls for. A
/// peripheral mission's deck is the chain of its type followed by one chain per threat vector, each
/// allowed only for its vector, so the campaign's primary threat vector decides how it ends. Every
/// deck gets its own template instances, since FollowsFromEvents links instances.
/// </summary>
public class EventCardDataLoader
{
    /// <summary>
    /// The chain each story of a category opens with.
    /// </summary>
    private static readonly Dictionary<CampaignTemplateManager.CampaignCategories, string> CategoryFamilies = new Dictionary<CampaignTemplateManager.CampaignCategories, string>
    {
        { CampaignTemplateManager.CampaignCategories.TRANSCENDENCE, "Trans" },
        { CampaignTemplateManager.CampaignCategories.MANHATTAN, "Manhattan" },
        { CampaignTemplateManager.CampaignCategories.KILLEDTHECAT, "KillCat" },
        { CampaignTemplateManager.CampaignCategories.PORTAL, "Portal" },
    };

    /// <summary>
    /// The chain that continues a story whose name contains the word (case-insensitive), the same
    /// words the domain uses to pick its stories.
    /// </summary>
    private static readonly Dictionary<string, string> StoryFamilies = new Dictionary<string, string>
    {
        { "eugenics", "Diseased" },
        { "genetic", "GeneManip" },
        { "harness", "Harness" },
        { "wormhole", "WH" },
        { "graverobbers", "GraveRob" },
    };

    /// <summary>
    /// The chain a peripheral mission opens with. Types missing here get no deck and are never picked.
    /// </summary>
    private static readonly Dictionary<PeripheralMissionTypes, string> PeripheralFamilies = new Dictionary<PeripheralMissionTypes, string>
    {
        { PeripheralMissionTypes.CRASH_SITE, "CrashSite" },
        { PeripheralMissionTypes.DISTRESS_PASSIVE, "Distress" },
        { PeripheralMissionTypes.DISTRESS_ACTIVE, "Distress" },
        { PeripheralMissionTypes.UNDER_ATTACK, "UnderAttack" },
        { PeripheralMissionTypes.POD_DISCOVER, "Escape" },
    };

    /// <summary>
    /// The chain that ends a peripheral mission under each threat vector.
    /// </summary>
    private static readonly Dictionary<ThreatVectors, string> VectorFamilies = new Dictionary<ThreatVectors, string>
    {
        { ThreatVectors.ARTIFACTS, "VectorArtifact" },
        { ThreatVectors.PORTAL, "VectorPortal" },
        { ThreatVectors.PATHOGEN, "VectorPathogen" },
        { ThreatVectors.INVASION, "Invasion" },
    };

    private static readonly Regex CardName = new Regex("^(?<family>.+?)(?<step>[0-9]+)(?<branch>[A-Za-z]*)$");

    /// <summary>
    /// One template class and its place in its family's chain.
    /// </summary>
    private class CardType
    {
        public Type Type;
        public int Step;
        public string Branch;
    }

    private readonly CampaignTemplateManager campaigns;

    private readonly Dictionary<string, List<CardType>> families = new Dictionary<string, List<CardType>>();

    public EventCardDataLoader(CampaignTemplateManager campaigns)
    {
        this.campaigns = campaigns;

        foreach (Type type in typeof(EventCardTemplate).Assembly.GetTypes())
        {
            if (type.IsAbstract || !type.IsSubclassOf(typeof(EventCardTemplate)))
                continue;
            Match match = CardName.Match(type.Name);
            if (!match.Success)
                continue;
            string family = match.Groups["family"].Value;
            if (!families.ContainsKey(family))
                families.Add(family, new List<CardType>());
            families[family].Add(new CardType
            {
                Type = type,
                Step = int.Parse(match.Groups["step"].Value),
                Branch = match.Groups["branch"].Value.ToUpperInvariant(),
            });
        }
    }

    /// <summary>
    /// Fills every loaded story's and peripheral mission's eventCardTemplateDeck.
    /// </summary>
    public void LoadTemplates()
    {
        foreach (CampaignTemplate story in campaigns.CampaignTemplateLookup.Values)
        {
            List<EventCardTemplate> deck = NewChain(CategoryFamilies[story.category]);
            string storyName = (story.CampaignTemplateName ?? "").ToLower();
            foreach (KeyValuePair<string, string> kvp in StoryFamilies)
            {
                if (storyName.Contains(kvp.Key))
                {
                    deck = Join(deck, NewChain(kvp.Value));
                    break;
                }
            }
            story.eventCardTemplateDeck.Clear();
            story.eventCardTemplateDeck.UnionWith(deck);
        }

        foreach (PeripheralMissionTemplate mission in campaigns.PeripheralMissionLookup.Values)
        {
            mission.eventCardTemplateDeck.Clear();
            string family;
            if (!PeripheralFamilies.TryGetValue(mission.MissionType, out family))
                continue;

            List<EventCardTemplate> opening = NewChain(family);
            List<EventCardTemplate> deck = opening;
            foreach (KeyValuePair<ThreatVectors, string> kvp in VectorFamilies)
            {
                List<EventCardTemplate> ending = NewChain(kvp.Value);
                foreach (EventCardTemplate card in ending)
                {
                    card.AllowableThreatVectors.Clear();
                    card.AllowableThreatVectors.Add(kvp.Key);
                }
                Link(opening, ending);
                deck = deck.Concat(ending).ToList();
            }
            mission.eventCardTemplateDeck.UnionWith(deck);
        }
    }

    /// <summary>
    /// New instances of every card of a family, each linked to its predecessors.
    /// </summary>
    private List<EventCardTemplate> NewChain(string family)
    {
        List<CardType> cards;
        if (!families.TryGetValue(family, out cards))
            throw new Exception("No event card templates found for " + family);

        Dictionary<CardType, EventCardTemplate> made = cards.ToDictionary(c => c, c => (EventCardTemplate)Activator.CreateInstance(c.Type));
        foreach (CardType card in cards)
        {
            made[card].EventTemplateName = card.Type.Name;

            IEnumerable<CardType> predecessors;
            if (card.Branch.Length >= 2)
            {
                string parent = card.Branch.Substring(0, card.Branch.Length - 1);
                predecessors = cards.Where(p => p.Step == card.Step && p.Branch == parent);
            }
            else
            {
                predecessors = LastOfStep(cards, card.Step - 1, card.Branch);
                if (!predecessors.Any())
                    predecessors = LastOfStep(cards, card.Step - 1, "");
            }
            made[card].FollowsFromEvents.UnionWith(predecessors.Select(p => made[p]));
        }
        return made.Values.ToList();
    }

    /// <summary>
    /// The cards of a step on a branch that no card of the same step extends.
    /// </summary>
    private static List<CardType> LastOfStep(List<CardType> cards, int step, string branch)
    {
        List<CardType> onBranch = cards.Where(c => c.Step == step && c.Branch.StartsWith(branch)).ToList();
        return onBranch.Where(c => !onBranch.Any(o => o.Branch.Length == c.Branch.Length + 1 && o.Branch.StartsWith(c.Branch))).ToList();
    }

    /// <summary>
    /// Makes the second chain's start cards follow the first chain's end cards.
    /// </summary>
    private static void Link(List<EventCardTemplate> first, List<EventCardTemplate> second)
    {
        List<EventCardTemplate> ends = first.Where(c => !first.Any(o => o.FollowsFromEvents.Contains(c))).ToList();
        foreach (EventCardTemplate start in second.Where(c => c.FollowsFromEvents.Count == 0).ToList())
        {
            start.FollowsFromEvents.UnionWith(ends);
        }
    }

    private static List<EventCardTemplate> Join(List<EventCardTemplate> first, List<EventCardTemplate> second)
    {
        Link(first, second);
        return first.Concat(second).ToList();
    }
}
