using System.ComponentModel;

/// <summary>
/// 任务触发器
/// </summary>
public enum QuestTriggerType
{
    /// <summary>
    /// Each trigger kind identifies its target differently, per the inline notes.
    /// </summary>
    [Description("实体")]    Entity, //实体名字
    [Description("位置")]    Region, //区域id
    [Description("地图")]    Map,    //地图区域id
    [Description("战斗")]    Battle, //比武key
    [Description("时间")]    Time,   //无目标
}
