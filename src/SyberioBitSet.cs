/// <summary>
/// Bit flags kept in a plain int (up to 32 flags), as used for collected demon shards and
/// completed barriers in the save data.
/// </summary>
public static class SyberioBitSet
{
	public static bool IsSet(int mask, int bit)
	{
		if (bit < 0 || bit > 31)
		{
			return false;
		}
		return (mask & (1 << bit)) != 0;
	}

	public static void Set(ref int mask, int bit)
	{
		if (bit < 0 || bit > 31)
		{
			return;
		}
		mask |= 1 << bit;
	}

	public static int CountSetBits(int mask)
	{
		uint bits = unchecked((uint)mask);
		int count = 0;
		while (bits != 0)
		{
			bits &= bits - 1;
			count++;
		}
		return count;
	}
}
