/*
 * Holds the saved state of a trigger system in memory: switches, variables, per-slot variable
 * maps, character and entity flags, countdowns, and pending dynamic and delay triggers. Convert
 * builds a new instance from a LitJson tree. It starts from the constructor's defaults, overwrites
 * only the keys it finds, and falls back to older key layouts when the newer key is absent.
 * GetStringId and GetULongId turn event parameters into int ids drawn from the one NextParamId
 * counter. Convert reloads both id maps and the counter, so a value keeps its id after a load and
 * new ids continue past the saved ones.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TriggerUserData
{
    /// <summary>
    /// Shared by GetStringId and GetULongId, so ids issued to strings and to ulongs come from one
    /// sequence and differ from each other.
    /// </summary>
    public int NextParamId;
    public int NextDelayTriggerID;
    public int NextDynamicTriggerID;
    public int LastCreateDelayTriggerID;
    public int LastDynamicTriggerID;
    public string LastCreatedEntityID;
    public Dictionary<string,bool> TriggerSwitchMap;
    public Dictionary<string, TriggerVariableData> TriggerVariableMap;
    /// <summary>
    /// Holds one dictionary per slot, indexed by list position, each mapping an int key to a set of
    /// named variables. The constructor leaves the list empty, and Convert fills in four slots.
    /// </summary>
    public List<Dictionary<int, Dictionary<string, TriggerVariableData>>> InnerVariableMaps;
    public Dictionary<int, Dictionary<string,int>> CharacterFlagValueMap;
    public Dictionary<string, Dictionary<string, bool>> EntityFlagMap;
    public Dictionary<string, Dictionary<string, int>> EntityCustomValueMap;
    public Dictionary<string,int> CountdownFlagMap;

    public Dictionary<int, DynamicTrigger> DynamicTriggerMap;
    public List<DelayTrigger> DelayTriggers;

    public Dictionary<string, int> EventParamStringIdMap;
    public Dictionary<ulong, int> EventParamULongIdMap;
        
    /// <summary>
    /// Every collection starts empty and non-null, so Convert and callers can add entries without
    /// null checks. Fields not set here keep their defaults of 0 or null.
    /// </summary>
    public TriggerUserData()
    {
        TriggerSwitchMap = new Dictionary<string, bool>();
        TriggerVariableMap = new Dictionary<string, TriggerVariableData>();
        InnerVariableMaps = new List<Dictionary<int, Dictionary<string, TriggerVariableData>>>();
        DynamicTriggerMap = new Dictionary<int, DynamicTrigger>();
        CharacterFlagValueMap = new Dictionary<int, Dictionary<string, int>>();
        EntityFlagMap = new Dictionary<string, Dictionary<string, bool>>();
        EntityCustomValueMap = new Dictionary<string, Dictionary<string, int>>();
        DelayTriggers = new List<DelayTrigger>();
        CountdownFlagMap = new Dictionary<string, int>();

        EventParamStringIdMap = new Dictionary<string, int>();
        EventParamULongIdMap = new Dictionary<ulong, int>();
            
        // The first id issued is int.MinValue + 1, so it never equals the int.MinValue that
        // GetStringId returns for null or empty input.
        NextParamId = int.MinValue + 1;
        // -1 stays in place when the saved data has no matching key.
        LastCreateDelayTriggerID = -1;
        LastDynamicTriggerID = -1;
    }

    /// <summary>
    /// Builds the state from a LitJson node, reading each key only if TryGetData finds it. A
    /// missing key leaves the constructor value: with no "NextParamId" the counter stays at
    /// int.MinValue + 1, and with no "LastDynamicTriggerID" that field stays -1. JSON object keys
    /// are text, so int keys are parsed with int.Parse, which throws on text that is not a number.
    /// Within any map, entries are assigned through the indexer, so a repeated key keeps the last
    /// value read.
    /// </summary>
    public static TriggerUserData Convert(IJsonWrapper input)
    {
        var res = new TriggerUserData();

        // 0 for char, 1 for item, 2 for modifier
        for (int i = 0; i < 4; i++)
        {
            // Assigning a List element by index needs that slot to exist already. So four empty
            // slots are added before any data is read, and any slot with no saved data stays an
            // empty dictionary.
            res.InnerVariableMaps.Add(new Dictionary<int, Dictionary<string, TriggerVariableData>>());
        }

        IJsonWrapper root;
        if (input.TryGetData("NextParamId", out root))
        {
            res.NextParamId = root.GetInt();
        }

        if (input.TryGetData("NextDelayTriggerID", out root))
        {
            res.NextDelayTriggerID = root.GetInt();
        }

        if (input.TryGetData("NextDynamicTriggerID", out root))
        {
            res.NextDynamicTriggerID = root.GetInt();
        }

        if (input.TryGetData("LastCreateDelayTriggerID", out root))
        {
            res.LastCreateDelayTriggerID = root.GetInt();
        }

        if (input.TryGetData("LastDynamicTriggerID", out root))
        {
            res.LastDynamicTriggerID = root.GetInt();
        }

        if (input.TryGetData("LastCreatedEntityID", out root))
        {
            // If root is null, the ?. leaves LastCreatedEntityID null instead of calling GetString
            // on it.
            res.LastCreatedEntityID = root?.GetString();
        }

        if (input.TryGetData("EventParamStringIdMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    // Restoring the saved string-to-id pairs keeps ids issued before the save
                    // valid, and NextParamId, loaded above, then continues past them.
                    var value = (pair.Value as IJsonWrapper).GetInt();
                    res.EventParamStringIdMap[key] = value;
                }
            }
        }

        if (input.TryGetData("EventParamULongIdMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    // Saved keys are text; an entry whose key does not parse as a ulong, such as a
                    // negative number, is skipped instead of throwing.
                    if (ulong.TryParse(pair.Key as string, out var key))
                    {
                        var value = (pair.Value as IJsonWrapper).GetInt();
                        res.EventParamULongIdMap[key] = value;
                    }
                }
            }
        }

        if (input.TryGetData("TriggerSwitchMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var value = (pair.Value as IJsonWrapper).GetBoolean();
                    res.TriggerSwitchMap[key] = value;
                }
            }
        }

        if (input.TryGetData("TriggerVariableMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var value = TriggerVariableData.Convert(pair.Value as IJsonWrapper);
                    res.TriggerVariableMap[key] = value;
                }
            }
        }
        else if (input.TryGetData("VariableMap", out root))
        {
            // Older layout, read only when TriggerVariableMap is absent: each plain int is wrapped
            // in a TriggerVariableData whose ID is the map key. For example, "a": 5 becomes ID "a"
            // with IntValue 5, and every other field keeps its default.
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var value = (pair.Value as IJsonWrapper).GetInt();
                    TriggerVariableData valueData = new TriggerVariableData{ID = key, IntValue = value};
                    res.TriggerVariableMap[key] = valueData;
                }
            }
        }

        if (input.TryGetData("InnerVariableMaps", out root))
        {
            // The list position picks the slot: the first saved map goes to slot 0, the second to
            // slot 1, and so on. Slots past the end of the saved list keep their empty
            // dictionaries.
            var list = root as IList;
            if (list != null && list.Count > 0)
            {
                int index = 0;
                foreach (var innerMap in list)
                {
                    var newInnerMap = new Dictionary<int, Dictionary<string, TriggerVariableData>>();
                    // Each saved map replaces the slot's dictionary outright rather than merging
                    // into it.
                    res.InnerVariableMaps[index] = newInnerMap;
                    var dict = (IDictionary) innerMap;
                    foreach (DictionaryEntry pair in dict)
                    {
                        // Keys of each saved map are parsed back to ints, so "12" becomes 12.
                        var key = int.Parse(pair.Key as string);
                        var valueMap = (IDictionary) pair.Value;
                        Dictionary<string, TriggerVariableData> pair_value = new Dictionary<string, TriggerVariableData>();
                        newInnerMap[key] = pair_value;
                        foreach (DictionaryEntry valueMapPair in valueMap)
                        {
                            var valueMapPair_key = valueMapPair.Key as string;
                            var valueMapPair_value = TriggerVariableData.Convert(valueMapPair.Value as IJsonWrapper);
                            pair_value[valueMapPair_key] = valueMapPair_value;
                        }
                    }
                    index++;
                }
            }
        }
        else 
        {
            // Older layout, used only when InnerVariableMaps is absent: separate character, item
            // and modifier keys fill slots 0, 1 and 2, and slot 3 stays an empty dictionary. Each
            // of the three keys is optional on its own.
            if (input.TryGetData("CharacterTriggerVariableMap", out root))
            {
                var dict_01 = (IDictionary) root;
                if (dict_01 != null)
                {
                    var newMap = new Dictionary<int, Dictionary<string, TriggerVariableData>>();
                    res.InnerVariableMaps[0] = newMap;
                    foreach (DictionaryEntry pair_01 in dict_01)
                    {
                        var key_01 = int.Parse(pair_01.Key as string);
                        var valueMap_01 = (IDictionary) pair_01.Value;
                        Dictionary<string, TriggerVariableData> pair_value_01 = new Dictionary<string, TriggerVariableData>();
                        newMap[key_01] = pair_value_01;
                        foreach (DictionaryEntry valueMapPair_01 in valueMap_01)
                        {
                            var valueMapPair_key_01 = valueMapPair_01.Key as string;
                            var valueMapPair_value_01 = TriggerVariableData.Convert(valueMapPair_01.Value as IJsonWrapper);
                            pair_value_01[valueMapPair_key_01] = valueMapPair_value_01;
                        }
                    }
                }
            }

            if (input.TryGetData("ItemTriggerVariableMap", out root))
            {
                var dict_11 = (IDictionary) root;
                if (dict_11 != null)
                {
                    var newMap = new Dictionary<int, Dictionary<string, TriggerVariableData>>();
                    res.InnerVariableMaps[1] = newMap;
                    foreach (DictionaryEntry pair_11 in dict_11)
                    {
                        var key_11 = int.Parse(pair_11.Key as string);
                        var valueMap_11 = (IDictionary) pair_11.Value;
                        Dictionary<string, TriggerVariableData> pair_value_11 = new Dictionary<string, TriggerVariableData>();
                        newMap[key_11] = pair_value_11;
                        foreach (DictionaryEntry valueMapPair_11 in valueMap_11)
                        {
                            var valueMapPair_key_11 = valueMapPair_11.Key as string;
                            var valueMapPair_value_11 = TriggerVariableData.Convert(valueMapPair_11.Value as IJsonWrapper);
                            pair_value_11[valueMapPair_key_11] = valueMapPair_value_11;
                        }
                    }
                }
            }

            if (input.TryGetData("ModifierTriggerVariableMap", out root))
            {
                var dict_21 = (IDictionary) root;
                if (dict_21 != null)
                {
                    var newMap = new Dictionary<int, Dictionary<string, TriggerVariableData>>();
                    res.InnerVariableMaps[2] = newMap;
                    foreach (DictionaryEntry pair_21 in dict_21)
                    {
                        var key_21 = int.Parse(pair_21.Key as string);
                        var valueMap_21 = (IDictionary) pair_21.Value;
                        var pair_21_value = new Dictionary<string, TriggerVariableData>();
                        newMap[key_21] = pair_21_value;
                        foreach (DictionaryEntry valueMapPair_21 in valueMap_21)
                        {
                            var valueMapPair_key_21 = valueMapPair_21.Key as string;
                            var valueMapPair_value_21 = TriggerVariableData.Convert(valueMapPair_21.Value as IJsonWrapper);
                            pair_21_value[valueMapPair_key_21] = valueMapPair_value_21;
                        }
                    }
                }
            }
        }


        if (input.TryGetData("CharacterFlagValueMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = int.Parse(pair.Key as string);
                    var valueMap = (IDictionary) pair.Value;
                    var newValueMap = new Dictionary<string, int>();
                    res.CharacterFlagValueMap[key] = newValueMap;
                    foreach (DictionaryEntry valueMapPair in valueMap)
                    {
                        var valueMapPair_key = valueMapPair.Key as string;
                        var valueMapPair_value = (valueMapPair.Value as IJsonWrapper).GetInt();
                        newValueMap[valueMapPair_key] = valueMapPair_value;
                    }
                }
            }
        }
        else if (input.TryGetData("CharacterFlagMap", out root))
        {
            //去掉CharacterFlagMap，使用CharacterFlagValueMap
            var dict = (IDictionary) root;
            // Older layout, read only when CharacterFlagValueMap is absent: each bool flag is
            // stored as an int, true as 1 and false as 0. Both layouts therefore load into the
            // same CharacterFlagValueMap.
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = int.Parse(pair.Key as string);
                    Dictionary<string, int> CharacterFlags = new Dictionary<string, int>();
                    res.CharacterFlagValueMap[key] = CharacterFlags;
                    var valueMap = (IDictionary) pair.Value;
                    foreach (DictionaryEntry valueMapPair in valueMap)
                    {
                        var valueMapPair_key = valueMapPair.Key as string;
                        CharacterFlags[valueMapPair_key] = (valueMapPair.Value as IJsonWrapper).GetBoolean() ? 1 : 0;
                    }
                }
            }
        }

        if (input.TryGetData("EntityFlagMap", out root))
        {
            var dict = (IDictionary) root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var valueMap = (IDictionary) pair.Value;
                    var inner = new Dictionary<string, bool>();
                    res.EntityFlagMap[key] = inner;
                    foreach (DictionaryEntry valueMapPair in valueMap)
                    {
                        var valueMapPair_key = valueMapPair.Key as string;
                        var valueMapPair_value = (valueMapPair.Value as IJsonWrapper).GetBoolean();
                        inner[valueMapPair_key] = valueMapPair_value;
                    }
                }
            }
        }

        if (input.TryGetData("EntityCustomValueMap", out root))
        {
            var dict = (IDictionary)root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var valueMap = (IDictionary)pair.Value;
                    var inner = new Dictionary<string, int>();
                    res.EntityCustomValueMap[key] = inner;
                    foreach (DictionaryEntry valueMapPair in valueMap)
                    {
                        var valueMapPair_key = valueMapPair.Key as string;
                        var valueMapPair_value = (valueMapPair.Value as IJsonWrapper).GetInt();
                        inner[valueMapPair_key] = valueMapPair_value;
                    }
                }
            }
        }

        if (input.TryGetData("CountdownFlagMap", out root))
        {
            var dict = (IDictionary)root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = pair.Key as string;
                    var value = (pair.Value as IJsonWrapper).GetInt();
                    res.CountdownFlagMap[key] = value;
                }
            }
        }

        if (input.TryGetData("DynamicTriggerMap", out root))
        {
            var dict = (IDictionary)root;
            if (dict != null && dict.Count > 0)
            {
                foreach (DictionaryEntry pair in dict)
                {
                    var key = int.Parse(pair.Key as string);
                    // res is passed while it is still being built: every field loaded above is
                    // already set, but DelayTriggers is still empty at this point.
                    var value = DynamicTrigger.Convert(pair.Value as IJsonWrapper, res);
                    res.DynamicTriggerMap[key] = value;
                }
            }
        }

        if (input.TryGetData("DelayTriggers", out root))
        {
            var list = root as IList;
            if (list != null && list.Count > 0)
            {
                // The foreach casts each element to IJsonWrapper, and the triggers keep the order
                // of the saved list.
                foreach (IJsonWrapper i in list)
                {
                    res.DelayTriggers.Add(DelayTrigger.Convert(i));
                }
            }
        }

        return res;
    }


    /// <summary>
    /// Returns the id for a string, taking the next NextParamId the first time the string is seen.
    /// Null or empty input gives int.MinValue and is never stored. On a fresh instance,
    /// GetStringId("a") returns int.MinValue + 1, then GetULongId(7) returns int.MinValue + 2, and
    /// GetStringId("a") again returns int.MinValue + 1.
    /// </summary>
    public int GetStringId(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return int.MinValue;
        }

        if (!this.EventParamStringIdMap.TryGetValue(value, out var id))
        {
            // The post-increment hands out the current value and advances the shared counter, so
            // the next new value seen by either method gets a different id.
            id = this.NextParamId++;
            this.EventParamStringIdMap[value] = id;
        }

        return id;
    }
        
    /// <summary>
    /// Same lookup-or-assign scheme for ulong values, but with no sentinel case: every value, 0
    /// included, gets an id from the counter.
    /// </summary>
    public int GetULongId(ulong value)
    {
        if (!this.EventParamULongIdMap.TryGetValue(value, out var id))
        {
            id = this.NextParamId++;
            this.EventParamULongIdMap[value] = id;
        }

        return id;
    }
}
