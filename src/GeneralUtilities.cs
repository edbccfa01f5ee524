/*
 * Swaps two variables through a temporary, and turns any sequence into a set in which duplicates
 * collapse.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GeneralUtilities
{
    public static void Swap<T>(ref T x, ref T y)
    {
        var t = y;
        y = x;
        x = t;
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
    {
        return new HashSet<T>(source);
    }
}
