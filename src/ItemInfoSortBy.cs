/// <summary>
/// Lists item-info sort keys 0 to 4; Count is 5.
/// </summary>
public enum ItemInfoSortBy
{
    Grade,
    Type,
    SubType,
    Value,
    InfoId,
    Count
}
