/*
 * Holds one campaign type's id, name, description and category, plus integer weights for enemy,
 * location and threat-vector types and a set of event card templates.
 */
using System.Collections.Generic;

public class CampaignTemplate : ModelTemplate
{
    public int CampaignTemplateId { get; set; }

    public string CampaignTemplateName { get; set; }

    public string CampaignTemplateDesc { get; set; }

    public Dictionary<AgentTemplate, int> enemyTypesByWeight = new Dictionary<AgentTemplate, int>();

    public Dictionary<LocationTemplate, int> locationTypesByWeight = new Dictionary<LocationTemplate, int>();

    /// <summary>
    /// A HashSet, so adding an equal event card template twice keeps a single entry.
    /// </summary>
    public HashSet<EventCardTemplate> eventCardTemplateDeck = new HashSet<EventCardTemplate>();

    public Dictionary<ThreatVectors, int> threatVectorWeights = new Dictionary<ThreatVectors, int>();

    public CampaignTemplateManager.CampaignCategories category { get; set; }

}
