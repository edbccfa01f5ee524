/*
 * Wraps a HashSet<T> taken from a static stack of spare sets, one stack per T, and forwards set
 * operations to it. Dispose hands the set back to the stack so a later instance can reuse it. Up
 * to 32 spare sets are kept, and sets disposed beyond that are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// Fails to account for `disposed` flag for re-initialization
public class PooledHashSet<T> : ICollection<T>, IEnumerable, IEnumerable<T>, System.IDisposable
{
	static int maxFreeLists = 32;
	static Stack<HashSet<T>> freeLists = new Stack<HashSet<T>>(maxFreeLists);

	HashSet<T> set;
	bool disposed;
	bool disposing;

	public PooledHashSet()
	{
		SetHashSet();
	}

	public PooledHashSet(IEnumerable<T> range)
	{
		SetHashSet();

		UnionWith(range);
	}

	void SetHashSet()
	{
		if (freeLists.Count > 0)
		{
			set = freeLists.Pop();
			// Cleared here because Dispose pushes sets back without clearing them.
			set.Clear();
		}
		else
		{
			set = new HashSet<T>();
		}
	}

	public void Add(T item) => set.Add(item);
	public void UnionWith(IEnumerable<T> range) => set.UnionWith(range);
	public void ExceptWith(IEnumerable<T> range) => set.ExceptWith(range);
	public void IntersectWith(IEnumerable<T> range) => set.IntersectWith(range);

	public void Clear() => set.Clear();

	public bool Contains(T item) => set.Contains(item);

	public void CopyTo(T[] array, int arrayIndex) => set.CopyTo(array, arrayIndex);

	public int Count => set.Count;

	public bool IsReadOnly => false;

	public bool Remove(T item) => set.Remove(item);

	public void Dispose()
	{
		if (disposed)
		{
			return;
		}

		if (disposing)
		{
			return;
		}

		if (set == null)
		{
			return;
		}

		// The disposing flag stops re-entry while the set is handed back. Nulling set afterwards
		// means this instance never reaches the pooled set again.
		disposing = true;

		if (freeLists.Count < maxFreeLists)
		{
			freeLists.Push(set);
		}

		set = null;

		disposed = true;
		disposing = false;
	}

	public IEnumerator<T> GetEnumerator() => set.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
