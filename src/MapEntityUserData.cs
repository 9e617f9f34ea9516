/*
 * Loads and saves one map's entity state as JSON. Convert always builds an empty object first,
 * then fills it from whichever layout the current archive version selects: named keys and
 * dictionaries for old saves, numbered sections and arrays for new ones. Entity records are sent
 * by their stored type to the matching entity class's converter, and records whose type matches no
 * case are dropped. Export writes only the numbered layout. Its section numbers, their contents
 * and the element order inside section "0" must stay in step with the new-layout branch of
 * Convert.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Per-map saved state: ID counters, companions, removed entity IDs, spawn state and the live
/// entity data.
/// </summary>
public class MapEntityUserData
{
    /// <summary>
    /// Stored as element 0 of section "0" in the new layout and read back by that index.
    /// </summary>
    public int NextID;
    public int NextTeamID;
    //后应（伴侣）
    public string MateID;
    //俘虏
    public string HostageID;
    public List<string> FollowerList;
    public List<string> AssistantList;

    /// <summary>
    /// A set despite its name: the old layout saved these IDs as the keys of a JSON object, and the
    /// new layout saves them as a plain array in section "3".
    /// </summary>
    public HashSet<string> RemovedEntityIDMap;
    /// <summary>
    /// Keyed by mod ID, with one set of removed entity IDs per mod. In JSON the key is written as
    /// the decimal text of the ID.
    /// </summary>
    public Dictionary<ulong, HashSet<string>> ModRemovedEntityIDMap;

    /// <summary>
    /// In the old layout the key is the parsed JSON property name. In the new layout it is each
    /// SpawnData's own ID, so the two can differ only for old saves.
    /// </summary>
    public Dictionary<int, SpawnData> SpawnDataMap;

    /// <summary>
    /// Keyed by entity ID. Old saves take the key from the JSON property name, while new saves take
    /// it from the ID stored inside each record.
    /// </summary>
    public Dictionary<string, MapEntityData> mEntityDataDict;

    /// <summary>
    /// Reads either save layout; every collection is created first, so a missing section leaves it
    /// empty rather than null.
    /// </summary>
    public static MapEntityUserData Convert(IJsonWrapper input)
    {
        // Scalar fields are not set here, so a missing section leaves NextID and NextTeamID at
        // zero and MateID and HostageID null.
        MapEntityUserData mapEntityUserData = new MapEntityUserData
        {
            FollowerList = new List<string>(),
            AssistantList = new List<string>(),
            RemovedEntityIDMap = new HashSet<string>(),
            ModRemovedEntityIDMap = new Dictionary<ulong, HashSet<string>>(),
            SpawnDataMap = new Dictionary<int, SpawnData>(),
            mEntityDataDict = new Dictionary<string, MapEntityData>()
        };

        // Archives before version 3039 use named keys and dictionaries; newer ones use numbered
        // keys and arrays written by Export.
        if(GlobalManager.CurrentArchiveVersion < 3039)
        {
            // The single wrapper variable is reused by every TryGetData below. Each call
            // overwrites it, so a block only sees its own section.
            if(input.TryGetData(nameof(NextID), out var wrapper))
            {
                mapEntityUserData.NextID = wrapper.GetInt();
            }
            if(input.TryGetData(nameof(NextTeamID), out wrapper))
            {
                mapEntityUserData.NextTeamID = wrapper.GetInt();
            }
            if (input.TryGetData(nameof(MateID), out wrapper))
            {
                // A JSON null value gives a null MateID instead of throwing.
                mapEntityUserData.MateID = wrapper?.GetString();
            }
            if (input.TryGetData(nameof(FollowerList), out wrapper))
            {
                // A null element is added to the list as a null entry rather than skipped.
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    mapEntityUserData.FollowerList.Add(item?.GetString());
                }
            }
            if (input.TryGetData(nameof(AssistantList), out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    mapEntityUserData.AssistantList.Add(item?.GetString());
                }
            }
            if (input.TryGetData(nameof(RemovedEntityIDMap), out wrapper))
            {
                // In the old layout the removed IDs are the keys of a JSON object, and the values
                // are ignored.
                foreach (DictionaryEntry item in (IDictionary)wrapper)
                {
                    mapEntityUserData.RemovedEntityIDMap.Add(item.Key as string);
                }
            }
            if(input.TryGetData(nameof(ModRemovedEntityIDMap), out wrapper))
            {
                foreach(DictionaryEntry item in (IDictionary)wrapper)
                {
                    // Mod IDs are saved as strings because JSON keys must be strings; a
                    // non-numeric key throws, and a duplicate throws on Add.
                    ulong modID = ulong.Parse(item.Key as string);
                    var removedEntityIDMap = new HashSet<string>();
                    // The set is registered in the map before it is filled, so the inner loop adds
                    // straight into the stored instance.
                    mapEntityUserData.ModRemovedEntityIDMap.Add(modID, removedEntityIDMap);
                    var innerDict = item.Value as IDictionary;
                    foreach(DictionaryEntry pair in innerDict)
                    {
                        removedEntityIDMap.Add(pair.Key as string);
                    }
                }
            }
            if (input.TryGetData(nameof(SpawnDataMap), out wrapper))
            {
                foreach (DictionaryEntry item in (IDictionary)wrapper)
                {
                    // Old spawn records go through ConvertOld, and the key comes from the object's
                    // property name. For example, key "12" gives SpawnDataMap[12]. A non-numeric
                    // key throws.
                    mapEntityUserData.SpawnDataMap.Add(int.Parse(item.Key as string), SpawnData.ConvertOld(item.Value as IJsonWrapper));
                }
            }
            if (input.TryGetData(nameof(mEntityDataDict), out wrapper))
            {
                foreach (DictionaryEntry item in (IDictionary)wrapper)
                {
                    // Count is not one of the switch cases below, so it acts as the "no type"
                    // default.
                    MapEntityType mapEntityType = MapEntityType.Count;
                    var value = item.Value as IJsonWrapper;
                    // An entry without a Type, or with an unknown one, is skipped silently.
                    if (value.TryGetData("Type", out var mapEntityTypeValue))
                    {
                        mapEntityType = (MapEntityType)mapEntityTypeValue.GetInt();
                    }
                    switch (mapEntityType)
                    {
                        case MapEntityType.Character:
                            // Old records are deserialized generically into the concrete entity
                            // class chosen by Type. The dictionary key is the JSON property name,
                            // not a field of the record.
                            mapEntityUserData.mEntityDataDict.Add(item.Key as string, value.ToObject<CharacterEntity>());
                            break;
                        case MapEntityType.Item:
                            mapEntityUserData.mEntityDataDict.Add(item.Key as string, value.ToObject<ItemEntity>());
                            break;
                        case MapEntityType.EnvironmentObj:
                            mapEntityUserData.mEntityDataDict.Add(item.Key as string, value.ToObject<EnvironmentEntity>());
                            break;
                        case MapEntityType.Corpse:
                            mapEntityUserData.mEntityDataDict.Add(item.Key as string, value.ToObject<CorpseEntity>());
                            break;
                    }
                }
            }
        } else
        {
            // Section "0" is the array NextID, NextTeamID, MateID, HostageID; HostageID is
            // optional so shorter arrays from earlier saves still load.
            if(input.TryGetData("0", out var wrapper))
            {
                // Elements 0 and 1 are read without a length check, so section "0" needs at least
                // two elements or the indexing throws.
                IList list = wrapper;
                mapEntityUserData.NextID = (list[0] as IJsonWrapper).GetInt();
                mapEntityUserData.NextTeamID = (list[1] as IJsonWrapper).GetInt();
                // MateID may be a JSON null, which reads back as null. Export writes a null MateID
                // that way.
                mapEntityUserData.MateID = (list[2] as IJsonWrapper)?.GetString();
                if(list.Count> 3)
                {
                    mapEntityUserData.HostageID = (list[3] as IJsonWrapper)?.GetString();
                }
            }
            if (input.TryGetData("1", out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    mapEntityUserData.FollowerList.Add(item?.GetString());
                }
            }
            if (input.TryGetData("2", out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    mapEntityUserData.AssistantList.Add(item?.GetString());
                }
            }
            if (input.TryGetData("3", out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    mapEntityUserData.RemovedEntityIDMap.Add(item?.GetString());
                }
            }
            if (input.TryGetData("4", out wrapper))
            {
                foreach (DictionaryEntry item in (IDictionary)wrapper)
                {
                    ulong modID = ulong.Parse(item.Key as string);
                    var removedEntityIDMap = new HashSet<string>();
                    mapEntityUserData.ModRemovedEntityIDMap.Add(modID, removedEntityIDMap);
                    // Unlike the old layout, each mod's removed IDs are an array of strings here,
                    // matching what Export writes for section "4".
                    foreach (IJsonWrapper pair in (IList)item.Value)
                    {
                        removedEntityIDMap.Add(pair?.GetString());
                    }
                }
            }
            if (input.TryGetData("5", out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    // New-layout spawn records use ConvertNew, the counterpart of
                    // SpawnData.Export.
                    var spawnData = SpawnData.ConvertNew(item);
                    // Spawn entries are keyed by their own ID; two entries with the same ID make
                    // Add throw.
                    mapEntityUserData.SpawnDataMap.Add(spawnData.ID, spawnData);
                }
            }
            if (input.TryGetData("6", out wrapper))
            {
                foreach (IJsonWrapper item in (IEnumerable)wrapper)
                {
                    MapEntityType mapEntityType = MapEntityType.Count;
                    // A record without section "0" keeps the Count default and is skipped by the
                    // switch.
                    if (item.TryGetData("0", out var typeValue))
                    {
                        // Each entity record starts with section "0", whose first element is the
                        // entity type.
                        mapEntityType = (MapEntityType)(((IList)typeValue)[0] as IJsonWrapper).GetInt();
                    }
                    switch (mapEntityType)
                    {
                        case MapEntityType.Character:
                            // Each concrete converter reads its own record layout and supplies the
                            // ID used as the dictionary key.
                            var characterEntity = CharacterEntity.ConvertTo(item);
                            // Entities are keyed by their stored ID, so a duplicate ID throws.
                            mapEntityUserData.mEntityDataDict.Add(characterEntity.ID, characterEntity);
                            break;
                        case MapEntityType.Item:
                            var itemEntity = ItemEntity.ConvertTo(item);
                            mapEntityUserData.mEntityDataDict.Add(itemEntity.ID, itemEntity);
                            break;
                        case MapEntityType.EnvironmentObj:
                            var environmentEntity = EnvironmentEntity.ConvertTo(item);
                            mapEntityUserData.mEntityDataDict.Add(environmentEntity.ID, environmentEntity);
                            break;
                        case MapEntityType.Corpse:
                            var corpseEntity = CorpseEntity.ConvertTo(item);
                            mapEntityUserData.mEntityDataDict.Add(corpseEntity.ID, corpseEntity);
                            break;
                    }
                }
            }
        }

        return mapEntityUserData;
    }

    /// <summary>
    /// Writes the numbered layout that Convert reads for version 3039 and later. The order of the
    /// section "0" fields must match the index reads in Convert.
    /// </summary>
    public static void Export(MapEntityUserData data, JsonStreamWriter writer)
    {
        // The top-level object holds the numbered sections; Convert picks each one by name, so
        // their order in the output does not matter to it.
        writer.WriteObjectStart();
        writer.WritePropertyName("0");
        writer.WriteArrayStart();
        writer.Write(data.NextID);
        writer.Write(data.NextTeamID);
        // MateID and HostageID are written even when null, so section "0" always has four elements
        // and Convert finds HostageID at index 3.
        writer.Write(data.MateID);
        writer.Write(data.HostageID);
        writer.WriteArrayEnd();
        // Empty or null collections are left out; Convert treats a missing section as an empty
        // one.
        if (data.FollowerList != null && data.FollowerList.Count > 0)
        {
            writer.WritePropertyName("1");
            writer.WriteArrayStart();
            foreach (var item in data.FollowerList)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        }
        if (data.AssistantList != null && data.AssistantList.Count > 0)
        {
            writer.WritePropertyName("2");
            writer.WriteArrayStart();
            foreach (var item in data.AssistantList)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        }
        if (data.RemovedEntityIDMap != null && data.RemovedEntityIDMap.Count > 0)
        {
            writer.WritePropertyName("3");
            writer.WriteArrayStart();
            foreach (var item in data.RemovedEntityIDMap)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        }
        if(data.ModRemovedEntityIDMap != null && data.ModRemovedEntityIDMap.Count > 0)
        {
            writer.WritePropertyName("4");
            writer.WriteObjectStart();
            foreach(var pair in data.ModRemovedEntityIDMap)
            {
                // The mod ID is written as decimal text because JSON property names are strings.
                // Convert turns it back with ulong.Parse, so 42 round-trips as "42".
                writer.WritePropertyName(pair.Key.ToString());
                writer.WriteArrayStart();
                foreach(var arrayItem in pair.Value)
                {
                    writer.Write(arrayItem);
                }
                writer.WriteArrayEnd();
            }
            writer.WriteObjectEnd();
        }
        if (data.SpawnDataMap != null && data.SpawnDataMap.Count > 0)
        {
            writer.WritePropertyName("5");
            writer.WriteArrayStart();
            // Records are written in dictionary order. Their position carries no meaning, because
            // Convert rebuilds each key from the record's own ID.
            foreach (var item in data.SpawnDataMap)
            {
                item.Value.Export(writer);
            }
            writer.WriteArrayEnd();
        }
        // Always written; mEntityDataDict must not be null here.
        writer.WritePropertyName("6");
        writer.WriteArrayStart();
        // Convert reads the type from the first element of each record's section "0". A record
        // that lacks it there is dropped on load.
        foreach (var item in data.mEntityDataDict)
        {
            item.Value.Export(writer);
        }
        writer.WriteArrayEnd();
        // Closes the top-level object opened at the start of Export. Each start call above has a
        // matching end call, so nesting stays balanced.
        writer.WriteObjectEnd();
    }
}
