using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for enums: picking a random declared value, and a set of enum values that reads like
/// a set of flags.
/// </summary>
public static class EnumExtensions
{
	/// <summary>
	/// A uniformly random declared value of the enum.
	/// </summary>
	public static T RandomEnum<T>() where T : struct, Enum
	{
		T[] values = EnumHelper<T>.Values;
		return values[UnityEngine.Random.Range(0, values.Length)];
	}

	/// <summary>
	/// A set of values of one enum, for enums whose values are not bit flags.
	/// </summary>
	public class EnumHelper<T> where T : struct, Enum
	{
		internal static readonly T[] Values = (T[])Enum.GetValues(typeof(T));

		private readonly HashSet<T> flags = new HashSet<T>(EnumComparer<T>.Comparer);

		public bool this[T value] => flags.Contains(value);

		public bool HasFlag(T value) => flags.Contains(value);

		public void SetFlags(T[] values, bool on)
		{
			if (values == null)
			{
				return;
			}

			foreach (T value in values)
			{
				if (on)
				{
					flags.Add(value);
				}
				else
				{
					flags.Remove(value);
				}
			}
		}

		public void ClearFlags() => flags.Clear();

		/// <summary>
		/// A new set holding the values of the left set and the given values.
		/// </summary>
		public static EnumHelper<T> operator +(EnumHelper<T> helper, T[] values)
		{
			var result = new EnumHelper<T>();
			if (helper != null)
			{
				result.flags.UnionWith(helper.flags);
			}

			result.SetFlags(values, true);
			return result;
		}
	}
}
