/*
 * Defines localization configuration records and a LanguageData tree that holds text maps keyed by
 * ID plus nested child nodes. Convert turns a node into a TreeViewData branch and adds one leaf
 * per text entry in Util.numericComparer order. It then recursively attaches each child's branch.
 * LanguageTextTreeViewData is the leaf wrapper and keeps a reference to its owning LanguageData.
 * The text helpers read defensively but write straight into Map and ChildMap, which must already
 * exist.
 */
using Custom;
using System.Collections.Generic;

public class LocalizationTypeFileConfig
{
    public int Type;

    public string Path;

    public string Root;
}

public class LocalizationConfig
{
    public string Name;

    public string File;

    public List<int> LanguageID;
}

public class LocalizationClassConfig
{
    public int ID;

    public string Name;

    public int StartIndex;

    public int Capacity;
}

public class LocalizationGameData
{
    public int MaxID;

    public List<LocalizationConfig> ConfigList;

    public List<LocalizationClassConfig> ClassConfigList;

    public List<LocalizationTypeFileConfig> TypeFileConfigList;

    public Dictionary<string, string> PlaceholderMap;

    public List<string> IndexPlaceholders;

    public string[] RecordTitles;

    public Dictionary<int, Dictionary<int, List<string>>> AppellationMap;

    public List<NumberUnit> NumberUnitList;
}

public class LanguageTextTreeViewData : ITreeViewData
{
    public LanguageData mLanguageData;
    public string ID;
    public string Text;

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    public string GetID()
    {
        return ID;
    }

    public TreeViewData Convert()
    {
        var WrapInstance = TreeViewData.Get(this,false, TreeViewAttributes.HasFoucsBG | TreeViewAttributes.CanSelsectTwo | TreeViewAttributes.IsLeafNode);
        return WrapInstance;
    }

    public string GetText()
    {
        return Singleton<LocalizationManager>.Instance.Format("{0}：{1}", ID, Text);
    }
}

public class LanguageData : ITreeViewData
{
    public int Type;

    public string ID;

    public Dictionary<string, string> Map;

    public Dictionary<string, LanguageData> ChildMap;

    public TreeViewData Convert()
    {
        var WrapInstance = TreeViewData.Get(this, true, TreeViewAttributes.Remove);
        if (null != Map)
        {
            // Keys are copied to a pooled list so they can be sorted without touching Map; keyList
            // is only valid inside the using block.
            using (ListPool<string>.Block(out var keyList))
            {
                foreach (var item in Map)
                {
                    keyList.Add(item.Key);
                }
                keyList.Sort(Util.numericComparer);
                foreach (var key in keyList)
                {
                    var text = new LanguageTextTreeViewData()
                    {
                        mLanguageData = this,
                        ID = key,
                        Text = Map[key],
                    };
                    var wrap = text.Convert();
                    wrap.SetParent(WrapInstance);
                }
            }
            
        }
        // Child branches are attached after the text leaves and keep ChildMap's enumeration order,
        // unsorted.
        if (null != ChildMap)
        {
            foreach (var item in ChildMap)
            {
                var wrap = item.Value.Convert();
                wrap.SetParent(WrapInstance);
            }
        }
        return WrapInstance;
    }

    public string GetID()
    {
        return ID;
    }

    string ITreeViewData.GetText()
    {
        return ID;
    }

    /// <summary>
    /// Returns the lowest unused TextN; for example, with Text0 and Text2 present it returns Text1.
    /// Map must be non-null.
    /// </summary>
    private string GetNextTextID()
    {
        int index = 0;
        string id = $"Text{index}";
        while(Map.ContainsKey(id))
        {
            index++;
            id = $"Text{index}";
        }
        return id;
    }

    /// <summary>
    /// The new entry's text is its own ID until SetText replaces it.
    /// </summary>
    public string AddText()
    {
        string id = GetNextTextID();
        Map[id] = id;
        return id;
    }

    /// <summary>
    /// A null key, a null Map and an unknown key all give an empty string.
    /// </summary>
    public string GetText(string key)
    {
        if (null == key)
        {
            return string.Empty;
        }
        if (null == Map)
        {
            return string.Empty;
        }
        if(!Map.TryGetValue(key,out var text))
        {
            return string.Empty;
        }
        return text;
    }

    /// <summary>
    /// Null text is ignored and leaves any old value in place; Map must be non-null.
    /// </summary>
    public void SetText(string key, string text)
    {
        if (null == text)
        {
            return;
        }
        Map[key] = text;
    }

    public void RemoveText(string key)
    {
        Map?.Remove(key);
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    /// <summary>
    /// Get returns null when ChildMap is null or lacks the key; set needs ChildMap to exist
    /// already.
    /// </summary>
    public LanguageData this[string index]
    {
        get
        {
            if (null != ChildMap)
            {
                ChildMap.TryGetValue(index, out var child);
                return child;
            }
            return null;
        }
        set
        {
            ChildMap[index] = value;
        }
    }

    public void RemoveChild(string index)
    {
        ChildMap?.Remove(index);
    }
}
