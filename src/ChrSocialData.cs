/*
 * Keeps each character's social state: relations per target ID, a capped log of SocialRecord
 * entries, timestamps, lovers, mates, a witnessed mate, deceased relatives and blood IDs. Convert
 * reads an archive with long key names before version 3038 and short keys after, while Export
 * writes only the short-key layout. Impression and hatred changes go through GetRelation, which
 * creates an entry on write paths, and ChangeRelativeHatred spreads a hatred change to every
 * character in SocialContactModel's ChrSocialMap who counts this one as relative or friend. Adding
 * a mate or lover also tags the relation, removals can untag it, and the divorce helpers filter
 * the mate list against map, AI and school state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Custom;
using LitJson;
using UnityEngine;

/// <summary>
/// One log entry; Text is a text ID when IsTextID is true and literal text otherwise, and Args
/// holds extra arguments that AddRecord joins with '|'.
/// </summary>
public class SocialRecord
{
    /// <summary>
    /// Game date packed as Years * 1000 + Months * 100 + Days.
    /// </summary>
    public int Time;
    //True = TextID, False = Text
    public bool IsTextID;
    public string Text;
    public string Args;

    public static SocialRecord Get(string text, bool isTextID = true)
    {
        // E.g. year 2, month 7, day 15 packs to 2000 + 700 + 15 = 2715.
        SocialRecord record = new SocialRecord()
        {
            Time = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Years * 1000
                + SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Months * 100
                + SingletonMonoBehaviour<TimeModel>.Instance.mUserData.GameDateTime.Days,
            Text = text,
            IsTextID = isTextID
        };
        return record;
    }

    public void Export(JsonStreamWriter writer)
    {
        // Written as a positional array [Time, 1 or 0, Text, Args] with Args only when non-empty;
        // Convert reads by these positions.
        writer.WriteArrayStart();
        writer.Write(Time);
        writer.Write(IsTextID ? 1 : 0);
        writer.Write(Text);
        if (!string.IsNullOrEmpty(Args))
        {
            writer.Write(Args);
        }
        writer.WriteArrayEnd(true);
    }

    public static SocialRecord Convert(IJsonWrapper input)
    {
        SocialRecord result = new SocialRecord();
        IList list = input as IList;
        result.Time = (list[0] as IJsonWrapper).GetInt();
        result.IsTextID = (list[1] as IJsonWrapper).GetInt() == 1;
        result.Text = (list[2] as IJsonWrapper)?.GetString();
        // A fourth element is read only when the array has exactly four entries, which is how
        // Export marks the presence of Args.
        if (list.Count == 4)
        {
            result.Args = (list[3] as IJsonWrapper)?.GetString();
        }
        return result;
    }
}

public class ChrSocialData
{
    public int ChrID;

    /// <summary>
    /// Keyed by the target character's ID; entries are created lazily by GetRelation with readOnly
    /// false.
    /// </summary>
    public Dictionary<int, ChrRelation> RelationMap;

    public List<SocialRecord> Records;

    /// <summary>
    /// Indexed by (int)SocialTimeEnum and padded with zeros on demand by GetTime and SetTime.
    /// </summary>
    public List<int> TimeList;

    /// <summary>
    /// Exposed only as IEnumerable through LoverList; changes go through AddLover and RemoveLover.
    /// </summary>
    private List<int> m_Lovers;

    public IEnumerable<int> LoverList
    {
        get => m_Lovers;
    }

    /// <summary>
    /// List order matters: the mate flag marks the first entry, and TryGetFirstMate and the divorce
    /// helpers scan in this order.
    /// </summary>
    private List<int> m_Mates;

    public IEnumerable<int> MateList
    {
        get => m_Mates;
    }

    /// <summary>
    /// A mate's character ID, or -1 for none.
    /// </summary>
    public int MateWithWitness;

    public int LoversCount
    {
        get => m_Lovers.Count;
    }

    /// <summary>
    /// Stays null unless the archive has "d" or "dr"; Export checks for null before writing it.
    /// </summary>
    public List<ChrRelation> DeceasedRelatives;

    /// <summary>
    /// A set, so a blood ID read or added twice is stored once.
    /// </summary>
    public HashSet<int> BloodList;


    public ChrSocialData()
    {
        MateWithWitness = -1;

        RelationMap = new Dictionary<int, ChrRelation>();
        Records = new List<SocialRecord>();
        m_Lovers = new List<int>();
        m_Mates = new List<int>();
        TimeList = new List<int>();
        BloodList = new HashSet<int>();
    }

    public static ChrSocialData Convert(IJsonWrapper input)
    {
        ChrSocialData data = new ChrSocialData();

        // Archives below version 3038 use long key names; later ones use the short keys that
        // Export writes.
        if (GlobalManager.CurrentArchiveVersion < 3038)
        {
            IJsonWrapper temp;
            if (input.TryGetData("ChrID", out temp))
            {
                data.ChrID = temp.GetInt();
            }

            if (input.TryGetData("RelationMap", out temp))
            {
                foreach (DictionaryEntry entry in temp as IDictionary)
                {
                    // JSON object keys are strings, so each is parsed back to the int ID;
                    // int.Parse throws on a non-numeric key.
                    int key = int.Parse(entry.Key as string);
                    ChrRelation relationData = ChrRelation.Convert(entry.Value as IJsonWrapper);
                    data.RelationMap.Add(key, relationData);
                }
            }

            // Old records are plain strings and are kept as literal text, not text IDs.
            if (input.TryGetData("RecordList", out temp))
            {
                foreach (IJsonWrapper record in temp)
                {
                    data.Records.Add(new SocialRecord()
                    {
                        Text = record?.GetString(),
                        IsTextID = false
                    });
                }
            }

            if (input.TryGetData("TimeList", out temp))
            {
                foreach (IJsonWrapper time in temp)
                {
                    data.TimeList.Add(time.GetInt());
                }
            }

            if (input.TryGetData("LoverList", out temp))
            {
                foreach (IJsonWrapper loverID in temp)
                {
                    data.m_Lovers.Add(loverID.GetInt());
                }
            }

            // Old archives store at most one mate under a single ID.
            if (input.TryGetData("MateID", out temp))
            {
                data.m_Mates.Add(temp.GetInt());
            }

            // Read after the mate so that a flag of 1 can point MateWithWitness at the first mate;
            // with no mate the flag is ignored.
            if (input.TryGetData("MateFlag", out temp))
            {
                int mateFlag = temp.GetInt();
                if (mateFlag == 1 && data.m_Mates.Count > 0)
                {
                    data.MateWithWitness = data.m_Mates[0];
                }
            }

            if (input.TryGetData("BloodList", out temp))
            {
                foreach (IJsonWrapper blood in temp)
                {
                    data.BloodList.Add(blood.GetInt());
                }
            }
        }
        else
        {
            IJsonWrapper temp;
            if (input.TryGetData("id", out temp))
            {
                data.ChrID = temp.GetInt();
            }

            if (input.TryGetData("map", out temp))
            {
                foreach (DictionaryEntry entry in temp as IDictionary)
                {
                    int key = int.Parse(entry.Key as string);
                    ChrRelation relationData = ChrRelation.Convert(entry.Value as IJsonWrapper);
                    data.RelationMap.Add(key, relationData);
                }
            }

            if (input.TryGetData("rec", out temp))
            {
                // Version 3038 already uses short keys but still stores records as plain strings;
                // from 3039 each record is the positional array read by SocialRecord.Convert.
                if (GlobalManager.CurrentArchiveVersion < 3039)
                {
                    foreach (IJsonWrapper record in temp)
                    {
                        data.Records.Add(new SocialRecord()
                        {
                            Text = record?.GetString(),
                            IsTextID = false
                        });
                    }
                }
                else
                {
                    foreach (IJsonWrapper record in temp)
                    {
                        data.Records.Add(SocialRecord.Convert(record));
                    }
                }
            }

            if (input.TryGetData("t", out temp))
            {
                foreach (IJsonWrapper time in temp)
                {
                    data.TimeList.Add(time.GetInt());
                }
            }

            if (input.TryGetData("l", out temp))
            {
                foreach (IJsonWrapper loverID in temp)
                {
                    data.m_Lovers.Add(loverID.GetInt());
                }
            }

            // The list form wins; "mid" with a single ID is read only when "MateList" is absent.
            if (input.TryGetData("MateList", out temp))
            {
                foreach (IJsonWrapper mateID in temp)
                {
                    data.m_Mates.Add(mateID.GetInt());
                }
            }
            else if (input.TryGetData("mid", out temp))
            {
                data.m_Mates.Add(temp.GetInt());
            }

            // The flag sets the witness to the first mate, but an explicit "MateWithWitness" key
            // read next overrides it.
            if (input.TryGetData("mf", out temp))
            {
                int mateFlag = temp.GetInt();
                if (mateFlag == 1 && data.m_Mates.Count > 0)
                {
                    data.MateWithWitness = data.m_Mates[0];
                }
            }

            if (input.TryGetData("MateWithWitness", out temp))
            {
                data.MateWithWitness = temp.GetInt();
            }

            // "d" holds entries in the dead-relative layout, where "n" is the name; "dr" holds
            // full ChrRelation entries, which is what Export writes.
            if (input.TryGetData("d", out temp))
            {
                data.DeceasedRelatives = new List<ChrRelation>();
                foreach (IJsonWrapper relation in temp)
                {
                    data.DeceasedRelatives.Add(ChrRelation.ConvertFromDeadRelative(relation));
                }
            }
            else if (input.TryGetData("dr", out temp))
            {
                data.DeceasedRelatives = new List<ChrRelation>();
                foreach (IJsonWrapper relation in temp)
                {
                    data.DeceasedRelatives.Add(ChrRelation.Convert(relation));
                }
            }

            if (input.TryGetData("bl", out temp))
            {
                foreach (IJsonWrapper bloodID in temp)
                {
                    data.BloodList.Add(bloodID.GetInt());
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Writes the short-key layout; "id" and "MateWithWitness" are always present, every other key
    /// only when its collection is non-empty. Reading the "rec" arrays back needs an archive
    /// version of at least 3039 in Convert.
    /// </summary>
    public static void Export(ChrSocialData socialData, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("id");
        writer.Write(socialData.ChrID);
        if (socialData.RelationMap.Count > 0)
        {
            writer.WritePropertyName("map");
            writer.WriteObjectStart();
            foreach (KeyValuePair<int, ChrRelation> pair in socialData.RelationMap)
            {
                // The int key becomes a property name, which Convert turns back with int.Parse.
                writer.WritePropertyName(pair.Key.ToString());
                pair.Value.Export(writer);
            }
            writer.WriteObjectEnd(true);
        }
        if (socialData.Records.Count > 0)
        {
            writer.WritePropertyName("rec");
            writer.WriteArrayStart();
            foreach (var record in socialData.Records)
            {
                record.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }
        if (socialData.TimeList.Count > 0)
        {
            writer.WritePropertyName("t");
            writer.WriteArrayStart();
            foreach (int time in socialData.TimeList)
            {
                writer.Write(time);
            }
            writer.WriteArrayEnd(true);
        }
        if (socialData.m_Lovers.Count > 0)
        {
            writer.WritePropertyName("l");
            writer.WriteArrayStart();
            foreach (var loverID in socialData.m_Lovers)
            {
                writer.Write(loverID);
            }
            writer.WriteArrayEnd(true);
        }
        if (socialData.m_Mates.Count > 0)
        {
            // Written under the long name "MateList", which Convert prefers over "mid".
            writer.WritePropertyName("MateList");
            writer.WriteArrayStart();
            foreach (var mateID in socialData.m_Mates)
            {
                writer.Write(mateID);
            }
            writer.WriteArrayEnd(true);
        }
        writer.WritePropertyName("MateWithWitness");
        writer.Write(socialData.MateWithWitness);
        // Exported with the full relation layout under "dr", so Convert reads them back through
        // ChrRelation.Convert.
        if (socialData.DeceasedRelatives != null && socialData.DeceasedRelatives.Count > 0)
        {
            writer.WritePropertyName("dr");
            writer.WriteArrayStart();
            foreach (var relation in socialData.DeceasedRelatives)
            {
                relation.Export(writer);
            }
            writer.WriteArrayEnd(true);
        }

        if (socialData.BloodList.Count > 0)
        {
            writer.WritePropertyName("bl");
            writer.WriteArrayStart();
            foreach (var blood in socialData.BloodList)
            {
                writer.Write(blood);
            }
            writer.WriteArrayEnd(true);
        }

        writer.WriteObjectEnd(true);
    }

    /// <summary>
    /// 是否是亲人
    /// </summary>
    /// <param name="targetID"></param>
    /// <returns></returns>
    public bool IsRelative(int targetID)
    {
        // Read-only check: a missing entry gives false and no entry is created.
        if (RelationMap.TryGetValue(targetID, out ChrRelation relation)
            && relation.IsRelative())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 是否是朋友
    /// </summary>
    /// <param name="targetID"></param>
    /// <returns></returns>
    public bool IsFriend(int targetID)
    {
        if (RelationMap.TryGetValue(targetID, out ChrRelation relation)
            && relation.IsFriend())
        {
            return true;
        }
        return false;
    }

    #region 相关时间戳
    public int GetTime(SocialTimeEnum socialTimeEnum)
    {
        int index = (int)socialTimeEnum;
        // Pads the list so index becomes its last slot, adding index - Count + 1 zeros, e.g. Count
        // 1 and index 3 loops i = 0..2, adds three zeros, giving Count 4. Unset times therefore
        // read as 0, and the padding stays in the list and is exported under "t".
        if (index >= TimeList.Count)
        {
            for (int i = TimeList.Count - 1; i < index; i++)
            {
                TimeList.Add(0);
            }
        }
        return TimeList[index];
    }

    public void SetTime(SocialTimeEnum socialTimeEnum, int value)
    {
        int index = (int)socialTimeEnum;
        // Same padding as GetTime, so any enum slot can be set before lower slots exist.
        if (index >= TimeList.Count)
        {
            for (int i = TimeList.Count - 1; i < index; i++)
            {
                TimeList.Add(0);
            }
        }
        TimeList[index] = value;
    }
    #endregion

    #region 好感以及相关度

    /// <summary>
    /// With readOnly true a missing entry gives null; with false a zeroed entry is created and
    /// stored, so write paths never see null.
    /// </summary>
    public ChrRelation GetRelation(int chrID, bool readOnly = true)
    {
        if (!RelationMap.TryGetValue(chrID, out ChrRelation entry))
        {
            if (!readOnly)
            {
                entry = new ChrRelation();
                RelationMap[chrID] = entry;
            }
        }
        return entry;
    }

    /// <summary>
    /// 改变好感度
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public int ChangeImpression(int targetChrID, int value)
    {
        // Changing a character's view of itself is ignored, returns 0 and creates no entry.
        if (ChrID == targetChrID)
        {
            return 0;
        }
        ChrRelation entry = GetRelation(targetChrID, false);
        // Clamped to 0..100000, e.g. 99950 + 100 gives 100000 and 30 - 50 gives 0. The raw stored
        // value is returned, not the hatred-adjusted one from GetImpression.
        entry.Impression = Mathf.Clamp(entry.Impression + value, 0,
            100000);
        return entry.Impression;
    }

    /// <summary>
    ///  设置好感
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <param name="value"></param>
    public void SetImpression(int targetChrID, int value)
    {
        if (ChrID == targetChrID)
        {
            return;
        }
        ChrRelation entry = GetRelation(targetChrID, false);
        // Clamped to the same 0..100000 range as ChangeImpression.
        entry.Impression = Mathf.Clamp(value, 0, 100000);
    }

    /// <summary>
    /// 获取好感度
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <returns></returns>
    public int GetImpression(int targetChrID)
    {
        // Read-only lookup, so asking about a stranger creates nothing and gives 0; a known entry
        // gives the hatred-reduced value.
        ChrRelation entry = GetRelation(targetChrID);
        if (entry != null)
        {
            return entry.GetActualImpression();
        }
        return 0;
    }

    /// <summary>
    ///  改变仇恨值(可能影响相关人物)
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <param name="value"></param>
    /// <param name="relativeFactor"></param>
    public int ChangeHatred(int targetChrID, int value, float relativeFactor = 0f)
    {
        if (ChrID == targetChrID)
        {
            return 0;
        }
        ChrRelation entry = GetRelation(targetChrID, false);
        // Clamped to 0..100, the range GetActualImpression's thresholds assume, e.g. 95 + 10 gives
        // 100.
        entry.Hatred = Mathf.Clamp(entry.Hatred + value, 0, 100);

        //更改相关的人的仇恨值
        if (relativeFactor > 0f)
        {
            // Propagation runs only for a positive factor, after this character's own hatred is
            // updated.
            ChangeRelativeHatred(targetChrID, value, relativeFactor);
        }

        return entry.Hatred;
    }



    /// <summary>
    /// 改变相关人的仇恨值：这个人隔空支援
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <param name="value"></param>
    /// <param name="relativeFactor"></param>
    public void ChangeRelativeHatred(int targetChrID, int value, float relativeFactor = 0f)
    {
        // Rounded up, e.g. value 10 with factor 0.25 gives ceil(2.5) = 3, and value -10 gives
        // ceil(-2.5) = -2.
        int relativeValue = Mathf.CeilToInt(value * relativeFactor);

        //改变我的相关人有这个仇恨的人的好感：如果他是相关人或者朋友
        foreach (KeyValuePair<int, ChrSocialData> entry in SingletonMonoBehaviour<SocialContactModel>.Instance.mUserData.ChrSocialMap)
        {
            // Skips this character and the target, so neither changes its own hatred toward the
            // target on this path.
            if (entry.Key == ChrID || entry.Key == targetChrID)
            {
                continue;
            }
            // Social entries whose character no longer exists are skipped.
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entry.Key);
            if (chr == null)
            {
                continue;
            }

            ChrSocialData relativeSocialData = entry.Value;
            // Checks how the other character regards this one, not the reverse, and the read-only
            // lookup creates no entries.
            ChrRelation relativeEntry = relativeSocialData.GetRelation(ChrID, true);
            if (relativeEntry != null && (relativeEntry.IsRelative() || relativeEntry.IsFriend()))
            {
                //我与ta有好感 ta与他的好感下降
                //所以要有相关人的仇恨值：这样改变的好感
                relativeSocialData.ChangeHatred(targetChrID, relativeValue, 0);
            }
        }
    }

    /// <summary>
    /// 设置仇恨值
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <param name="value"></param>
    public void SetHatred(int targetChrID, int value)
    {
        if (ChrID == targetChrID)
        {
            return;
        }
        ChrRelation entry = GetRelation(targetChrID, false);
        // Clamped to 0..100 like ChangeHatred; self-targets are ignored.
        entry.Hatred = Mathf.Clamp(value, 0, 100);
    }

    /// <summary>
    /// 获取仇恨值
    /// </summary>
    /// <param name="targetChrID"></param>
    /// <returns></returns>
    public int GetHatred(int targetChrID)
    {
        ChrRelation entry = GetRelation(targetChrID);
        if (entry != null)
        {
            // Raw hatred, not adjusted, and 0 when no entry exists.
            return entry.Hatred;
        }
        return 0;
    }
    #endregion

    #region 特殊关系
    /// <summary>
    /// 移除无效的伴侣
    /// </summary>
    public void ValidMateList()
    {
        // Walks back to front so RemoveAt does not shift entries not yet visited. Mates whose
        // character no longer exists lose their husband and wife tags and leave the list;
        // MateWithWitness is left for HasMateWithWitness to clear.
        for (int i = m_Mates.Count - 1; i >= 0; i--)
        {
            int mateID = m_Mates[i];
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mateID);
            if (chr == null)
            {
                var relation = GetRelation(mateID, true);
                if (relation != null)
                {
                    relation.RelationList?.Remove(ChrRelationType.Husband);
                    relation.RelationList?.Remove(ChrRelationType.Wife);
                }
                m_Mates.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// 添加亲属关系
    /// </summary>
    public void AddRelation(int chrId, string relationId)
    {
        // Creates the relation entry and tag list if needed and adds each tag once.
        var data = GetRelation(chrId, false);
        if (data.RelationList == null)
        {
            data.RelationList = new List<string>();
        }

        if (!data.RelationList.Contains(relationId))
        {
            data.RelationList.Add(relationId);
        }
    }

    /// <summary>
    /// 是否是恋人
    /// </summary>
    /// <param name="chrId"></param>
    /// <returns></returns>
    public bool IsLover(int chrId)
    {
        return m_Lovers.Contains(chrId);
    }

    /// <summary>
    /// 有伴侣吗
    /// </summary>
    /// <returns></returns>
    public bool HasMate()
    {
        return m_Mates.Count > 0;
    }

    /// <summary>
    /// 添加伴侣
    /// </summary>
    /// <param name="target"></param>
    public void AddMate(Character target)
    {
        // A character already in the list is ignored entirely, so its tags are not changed. Male
        // gives the Husband tag and any other gender gives Wife.
        if (!m_Mates.Contains(target.ID))
        {
            m_Mates.Add(target.ID);
            if (target.GetGender() == (int)GenderType.Male)
            {
                AddRelation(target.ID, ChrRelationType.Husband);
            }
            else
            {
                AddRelation(target.ID, ChrRelationType.Wife);
            }
        }
    }

    /// <summary>
    /// 是否是伴侣
    /// </summary>
    /// <param name="chrId"></param>
    /// <returns></returns>
    public bool IsMate(int chrId)
    {
        return m_Mates.Contains(chrId);
    }

    /// <summary>
    /// 移除伴侣
    /// </summary>
    /// <param name="chrId"></param>
    public void RemoveMate(int chrId, bool removeRelation)
    {
        // Removing an absent ID is a no-op on the list, but a matching witness is still cleared.
        m_Mates.Remove(chrId);
        if (MateWithWitness == chrId)
        {
            MateWithWitness = -1;
        }
        // Only the spouse tags go; the entry with its impression and hatred stays.
        if (removeRelation)
        {
            var relation = GetRelation(chrId, true);
            if (relation?.RelationList != null)
            {
                relation.RelationList.Remove(ChrRelationType.Wife);
                relation.RelationList.Remove(ChrRelationType.Husband);
            }
        }
    }

    public void RemoveMates()
    {
        // Walks back to front because RemoveMate shrinks m_Mates. Each existing mate is removed on
        // both sides with tags; mates whose character is gone stay in the list, which
        // ValidMateList handles.
        for (int i = m_Mates.Count - 1; i >= 0; i--)
        {
            int chrId = m_Mates[i];
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
            if (chr != null)
            {
                var chrSocialData = SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chrId);
                RemoveMate(chrId, true);
                chrSocialData.RemoveMate(ChrID, true);
            }
        }
    }

    /// <summary>
    /// 尝试获取id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool TryGetFirstMate(out int id)
    {
        // First mate in list order whose character still exists, or -1 when none does.
        foreach (var item in m_Mates)
        {
            if (SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(item))
            {
                id = item;
                return true;
            }
        }
        id = -1;
        return false;
    }

    /// <summary>
    /// 是否有认定证人的配偶
    /// </summary>
    /// <returns></returns>
    public bool HasMateWithWitness()
    {
        // Clears a stale witness lazily: once the character is gone or no longer a mate the field
        // becomes -1, so later calls stop at the first check.
        if (MateWithWitness == -1)
        {
            return false;
        }
        if (!SingletonMonoBehaviour<CharacterModel>.Instance.IsChrExists(MateWithWitness))
        {
            MateWithWitness = -1;
            return false;
        }
        if (!IsMate(MateWithWitness))
        {
            MateWithWitness = -1;
            return false;
        }

        return true;
    }

    /// <summary>
    /// 添加恋人
    /// </summary>
    /// <param name="target"></param>
    public void AddLover(Character target)
    {
        if (!m_Lovers.Contains(target.ID))
        {
            m_Lovers.Add(target.ID);
            if (target.GetGender() == (int)GenderType.Male)
            {
                AddRelation(target.ID, ChrRelationType.BoyFriend);
            }
            else
            {
                AddRelation(target.ID, ChrRelationType.GirlFriend);
            }
        }
    }

    /// <summary>
    /// 移除恋人
    /// </summary>
    /// <param name="chrId"></param>
    public void RemoveLover(int chrId, bool removeRelation)
    {
        m_Lovers.Remove(chrId);
        if (removeRelation)
        {
            var relation = GetRelation(chrId, true);
            if (relation?.RelationList != null)
            {
                relation.RelationList.Remove(ChrRelationType.GirlFriend);
                relation.RelationList.Remove(ChrRelationType.BoyFriend);
            }
        }
    }
    #endregion
    #region 伴侣状态

    /// <summary>
    /// 是否是可以抛弃的：给投递用
    /// </summary>
    /// <param name="self"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public bool TryGetDivorceableEntityForDAI(Character self, out CharacterEntity entity)
    {
        // Returns true for the first mate passing every check, with entity set to that mate's
        // entity; entity is null only when the loop finds none.
        foreach (int mateChrID in m_Mates)
        {
            entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateChrID) as CharacterEntity;
            if (entity == null)
            {
                continue;
            }
            if (!SingletonMonoBehaviour<MapEntityAIModel>.Instance.CanBeDiscipleAITarget(mateChrID))
            {
                continue;
            }

            Character target = entity.GetTarget<Character>();

            //不抛弃高气节高情操
            if (self.ChrClass != (int)CharacterClass.Bonze 
                && target.ChrClass != (int)CharacterClass.Bonze
                && GetImpression(mateChrID) > SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.DivorceImpressionThreshold)
            {
                continue;
            }

            //如果是主角且不在主动
            if (mateChrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID
                && (!(!Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger) && !SingletonMonoBehaviour<MapModel>.Instance.IsUpdating) || SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting))
            {
                continue;
            }

            return true;
        }
        entity = null;
        return false;
    }

    public bool TryGetDivorceablePlayerForEAI(CharacterEntity selfEntity, out Character chr)
    {
        foreach (int mateChrID in m_Mates)
        {
            chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mateChrID);

            //如果玩家已经不在学校
            if (chr == null)
            {
                continue;
            }
            // Only mates who joined the school are candidates here; the other cases are handled by
            // TryGetDivorceableCharacterForEAI.
            if (!chr.IsJoinedSchool())
            {
                continue;
            }

            //不抛弃好感高的
            if (GetImpression(mateChrID) > SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.DivorceImpressionThreshold)
            {
                continue;
            }

            //跳过主动追击的玩家
            if (mateChrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID
                && Singleton<MapEntityAIManager>.Instance.HaveFlag(AIFlag.HaveRevenger))
            {
                continue;
            }

            //旅游判断：只判断是否在同一区域
            WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(mateChrID);
            // A travelling mate counts only when chasing is allowed and the map's current location
            // equals this entity's location; otherwise the mate must be working in school.
            if (workData.Dispatch == DispatchType.Travel)
            {
                if (!MapEntityAIManager.CanChasePlayer()
                    || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != selfEntity.LocationID)
                {
                    continue;
                }
            }
            else if (!workData.WorkingInSchool())
            {
                continue;
            }

            return true;
        }
        chr = null;
        return false;
    }

    public bool TryGetDivorceableCharacterForEAI(CharacterEntity selfEntity, Character selfChr, out Character chr)
    {
        // After skipping missing characters and school members, the first remaining mate decides
        // the result: any failed check returns false instead of trying the next mate, and chr then
        // still holds that mate.
        foreach (int mateChrID in m_Mates)
        {
            chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mateChrID);

            //对方不存在
            if (chr == null)
            {
                continue;
            }
            //如果对方是玩家
            if (chr.IsJoinedSchool())
            {
                continue;
            }
            //高气节高情操
            if (selfChr.ChrClass != (int)CharacterClass.Bonze
                && chr.ChrClass != (int)CharacterClass.Bonze
                && GetImpression(mateChrID) > SingletonMonoBehaviour<MapEntityAIModel>.Instance.mGameData.DivorceImpressionThreshold)
            {
                return false;
            }

            //没有伴侣的实体
            var otherEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(mateChrID);
            // The mate's entity has to exist and be in the Normal state.
            if (otherEntity == null
                || otherEntity.State != EntityState.Normal)
            {
                return false;
            }

            //禁用AI
            if (!Singleton<MapEntityAIManager>.Instance.HaveAI(otherEntity.ID))
            {
                return false;
            }

            //不是同一区域
            if (otherEntity.LocationID != selfEntity.LocationID)
            {
                return false;
            }

            //伴侣在限定区域
            var otherRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(otherEntity.LocationID, otherEntity.RegionID);
            // A missing region or one with ForbidAIChase both block the result.
            if (otherRegionInfo == null || otherRegionInfo.CheckAttributes(RegionAttributes.ForbidAIChase))
            {
                return false;
            }

            return true;
        }
        chr = null;
        return false;
    }

    #endregion

    #region 记录
    private void OnRecordAdded(SocialRecord record)
    {
        // Trims from the front until the count equals MaxRecordCount, broadcasting one removal
        // event per record, then the add event, e.g. max 50 and count 52 gives two removals.
        // Running after every add keeps the overshoot to one in normal use.
        if (Records.Count > SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MaxRecordCount)
        {
            int removedSpaceCount = Records.Count - SingletonMonoBehaviour<SocialContactModel>.Instance.mGameData.MaxRecordCount;
            for (int i = 0; i < removedSpaceCount; i++)
            {
                Records.RemoveAt(0);

                EventDispatcher.Broadcast("Character.RemoveFirstContactRecord", ChrID);
            }
        }

        EventDispatcher.Broadcast("Character.AddContactRecord", ChrID, record);
    }

    /// <summary>
    /// This overload defaults to literal text; the argument overloads below use SocialRecord.Get's
    /// default and store a text ID.
    /// </summary>
    public void AddRecord(string text, bool isTextID = false)
    {
        var record = SocialRecord.Get(text, isTextID);
        Records.Add(record);
        OnRecordAdded(record);
    }

    public void AddRecord(string textID, string arg0)
    {
        var record = SocialRecord.Get(textID);
        // One argument is stored without a separator.
        record.Args = arg0;
        Records.Add(record);
        OnRecordAdded(record);
    }

    public void AddRecord(string textID, string arg0, string arg1)
    {
        var record = SocialRecord.Get(textID);
        var builder = Util.GetStringBuilder();
        // Arguments are joined with '|', e.g. "A" and "B" give "A|B"; the pooled builder is handed
        // back to Util after ToString.
        builder.Append(arg0).Append("|").Append(arg1);
        record.Args = builder.ToString();
        Util.RecycleStringBuiler(builder);
        Records.Add(record);
        OnRecordAdded(record);
    }

    public void AddRecord(string textID, string arg0, string arg1, string arg2)
    {
        var record = SocialRecord.Get(textID);
        var builder = Util.GetStringBuilder();
        // Same joining with three arguments, e.g. "A|B|C".
        builder.Append(arg0).Append("|").Append(arg1).Append("|").Append(arg2);
        record.Args = builder.ToString();
        Util.RecycleStringBuiler(builder);
        Records.Add(record);
        OnRecordAdded(record);
    }

    public void AddRecord(string textID, string arg0, string arg1, string arg2, string arg3)
    {
        var record = SocialRecord.Get(textID);
        var builder = Util.GetStringBuilder();
        // Same joining with four arguments, e.g. "A|B|C|D".
        builder.Append(arg0).Append("|").Append(arg1).Append("|").Append(arg2).Append("|").Append(arg3);
        record.Args = builder.ToString();
        Util.RecycleStringBuiler(builder);
        Records.Add(record);
        OnRecordAdded(record);
    }
    #endregion //记录
}
