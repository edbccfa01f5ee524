/*
 * Extension helpers for sequences and collections cover per-item callbacks, removing or adding
 * ranges with a callback per item, grouping and counting, a lazy random shuffle, medians, sums
 * over hash sets, and merging overlapping hash sets. Most methods stand alone. The selector-based
 * Median overloads project each element to a float and pass the result to the float Median, which
 * sorts into the static sharedList buffer. Shuffle and MergeSetsAndUnion copy their input first,
 * so the source is left unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static class IEnumerableExtensions
{
	public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
	{
		foreach (var item in list)
		{
			action(item);
		}
	}

	public static void ForEachOnComponents<T>(this IEnumerable<GameObject> list, Action<T> action) where T : Component
	{
		list.ForEach((x) =>
		{
			// Objects without a T component are skipped. The null check uses Unity's overloaded
			// equality, so destroyed components are skipped as well.
			var t = x.GetComponent<T>();
			if (t != null)
			{
				action(t);
			}
		});
	}

	/// <summary>
	/// Every Median call with more than one element reuses this list. It is cleared and refilled
	/// each time, so its contents matter only until that call returns.
	/// </summary>
	private static List<float> sharedList = new List<float>(32);

	#region Extends Union()

	public static void PerformActionsAndRemoveRange<T, X>(this ICollection<T> list, IEnumerable<T> range, Func<T, X> action, Action<X> subAction, bool evaluate = false)
	{
		var enumerableRange = range;
		// Snapshot the range when it may be a live view of this same collection. Removing items
		// while enumerating such a view would break the enumeration, because a List throws when it
		// is changed mid-enumeration.
		if (evaluate)
		{
			enumerableRange = range.ToArray();
		}

		foreach (var item in enumerableRange)
		{
			var result = action(item);
			// For value-type results the null test always passes, so subAction runs for every item
			// whenever it is given.
			if (result != null && subAction != null)
			{
				subAction(result);
			}

			list.Remove(item);
		}
	}

	public static void PerformActionsAndAddRange<T, X>(this ICollection<T> list, IEnumerable<T> range, Func<T, X> action, Action<X> subAction, bool check = false)
	{
		foreach (var item in range)
		{
			var result = action(item);
			if (result != null && subAction != null)
			{
				subAction(result);
			}

			list.Add(item);
		}
	}

	public static void RemoveRange<T>(this IList<T> list, IEnumerable<T> range)
	{
		foreach (var item in range)
		{
			list.Remove(item);
		}
	}

	public static Dictionary<Type, List<T>> SplitByType<T>(this IEnumerable<T> list)
	{
		return list
			.GroupBy(x => x.GetType())
			.ToDictionary(x => x.Key, x => x.ToList());
	}

	public static Dictionary<T, int> CountByElement<T>(this IEnumerable<T> list)
	{
		// GroupBy keeps the order in which elements are first seen, so {a, b, a} gives {a: 2, b:
		// 1}. ToDictionary throws if any element is null.
		return list
			.GroupBy(el => el)
			.Select(g => new { el = g.Key, count = g.Count() })
			.ToDictionary(kvp => kvp.el, kvp => kvp.count);
	}

	#endregion

	public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
	{
		var array = source.ToArray();
		// Lazy Fisher–Yates shuffle: each step picks a random index in the unshuffled prefix [0,
		// i], yields that element, then moves array[i] into its slot so the picked element drops
		// out. For [A, B, C], i = 2 and k = 0 yields A and leaves [C, B, C], so the next draw is
		// between C and B only. The int Range excludes its maximum, which is why the upper bound
		// is i + 1.
		for (int i = array.Length - 1; i >= 0; --i)
		{
			var k = UnityEngine.Random.Range(0, i + 1);
			var element = array[k];
			yield return element;

			array[k] = array[i];
		}
	}

	#region Median

	/// Description: Returns the Median value from an IEnumerable(Float)
	/// https://stackoverflow.com/a/9184806
	public static float Median(this IEnumerable<float> source)
	{
		if (source == null)
		{
			return 0f;
		}

		// Count() enumerates the source here and it is enumerated again below, so a lazy sequence
		// is evaluated more than once.
		int total = source.Count();
		if (total == 0)
		{
			return 0f;
		}
		else if (total == 1)
		{
			return source.First();
		}
		else
		{
			sharedList.Clear();

			sharedList.AddRange(source.OrderBy(x => x));

			// Sorted [1, 3, 5, 7] gives middleIndex 2 and an even count, so the result is (5 + 3)
			// / 2 = 4. Sorted [1, 3, 5] returns element 1, which is 3.
			int middleIndex = sharedList.Count / 2;
			if (sharedList.Count % 2 != 0)
			{
				return sharedList[middleIndex];
			}
			else
			{
				return (sharedList[middleIndex] + sharedList[middleIndex - 1]) / 2;
			}
		}
	}
	/// Description: Returns the Median value from an IEnumerable(Int)
	public static float Median<T>(this IEnumerable<T> source, Func<T, int> selector) => source.Select(x => (float)selector(x)).Median();

	/// Description: Returns the Median value from an IEnumerable(Float)
	public static float Median<T>(this IEnumerable<T> source, Func<T, float> selector) => source.Select(selector).Median();

	#endregion

	#region Summation

	/// Description: Returns the float sum of elements within a HashSet.
	/// source: http://answers.unity3d.com/questions/72208/calling-a-sum-method-on-a-generic-type.html#answer-734030
	public static float Sum<T>(this HashSet<T> set, Func<T, float> selector)
	{
		if (set.Count == 0)
		{
			return 0;
		}

		var total = 0f;
		using (var enumerator = set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				total += selector(enumerator.Current);
			}
		}

		return total;
	}

	/// Description: Returns the int sum of elements within a HashSet.
	/// source: http://answers.unity3d.com/questions/72208/calling-a-sum-method-on-a-generic-type.html#answer-734030
	public static int Sum<T>(this HashSet<T> set, Func<T, int> selector)
	{
		if (set.Count == 0)
		{
			return 0;
		}

		var total = 0;
		using (var enumerator = set.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				total += selector(enumerator.Current);
			}
		}

		return total;
	}

	#endregion

	#region Merge and Union

	/// <summary>
	/// Each set that intersects another is replaced with their union, and a union equal to one
	/// already produced in the same pass is skipped. Passes repeat until one adds no new union or
	/// 100 passes have run. For example, {1,2}, {2,3}, {4} becomes {1,2,3} and {4} in the first
	/// pass, and the second pass finds no overlaps and stops.
	/// </summary>
	public static IEnumerable<HashSet<T>> MergeSetsAndUnion<T>(this IEnumerable<HashSet<T>> sets)
	{
		var list = sets.ToList();
		var merging = true;
		// Pass cap: when it runs out, the list from the last pass is returned even if some sets
		// still overlap.
		var safe = 100;

		while (merging && safe > 0)
		{
			safe--;
			merging = false;

			var newList = new List<HashSet<T>>();
			var currentList = list.ToList();
			foreach (var currentSet in currentList)
			{
				var wasMerged = false;
				var newSet = currentList.ToList();
				foreach (var item in newSet)
				{
					if (currentSet != item)
					{
						if (currentSet.Intersect(item).Any())
						{
							wasMerged = true;

							var values = currentSet.Union(item).ToHashSet();

							var containsMatch = false;
							foreach (var addedValues in newList)
							{
								if (addedValues.SetEquals(values))
								{
									containsMatch = true;
									break;
								}
							}

							if (!containsMatch)
							{
								merging = true;
								newList.Add(values);
							}
						}
					}
				}

				if (!wasMerged)
				{
					newList.Add(currentSet);
				}
			}

			// Both branches adopt the result of the pass. newList is empty only when the input was
			// empty.
			if (merging)
			{
				list = newList;
			}
			else if (newList.Any())
			{
				list = newList;
			}
		}

		return list;
	}

	#endregion
}
