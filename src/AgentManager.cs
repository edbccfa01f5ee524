/*
 * Keeps the base agent templates both as a set and by id, and answers lookups by id, class and
 * variant. Registration refuses a template that is already in the set or whose id is taken, so the
 * two collections stay in step. Also carries a chatter box and a situation factor table that
 * nothing here fills.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

public class AgentManager {
    public ChatterBox ChatterBox = new ChatterBox();

    HashSet<AgentTemplate> agentBaseTemplates = new HashSet<AgentTemplate>();
    Dictionary<int, AgentTemplate> agentBaseTemplateIDLookup = new Dictionary<int, AgentTemplate>();

    AgentTemplate _deadnautTemplate;

    public AgentTemplate DeadnautTemplate
    {
        get
        {
            // Resolved on first read and cached. If several templates have the DEADNAUT class,
            // HashSet enumeration order decides which one is taken. Throws while none is
            // registered, and tries again on each later read.
            if (_deadnautTemplate == null)
            {
                _deadnautTemplate = GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses.DEADNAUT).FirstOrDefault();
                if (_deadnautTemplate == null)
                {
                    throw new Exception("Could not find Deadnaut template");
                }
            }

            return _deadnautTemplate;
        }
    }

    public void RegisterTemplate(AgentTemplate template)
    {
        if (agentBaseTemplates.Contains(template) || agentBaseTemplateIDLookup.ContainsKey(template.id))
        {
            throw new Exception("Base template already registered: " + template.name);
        }

        agentBaseTemplates.Add(template);
        agentBaseTemplateIDLookup.Add(template.id, template);
    }

    public AgentTemplate GetAgentTemplate(int id) 
    {
        if (agentBaseTemplateIDLookup.ContainsKey(id)) 
        {
            return agentBaseTemplateIDLookup[id];
        }
        else {
            return null;
        }
    }

    public HashSet<AgentTemplate> GetBaseAgentTemplatesOfClass(AgentTemplate.AgentClasses baseClass)
    {
        // Builds a new set on every call, so changing the result leaves the registry untouched.
        return agentBaseTemplates.Where(t => t.baseAgentType == baseClass).ToHashSet();
    }

    public HashSet<AgentTemplate> GetBaseAgentTemplatesOfVariant(AgentTemplate.AgentVariants variant)
    {
        return agentBaseTemplates.Where(t => t.baseVariantType == variant).ToHashSet();
    }

    public IEnumerable<int> GetRegisteredAgentIDs()
    {
        // Returns the dictionary's live key collection, which reflects later registrations;
        // registering while enumerating it throws.
        return agentBaseTemplateIDLookup.Keys;
    }

    public void OutputStatus()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("== AgentManager status ==");

        // Lists each template as name and variant, then prints every template's damage-method
        // weights on separate lines.
        sb.AppendLine("Base templates: " + agentBaseTemplates.Select(t => t.name + " | " + t.baseVariantType).JoinAsString(",", true));
        foreach (AgentTemplate template in agentBaseTemplates)
        {
            sb.AppendLine(template.name);
            foreach (KeyValuePair<DamageMethod, int> wMap in template.damageMethodOffenseWeights)
            {
                sb.AppendLine(wMap.Key.name + ": " + wMap.Value);
            }
        }

        Debug.Log(sb.ToString());
    }

    AgentTemplate GetVariantTemplates(AgentTemplate.AgentVariants variant, bool baseOnlyTemplate)
    {
        // Needs a match on both the variant and the base-variant flag, and throws instead of
        // returning null.
        AgentTemplate template = agentBaseTemplates.Where(t => t.baseVariantType == variant && t.IsBaseVariantTemplate == baseOnlyTemplate).FirstOrDefault();
        if (template == null)
        {
            throw new Exception("Could not find base template for variant " + variant);
        }
        return template;
    }

    public enum SituationFactors
    {
        ISOLATION,
        COLLAPSE,
        COMBAT,
        DEATH,
        CONFINEMENT
    }

    public Dictionary<SituationFactors, SituationFactor> SituationFactorLookup = new Dictionary<SituationFactors, SituationFactor>();

}
