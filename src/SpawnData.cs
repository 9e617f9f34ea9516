/*
 * Stores a spawn point's ID, team, next refresh time and a map from int keys to lists of entity ID
 * strings. Export writes compact numeric property names "0", "1", "3" and "2". ConvertNew reads
 * that format back, while ConvertOld reads a named-key layout that carries no team. Both readers
 * start from an empty map and leave any field whose key is absent at its default.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class SpawnData
{
    public int ID;
    public int TeamID;
    public int NextRefreshTime;
    public Dictionary<int, List<string>> EntityIDsMap;

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();

        writer.WritePropertyName("0");
        writer.Write(ID);

        writer.WritePropertyName("1");
        writer.Write(NextRefreshTime);

        writer.WritePropertyName("3");
        writer.Write(TeamID);

        writer.WritePropertyName("2");
        writer.WriteObjectStart();
        // EntityIDsMap must be non-null here. Its int keys are written as strings because JSON
        // property names are strings, and the readers parse them back.
        foreach (var kvp in EntityIDsMap)
        {
            writer.WritePropertyName(kvp.Key.ToString());
            writer.WriteArrayStart();
            foreach (var item in kvp.Value)
            {
                writer.Write(item);
            }
            writer.WriteArrayEnd();
        }
        writer.WriteObjectEnd();

        writer.WriteObjectEnd();
    }

    public static SpawnData ConvertOld(IJsonWrapper input)
    {
        SpawnData data = new SpawnData
        {
            EntityIDsMap = new Dictionary<int, List<string>>()
        };

        if (input.TryGetData("ID", out var temp))
        {
            data.ID = temp.GetInt();
        }
        if (input.TryGetData("NextRefreshTime", out temp))
        {
            data.NextRefreshTime = temp.GetInt();
        }
        if (input.TryGetData("EntityIDsMap", out temp))
        {
            // The value is cast to a dictionary of lists, so a non-object value or a non-numeric
            // key throws rather than being skipped.
            foreach (DictionaryEntry kvp in (IDictionary)temp)
            {
                List<string> list = new List<string>();
                data.EntityIDsMap.Add(int.Parse(kvp.Key as string), list);
                foreach (IJsonWrapper item in (IList)kvp.Value)
                {
                    // Null array elements are kept as null strings rather than dropped.
                    list.Add(item?.GetString());
                }
            }
        }
        return data;
    }

    public static SpawnData ConvertNew(IJsonWrapper input)
    {
        SpawnData data = new SpawnData
        {
            EntityIDsMap = new Dictionary<int, List<string>>()
        };

        if (input.TryGetData("0", out var temp))
        {
            data.ID = temp.GetInt();
        }
        if (input.TryGetData("1", out temp))
        {
            data.NextRefreshTime = temp.GetInt();
        }
        // Only the new format carries a team; data read by ConvertOld keeps TeamID at 0.
        if (input.TryGetData("3", out temp))
        {
            data.TeamID = temp.GetInt();
        }
        if (input.TryGetData("2", out temp))
        {
            foreach (DictionaryEntry kvp in (IDictionary)temp)
            {
                List<string> list = new List<string>();
                data.EntityIDsMap.Add(int.Parse(kvp.Key as string), list);
                foreach (IJsonWrapper item in (IList)kvp.Value)
                {
                    list.Add(item?.GetString());
                }
            }
        }
        return data;
    }
}
