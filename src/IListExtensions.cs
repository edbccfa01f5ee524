/*
 * Reverses any IList in place by swapping its ends, and splits a List into chunks of a fixed size.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static class IListExtensions
{
	public static void SlimReverse<T>(this IList<T> list)
	{
		var count = list.Count;
		T temp;
		// Swaps mirror pairs and leaves an odd middle element in place. For example, 5 items swap
		// (0,4) and (1,3).
		for (int i = 0; i < count / 2; i++)
		{
			temp = list[i];

			list[i] = list[count - i - 1];

			list[count - i - 1] = temp;
		}
	}

	/// Partition the list into lists of at most `chunkSize` length.
	/// </summary>
	public static List<List<T>> Partition<T>(this List<T> list, int chunkSize)
	{
		var partitionedList = new List<List<T>>();
		// The chunk count is rounded up, so 10 items with chunkSize 4 give 3 chunks of 4, 4 and 2
		// items.
		for (int i = 0; i < Mathf.CeilToInt(list.Count / (float)chunkSize); i++)
		{
			partitionedList.Add(new List<T>(list.Skip(i * chunkSize).Take(chunkSize)));
		}

		return partitionedList;
	}
}
