/*
 * Builds a complete table of detection bonuses for every detection type from a component template.
 */
using System.Collections.Generic;

public class DetectionProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionBonuses = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

    public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.detectionTypeMinMax.Count == 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        foreach (KeyValuePair<DetectionType, int[]> detectionStat in template.detectionTypeMinMax)
        {
            // Keys are each template DetectionType's label, so two entries sharing a label leave
            // only the value processed last.
            detectionBonuses[detectionStat.Key.label] = detectionStat.Value[0];//use the minimum specified bonus
        }

        // Every enum value the template omits is added with 0, so a lookup by any detection type
        // finds an entry.
        foreach(ArtifactTemplateManager.DetectionTypes detectionType in (ArtifactTemplateManager.DetectionTypes[])System.Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
        {
            if (!detectionBonuses.ContainsKey(detectionType))
            {
                detectionBonuses.Add(detectionType, 0);
            }
        }

        return true;
    }

    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThreshold()
    {
        // Returns the live table rather than a copy, so edits by the caller change this property.
        return detectionBonuses;
    }
}
