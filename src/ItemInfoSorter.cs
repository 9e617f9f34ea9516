/*
 * Orders item infos by a list of sort keys, where the first key that tells two infos apart decides
 * and a descending key flips that result. Both Sort overloads fall back to the shared default key
 * list and fill it lazily through Init when it is still empty. The ID overload looks each ID up in
 * the ItemModel singleton before comparing. Compare does all the key work and always ends on a
 * numeric ID comparison, so the final order does not depend on the input order.
 */
using System.Collections.Generic;
using Custom;

/// <summary>
/// Sorts item infos by a list of keys, the first key deciding first. Without keys the default order
/// is used: type, sub type, higher grade, higher value; infos equal on every key go by their ID.
/// </summary>
public static class ItemInfoSorter
{
    /// <summary>
    /// Shared by every call that passes no keys; it is empty until Init runs, and Sort checks Count
    /// to decide whether to fill it.
    /// </summary>
    private static readonly List<ItemInfoSortOption> DefaultOptions = new List<ItemInfoSortOption>();

    public static void Init()
    {
        // Clearing first lets Init be called again without stacking duplicate keys.
        DefaultOptions.Clear();
        DefaultOptions.Add(new ItemInfoSortOption() { SortBy = ItemInfoSortBy.Type, Direction = SortDirection.Ascending });
        DefaultOptions.Add(new ItemInfoSortOption() { SortBy = ItemInfoSortBy.SubType, Direction = SortDirection.Ascending });
        // Descending grade puts the higher grade first: grades 3 and 5 give CompareTo = -1,
        // negated to 1, so the grade 5 info sorts ahead.
        DefaultOptions.Add(new ItemInfoSortOption() { SortBy = ItemInfoSortBy.Grade, Direction = SortDirection.Descending });
        DefaultOptions.Add(new ItemInfoSortOption() { SortBy = ItemInfoSortBy.Value, Direction = SortDirection.Descending });
        DefaultOptions.Add(new ItemInfoSortOption() { SortBy = ItemInfoSortBy.InfoId, Direction = SortDirection.Ascending });
    }

    public static void Sort(List<ItemInfo> infos, List<ItemInfoSortOption> options = null)
    {
        if (options == null || options.Count == 0)
        {
            if (DefaultOptions.Count == 0)
            {
                Init();
            }
            options = DefaultOptions;
        }
        infos.Sort((a, b) => Compare(a, b, options));
    }

    /// <summary>
    /// Sorts item info IDs the same way; IDs with no item info go to the end.
    /// </summary>
    public static void Sort(List<string> infoIDs, List<ItemInfoSortOption> options = null)
    {
        if (options == null || options.Count == 0)
        {
            if (DefaultOptions.Count == 0)
            {
                Init();
            }
            options = DefaultOptions;
        }
        var model = SingletonMonoBehaviour<ItemModel>.Instance;
        infoIDs.Sort((a, b) =>
        {
            // The TryGetItemInfo result is ignored, so an unknown ID leaves its info null and
            // Compare moves it after every known one.
            model.TryGetItemInfo(a, out var infoA);
            model.TryGetItemInfo(b, out var infoB);
            return Compare(infoA, infoB, options);
        });
    }

    private static int Compare(ItemInfo a, ItemInfo b, List<ItemInfoSortOption> options)
    {
        // This also covers two null infos, which compare equal, so the relative order of several
        // unknown IDs is not fixed.
        if (ReferenceEquals(a, b)) return 0;
        // Null infos go last whatever the key directions are, because this runs before any key is
        // applied.
        if (a == null) return 1;
        if (b == null) return -1;

        foreach (var option in options)
        {
            int result = 0;
            switch (option.SortBy)
            {
                case ItemInfoSortBy.Grade:
                    result = a.Grade.CompareTo(b.Grade);
                    break;
                case ItemInfoSortBy.Type:
                    result = a.Type.CompareTo(b.Type);
                    break;
                case ItemInfoSortBy.SubType:
                    result = a.SubType.CompareTo(b.SubType);
                    break;
                case ItemInfoSortBy.Value:
                    result = a.GetProperty(ItemProperty.Value).CompareTo(b.GetProperty(ItemProperty.Value));
                    break;
                case ItemInfoSortBy.InfoId:
                    result = Util.numericComparer.Compare(a.ID, b.ID);
                    break;
            }
            if (result != 0)
            {
                // Only the first non-zero key is used; later keys only break ties.
                return option.Direction == SortDirection.Descending ? -result : result;
            }
        }
        // This last tie-break on the numeric ID gives a total order, since List.Sort is not stable
        // and would otherwise mix up fully equal infos.
        return Util.numericComparer.Compare(a.ID, b.ID);
    }
}
