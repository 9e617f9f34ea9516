/// <summary>
/// Pairs a sort key with a direction; a default instance sorts by Grade, which is 0.
/// </summary>
public struct ItemInfoSortOption
{
    public ItemInfoSortBy SortBy;
    public SortDirection Direction;
}
