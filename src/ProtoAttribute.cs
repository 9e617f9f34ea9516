using System;

/// <summary>
/// Marks a data class that is laid out as a message of numbered fields (see ProtoFieldAttribute).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
public class ProtoAttribute : Attribute
{
}
