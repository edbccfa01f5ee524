/*
 * Data holder for one partition (a room or connector) within a location template. Identity, layout
 * and size come from a database row in PartitionTemplateBuilder. The artifact and crew
 * dictionaries start empty and are filled later.
 */
using System.Collections.Generic;
using System;

public class PartitionTemplate : ModelTemplate
{
    // populated in db->template creation (e.g. during PartitionTemplateBuilder)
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

    public PlacesTemplateManager.PartitionTypes partitionType
    {
        get;set;
    }

    /// <summary>
    /// True only for partitions that PartitionTemplateBuilder creates to meet a row's
    /// min_partitions; randomly added partitions and connections leave it false.
    /// </summary>
    public bool important
    {
        get;set;
    }

    public int layoutId
    {
        get;set;
    }

    public string layoutName
    {
        get; set;
    }

    public int width
    {
        get;set;
    }

    public int height
    {
        get;set;
    }

    // populated programmatically by specific game processes
    public Dictionary<ArtifactTemplate, Int32[]> artifactsMinMax = new Dictionary<ArtifactTemplate, Int32[]>();
    /// <summary>
    /// Weight per crew branch.
    /// </summary>
    public Dictionary<CrewBranch, int> crewBranchWeight = new Dictionary<CrewBranch, int>();
}
