/*
 * Marks a class with a display name and optional description and path, read back through the three
 * read-only properties; the shorter constructors set any omitted value to an empty string, never
 * null.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class AssetCreatorAttribute : Attribute
{
    public AssetCreatorAttribute(string name)
    {
        Name = name;
        Description = string.Empty;
        Path = string.Empty;
    }

    public AssetCreatorAttribute(string name, string description)
    {
        Name = name;
        Description = description;
        Path = string.Empty;
    }

    public AssetCreatorAttribute(string name, string description, string path)
    {
        Name = name;
        Description = description;
        Path = path;
    }

    public string Name { get; private set; }

    public string Description { get; private set; }

    public string Path { get; private set; }
}
