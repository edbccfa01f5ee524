/*
 * Holds a set of PartitionDebug rectangles for a debug view of one location.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocationDebug : MonoBehaviour {
    public HashSet<PartitionDebug> partitions = new HashSet<PartitionDebug>();

    public LocationDebug()
    {
    }
}
