/*
 * Saves and loads the data of an NPC played by the player as a JSON object with single-letter
 * keys, and on load accepts the full field names as fallbacks. Export and Convert must keep the
 * same key letters for data to round-trip.
 */
using System;
using LitJson;

/// <summary>
/// 玩家扮演NPC数据
/// </summary>
public class PlayerCharacterData
{
    public string JoinDate; // 加入游戏时日期
    public string KnowledgeID;
    public string mTrainingMartialID;
    public string Group;
    public float RebelValue;

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        // Null or empty strings are left out, so on load those fields stay null.
        if (!string.IsNullOrEmpty(JoinDate))
        {
            writer.WritePropertyName("d");
            writer.Write(JoinDate);
        }

        if (!string.IsNullOrEmpty(KnowledgeID))
        {
            writer.WritePropertyName("k");
            writer.Write(KnowledgeID);
        }

        if (!string.IsNullOrEmpty(mTrainingMartialID))
        {
            writer.WritePropertyName("m");
            writer.Write(mTrainingMartialID);
        }

        if (!string.IsNullOrEmpty(Group))
        {
            writer.WritePropertyName("g");
            writer.Write(Group);
        }

        // RebelValue is always written, even when it is zero.
        writer.WritePropertyName("r");
        writer.Write(RebelValue);

        writer.WriteObjectEnd(forceLine: true);
    }

    public static PlayerCharacterData Convert(IJsonWrapper input)
    {
        PlayerCharacterData res = new PlayerCharacterData();
        if (input.TryGetData("d", out var data) || input.TryGetData("JoinDate", out data))
        {
            res.JoinDate = data?.GetString();
        }

        if (input.TryGetData("k", out data) || input.TryGetData("KnowledgeID", out data))
        {
            res.KnowledgeID = data?.GetString();
        }

        if (input.TryGetData("m", out data) || input.TryGetData("mTrainingMartialID", out data))
        {
            res.mTrainingMartialID = data?.GetString();
        }

        // Group is read only from "g", with no long-name fallback.
        if (input.TryGetData("g", out data))
        {
            res.Group = data?.GetString();
        }

        if (input.TryGetData("r", out data) || input.TryGetData("RebelValue", out data))
        {
            // The number is read as a double and narrowed to fit the float field.
            res.RebelValue = (float)data.GetDouble();
        }

        return res;
    }
}
