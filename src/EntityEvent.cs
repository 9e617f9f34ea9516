/*
 * Names entity events, mostly player interactions such as being killed, talked to, given items,
 * robbed, sparred with or entered, each with a fixed explicit value and a Description.
 */
using System.ComponentModel;

public enum EntityEvent
{
    /// <summary>
    /// Values skip 10, 11, 13–17, 20, 22 and 23; renumbering or reusing a gap would change which
    /// event an existing integer maps to.
    /// </summary>
    [Description("被玩家击杀")] KilledByPlayer = 0,
    [Description("与玩家交谈")] Talk = 1,
    [Description("被玩家给予")] Given = 2,
    [Description("被玩家唤醒")] WakenUp = 3,
    [Description("与玩家切磋失败")] Defeated = 4,
    [Description("被玩家切磋")] Compete = 5,
    [Description("被玩家攻击")] Hit = 6,
    [Description("与玩家交易")] Trade = 7,
    [Description("被玩家拾取")] Pick = 8,
    [Description("触发存取交互")] PutInAndTakeOut = 9,
    [Description("被玩家偷窃")] Steal = 12,
    [Description("被玩家查看")] Investigate = 18,
    [Description("被玩家放入物品")] PutIn = 19,
    [Description("被玩家采集")] Gather = 21,
    [Description("恢复清醒")] Awake = 24,
    [Description("与玩家切磋胜利")] WinCompete = 25,
    [Description("与玩家决斗胜利")] WinDuel = 26,
    [Description("与玩家相遇")] MeatPlayer = 27,
    [Description("进行乘船交互")] Ship = 28,
    [Description("进行打开交互")] SwitchOn = 29,
    [Description("进行关闭交互")] SwitchOff = 30,
    [Description("与玩家决斗失败")] LoseDuel = 31,
    [Description("被玩家砍头")] Decapitate = 32,
    [Description("被玩家进入")] Enter = 33,
    [Description("攻击玩家")] FightPlayer = 34,
    [Description("被玩家打昏迷")] Faint = 35,
    [Description("开锁")] Unlock = 36,
    /// <summary>
    /// Unlike SwitchOn/SwitchOff, which name the open and close interactions, these two name the
    /// state change itself, per their Descriptions.
    /// </summary>
    [Description("切换到打开状态")] SwitchToOn = 37,
    [Description("切换到关闭状态")] SwitchToOff = 38,
    [Description("开始战斗")] StartBattle = 39
}
