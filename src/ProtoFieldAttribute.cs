using System;

/// <summary>
/// Describes one field of a Proto data class: its field number, its wire type, whether it repeats
/// (and is packed), the element class of a list or map, and for a map the entry class, the key
/// member and the key type.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ProtoFieldAttribute : Attribute
{
    public int ID;
    public ProtoFieldType ProtoType;
    public object DefaultValue;
    public bool Repeated;
    public bool Packed;
    public Type SubType;
    public string SubClassType;
    public Type MapEntryType;
    public string MapKeyName;
    public ProtoFieldType MapKeyType;
}
