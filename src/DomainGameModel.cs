/*
 * Holds the state of one domain: its template identity, name and description, its sectors, current
 * campaign and knowledge manager, and a registry of generated agent templates grouped by their
 * parent. FromTemplate fills the identity fields from a DomainTemplate and creates a new
 * KnowledgeManager. RegisterGeneratedTemplate adds each generated template to a flat set and to
 * the child set of its parent template.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class GameModel
{
    public virtual void FromTemplate(ModelTemplate template)
    {
    }

}
public class DomainGameModel : GameModel {

    public long dbRef = -1;
    public int templateID { get; set; }
    public string templateName { get; set; }
    public string templateDesc { get; set; }

    public string name { get; set; }
    public string desc { get; set; }
    public HashSet<SectorGameModel> sectors = new HashSet<SectorGameModel>();

    private Campaign _currentCampaign;
    public Campaign CurrentCampaign { get { return _currentCampaign; } set { _currentCampaign = value; } }

    public KnowledgeManager KnowledgeManager;
    HashSet<AgentTemplate> generatedTemplates = new HashSet<AgentTemplate>();
    /// <summary>
    /// Maps each parent template to the generated templates registered with it as parent; a parent
    /// gets an entry only once a child is registered.
    /// </summary>
    Dictionary<AgentTemplate, HashSet<AgentTemplate>> lineage = new Dictionary<AgentTemplate, HashSet<AgentTemplate>>();
    public AgentTemplate FinalDeadnautTemplate { get; set; }
    public AgentTemplate FinalHostTemplate { get; set; }
    public AgentTemplate FinalEnemyTemplate { get; set; }
    public Dictionary<AgentTemplate.Morphologies, AgentTemplate> EnemyTypes = new Dictionary<AgentTemplate.Morphologies, AgentTemplate>(); 


    public void RegisterGeneratedTemplate(AgentTemplate template)
    {
        // Both checks run before anything is added, so a throw leaves generatedTemplates and
        // lineage unchanged.
        if (generatedTemplates.Contains(template)) throw new System.Exception("Generated template already registered: " + template.name);
        if (template.ParentTemplate == null) throw new System.Exception("Generated template needs parent template: " + template.name);
        generatedTemplates.Add(template);
        // The child set for a parent is created on its first registered child and reused for later
        // ones.
        if (!lineage.ContainsKey(template.ParentTemplate))
        {
            lineage.Add(template.ParentTemplate, new HashSet<AgentTemplate>());
        }
        lineage[template.ParentTemplate].Add(template);
    }
    public override void FromTemplate(ModelTemplate template)
    {
        // The cast throws InvalidCastException if the template is not a DomainTemplate.
        var domainTemplate = (DomainTemplate)template;
        // The name is fixed and does not come from the template; the template's own name goes to
        // templateName.
        name = "Domain";
        templateID = domainTemplate.id;
        templateName = domainTemplate.name;
        templateDesc = domainTemplate.desc;
        KnowledgeManager = new KnowledgeManager(true);
    }
}
