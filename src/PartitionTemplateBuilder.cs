/*
 * Builds sets of PartitionTemplate objects for one location from the location's partition and
 * connection views, filtered by package ids. GeneratePartitions works in two passes over one
 * DataTable. First it creates every row's required minimum, marked important. Then it fills up to
 * the requested count by weighted random choice. Throughout, it counts how many partitions came
 * from each row and drops a row from the table once it reaches its max. GetConnectionTemplates
 * makes one template per connection row. Both use GenerateNewPartition to map a row to a template.
 */
using System.Data.SQLite;
using System.Data;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class PartitionTemplateBuilder : MonoBehaviour // Attaches to TemplateManager in scene. Finds, assembles and returns newly created PartitionTemplate objects from db tables
{
    /// <summary>
    /// numPartitions is a total that includes the forced partitions. If the minimums already reach
    /// or pass it, no random partitions are added.
    /// </summary>
    public HashSet<PartitionTemplate> GeneratePartitions(SQLiteConnection con, HashSet<int> packageIds, int location_id, int numPartitions)
    {
        HashSet<PartitionTemplate> partitions = new HashSet<PartitionTemplate>();

        using (SQLiteCommand command = con.CreateCommand())
        {
            command.CommandText = "select * from vwTemplateLocationPartitions WHERE location_id = @location_id AND (partition_package_id IN (" + LocationTemplateBuilder.AddPackageIdParameters(command, packageIds) + "))";
            command.Parameters.AddWithValue("location_id", location_id);

            using (DataTable dt = new DataTable())
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(dt);

                    int numOfPartitions = 0;
                    // Maps each row to the number of partitions made from it so far. Removed rows
                    // keep their entries.
                    Dictionary<DataRow, int> tempRecord = new Dictionary<DataRow, int>();
                    List<DataRow> toRemove = new List<DataRow>();

                    //force create any required numbers of rooms
                    foreach (DataRow r in dt.Rows)
                    {
                        tempRecord.Add(r, 0);
                        int minRequiredPartitions = Convert.ToInt32(r["min_partitions"]);

                        // For example, a row with min 2 and max 2 yields two important partitions
                        // and is then queued for removal, so the random pass can never pick it.
                        if (minRequiredPartitions > 0)
                        {
                            for (int i = 0; i < minRequiredPartitions; i++)
                            {
                                partitions.Add(GenerateNewPartition(r, important: true));
                                tempRecord[r] += 1;
                                numOfPartitions++;

                                int maxNumThatCanBeCreated = Convert.ToInt32(r["max_partitions"]);
                                // A max_partitions of 0 or less means the row has no cap.
                                if (maxNumThatCanBeCreated > 0 && tempRecord[r] >= maxNumThatCanBeCreated)
                                {
                                    toRemove.Add(r);
                                }
                            }
                        }
                    }

                    //remove all the rows of partitions that have been added to their max allowed counter in the required above
                    foreach (DataRow r in toRemove)
                    {
                        // Removal is deferred until after the foreach, because deleting from
                        // dt.Rows while enumerating it would break the loop.
                        dt.Rows.Remove(r);
                    }

                    // fill out remainder of partitions weighted randomly
                    int maxIterations = 100;

                    // Stops at the target count, after 100 picks, or when every row has hit its
                    // cap. For example, with numPartitions 5 and two forced partitions, three
                    // weighted picks follow if uncapped rows remain.
                    while (numOfPartitions < numPartitions && maxIterations > 0 && dt.Rows.Count > 0)
                    {
                        maxIterations--;
                        // Each pick makes one new partition, so a row with a high weight can
                        // appear many times until its cap is reached.
                        DataRow r = dt.GetRandomWeightedRow("weight"); ; // chooses a weighted random row to use as our basis template
                        partitions.Add(GenerateNewPartition(r));
                        tempRecord[r] += 1;
                        numOfPartitions++;

                        int maxNumThatCanBeCreated = Convert.ToInt32(r["max_partitions"]);
                        if (maxNumThatCanBeCreated > 0 && tempRecord[r] >= maxNumThatCanBeCreated)
                        {
                            // Removing the row here keeps it out of every later
                            // GetRandomWeightedRow call.
                            dt.Rows.Remove(r);
                        }
                    }
                }
            }
        }
        return partitions;
    }

    /// <summary>
    /// Casting a DBNull text column to string throws InvalidCastException, so the name, description
    /// and layout name columns must not be null.
    /// </summary>
    private PartitionTemplate GenerateNewPartition(DataRow partitionData, bool important = false)
    {
        return new PartitionTemplate()
        {
            id = Convert.ToInt32(partitionData["partition_id"]),
            name = (string)partitionData["partition_name"],
            desc = (string)partitionData["partition_desc"],
            important = important,
            layoutId = Convert.ToInt32(partitionData["layout_id"]),
            layoutName = (string)partitionData["layout_name"],
            width = Convert.ToInt32(partitionData["partition_width"]),
            height = Convert.ToInt32(partitionData["partition_height"])
        };
    }

    /// <summary>
    /// Unlike GeneratePartitions, this applies no weights, minimums or maximums: every matching row
    /// becomes exactly one template with important left false.
    /// </summary>
    public HashSet<PartitionTemplate> GetConnectionTemplates(SQLiteConnection con, HashSet<int> packageIds, int location_id)
    {
        HashSet<PartitionTemplate> connections = new HashSet<PartitionTemplate>();

        using (SQLiteCommand command = con.CreateCommand())
        {
            command.CommandText = "select * from vwTemplateLocationPartitionsConnections WHERE location_id = @location_id AND (partition_package_id IN (" + LocationTemplateBuilder.AddPackageIdParameters(command, packageIds) + "))";
            command.Parameters.AddWithValue("location_id", location_id);

            using (DataTable dt = new DataTable())
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(dt);

                    foreach (DataRow r in dt.Rows)
                    {
                        connections.Add(GenerateNewPartition(r));
                    }
                }
            }
        }

        return connections;
    }
}
