using System;

/// <summary>
/// A named row of integers (for example a shard's barrier id and shard id).
/// </summary>
[Serializable]
public class SyberioIntRow : SyberioRow<int>
{
	public SyberioIntRow()
	{
	}
}
