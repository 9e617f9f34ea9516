using System;

/// <summary>
/// Marks a field that the deep clone in Extension skips, so the clone keeps its default value.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class NonClonedFieldAttribute : Attribute
{
}
