/*
 * Orders item data, given either directly or as data IDs, by a list of sort keys, where the first
 * key that tells two items apart decides. GetOptions chooses between the caller's keys and the
 * shared default list, which Init fills lazily. Compare looks up both items' infos in the
 * ItemModel singleton once and passes them to CompareBy for each key. When every key ties, the
 * items are ordered by info ID and then by data ID, so equal items still get a fixed order.
 */
using System.Collections.Generic;
using Custom;

/// <summary>
/// Sorts item data (or item data IDs) by a list of keys, the first key deciding first. Without keys
/// the default order is used: type, sub type, higher grade, higher quality, higher value, name and
/// larger stacks first. Items equal on every key keep the order of their info ID and data ID.
/// </summary>
public static class ItemSorter
{
    /// <summary>
    /// Empty until Init runs; GetOptions and CopyDefaultOptionTo fill it on first use when they
    /// find it empty.
    /// </summary>
    private static readonly List<ItemSortOption> DefaultOptions = new List<ItemSortOption>();

    public static void Init()
    {
        DefaultOptions.Clear();
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Type, Direction = SortDirection.Ascending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.SubType, Direction = SortDirection.Ascending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Grade, Direction = SortDirection.Descending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Quality, Direction = SortDirection.Descending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Value, Direction = SortDirection.Descending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Name, Direction = SortDirection.Ascending });
        DefaultOptions.Add(new ItemSortOption() { SortBy = ItemSortBy.Amount, Direction = SortDirection.Descending });
    }

    /// <summary>
    /// Replaces the list's content with the default keys.
    /// </summary>
    public static void CopyDefaultOptionTo(List<ItemSortOption> list)
    {
        if (DefaultOptions.Count == 0)
        {
            Init();
        }
        // The caller's list loses its previous entries and receives the same default entries in
        // the same order.
        list.Clear();
        list.AddRange(DefaultOptions);
    }

    public static void Sort(List<int> itemDataIDs, List<ItemSortOption> options = null)
    {
        var options2 = GetOptions(options);
        var model = SingletonMonoBehaviour<ItemModel>.Instance;
        // Each ID is resolved to its item data on every comparison; an ID with no data yields null
        // and sorts last.
        itemDataIDs.Sort((a, b) => Compare(model.GetItemDataByID(a), model.GetItemDataByID(b), options2));
    }

    public static void Sort(List<ItemData> items, List<ItemSortOption> options = null)
    {
        var options2 = GetOptions(options);
        items.Sort((a, b) => Compare(a, b, options2));
    }

    private static List<ItemSortOption> GetOptions(List<ItemSortOption> options)
    {
        // A null or empty key list both mean "use the defaults".
        if (options != null && options.Count > 0)
        {
            return options;
        }
        if (DefaultOptions.Count == 0)
        {
            Init();
        }
        return DefaultOptions;
    }

    private static int Compare(ItemData a, ItemData b, List<ItemSortOption> options)
    {
        if (ReferenceEquals(a, b)) return 0;
        // Missing data goes to the end.
        if (a == null) return 1;
        if (b == null) return -1;

        var model = SingletonMonoBehaviour<ItemModel>.Instance;
        // The infos are fetched once, outside the key loop; a failed lookup leaves them null and
        // CompareBy reads the missing fields as 0.
        model.TryGetItemInfo(a.InfoID, out var infoA);
        model.TryGetItemInfo(b.InfoID, out var infoB);
        foreach (var option in options)
        {
            int result = CompareBy(option.SortBy, a, infoA, b, infoB);
            if (result != 0)
            {
                // A descending key negates the result: amounts 10 and 3 give CompareTo = 1,
                // negated to -1, so the larger stack comes first.
                return option.Direction == SortDirection.Descending ? -result : result;
            }
        }

        // Info IDs are compared as numbers and data IDs as integers, so items that tie on every
        // key still get one fixed order.
        int byInfo = Util.numericComparer.Compare(a.InfoID, b.InfoID);
        return byInfo != 0 ? byInfo : a.ID.CompareTo(b.ID);
    }

    private static int CompareBy(ItemSortBy sortBy, ItemData a, ItemInfo infoA, ItemData b, ItemInfo infoB)
    {
        switch (sortBy)
        {
            case ItemSortBy.Type:
                // An item with no info counts as type 0 here, and likewise as sub type 0 and grade
                // 0 in the next two cases.
                return (infoA?.Type ?? 0).CompareTo(infoB?.Type ?? 0);
            case ItemSortBy.SubType:
                return (infoA?.SubType ?? 0).CompareTo(infoB?.SubType ?? 0);
            case ItemSortBy.Grade:
                return (infoA?.Grade ?? 0).CompareTo(infoB?.Grade ?? 0);
            case ItemSortBy.Name:
                // Ordinal comparison orders names by character code and ignores culture rules, so
                // upper case letters sort before lower case ones.
                return string.CompareOrdinal(a.GetName(), b.GetName());
            case ItemSortBy.Quality:
                return a.GetProperty(ItemProperty.Quality).CompareTo(b.GetProperty(ItemProperty.Quality));
            case ItemSortBy.Value:
                return a.GetProperty(ItemProperty.Value).CompareTo(b.GetProperty(ItemProperty.Value));
            case ItemSortBy.Amount:
                return a.Amount.CompareTo(b.Amount);
        }
        // A key without a case here compares equal, so that key has no effect on the order.
        return 0;
    }
}
