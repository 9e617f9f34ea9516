using System.ComponentModel;

public enum BattleType
{
    /// <summary>
    /// Kill is 0, the default; Count is 8 and stays last.
    /// </summary>
    [Description("决斗")]
    Kill,
    [Description("切磋")]
    Compete,
    [Description("阵营入侵")]
    Invade,
    [Description("玄远论武")]
    LunWu,
    [Description("悟道塔")]
    Wudao,
    [Description("武林大会")]
    WulinCompetition,
    [Description("固定剧情")]
    FixedStory,
    [Description("封锁房间")]
    Block,
    Count
}
