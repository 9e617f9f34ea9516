/*
 * Loads and saves a collection of item records keyed by integer ID. Convert chooses the JSON
 * layout from the global archive version. Below 3039 it reads an object under "ItemDataMap" whose
 * keys are ID strings, and moves each record's Properties into PropertyMap through the item
 * model's property lookup. From 3039 on it reads an array under "map" in which each element
 * carries its own ID. Export writes only the array layout, so data loaded from the older layout is
 * saved in the newer one.
 */
using System.Collections.Generic;
using LitJson;

public class ItemDataListUserData
{
    public Dictionary<int, ItemData> ItemDataMap;

    public static ItemDataListUserData Convert(IJsonWrapper input)
    {
        var data = new ItemDataListUserData()
        {
            ItemDataMap = new Dictionary<int, ItemData>(),
        };

        // Archive versions below 3039 use the keyed-object layout; 3039 and later use the array
        // layout.
        if (GlobalManager.CurrentArchiveVersion < 3039)
        {
            if (input.TryGetData("ItemDataMap", out var map))
            {
                foreach (System.Collections.DictionaryEntry item in (System.Collections.IDictionary)map)
                {
                    // The record's ID comes only from the key, so a key such as "12" gives ID 12;
                    // a key that is not a number makes int.Parse throw.
                    var id = int.Parse(item.Key as string);
                    var itemData = (item.Value as IJsonWrapper).ToObject<ItemData>();
                    itemData.ID = id;
                    // Migration runs only when PropertyMap is missing, so a record that already
                    // has one keeps it unchanged.
                    if (itemData.PropertyMap == null)
                    {
                        itemData.PropertyMap = new Dictionary<int, int>();
                        foreach (var kvp in itemData.Properties)
                        {
                            // Properties whose key has no matching property info are dropped
                            // without an error.
                            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetPropertyInfo(kvp.Key, out var info))
                            {
                                itemData.PropertyMap.Add(info.ID, kvp.Value);
                            }
                        }
                        // Properties is set to null after the move, so PropertyMap alone holds the
                        // values from here on.
                        itemData.Properties = null;
                    }
                    // Dictionary.Add throws if two keys parse to the same ID, for example "7" and
                    // "07".
                    data.ItemDataMap.Add(id, itemData);
                }
            }
        }
        else
        {
            if (input.TryGetData("map", out var map))
            {
                foreach (IJsonWrapper item in (System.Collections.IEnumerable)map)
                {
                    var itemData = ItemData.Convert(item);
                    // A repeated ID in the array also makes Add throw.
                    data.ItemDataMap.Add(itemData.ID, itemData);
                }
            }
        }

        return data;
    }

    public static void Export(ItemDataListUserData data, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        {
            writer.WritePropertyName("map");
            writer.WriteArrayStart();
            foreach (var item in data.ItemDataMap)
            {
                ItemData.Export(item.Value, writer);
            }
            writer.WriteArrayEnd(true);
        }
        writer.WriteObjectEnd(true);
    }
}
