using LitJson;

/// <summary>
/// One key of an inventory sort, with its direction; an inventory keeps a list of them, applied
/// in order.
/// </summary>
public struct ItemSortOption
{
    public ItemSortBy SortBy;
    public SortDirection Direction;

    /// <summary>
    /// Reads what Export writes; a missing field stays at its first enum value.
    /// </summary>
    public static ItemSortOption Convert(IJsonWrapper input)
    {
        var option = new ItemSortOption();
        if (input.TryGetData(nameof(SortBy), out var data))
            option.SortBy = (ItemSortBy)data.GetInt();
        if (input.TryGetData(nameof(Direction), out data))
            option.Direction = (SortDirection)data.GetInt();
        return option;
    }

    public static void Export(ItemSortOption option, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName(nameof(SortBy));
        writer.Write((int)option.SortBy);
        writer.WritePropertyName(nameof(Direction));
        writer.Write((int)option.Direction);
        writer.WriteObjectEnd();
    }
}
