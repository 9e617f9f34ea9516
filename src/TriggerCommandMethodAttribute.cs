using System;

/// <summary>
/// Marks a static TriggerFunction method that a trigger can run by name; Name is the command name
/// the method stands for.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class TriggerCommandMethodAttribute : Attribute
{
    public string Name { get; private set; }

    public TriggerCommandMethodAttribute(string name)
    {
        Name = name;
    }
}
