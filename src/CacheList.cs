using System.Collections.Generic;

/// <summary>
/// A cached list of results that can be marked stale. AddRange refills it: the old contents are
/// dropped and the list counts as valid again.
/// </summary>
public class CacheList<T> : List<T>
{
	private bool isInvalid;

	/// <summary>
	/// True once Invalidate has been called and until the list is refilled.
	/// </summary>
	public bool IsInvalid => isInvalid;

	public CacheList()
	{
	}

	public CacheList(IEnumerable<T> items) : base(items)
	{
	}

	public void Invalidate()
	{
		isInvalid = true;
	}

	/// <summary>
	/// Replaces the contents with the given items and marks the list valid.
	/// </summary>
	public new void AddRange(IEnumerable<T> items)
	{
		Clear();
		base.AddRange(items);
		isInvalid = false;
	}
}
