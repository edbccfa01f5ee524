/*
 * Builds one SectorTemplate by selecting the rows for a domain from the vwTemplateDomainsSectors
 * view, limited to the given sector package ids, and picking one row at random by its weight
 * column. Only the id, name and description are filled in; the locations and their weights stay
 * empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;


public class SectorTemplateBuilder : MonoBehaviour {
	public SectorTemplate GenerateNewSector(SQLiteConnection con, HashSet<int> packageIds, int domainId) {
		SectorTemplate newSector = new SectorTemplate();
		
		using(SQLiteCommand cmd = con.CreateCommand()) {
			List<string> packageParams = new List<string>();
			// Each package id gets its own numbered parameter; for example, {4, 9} yields
			// "@package_id0, @package_id1" in the IN list.
			foreach(int packageId in packageIds) {
				string paramName = "package_id" + packageParams.Count;
				cmd.Parameters.AddWithValue(paramName, packageId);
				packageParams.Add("@" + paramName);
			}
			cmd.CommandText = "select * from vwTemplateDomainsSectors WHERE domain_id = @domain_id AND (sector_package_id IN (" + string.Join(", ", packageParams.ToArray()) + "))";
			cmd.Parameters.AddWithValue("domain_id",     domainId);
			using(DataTable table = new DataTable()) {
				using(SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd)) {
					adapter.Fill(table);
					DataRow row = table.GetRandomWeightedRow("weight");
					
					newSector.id = Convert.ToInt32(row["sector_id"]);
					// Direct casts require text values, so a NULL name or description in the row
					// would throw an InvalidCastException.
					newSector.name = (string) row["sector_name"];
					newSector.desc = (string) row["sector_desc"];						
				}
			}
		}
				
		return newSector;
	}
}
