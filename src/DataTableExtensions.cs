using System;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// Row helpers for tables read from the databases.
/// </summary>
public static class DataTableExtensions
{
	/// <summary>
	/// The rows of the table, in order, for LINQ queries.
	/// </summary>
	public static IEnumerable<DataRow> ToEnumerable(this DataTable table)
	{
		foreach (DataRow row in table.Rows)
		{
			yield return row;
		}
	}

	/// <summary>
	/// A row picked with equal chance, or null when the table is empty.
	/// </summary>
	public static DataRow GetRandomRow(this DataTable table)
	{
		int count = table.Rows.Count;
		if (count == 0)
		{
			return null;
		}

		return table.Rows[UnityEngine.Random.Range(0, count)];
	}

	/// <summary>
	/// A row picked with a chance in proportion to the number in the given column. Rows with no
	/// weight, or a weight of 0 or less, are never picked unless no row has a weight, in which
	/// case every row has the same chance. Null when the table is empty.
	/// </summary>
	public static DataRow GetRandomWeightedRow(this DataTable table, string weightColumn)
	{
		int count = table.Rows.Count;
		if (count == 0)
		{
			return null;
		}

		double total = 0;
		var weights = new double[count];
		for (int i = 0; i < count; i++)
		{
			object value = table.Rows[i][weightColumn];
			double weight = value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value);
			weights[i] = weight > 0 ? weight : 0;
			total += weights[i];
		}

		if (total <= 0)
		{
			return table.GetRandomRow();
		}

		double pick = UnityEngine.Random.value * total;
		int lastWeighted = 0;
		double sum = 0;
		for (int i = 0; i < count; i++)
		{
			if (weights[i] <= 0)
			{
				continue;
			}

			lastWeighted = i;
			sum += weights[i];
			if (pick < sum)
			{
				return table.Rows[i];
			}
		}

		// Random.value can be exactly 1, which lands at the very end of the range.
		return table.Rows[lastWeighted];
	}
}
