/*
 * Describes one map entity: its ID, a type, and a target ID that points at a character, item or
 * environment object. It also holds property flags, function flags, item pools, inquiries and
 * timetables. Name, catalog and some interaction names are looked up by type through the
 * character, item, environment-object and interaction model singletons. Localized descriptions and
 * chat lines come from a LanguageData that SetLanguageData must attach before any text or chat
 * method is called. Chat lines are child LanguageData entries, one per chat type, whose Map keys
 * are consecutive index strings.
 */
using System.Collections.Generic;

public class MapEntityInfo
{
    public string ID;
    public ulong ModID;
    public MapEntityType Type;
    public string TargetID;
    [System.Obsolete]
    public EntityAttributes Attributes;
    public EntityProperty Property;
    public int ResetInterval;
    public Dictionary<int, bool> EntityFunctionMap;
    public List<string> SpecialInteractions;
    [System.Obsolete]
    public Dictionary<string, RandomItem> ItemPool;
    public List<ItemPool> ItemPools;
    public List<InquiryData> InquiryList;

    public List<TimeTable> TimeTableList;

    /// <summary>
    /// 检查有无对应属性
    /// </summary>
    public bool HasProperty(EntityProperty property)
    {
        // True only when every bit set in the argument is also set on this entity, so a combined
        // argument needs all its flags present and an argument of zero always passes.
        return (Property & property) == property;
    }

    /// <summary>
    /// 是否有对应的函数值（比如说掉落表）
    /// </summary>
    public bool HaveFunctionValue(EntityFunctionType functionType)
    {
        // An entity with no function map has no function values; no dictionary lookup is made.
        if (EntityFunctionMap == null)
            return false;

        // Only the key's presence counts; the stored bool value is not read.
        return EntityFunctionMap.ContainsKey((int)functionType);
    }

    public bool CheckAttributes(EntityAttributes attribute)
    {
        return (Attributes & attribute) == attribute;
    }

    public string GetName()
    {
        string result = string.Empty;
        // Character and environment lookups use their results directly, while an unknown item ID
        // yields null. Any type without a case returns an empty string.
        switch (Type)
        {
            case MapEntityType.Character:
                var chrInfo = CharacterModel.Instance.GetChrInfoByID(TargetID);
                result = chrInfo.GetName();
                break;
            case MapEntityType.Item:
                {
                    ItemModel.Instance.TryGetItemInfo(TargetID, out var itemInfo);
                    result = itemInfo?.GetText("Name");
                }
                break;
            case MapEntityType.EnvironmentObj:
                var envInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(TargetID);
                result = envInfo.GetLanguageText("DefaultName");
                break;
            case MapEntityType.Corpse:
                result = "尸体";
                break;
        }
        return result;
    }

    public string GetCatalog()
    {
        string result = string.Empty;
        switch (Type)
        {
            case MapEntityType.Character:
                var chrInfo = CharacterModel.Instance.GetChrInfoByID(TargetID);
                result = chrInfo.Catalog;
                break;
            case MapEntityType.Item:
                {
                    // When the item ID is not found, a fixed fallback catalog text is returned
                    // instead of a looked-up type name.
                    if (ItemModel.Instance.TryGetItemInfo(TargetID, out var itemInfo))
                    {
                        var itemTypeInfo = ItemModel.Instance.GetItemTypeInfo(itemInfo.Type);
                        result = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
                    }
                    else
                    {
                        result = "默认";
                    }
                }
                break;
            case MapEntityType.EnvironmentObj:
                var envInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(TargetID);
                result = envInfo.Catalog;
                break;
            case MapEntityType.Corpse:
                result = "通用";
                break;
        }
        return result;
    }

    /// <summary>
    /// Set through SetLanguageData and read by every description, chat and chat-editing method
    /// below, none of which checks it for null.
    /// </summary>
    LanguageData mLanguaguageData;
    public void SetLanguageData(LanguageData languageData) { mLanguaguageData = languageData; }
    public LanguageData GetLanguageData() { return mLanguaguageData; }
    public string GetAppearDesc() { return mLanguaguageData.GetText("AppearDesc"); }
    public string GetDisappearDesc() { return mLanguaguageData.GetText("DisappearDesc"); }
    public string GetFaintDesc() { return mLanguaguageData.GetText("FaintDesc"); }
    public string GetDieDesc() { return mLanguaguageData.GetText("DieDesc"); }
    public string GetAwakeDesc()
    {
        return mLanguaguageData.GetText("AwakeDesc");
    }
    public string GetWinCompeteDesc() { return mLanguaguageData.GetText("Win"); }
    public string GetLoseCompeteDesc() { return mLanguaguageData.GetText("Lose"); }
    public string GetDestructDesc() { return mLanguaguageData.GetText("Destruct"); }

    public LanguageData GetChatLanguage(EntityChatType type)
    {
        // The chat type's enum name is the child key, so GetChatLanguage and AddChatLanguage
        // address the same entry.
        string typeKey = type.FastToString((int)type);
        mLanguaguageData.ChildMap.TryGetValue(typeKey, out LanguageData chatLanguageData);
        return chatLanguageData;
    }

    public LanguageData AddChatLanguage(EntityChatType type)
    {
        string typeKey = type.FastToString((int)type);
        // Get-or-create: a new child is stored in ChildMap so later GetChatLanguage calls find it,
        // and repeated calls return the same instance.
        if (!mLanguaguageData.ChildMap.TryGetValue(typeKey, out LanguageData chatLanguageData))
        {
            chatLanguageData = new LanguageData
            {
                ID = typeKey,
                Type = (int)LocalizationType.MapEntity,
                ChildMap = new Dictionary<string, LanguageData>(),
                Map = new Dictionary<string, string>(),
            };
            mLanguaguageData.ChildMap[typeKey] = chatLanguageData;
        }
        return chatLanguageData;
    }

    public void RemoveChatText(EntityChatType type, int idx)
    {
        LanguageData chatData = GetChatLanguage(type);
        // Keys are assumed to run "0" to total-1. For total 4 and idx 1: "1" is removed, "2" moves
        // to "1", "3" moves to "2", then "3" is removed, leaving keys 0 to 2.
        int total = chatData.Map.Count;
        chatData.Map.Remove(idx.ToString());
        for (int i = idx + 1; i < total; ++i)
        {
            chatData.Map[(i - 1).ToString()] = chatData.Map[i.ToString()];
        }
        chatData.Map.Remove((total - 1).ToString());
    }

    public string GetGeneralInteractionName(int type)
    {
        // For types 16, 17 and 18 the environment object's own text for that type is used when it
        // is non-empty. Otherwise, and for every other type, the shared general interaction name
        // is returned.
        if (type == 17)
        {
            var envInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(TargetID);
            string name = envInfo.GetLanguageText("SwitchOnOperationName");
            if (name.Length > 0)
            {
                return name;
            }
        }
        else if (type == 18)
        {
            var envInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(TargetID);
            string name = envInfo.GetLanguageText("SwitchOffOperationName");
            if (name.Length > 0)
            {
                return name;
            }
        }
        else if (type == 16)
        {
            var envInfo = EnvironmentObjModel.Instance.GetEnvObjInfo(TargetID);
            string name = envInfo.GetLanguageText("GatherName");
            if (name.Length > 0)
            {
                return name;
            }
        }

        return MapInteractionModel.Instance.GetGeneralInteractionName(type);
    }
}

/// <summary>
/// One scheduled entry for an entity: a game date and time, plus the duration and spawn probability
/// documented on its fields.
/// </summary>
public class TimeTable
{
    public GameDateTime DateTime;

    /// <summary>
    /// 在时间表上停留的时间
    /// </summary>
    public int Duration;

    /// <summary>
    /// 刷新概率
    /// </summary>
    public int Probability;

    public bool Reset;
}
