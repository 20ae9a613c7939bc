using System;
using System.Collections.Generic;

/// <summary>
/// A named row of values, so that an inspector array of rows can stand for a small table (one row
/// per chapter, per difficulty, per item ...). The row reads like an array: row[i], and foreach.
/// It does not implement IEnumerable, so serializers write it as an object (name and row), not as
/// a bare list.
/// </summary>
[Serializable]
public class SyberioRow<T>
{
	/// <summary>Label of the row (for example the chapter or difficulty it belongs to).</summary>
	public string name;

	public T[] row;

	public SyberioRow()
		: this(string.Empty, new T[0])
	{
	}

	public SyberioRow(string name)
		: this(name, new T[0])
	{
	}

	public SyberioRow(string name, T[] values)
	{
		this.name = name;
		this.row = values ?? new T[0];
	}

	public T this[int index]
	{
		get { return row[index]; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		if (row == null)
		{
			yield break;
		}
		for (int i = 0; i < row.Length; i++)
		{
			yield return row[i];
		}
	}
}
