using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Arithmetic on score tables keyed by enum values or game objects: merging two tables key by
/// key, and moving points between the entries of one table.
/// </summary>
public static class DictionaryExtensions
{
	/// <summary>
	/// A new table with every key of either table; each value is the sum of the two (a missing
	/// entry counts as 0).
	/// </summary>
	public static Dictionary<TKey, int> MergeAndSum<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second)
	{
		return MergeAndSum(first, second, int.MinValue, int.MaxValue);
	}

	/// <summary>
	/// As MergeAndSum, with every sum clamped to min..max.
	/// </summary>
	public static Dictionary<TKey, int> MergeAndSum<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second, int min, int max = int.MaxValue)
	{
		var result = new Dictionary<TKey, int>(first.Comparer);
		MergeAndSum(first, second, result, min, max);
		return result;
	}

	/// <summary>
	/// Fills result with every key of either table and the sum of the two values, clamped to
	/// min..max. result is not cleared first.
	/// </summary>
	public static void MergeAndSum<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second, Dictionary<TKey, int> result, int min = int.MinValue, int max = int.MaxValue)
	{
		foreach (KeyValuePair<TKey, int> pair in first)
		{
			int other;
			second.TryGetValue(pair.Key, out other);
			result[pair.Key] = Clamp(pair.Value + other, min, max);
		}

		foreach (KeyValuePair<TKey, int> pair in second)
		{
			if (!first.ContainsKey(pair.Key))
			{
				result[pair.Key] = Clamp(pair.Value, min, max);
			}
		}
	}

	/// <summary>
	/// A new table with every key of either table; each value is the first value minus the
	/// second (a missing entry counts as 0), or the size of that difference when absolute.
	/// </summary>
	public static Dictionary<TKey, int> MergeAndDiff<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second, bool absolute = false)
	{
		var result = new Dictionary<TKey, int>(first.Comparer);
		MergeAndDiff(first, second, result, absolute);
		return result;
	}

	/// <summary>
	/// Fills result as MergeAndDiff does. result is not cleared first.
	/// </summary>
	public static void MergeAndDiff<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second, Dictionary<TKey, int> result, bool absolute)
	{
		foreach (KeyValuePair<TKey, int> pair in first)
		{
			int other;
			second.TryGetValue(pair.Key, out other);
			int difference = pair.Value - other;
			result[pair.Key] = absolute && difference < 0 ? -difference : difference;
		}

		foreach (KeyValuePair<TKey, int> pair in second)
		{
			if (!first.ContainsKey(pair.Key))
			{
				int difference = -pair.Value;
				result[pair.Key] = absolute && difference < 0 ? -difference : difference;
			}
		}
	}

	/// <summary>
	/// For each key of the first (attacking) table, how much of it gets through the second
	/// (resisting) table: first / second, from 0 to 1. A key the second table does not resist
	/// (missing, 0 or less) gets 1.
	/// </summary>
	public static Dictionary<TKey, float> MergeAndRatio<TKey>(this Dictionary<TKey, int> first, Dictionary<TKey, int> second)
	{
		var result = new Dictionary<TKey, float>(first.Comparer);
		foreach (KeyValuePair<TKey, int> pair in first)
		{
			int resistance;
			if (!second.TryGetValue(pair.Key, out resistance) || resistance <= 0)
			{
				result[pair.Key] = 1f;
				continue;
			}

			float ratio = (float)pair.Value / resistance;
			result[pair.Key] = ratio < 0f ? 0f : (ratio > 1f ? 1f : ratio);
		}

		return result;
	}

	/// <summary>
	/// Changes the value of key by adjustment, kept within min..max, and moves the other entries
	/// the opposite way so the total stays the same where they allow it. The others give up
	/// points in proportion to how far they are above min, and take points in proportion to how
	/// far they are below max. Nothing happens when the key is not in the table.
	/// </summary>
	public static void AdjustValuesProportionally<TKey>(this Dictionary<TKey, int> values, TKey key, int adjustment, int min = 0, int max = 100)
	{
		int current;
		if (!values.TryGetValue(key, out current))
		{
			return;
		}

		int target = Clamp(current + adjustment, min, max);
		int change = target - current;
		if (change == 0)
		{
			return;
		}

		values[key] = target;

		List<TKey> others = values.Keys.Where(k => !values.Comparer.Equals(k, key)).ToList();
		if (others.Count == 0)
		{
			return;
		}

		// Room of each other entry in the direction it has to move.
		var room = new int[others.Count];
		long totalRoom = 0;
		for (int i = 0; i < others.Count; i++)
		{
			int value = values[others[i]];
			room[i] = change > 0 ? value - min : max - value;
			if (room[i] < 0)
			{
				room[i] = 0;
			}

			totalRoom += room[i];
		}

		if (totalRoom == 0)
		{
			return;
		}

		int toMove = (int)System.Math.Min(System.Math.Abs((long)change), totalRoom);
		int[] shares = Apportion(room, totalRoom, toMove);
		int sign = change > 0 ? -1 : 1;
		for (int i = 0; i < others.Count; i++)
		{
			values[others[i]] += sign * shares[i];
		}
	}

	/// <summary>
	/// Replaces every value with a random share of total, each share within min..max. Every entry
	/// gets at least min; the rest is split at random, as far as max allows.
	/// </summary>
	public static void RandomlyDistributeValues<TKey>(this Dictionary<TKey, int> values, int min, int max, int total = 100)
	{
		List<TKey> keys = values.Keys.ToList();
		if (keys.Count == 0)
		{
			return;
		}

		foreach (TKey key in keys)
		{
			values[key] = min;
		}

		int remaining = total - min * keys.Count;
		if (remaining <= 0 || max <= min)
		{
			return;
		}

		var weights = new int[keys.Count];
		long weightTotal = 0;
		for (int i = 0; i < keys.Count; i++)
		{
			weights[i] = UnityEngine.Random.Range(1, 1001);
			weightTotal += weights[i];
		}

		int[] shares = Apportion(weights, weightTotal, remaining);
		int leftOver = 0;
		for (int i = 0; i < keys.Count; i++)
		{
			int share = System.Math.Min(shares[i], max - min);
			leftOver += shares[i] - share;
			values[keys[i]] += share;
		}

		// Points that would push an entry past max go to the entries that still have room.
		while (leftOver > 0)
		{
			List<TKey> open = keys.Where(k => values[k] < max).ToList();
			if (open.Count == 0)
			{
				break;
			}

			values[open[UnityEngine.Random.Range(0, open.Count)]] += 1;
			leftOver--;
		}
	}

	/// <summary>
	/// Splits amount into whole parts in proportion to weights; the parts with the largest
	/// remainders get the spare units. No part exceeds its weight when amount is at most the
	/// weight total.
	/// </summary>
	private static int[] Apportion(int[] weights, long weightTotal, int amount)
	{
		var parts = new int[weights.Length];
		var remainders = new long[weights.Length];
		int given = 0;
		for (int i = 0; i < weights.Length; i++)
		{
			long exact = (long)amount * weights[i];
			parts[i] = (int)(exact / weightTotal);
			remainders[i] = exact % weightTotal;
			given += parts[i];
		}

		while (given < amount)
		{
			int best = -1;
			for (int i = 0; i < weights.Length; i++)
			{
				if (remainders[i] > 0 && (best < 0 || remainders[i] > remainders[best]))
				{
					best = i;
				}
			}

			if (best < 0)
			{
				break;
			}

			parts[best]++;
			remainders[best] = 0;
			given++;
		}

		return parts;
	}

	private static int Clamp(int value, int min, int max)
	{
		return value < min ? min : (value > max ? max : value);
	}
}
