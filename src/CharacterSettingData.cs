/*
 * Writes a character setting as a two-field JSON object under the short keys "0" and "1", and
 * reads it back, accepting "type" and "index" as fallback names.
 */
using System;
using LitJson;

public class CharacterSettingData
{
    public ChrSettingType type;
    public string index;

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("0");
        writer.Write((int)type);
        writer.WritePropertyName("1");
        writer.Write(index);
        writer.WriteObjectEnd(forceLine: true);
    }

    public static CharacterSettingData Convert(IJsonWrapper input)
    {
        CharacterSettingData res = new CharacterSettingData();
        // A missing key leaves the field at its default, and a null index value stays null.
        if (input.TryGetData("0", out var data) || input.TryGetData("type", out data))
        {
            res.type = (ChrSettingType)data.GetInt();
        }

        if (input.TryGetData("1", out data) || input.TryGetData("index", out data))
        {
            res.index = data?.GetString();
        }

        return res;
    }
}
