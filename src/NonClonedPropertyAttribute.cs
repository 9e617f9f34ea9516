using System;

/// <summary>
/// Marks a property that the deep clone in Extension skips, so the clone keeps its default value.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class NonClonedPropertyAttribute : Attribute
{
}
