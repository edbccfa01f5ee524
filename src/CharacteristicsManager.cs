/*
 * Plain records pairing an id and type value with a name and description for body composition and
 * size; sizes add a rank.
 */
using UnityEngine;

public class BodyComposition
{
    public int id;
    public ArtifactTemplateManager.CompositionTypes type { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
}

public class BodySize
{
    public int id;
    public CharacteristicsManager.AgentSizes type { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int rank { get; set; }

}
