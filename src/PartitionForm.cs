using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room shape with a size, and the layouts it can use mapped to an int.
/// </summary>
public class PartitionForm
{
    public int id
    {
        get;
        set;
    }

    public string name
    {
        get;set;
    }

    public string desc
    {
        get;set;
    }

    public int width
    {
        get;set;
    }

    public int height
    {
        get;set;
    }

    public bool IsJoiningPartition { get; set; } // whether this is a walkway or similar that specifically attaches to another partition
    public Dictionary<PartitionLayout, int> layouts = new Dictionary<PartitionLayout, int>();
    public PlacesTemplateManager.PartitionForms partitionFormType; // convenience to avoid switches etc.
}
