/// <summary>
/// Enumerations for AI interaction kinds, argument kinds, bit flags and talk topics; each Count
/// member equals the number of members before it.
/// </summary>
public enum AIInteractionType
{
    Social, // 社交
    Grow,    // 成长
    Shopping, // 购物
    Entertainment,    // 娱乐
    DoGood,   // 善行
    DoEvil,   // 恶行
    Count
}

public enum AIArgType
{
    ItemID,
    ItemAmount,
    ItemInfoID,
    ChrID,
    MapID,
    RegionID,
    MartialID,
    KnowledgeID,
    Money,
    StartTime,
    EndTime,
}

/// <summary>
/// Flags combine as bits, e.g. HaveChaser | HaveGift gives 2 + 32 = 34.
/// </summary>
public enum AIFlag
{
    None = 0,
    HaveRevenger = 1,
    HaveChaser = 1 << 1,
    HaveBreakup = 1 << 3,
    HaveDivorce = 1 << 4,
    HaveGift = 1 << 5,
};

public enum ActionTalkType
{
    Family,
    Information,
    Knowledge,
    Count
}
