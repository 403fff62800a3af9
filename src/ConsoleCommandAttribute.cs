using System;

/// <summary>
/// Marks a method of a console component as the command typed under this name.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ConsoleCommandAttribute : Attribute
{
	public ConsoleCommandAttribute(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
}
