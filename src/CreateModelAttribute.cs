using System;

/// <summary>
/// Names a model class and the kind of folder its data lives in.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class CreateModelAttribute : Attribute
{
    public string Name { get; private set; }
    public DataDirType DirType { get; private set; }

    public CreateModelAttribute(string name, DataDirType dirType)
    {
        Name = name;
        DirType = dirType;
    }
}
