using System;

/// <summary>
/// A named row of strings (for example a chapter's scene names, keyed by the chapter's name).
/// </summary>
[Serializable]
public class SyberioStringRow : SyberioRow<string>
{
	public SyberioStringRow()
	{
	}

	public SyberioStringRow(string name, string[] values)
		: base(name, values)
	{
	}
}
