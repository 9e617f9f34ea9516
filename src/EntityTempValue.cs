/*
 * Keys for per-entity temporary values such as reset, wake-up and destruct times, talk counts, and
 * flags for sparring, placement and pausing AI.
 */
using System.ComponentModel;

public enum EntityTempValue
{
    [Description("死亡重置时刻")][HideInEditor] ResetTime = 1,//重置时间
    [Description("苏醒时刻")][HideInEditor] WakeUpTime = 2,//苏醒时间
    [Description("销毁时刻")][HideInEditor] DestructTime = 4,//销毁时间
    /// <summary>
    /// Bit expressions here only yield plain keys: DropFromCharacter is 6, TalkTimes 7, CompeteFlag
    /// 8 and PlaceFlag 14. Together the keys cover 1 to 21 except 3, 5, 9, 12 and 13, with no two
    /// equal, and a new key must avoid every used number.
    /// </summary>
    [Description("角色丢弃物品标记")][HideInEditor] DropFromCharacter = 1 << 1 | 1 << 2,//从角色背包中丢弃物品，4 + 2
    [Description("当天交谈次数")] TalkTimes = 1 << 1 | 1 << 2 | 1 << 0,//交谈次数，4 + 2 + 1
    [Description("切磋标记")] CompeteFlag = 1 << 3,//自己是否在切磋中
    [Description("循环重置间隔")][HideInEditor] ResetInterval = 10,//重置间隔
    [Description("对话ID")] TalkFlag = 11,//对话标记
    [Description("放置标记")][HideInEditor] PlaceFlag = 1 << 1 | 1 << 2 | 1 << 3,//放置标记，2+4+8
    [Description("暂停AI")][HideInEditor] PauseAI = 15,//暂停AI
    [HideInEditor] StolenTimes = 16,//被阻止的偷窃次数
    [HideInEditor] ShowFlag = 17,//显示标记
    [HideInEditor] BeHitTime = 18,//被攻击时间
    [HideInEditor] BeHitCount = 19,//被打昏时的怒气值
    [HideInEditor] EnrollLeave = 20,
    [HideInEditor] NoAI = 21,
}
