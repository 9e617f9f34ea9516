/// <summary>
/// The value type of a Proto field or map key.
/// </summary>
public enum ProtoFieldType
{
    Int32,
    Float,
}
