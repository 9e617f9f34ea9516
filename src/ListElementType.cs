/// <summary>
/// Types list elements; None is -1, so Int starts at 0.
/// </summary>
public enum ListElementType
{
    None = -1,
    Int,
    Float,
    String,
    Object
}
