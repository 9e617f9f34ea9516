/*
 * Holds alliance data. AllianceInfo is per-alliance configuration with localized text,
 * AllianceData is per-alliance state kept in AllianceUserData.AllianceDataMap, and
 * AllianceGameData carries global tuning values. CanInvade reads AllianceData flags,
 * AllianceUserData.DisableInvade, the school relation, AllianceInfo fields and AllianceGameData
 * thresholds through the AllianceModel and SchoolModel singletons. On AllianceInfo,
 * SetLanguageData must come before the text getters, and InitJiazuTemplateIDList must run after
 * MemberPrestList is filled.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceData
{
    // 静态数据
    public string ID;
    public string LeaderEntityID;
    public Dictionary<string, AllianceRelation> RelationMap;

    // 非存档动态数据
    public List<string> RandomEntityIDList;
    public int OwnFavor;
    public List<int> NextJiazuChrList;
    public List<string> JiazuEntityIDList;
    public string DemandItemInfoID;
    public int DemandItemAmount;

    // 存档数据
    public int NextDemandTime;
    /// <summary>
    /// When set, CanInvade returns false before any other check.
    /// </summary>
    public bool DisableHostility;
    public bool RelationLocked;
    public AllianceRelationLevel LockingRelationLevel;
    public int EntryFlag;
    public int InvadeFlag; // 0: 遵循设置；1: 不切磋

    /// <summary>
    /// Returns false when RelationMap has no entry for allianceID; otherwise true when the stored
    /// Level is Friendly or any enum value above it.
    /// </summary>
    public bool IsFriend(string allianceID)
    {
        if (RelationMap.TryGetValue(allianceID, out AllianceRelation info))
            return info.Level >= AllianceRelationLevel.Friendly;
        return false;
    }

    /// <summary>
    /// Checks run in order, and the first one that fails returns false: DisableHostility, the
    /// InvadeFlag setting, a school relation existing, alliance kind, quest intruders, the robber
    /// level cap, then the relation-or-moral test. InvadeFlag values other than 0 and 1 skip both
    /// flag checks.
    /// </summary>
    public bool CanInvade()
    {
        if (DisableHostility)
            return false;

        // 当前势力设置不切磋
        if (InvadeFlag == 0)
        {
            // 遵循设置的情况下，全体不切磋
            if (SingletonMonoBehaviour<AllianceModel>.Instance.mUserData.DisableInvade)
                return false;
        }
        // 当前势力强制设置为不切磋
        else if(InvadeFlag == 1)
        {
            return false;
        }

        if (!SingletonMonoBehaviour<SchoolModel>.Instance.TryGetAllianceRelation(ID, out AllianceRelationForSchool relationInfo))
            return false;

        // Looks up the static info for this alliance's ID. Only family alliances and the alliance
        // whose ID equals RobberAllianceID pass the next check.
        var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(ID);
        // 门派家族和盗匪可切磋
        if (!allianceInfo.IsFamily && allianceInfo.ID != SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID)
            return false;

        // 任务势力若无扳指，不可切磋
        if (allianceInfo.ModID != 0 && allianceInfo.IntruderList.Count == 0)
            return false;

        // A quest alliance (non-zero ModID) with an empty IntruderList has already been refused
        // above. School level 2 or higher both blocks the robber alliance and opens the moral
        // exception in the final test. Example: school Moral 5 and alliance Moral -3 give -15,
        // which passes; a zero on either side gives 0, which does not.
        var targetSchoolLevel = SingletonMonoBehaviour<SchoolModel>.Instance.GetSchoolLevel();
        // 门派等级≥2时盗匪不可切磋
        if (allianceInfo.ID == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID && targetSchoolLevel >= 2)
            return false;
        // 真实关系值须不高于切磋发起线，或门派等级≥2且双方风气正负相反
        return relationInfo.GetActualValue() <= SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.InvadeRelationValue || (targetSchoolLevel >= 2
            && SingletonMonoBehaviour<SchoolModel>.Instance.Moral * allianceInfo.Moral < 0);
    }

    /// <summary>
    /// EntryFlag works as a counter: each true call adds one, and each false call removes one but
    /// never goes below zero. From 0, a false call leaves 0; two true calls then one false leave 1.
    /// </summary>
    public void SetEntryFlag(bool allowEntry)
    {
        if(allowEntry)
            EntryFlag++;
        else
            EntryFlag = Mathf.Max(0, EntryFlag - 1);
    }
}

public class AllianceEvent
{

}

public class AllianceEntityInfo
{
    public int Generation;
    public bool ActiveAttack;
    public int GenerateCount;
    public string TemplateID;

    public List<string> TalkTexts;
}

public class AllianceInfo
{
    // 静态属性
    public string ID;
    public ulong ModID; //任务势力额外属性，mod id
    public bool IsFamily;
    public int Moral;
    public int GainCriminalValue;
    public Dictionary<string, AllianceRelation> RelationMap;
    public string FamilyMapID;
    public string LeaderID;
    public List<AllianceEntityInfo> MemberPrestList;
    public Dictionary<string, int> SpawnLocationMap;

    // 家族势力专用属性
    public bool IsJiazu;
    public string SurName;

    public IntruderContrastType IntruderContrastType;
    public List<IntruderInfo> IntruderList;
    public List<string> AssistAllianceIDList;

    // 门派交易相关
    public List<AllianceGoodsInfo> GoodsInfoList;

    public List<string> CommonMartialList;
    public string ExtraMartialCondition;
    public List<string> ExtraMartialList;

    // 多语言数据
    private LanguageData mLanguageData;

    // 动态属性
    private List<string> JiazuTemplateIDList; // 家族势力9个子弟的模板ID
    /// <summary>
    /// Returns the field itself, not a copy. It stays null until InitJiazuTemplateIDList has passed
    /// its IsJiazu and nine-entry check at least once.
    /// </summary>
    public List<string> GetJiazuTemplateIDList()
    {
        return JiazuTemplateIDList;
    }

    /// <summary>
    /// Builds exactly nine template IDs, but only for Jiazu alliances with exactly nine
    /// MemberPrestList entries; otherwise an existing list is just cleared. Entries with an empty
    /// TemplateID are gaps, filled from the nearest earlier entry that has one.
    /// </summary>
    public void InitJiazuTemplateIDList()
    {
        JiazuTemplateIDList?.Clear();

        if (IsJiazu && MemberPrestList != null && MemberPrestList.Count == 9)
        {
            if (JiazuTemplateIDList == null)
                JiazuTemplateIDList = new List<string>();

            // tempList collects, in order, the entries that have a TemplateID; if none do, the
            // list stays empty.
            using (ListPool<AllianceEntityInfo>.Block(out var tempList))
            {
                foreach (var info in MemberPrestList)
                {
                    if (!string.IsNullOrEmpty(info.TemplateID))
                        tempList.Add(info);
                }
                if (tempList.Count > 0)
                {
                    if (tempList.Count == 1)
                    {
                        for (var i = 0; i < 9; i++)
                            JiazuTemplateIDList.Add(tempList[0].TemplateID);
                    }
                    else
                    {
                        // Slot 0 takes the first defined template and slot 8 the last; slots 1 to
                        // 7 carry the most recent defined template forward. Example: if only
                        // entries 2 and 6 are set, slots 0-5 get entry 2's template and slots 6-8
                        // get entry 6's.
                        for (var i = 0; i < 9; i++)
                            JiazuTemplateIDList.Add(null);

                        var tempTemplateID = JiazuTemplateIDList[0] = tempList[0].TemplateID;
                        JiazuTemplateIDList[8] = tempList[tempList.Count - 1].TemplateID;

                        for(var i = 1; i < MemberPrestList.Count - 1; i++)
                        {
                            var info = MemberPrestList[i];
                            if (!string.IsNullOrEmpty(info.TemplateID))
                                tempTemplateID = info.TemplateID;
                            JiazuTemplateIDList[i] = tempTemplateID;
                        }
                    }
                }
            }
        }
    }

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData data)
    {
        mLanguageData = data;
    }

    /// <summary>
    /// The alliance with ID "player" is named from SchoolModel's SchoolName once that model has
    /// user data. Every other case reads the "Name" key, which needs SetLanguageData to have been
    /// called.
    /// </summary>
    public string GetName()
    {
        if (ID.Equals("player") && SingletonMonoBehaviour<SchoolModel>.Instance.mUserData != null)
            return SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.SchoolName;
        return mLanguageData.GetText("Name");
    }

    public string GetDesc()
    {
        return mLanguageData.GetText("Desc");
    }

    /// <summary>
    /// Reads the PresetTitle child table keyed by the generation number as text; for example,
    /// generation 3 reads key "3". Returns an empty string when that child or its Map is missing.
    /// </summary>
    public string GetPresetTitle(int generation)
    {
        if(mLanguageData.ChildMap != null && mLanguageData.ChildMap.TryGetValue("PresetTitle", out var childLanguageData))
        {
            if(childLanguageData.Map != null)
            {
                return childLanguageData.GetText(generation.ToString());
            }
        }
        return string.Empty;
    }
}

public class AllianceGoodsInfo
{
    public string ItemInfoID;
    public int Price;
    public int RelationValue;
}

public class AllianceRelationInfo
{
    public AllianceRelationLevel Level;
    public int NameID;
    public int MinValue;
    public int MaxValue;
    public float InvadeProbability;
    public int IntruderCount;
}

public class AllianceCompeteData
{
    // 竞争方
    public int ChrID;
    public string AllianceID;

    [System.Obsolete]
    public int SkillType;

    public string KnowledgeID;
    public float Progress;
}

public class AllianceUserData
{
    public Dictionary<string, AllianceData> AllianceDataMap;
    public int mNextCompeteTime;
    public int NextCompeteTime;
    public int NextBloodID;
    public bool DisableInvade;
    public Dictionary<int, AllianceCompeteData> CompeteDataMap;
}

public class AllianceGameData : BaseGameData
{
    public AllianceRelationInfo[] RelationInfos;
    public int[] FriendinessInterval;
    public int FavorLimit;
    public int KillConstant;
    public int HitConstant;

    public RandomValueInt DemandUpdateIntervalDays;
    public Dictionary<int, bool> DemandItemTypes;
    public int DemandValueMin;
    public int DemandValueMax;
    public int DemandMinPrice;
    public float GiftRelationRate;

    public string GovernmentID;
    public string CivilianID;
    public string QuestAllianceID;
    public string RobberAllianceID;
    public string IdleManAllianceID;

    public List<int> CompeteReward;
    public List<int> CompeteRewardPrestige;
    public int CompeteIntervalMin;
    public int CompeteIntervalMax;
    public int CompeteSpeed;
    public int TotalCompeteProgress;
    /// <summary>
    /// Upper bound on the school relation's actual value at which CanInvade allows invasion.
    /// </summary>
    public int InvadeRelationValue;

    public int MaxGenerationCount;
    public string[] AllianceTitleColors;
    public List<string> CommonSpawnLocationList;

    public RandomValueInt AncestorAge;           // 开派祖师年龄
    public RandomValueInt GenerationChildCount;  // 下一代子弟个数
    public RandomValueInt MarryAge;              // 天资子弟结婚年龄
    public RandomValueInt MateAge;               // 伴侣结婚年龄

    public List<SystemIntruderInfo> SystemNormalIntruderInfos;
    public List<SystemIntruderInfo> SystemRevengeIntruderInfos;
}
