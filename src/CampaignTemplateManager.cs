/*
 * Keeps campaign templates keyed by id and picks one for a new campaign, either from a randomly
 * chosen category or by category plus an optional story-name filter. The other members pass the
 * work to EventCardDataLoader or the Campaign constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CampaignTemplateManager
{
    public enum CampaignCategories
    {
        TRANSCENDENCE,
        MANHATTAN,
        KILLEDTHECAT,
        PORTAL,
    }

    public Dictionary<int, CampaignTemplate> CampaignTemplateLookup = new Dictionary<int, CampaignTemplate>();

    public Dictionary<PeripheralMissionTypes, PeripheralMissionTemplate> PeripheralMissionLookup = new Dictionary<PeripheralMissionTypes, PeripheralMissionTemplate>();

    public void RegisterCampaignTemplate(CampaignTemplate template)
    {
        // Dictionary.Add throws if the id is already registered, so every template id must be
        // unique.
        CampaignTemplateLookup.Add(template.CampaignTemplateId, template);
    }

    public void LoadEventCardTemplateData()
    {
        var loader = new EventCardDataLoader(this);
        loader.LoadTemplates();
    }

    public Campaign GenerateNewCampaign(DomainGameModel domain, CampaignTemplate cTemplate, int? singleLevelStart)
    {
        return new Campaign(domain, cTemplate, singleLevelStart);
    }

    public CampaignTemplate GetCampaignTemplate()
    {
        // Picks a category through NumericUtilities.Random over all enum values, then chooses a
        // template in it with no story filter.
        var cat = NumericUtilities.Random((CampaignCategories[])System.Enum.GetValues(typeof(CampaignCategories)));
        return GetCampaignTemplate(cat, null);
    }

    public CampaignTemplate GetCampaignTemplate(CampaignCategories category, string storyName = null)
    {
        CampaignTemplate cTemplate;
        var applicableCampaignTemplateNames = CampaignTemplateLookup.Values.Where(t => t.category == category);

        if (storyName != null)
        {
            // If story is provided, filter by name for  cTemplate choice
            var supposedStories = applicableCampaignTemplateNames.Where(t => t.CampaignTemplateName.ToLower().Contains(storyName.ToLower()));

            // The query is lazy and is re-run by each Count call; an ambiguous substring throws
            // rather than picking one match.
            if (supposedStories.Count() == 0)
                throw new System.Exception("Could not find story template: " + storyName);
            if (supposedStories.Count() > 1)
                throw new System.Exception("Multiple story templates found with name: " + storyName);

            // only one story found
            cTemplate = supposedStories.First();
        }
        else
        {
            // randomly choose campaign from eligible campaign templates
            cTemplate = NumericUtilities.Random(applicableCampaignTemplateNames);
        }

        // Catches a null from the random branch, since the story branch has already thrown when
        // nothing matched.
        if(cTemplate == null)
            throw new System.Exception("Could not campaign template: " + category.ToString() + " and specified story name: " + storyName);

        return cTemplate;
    }
}
