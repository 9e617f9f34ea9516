using System;

/// <summary>
/// Marks an enum member that the data editors leave out of their lists (see Extension.HasAttributes).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HideInEditorAttribute : Attribute
{
}
