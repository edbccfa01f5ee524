/*
 * Data holder for one location template, plus a nested rule table that maps each partition and
 * form to its weight and count limits. The scalar properties are filled when the template is built
 * from the database. The sets and the rule table start empty and are filled by other code.
 */
using System.Collections.Generic;

public class LocationTemplate : ModelTemplate
{
    // populated in db->template creation (e.g. during LocationTemplateBuilder)
    public int id
    {
        get;set;
    }

    public string name
    {
        get;set;
    }

    public string desc
    {
        get;set;
    }

    public PlacesTemplateManager.LocationTypes locationType
    {
        get;set;
    }

    public int layoutId
    {
        get;set;
    }

    public int numPartitions
    {
        get;set;
    }

    public int minPartitions
    {
        get;set;
    }

    public int maxPartitions
    {
        get;set;
    }

    /// <summary>
    /// Each HashSet is created with the object, so it is never null and can be added to straight
    /// away.
    /// </summary>
    public HashSet<LocationFamily> families = new HashSet<LocationFamily>();
    public HashSet<PartitionTemplate> partitions = new HashSet<PartitionTemplate>();
    public HashSet<PartitionTemplate> connections = new HashSet<PartitionTemplate>();
    /// <summary>
    /// Maps partition to form to a three-element array of weight, min and max, in that order. For
    /// example, [3, 0, 2] means weight 3, at least 0 and at most 2.
    /// </summary>
    public Dictionary<PartitionTemplate, Dictionary<PartitionForm, int[]>> PartitionFormsWeightsMinMax = new Dictionary<PartitionTemplate, Dictionary<PartitionForm, int[]>>();

    /// <summary>
    /// Creates the inner dictionary for a partition on its first use. Only the first rule for a
    /// given partition and form pair is stored; a later call with the same pair leaves the existing
    /// values unchanged.
    /// </summary>
    public void RegisterPartitionRule(PartitionTemplate partition, PartitionForm form, int weight, int min, int max)
    {
        if (!PartitionFormsWeightsMinMax.ContainsKey(partition))
        {
            PartitionFormsWeightsMinMax.Add(partition, new Dictionary<PartitionForm, int[]>());
        }
        Dictionary<PartitionForm, int[]> PartitionFormWeightMinMax = PartitionFormsWeightsMinMax[partition];
        if (!PartitionFormWeightMinMax.ContainsKey(form))
        {
            PartitionFormWeightMinMax.Add(form, new int[] { weight, min, max });
        }
        PartitionFormsWeightsMinMax[partition] = PartitionFormWeightMinMax;
    }
}
