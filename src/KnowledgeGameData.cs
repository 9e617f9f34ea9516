/*
 * Declares knowledge data shapes: game-data tables for skill ranks, school knowledge entries and
 * built-in skill info, and user data that records collected knowledge books and knowledge. Only
 * KnowledgeSkillRankData has behaviour, which is GetName resolving its NameID to text through
 * LocalizationManager's GetText.
 */
using System.Collections.Generic;
using Custom;
using Custom.Distribution;

public class KnowledgeSkillRankData
{
    public int NameID;
    public float PracticeFactor;

    public string GetName()
    {
        return Singleton<LocalizationManager>.Instance.GetText(NameID);
    }
}

public class SchoolKnowledgeInfo
{
    public string ID;
    public string Icon;
    public float WorkExp;
    public List<int> InjuredChance;
}

public class KnowledgeGameData : BaseGameData
{
    public KnowledgeSkillRankData[] KnowledgeRankDataArray;

    public Dictionary<string, SchoolKnowledgeInfo> SchoolKnowledgeMap;

    public List<string> SchoolKnowledgeIDList;

    public Dictionary<string, int> SkillCompeteNameMap;

    public Dictionary<string, KnowledgeSkillInfo> BuiltinDatas;
}

public class KnowledgeUserData
{
    public Dictionary<string, bool> CollectedKnowledgeBookMap; // 已收集的知识书
    public Dictionary<string, bool> CollectedKnowledgeMap; // 已收集知识

    public Dictionary<string, int> SkillCompeteNameMap;
}
