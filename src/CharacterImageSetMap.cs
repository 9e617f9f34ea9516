/*
 * Wraps an int-keyed dictionary of CharacterImageSet and converts it to and from LitJson. Convert
 * reads a "map" object whose property names are numeric strings, and Export writes the same shape
 * back, so the two round-trip.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class CharacterImageSetMap
{
    public Dictionary<int, CharacterImageSet> map;

    public static CharacterImageSetMap Convert(IJsonWrapper input)
	{
        CharacterImageSetMap imageMap = new CharacterImageSetMap();
        imageMap.map = new Dictionary<int, CharacterImageSet>();
        // If the input has no "map" entry, the result is an empty map rather than null.
        if(input.TryGetData("map", out var mapJson))
		{
			foreach(System.Collections.DictionaryEntry kvpJson in (System.Collections.IDictionary)mapJson)
			{
                // int.Parse throws on a key that is not numeric, and Add throws if two keys parse
                // to the same number, such as "7" and "07".
                imageMap.map.Add(int.Parse(kvpJson.Key as string), CharacterImageSet.Convert(kvpJson.Value as IJsonWrapper));
			}
		}
        return imageMap;
	}

	public static void Export(CharacterImageSetMap imageSetMap, JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		{
			writer.WritePropertyName("map");
			writer.WriteObjectStart();
			foreach(KeyValuePair<int, CharacterImageSet> kvp in imageSetMap.map)
			{
				writer.WritePropertyName(kvp.Key.ToString());
				kvp.Value.Export(writer);
			}
			// The inner object for "map" is closed before the outer object.
			writer.WriteObjectEnd(true);
		}
		writer.WriteObjectEnd(true);
	}
    public void Remove(int chrID)
	{
        map.Remove(chrID);
	}
    public bool TryGetValue(int chrID, out CharacterImageSet imageSet)
	{
        return map.TryGetValue(chrID, out imageSet);
	}

    public CharacterImageSet this[int key] {
        get
        {
            // A missing key yields null instead of throwing. The setter adds the entry or
            // overwrites an existing one.
            map.TryGetValue(key, out var output);
            return output;
        }
        set => map[key] = value;
    }
}
