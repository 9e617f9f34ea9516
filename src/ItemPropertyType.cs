/// <summary>
/// Groups item properties as bits 1, 2 and 4 so they can be ORed; None is 0.
/// </summary>
public enum ItemPropertyType
{
    None = 0,
    Base = 1,
    Material = 2,
    Optional = 4
}
