using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using UnityEngine;

public class DomainTemplateBuilder : MonoBehaviour // Attaches to TemplateManager in scene. Finds, assembles and returns newly created DomainTemplate objects from db tables
{
    /// <summary>
    /// Picks one domain at random from the rows of vwTemplatePackageDomains that match the package
    /// filter, and copies its id, name and description.
    /// </summary>
    public DomainTemplate GenerateNewDomain(SQLiteConnection con, HashSet<int> packageIds)
    {
        DomainTemplate domain = new DomainTemplate();

        using (SQLiteCommand command = con.CreateCommand())
        {
            command.CommandText = "Select * FROM vwTemplatePackageDomains WHERE domain_package_id IN (" + LocationTemplateBuilder.AddPackageIdParameters(command, packageIds) + ")";

            using (DataTable dt = new DataTable())
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                {
                    adapter.Fill(dt);

                    // Every row has the same chance of being picked. The row weight is not used
                    // here.
                    DataRow r = dt.GetRandomRow(); // chooses a random row to use as our basis template

                    domain.id = Convert.ToInt32(r["domain_id"]);

                    // These are direct casts, so a NULL name or description in the row throws
                    // instead of becoming an empty string.
                    domain.name = (string)r["domain_name"];
                    domain.desc = (string)r["domain_description"];
                }
            }
        }

        return domain;
    }
}
