using System;

/// <summary>
/// Names the config table a data class is read from, e.g. CharacterPropertyConfig for
/// CharacterProperty.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class XmlAttribute : Attribute
{
    public string Name { get; private set; }

    public XmlAttribute(string name)
    {
        Name = name;
    }
}
