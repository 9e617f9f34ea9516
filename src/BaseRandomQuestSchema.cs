/*
 * Enumerations for random-quest data: which entities take part, how the player interacts with
 * them, where map regions and items are placed, and how stage text is shown. Members number from 0
 * in declaration order, so each Count equals the number of members before it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

#region 路人（设定/官方）
public enum RandomQuestEntityType
{
    [Description("随机散人")]
    RandomIdleMan,
    [Description("创建新实体")]
    EntityInfo,
    [Description("随机已存在实体")]
    EntityData,
    [Description("随机阵营弟子")]
    RandomFamilyChr,
    [Description("上下文参数")]
    ContextArg,
    [Description("创建随机阵营弟子")]
    RandomNewFamilyChr,
    [Description("创建随机阵营弟子(阵营变为无)")]
    RandomNewFamilyChrWithNoAlliance,

    /// <summary>
    /// Count is 7, one past RandomNewFamilyChrWithNoAlliance at 6, so a new member placed after
    /// Count would fall outside that range.
    /// </summary>
    Count
}

public enum RandomQuestInteractionType
{
    [Description("交谈")]
    Talk,
    [Description("给予")]
    Give,
    /// <summary>
    /// Per their labels, Beat applies when the entity loses a duel and stays in its normal state,
    /// while Kill applies once it is dead.
    /// </summary>
    [Description("实体决斗被打败(实体此时处于正常状态)")]
    Beat,
    [Description("遇到实体")]
    Meat,
    [Description("击杀实体(实体此时处于死亡状态)")]
    Kill,
    [Description("无")]
    None,
    [Description("对话框")]
    Dialog,
    [Description("打开")]
    SwitchOn,
    [Description("关闭")]
    SwitchOff,
    [Description("开锁")]
    UnLock,
    [Description("实体昏迷")]
    Faint,
    /// <summary>
    /// BeDefeated's label reads as the entity winning the duel, the opposite of Beat.
    /// </summary>
    [Description("实体决斗胜利")]
    BeDefeated,
    [Description("实体切磋失败")]
    CompeteLose,
    [Description("实体切磋胜利")]
    CompeteWin,
    [Description("被劫持")]
    Kidnaped,
    [Description("被松绑")]
    Untied,

    Count
}

public enum RandomQuestMapRegionType
{
    [Description("实体位置")]
    Entity,
    [Description("随机位置")]
    Random,
    [Description("关联地图位置")]
    DungeonRegion,
    [Description("随机城市")]
    RandomCity,

    Count
}

public enum RandomQuestStageContentType
{
    QuestMessage,
    Dialog,
    NormalMessage
}
#endregion

#region 地图

public enum RandomQuestItemPlaceType
{
    [Description("不实例化")]
    None,
    [Description("实体背包")]
    EntityBackpack,
    [Description("地图位置")]
    MapRegion,

    Count
}
#endregion
