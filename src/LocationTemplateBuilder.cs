using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using UnityEngine;

public class LocationTemplateBuilder : MonoBehaviour // Attaches to TemplateManager in scene. Finds, assembles and returns newly created LocationTemplate objects from db tables
{
    /// <summary>
    /// Two queries run in order. The first picks the location, and the second needs its id to pick
    /// a layout for it.
    /// </summary>
    public LocationTemplate GenerateNewLocation(SQLiteConnection con, HashSet<int> packageIds, int sectorId)
    {
        LocationTemplate location = new LocationTemplate();

        using (SQLiteCommand command = con.CreateCommand()) // First get the base template for this location
        {
            command.CommandText = "select * from vwTemplateSectorLocations WHERE sector_id = @sector_id AND (location_package_id IN (" + AddPackageIdParameters(command, packageIds) + "))";
            command.Parameters.AddWithValue("sector_id", sectorId);

            using (DataTable dt = new DataTable())
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(dt);

                    // Rows with a larger "weight" are more likely to be picked.
                    DataRow r = dt.GetRandomWeightedRow("weight"); ; // chooses a weighted random row to use as our basis template

                    location.name = (string)r["location_name"];
                    location.desc = (string)r["location_desc"];
                    location.id = Convert.ToInt32(r["location_id"]);

                    int min = Convert.ToInt32(r["partitions_min"]);
                    int max = Convert.ToInt32(r["partitions_max"]);

                    // The int overload of Random.Range excludes max. With min 3 and max 6 the
                    // result is 3, 4 or 5.
                    location.numPartitions = UnityEngine.Random.Range(min, max);
                }
            }
        }

        using (SQLiteCommand command = con.CreateCommand()) // Next, get a suitable geometry to match that template
        {
            // The location id is bound here, so the first query must have set it already.
            command.CommandText = "select * from vwTemplateLocationLayouts WHERE location_id = @location_id AND (form_package_id IN (" + AddPackageIdParameters(command, packageIds) + "))";
            command.Parameters.AddWithValue("location_id", location.id);

            using (DataTable dt = new DataTable())
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(dt);

                    DataRow r = dt.GetRandomWeightedRow("weight"); ; // chooses a weighted random row to use as our basis template

                    // Only the form id is kept from the layout row. The rest of the row is
                    // dropped.
                    location.layoutId = Convert.ToInt32(r["form_id"]);
                }
            }
        }

        return location;
    }

    internal static string AddPackageIdParameters(SQLiteCommand command, HashSet<int> packageIds)
    {
        List<string> names = new List<string>();
        foreach (int id in packageIds)
        {
            string name = "package_id_" + names.Count;
            command.Parameters.AddWithValue(name, id);
            names.Add("@" + name);
        }
        return string.Join(",", names.ToArray());
    }
}
