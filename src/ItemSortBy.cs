/// <summary>
/// Lists item sort keys 0 to 6, from Type to Amount; Count is 7.
/// </summary>
public enum ItemSortBy
{
    Type,
    SubType,
    Grade,
    Name,
    Quality,
    Value,
    Amount,
    Count
}
