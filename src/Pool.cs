/*
 * Keeps a fixed set of reusable objects made by a factory. pool lists every object the pool owns
 * and available lists those free to hand out. Get removes items from available, and ReturnToPool
 * puts an owned item back once. Objects created by Get's growth path join pool but not available,
 * so they only become available after being returned.
 */
using System;
using System.Collections.Generic;

public class Pool<T>
{
	public delegate bool GetCheck(T t);

	private Func<T> factory;
	private List<T> pool;
	private List<T> available;

	public Pool(Func<T> factory, int initialCapacity)
	{
		this.factory = factory;
		pool = new List<T>(initialCapacity);
		available = new List<T>(initialCapacity);
		Grow(initialCapacity);
	}

	public int Count
	{
		get { return pool.Count; }
	}

	public int Available
	{
		get { return available.Count; }
	}

	public bool EnsureCapacity(int objectCount)
	{
		// Example: with 10 objects, objectCount 15 grows by 5, while objectCount 8 grows nothing
		// and returns true.
		int required = objectCount - pool.Count;
		if (required > 0)
		{
			Grow(required);
		}
		return pool.Count >= objectCount;
	}

	public void Grow(int objectCount)
	{
		for (var i = 0;i < objectCount; i++)
		{
			T t = factory.Invoke();
			pool.Add(t);
			available.Add(t);
		}
	}

	public T Get(bool growIfEmpty = false)
	{
		if (available.Count == 0)
		{
			// Returns default, which is null for reference types, instead of growing.
			if (!growIfEmpty)
				return default(T);

			T t = factory.Invoke();
			pool.Add(t);
			return t;
		}
		// Takes from the front, so the rest of the list shifts down.
		T item = available[0];
		available.RemoveAt(0);
		return item;
	}

	public T Get(GetCheck check, bool growIfEmpty)
	{
		T candidate = default(T);
		int len = available.Count;
		for (int i = 0; i < len; i++)
		{
			candidate = available[i];
			if (check.Invoke(candidate))
			{
				available.RemoveAt(i);
				return candidate;
			}
		}
		
		// Reached both when nothing is available and when no available item passes the check.
		if (!growIfEmpty)
			return default(T);
		
		candidate = factory.Invoke();
		pool.Add(candidate);
		return candidate;
	}

	public void ReturnToPool(T t)
	{
		// Ignores objects the pool neither created nor was given through Add, and ignores repeated
		// returns.
		if (pool.Contains(t) && !available.Contains(t))
		{
			available.Add(t);
		}
	}

	public void ReturnAllToPool()
	{
		foreach (T t in pool)
		{
			if (!available.Contains(t))
			{
				available.Add(t);
			}
		}
	}

	public List<T> ReturnAll()
	{
		// Returns the internal list itself, so changing it changes the pool.
		return pool;
	}

	public void Add(T t)
	{
		pool.Add(t);
		available.Add(t);
	}
}
