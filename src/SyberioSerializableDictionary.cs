using System;
using System.Collections.Generic;

/// <summary>
/// A Dictionary that the save and data code serializes like any other field (it writes as a plain
/// key/value object), with conversions between enum-keyed and string-keyed forms: saves keep enum
/// keys by name so that reordering an enum does not scramble old saves.
/// </summary>
[Serializable]
public class SyberioSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
	public SyberioSerializableDictionary()
	{
	}

	public SyberioSerializableDictionary(int capacity)
		: base(capacity)
	{
	}

	/// <summary>
	/// Copies this dictionary into one keyed by each key's name (enum keys by their enum name).
	/// </summary>
	public void ToStringDict(out SyberioSerializableDictionary<string, TValue> result)
	{
		result = new SyberioSerializableDictionary<string, TValue>(Count);
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			result[pair.Key.ToString()] = pair.Value;
		}
	}

	/// <summary>
	/// Copies this string-keyed dictionary into one keyed by the enum values of those names. Keys
	/// that name no value of the enum are left out.
	/// </summary>
	public void ToEnumDict<TEnum>(out SyberioSerializableDictionary<TEnum, TValue> result) where TEnum : struct
	{
		result = new SyberioSerializableDictionary<TEnum, TValue>(Count);
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			if (pair.Key == null)
			{
				continue;
			}

			TEnum key;
			string name = pair.Key.ToString();
			if (Enum.TryParse<TEnum>(name, false, out key) && Enum.IsDefined(typeof(TEnum), key))
			{
				result[key] = pair.Value;
			}
		}
	}
}
