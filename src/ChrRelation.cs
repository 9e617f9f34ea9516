/*
 * Holds how one character regards another: relation tags in RelationList, impression and hatred
 * packed into the two-slot Nums array, a Marked flag and a name. Convert reads an entry by trying
 * each short JSON key first and falling back to its long key, and Export writes only the short
 * keys, so an exported entry reads back through Convert. ConvertFromDeadRelative reads a different
 * layout in which "n" holds the name instead of the numbers. GetActualImpression scales the stored
 * impression down by hatred, and IsFriend compares raw impression against SocialContactModel's
 * MinRelativeImpression.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

public class ChrRelation
{
    public string Name;
    public List<string> RelationList;

    /// <summary>
    /// Slot 0 is impression and slot 1 is hatred; the array is written as is under "n", so this
    /// slot order is part of the save format.
    /// </summary>
    public int[] Nums;
    public int Impression
    {
        get
        {
            return Nums[0];
        }
        set
        {
            Nums[0] = value;
        }
    }

    public int Hatred
    {
        get
        {
            return Nums[1];
        }
        set
        {
            Nums[1] = value;
        }
    }

    public bool Marked;

    public ChrRelation()
    {
        Nums = new int[2];
    }

    /// <summary>
    /// 获取冰山处理后的好感度
    /// </summary>
    /// <returns></returns>
    public int GetActualImpression()
    {
        // Hatred at or below 40 scales linearly and anything above 40 removes at least 90%, e.g.
        // Impression 500 with Hatred 20 gives factor 0.2 and 400, Hatred 60 gives 0.9 and 50,
        // Hatred 90 gives 0.
        float factor;
        if (Hatred <= 40f)
        {
            factor = Hatred * 0.01f;
        }
        else if (Hatred <= 80f)
        {
            factor = 0.9f;
        }
        else
        {
            factor = 1f;
        }
        return (int)(Impression * (1f - factor));
    }

    public bool IsRelative()
    {
        // A null list and an empty list both count as no relative tag.
        return RelationList != null && RelationList.Count > 0;
    }

    public bool IsFriend()
    {
        // Uses the raw Impression, not GetActualImpression, and any hatred at all rules a friend
        // out.
        return Hatred == 0 && Impression >= SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MinRelativeImpression;
    }

    public static ChrRelation Convert(IJsonWrapper input)
    {
        ChrRelation modified = new ChrRelation();
        // Short key "r" is tried first; the long key is read only when the short one yields null.
        IJsonWrapper temp = (IJsonWrapper)((IDictionary)input)["r"];
        if (temp == null)
        {
            temp = (IJsonWrapper)((IDictionary)input)["RelationList"];
        }
        if (temp != null)
        {
            modified.RelationList = new List<string>();
            foreach (IJsonWrapper condition in temp)
            {
                modified.RelationList.Add(condition?.GetString());
            }
        }
        // When "n" or "Nums" is present, exactly Nums.Length (two) elements are copied by index;
        // otherwise the separate Impression and Hatred fields are used, and missing ones stay 0.
        temp = (IJsonWrapper)((IDictionary)input)["n"];
        if (temp == null)
        {
            temp = (IJsonWrapper)((IDictionary)input)["Nums"];
        }
        if (temp != null)
        {
            for (int i = 0; i < modified.Nums.Length; i++)
            {
                int num = ((IJsonWrapper)(temp as JsonData)[i]).GetInt();
                modified.Nums[i] = num;
            }
        }
        else
        {
            temp = (IJsonWrapper)((IDictionary)input)["Impression"];
            if (temp != null)
            {
                modified.Nums[0] = temp.GetInt();
            }
            temp = (IJsonWrapper)((IDictionary)input)["Hatred"];
            if (temp != null)
            {
                modified.Nums[1] = temp.GetInt();
            }
        }
        if (input.TryGetData("m", out temp))
        {
            modified.Marked = temp.GetBoolean();
        }
        if (input.TryGetData("cn", out temp))
        {
            modified.Name = temp?.GetString();
        }

        return modified;
    }

    /// <summary>
    /// Dead-relative entries reuse "n" for the name string, so Impression and Hatred stay 0 here.
    /// </summary>
    public static ChrRelation ConvertFromDeadRelative(IJsonWrapper input)
    {
        ChrRelation modified = new ChrRelation();
        IJsonWrapper temp = (IJsonWrapper)((IDictionary)input)["r"];
        if (temp == null)
        {
            temp = (IJsonWrapper)((IDictionary)input)["RelationList"];
        }
        if (temp != null)
        {
            modified.RelationList = new List<string>();
            foreach (IJsonWrapper condition in temp)
            {
                modified.RelationList.Add(condition?.GetString());
            }
        }
        temp = (IJsonWrapper)((IDictionary)input)["n"];
        if (temp == null)
        {
            temp = (IJsonWrapper)((IDictionary)input)["Name"];
        }
        modified.Name = temp?.GetString();
        return modified;
    }

    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        // Empty tag lists are left out; Convert then leaves RelationList null.
        if (RelationList != null && RelationList.Count > 0)
        {
            writer.WritePropertyName("r");
            writer.WriteArrayStart();
            foreach (string id in RelationList)
            {
                writer.Write(id);
            }
            writer.WriteArrayEnd(true);
        }
        // Nums is always written, so Convert takes its "n" branch for exported entries.
        writer.WritePropertyName("n");
        writer.WriteArrayStart();
        foreach (int num in Nums)
        {
            writer.Write(num);
        }
        writer.WriteArrayEnd(true);
        // Marked and Name are written only when set, matching the defaults Convert leaves when the
        // keys are absent.
        if (Marked)
        {
            writer.WritePropertyName("m");
            writer.Write(Marked);
        }
        if (!string.IsNullOrEmpty(Name))
        {
            writer.WritePropertyName("cn");
            writer.Write(Name);
        }
        writer.WriteObjectEnd(true);
    }
}
