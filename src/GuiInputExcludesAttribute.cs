using System;

/// <summary>
/// Names the members of a class that an inspector-style input GUI must leave out when it lists the
/// class's fields and properties for editing.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class GuiInputExcludesAttribute : Attribute
{
	private readonly string[] excludes;

	public GuiInputExcludesAttribute(string[] excludes)
	{
		this.excludes = excludes ?? new string[0];
	}

	/// <summary>
	/// The excluded member names.
	/// </summary>
	public string[] Excludes
	{
		get { return excludes; }
	}
}
