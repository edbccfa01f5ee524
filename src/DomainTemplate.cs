/*
 * Describes a domain by id, name and description, along with its sector templates and one weight
 * for each sector template.
 */
using System.Collections.Generic;

public class DomainTemplate : ModelTemplate  
{
    public int id { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public HashSet<SectorTemplate> sectors = new HashSet<SectorTemplate>();
    public Dictionary<SectorTemplate, int> DomainSectorWeights = new Dictionary<SectorTemplate, int>();

    public void RegisterSectorRule(SectorTemplate sectorTemplate, int weight)
    {
        // Each sector template may be given one weight. Registering the same template again throws
        // instead of overwriting the first weight.
        if (DomainSectorWeights.ContainsKey(sectorTemplate))
        {
            throw new System.Exception("Rule already exists for this template.");
        }
        else
        {
            DomainSectorWeights.Add(sectorTemplate, weight);
        }
    }
}
