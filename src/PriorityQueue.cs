using System.Collections.Generic;

/// <summary>
/// A min-priority queue on a binary heap: Dequeue returns the item with the lowest priority, and
/// items of equal priority leave in the order they were queued. The same item may be queued more
/// than once; there is no decrease-key.
/// </summary>
public class PriorityQueue<T>
{
	private struct Entry
	{
		public T Item;
		public int Priority;
		public long Order;
	}

	private readonly int initialCapacity;
	private Entry[] heap;
	private int count;
	private long nextOrder;

	public PriorityQueue(int capacity)
	{
		initialCapacity = capacity < 1 ? 1 : capacity;
		heap = new Entry[initialCapacity];
	}

	public int Count => count;

	public void Enqueue(T item, int priority)
	{
		if (count == heap.Length)
		{
			System.Array.Resize(ref heap, heap.Length * 2);
		}

		heap[count] = new Entry { Item = item, Priority = priority, Order = nextOrder++ };
		SiftUp(count);
		count++;
	}

	/// <summary>
	/// Removes and returns the item with the lowest priority. Throws when the queue is empty.
	/// </summary>
	public T Dequeue()
	{
		if (count == 0)
		{
			throw new System.InvalidOperationException("The priority queue is empty.");
		}

		T result = heap[0].Item;
		count--;
		heap[0] = heap[count];
		heap[count] = default(Entry);
		if (count > 0)
		{
			SiftDown(0);
		}

		return result;
	}

	/// <summary>
	/// Empties the queue. With trimStorage the storage shrinks back to the starting capacity;
	/// otherwise it is kept for the next search.
	/// </summary>
	public void Clear(bool trimStorage)
	{
		System.Array.Clear(heap, 0, count);
		count = 0;
		nextOrder = 0;

		if (trimStorage && heap.Length > initialCapacity)
		{
			heap = new Entry[initialCapacity];
		}
	}

	private static bool Before(ref Entry a, ref Entry b)
	{
		return a.Priority < b.Priority || (a.Priority == b.Priority && a.Order < b.Order);
	}

	private void SiftUp(int index)
	{
		Entry entry = heap[index];
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			if (!Before(ref entry, ref heap[parent]))
			{
				break;
			}

			heap[index] = heap[parent];
			index = parent;
		}

		heap[index] = entry;
	}

	private void SiftDown(int index)
	{
		Entry entry = heap[index];
		while (true)
		{
			int child = index * 2 + 1;
			if (child >= count)
			{
				break;
			}

			if (child + 1 < count && Before(ref heap[child + 1], ref heap[child]))
			{
				child++;
			}

			if (!Before(ref heap[child], ref entry))
			{
				break;
			}

			heap[index] = heap[child];
			index = child;
		}

		heap[index] = entry;
	}
}
