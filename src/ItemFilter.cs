/*
 * Holds a set of item grades and a set of item subtypes, and keeps only the items whose info
 * matches both. Convert and Export read and write the two sets as JSON arrays; ItemType is neither
 * read nor written. Reset selects grades 0 to 4 and every subtype known to the item model, and
 * IsDefault checks the set sizes against that state. Each Apply overload looks up item info
 * through the ItemModel singleton as needed and adds the matching entries to result without
 * clearing it first.
 */
using System.Collections.Generic;
using LitJson;

public class ItemFilter
{
    public int ItemType;
    public HashSet<int> GradeSet;
    public HashSet<int> SubTypeSet;

    /// <summary>
    /// ItemType is not read here, so after loading it keeps its default value of 0.
    /// </summary>
    public static ItemFilter Convert(IJsonWrapper input)
    {
        var data = new ItemFilter()
        {
            SubTypeSet = new HashSet<int>(),
            GradeSet = new HashSet<int>(),
        };

        // If a key is missing its set stays empty, and an empty set makes every Apply reject every
        // item.
        if (input.TryGetData("SubTypeSet", out var set))
        {
            foreach (IJsonWrapper item in (System.Collections.IEnumerable)set)
            {
                data.SubTypeSet.Add(item.GetInt());
            }
        }

        if (input.TryGetData("GradeSet", out set))
        {
            foreach (IJsonWrapper item in (System.Collections.IEnumerable)set)
            {
                data.GradeSet.Add(item.GetInt());
            }
        }

        return data;
    }

    public static void Export(ItemFilter itemFilter, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        {
            writer.WritePropertyName("GradeSet");
            writer.WriteArrayStart();
            foreach (var grade in itemFilter.GradeSet)
            {
                writer.Write(grade);
            }
            writer.WriteArrayEnd(true);

            writer.WritePropertyName("SubTypeSet");
            writer.WriteArrayStart();
            foreach (var subType in itemFilter.SubTypeSet)
            {
                writer.Write(subType);
            }
            writer.WriteArrayEnd(true);
        }
        writer.WriteObjectEnd(true);
    }

    public ItemFilter()
    {
        this.GradeSet = new HashSet<int>();
        this.SubTypeSet = new HashSet<int>();
    }

    /// <summary>
    /// Only the counts are compared, so a grade set {0,1,2,3,7} also counts as default.
    /// </summary>
    public bool IsDefault()
    {
        return this.GradeSet.Count == 5 && this.SubTypeSet.Count == SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap.Count;
    }

    public void Reset()
    {
        this.GradeSet.Clear();
        this.SubTypeSet.Clear();

        // Grades 0 through 4 make up the five grades that IsDefault expects.
        for (int i = 0; i < 5; i++)
        {
            this.GradeSet.Add(i);
        }

        foreach (var item in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
        {
            this.SubTypeSet.Add(item.Key);
        }
    }

    /// <summary>
    /// The values are copied into this filter's own sets, so later changes to the source filter do
    /// not affect this one.
    /// </summary>
    public void Clone(ItemFilter itemFilter)
    {
        this.ItemType = itemFilter.ItemType;

        this.GradeSet.Clear();
        foreach (var item in itemFilter.GradeSet)
        {
            this.GradeSet.Add(item);
        }

        this.SubTypeSet.Clear();
        foreach (var item in itemFilter.SubTypeSet)
        {
            this.SubTypeSet.Add(item);
        }
    }

    /// <summary>
    /// IDs that have no item record or no item info are skipped silently.
    /// </summary>
    public void Apply(List<int> srcList, List<int> result)
    {
        foreach (var id in srcList)
        {
            var item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
            if (item == null) continue;
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var info)) continue;
            if (!this.GradeSet.Contains(info.Grade)) continue;
            if (!this.SubTypeSet.Contains(info.SubType)) continue;
            result.Add(id);
        }
    }

    public void Apply(List<ItemData> srcList, List<ItemData> result)
    {
        foreach (var item in srcList)
        {
            // A null item passes a null info ID to the lookup, and the item is kept only if that
            // lookup succeeds.
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item?.InfoID, out var info)) continue;
            if (!this.GradeSet.Contains(info.Grade)) continue;
            if (!this.SubTypeSet.Contains(info.SubType)) continue;
            result.Add(item);
        }
    }

    public void Apply(List<string> srcList, List<string> result)
    {
        foreach (var id in srcList)
        {
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(id, out var info)) continue;
            if (!this.GradeSet.Contains(info.Grade)) continue;
            if (!this.SubTypeSet.Contains(info.SubType)) continue;
            result.Add(id);
        }
    }

    public void Apply(List<ItemInfo> srcList, List<ItemInfo> result)
    {
        foreach (var info in srcList)
        {
            if (!this.GradeSet.Contains(info.Grade)) continue;
            if (!this.SubTypeSet.Contains(info.SubType)) continue;
            result.Add(info);
        }
    }

    /// <summary>
    /// Collapses records into distinct infos. Two matching records that share the InfoID "a" add a
    /// single ItemInfo, in the order it first appears; the pooled set is borrowed only for the
    /// using block.
    /// </summary>
    public void Apply(List<ItemData> srcList, List<ItemInfo> result)
    {
        using (HashSetPool<string>.Block(out var isExistInfoIDSet))
        {
            foreach (var item in srcList)
            {
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item?.InfoID, out var info)) continue;
                if (!this.GradeSet.Contains(info.Grade) || !this.SubTypeSet.Contains(info.SubType)) continue;
                // The duplicate check runs after the grade and subtype checks, so only records
                // that pass the filter take up an info ID.
                if (isExistInfoIDSet.Contains(item.InfoID)) continue;
                isExistInfoIDSet.Add(item.InfoID);
                result.Add(info);
            }
        }
    }
}
