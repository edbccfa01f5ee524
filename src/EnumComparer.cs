using System;
using System.Collections.Generic;

/// <summary>
/// Equality comparer for enum keys of dictionaries and sets, compared by value without boxing.
/// </summary>
public sealed class EnumComparer<T> : IEqualityComparer<T> where T : struct, Enum
{
	public static readonly EnumComparer<T> Comparer = new EnumComparer<T>();

	private static readonly EqualityComparer<T> valueComparer = EqualityComparer<T>.Default;

	private EnumComparer()
	{
	}

	public bool Equals(T x, T y) => valueComparer.Equals(x, y);

	public int GetHashCode(T value) => valueComparer.GetHashCode(value);
}
