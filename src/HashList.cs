using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list without duplicates: items keep the order they were added in, and Contains is a set
/// lookup. Adding an item already held does nothing.
/// </summary>
public class HashList<T> : ICollection<T>, IReadOnlyCollection<T>
{
	private readonly List<T> items;
	private readonly HashSet<T> lookup;

	public HashList()
	{
		items = new List<T>();
		lookup = new HashSet<T>();
	}

	public HashList(int capacity)
	{
		items = new List<T>(capacity);
		lookup = new HashSet<T>(capacity);
	}

	/// <summary>
	/// The item at the end of the order, or the default value when the list is empty.
	/// </summary>
	public T Last => items.Count > 0 ? items[items.Count - 1] : default(T);

	public int Count => items.Count;

	public bool IsReadOnly => false;

	public void Add(T item)
	{
		if (lookup.Add(item))
		{
			items.Add(item);
		}
	}

	public bool Remove(T item)
	{
		if (!lookup.Remove(item))
		{
			return false;
		}

		items.Remove(item);
		return true;
	}

	public bool Contains(T item) => lookup.Contains(item);

	public void Clear()
	{
		items.Clear();
		lookup.Clear();
	}

	public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

	public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();

	IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
