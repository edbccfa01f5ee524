using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list whose storage comes from a shared pool: GetFreeCollection hands out an empty list and
/// Dispose returns its storage for reuse. The list must not be used after Dispose.
/// </summary>
public class PooledList<T> : IList<T>, IReadOnlyList<T>, System.IDisposable
{
	/// <summary>
	/// At most 32 lists are held for reuse; lists returned beyond that are left to the garbage
	/// collector.
	/// </summary>
	static int maxFreeLists = 32;
	static Stack<List<T>> freeLists = new Stack<List<T>>(maxFreeLists);

	List<T> list;
	bool disposed;

	PooledList(int capacity)
	{
		if (freeLists.Count > 0)
		{
			list = freeLists.Pop();
			list.Clear();
			if (list.Capacity < capacity)
			{
				list.Capacity = capacity;
			}
		}
		else
		{
			list = new List<T>(capacity);
		}
	}

	public static PooledList<T> GetFreeCollection()
	{
		return new PooledList<T>(0);
	}

	public static PooledList<T> GetFreeCollection(int capacity)
	{
		return new PooledList<T>(capacity);
	}

	/// <summary>
	/// An empty pooled list filled with the given items, in their order.
	/// </summary>
	public static PooledList<T> GetFreeCollection(IEnumerable<T> range)
	{
		var pooled = new PooledList<T>(0);
		pooled.list.AddRange(range);
		return pooled;
	}

	public T this[int index]
	{
		get => list[index];
		set => list[index] = value;
	}

	public int Count => list.Count;

	public bool IsReadOnly => false;

	public void Add(T item) => list.Add(item);

	public void AddRange(IEnumerable<T> range) => list.AddRange(range);

	public void Insert(int index, T item) => list.Insert(index, item);

	public bool Remove(T item) => list.Remove(item);

	public void RemoveAt(int index) => list.RemoveAt(index);

	public void Clear() => list.Clear();

	public bool Contains(T item) => list.Contains(item);

	public int IndexOf(T item) => list.IndexOf(item);

	public void CopyTo(T[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

	public T[] ToArray() => list.ToArray();

	public void Dispose()
	{
		if (disposed || list == null)
		{
			return;
		}

		// After Dispose the wrapper holds no list, so any further member call except Dispose
		// throws.
		if (freeLists.Count < maxFreeLists)
		{
			list.Clear();
			freeLists.Push(list);
		}

		list = null;
		disposed = true;
	}

	public List<T>.Enumerator GetEnumerator() => list.GetEnumerator();

	IEnumerator<T> IEnumerable<T>.GetEnumerator() => list.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
}
