using System;

/// <summary>
/// The short key a field or property is written under in saved data. Character.InitExportNameMap
/// reads it to map each member name to its key, for example Age to "6".
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ExportNameAttribute : Attribute
{
    public string Name { get; private set; }

    public ExportNameAttribute(string name)
    {
        Name = name;
    }
}
