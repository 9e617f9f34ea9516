/*
 * Declares battle action kinds, target kinds and combinable result flags, with a Description label
 * on most members.
 */
using UnityEngine;
using System.ComponentModel;

public enum BattleActionType
{
    [Description("普通攻击")]
    Attack,
    [Description("主动招式")]
    Martial,
    [Description("通用")]
    CommonAction,
    [Description("反击")]
    CounterAttack
}

public enum BattleActionTargetType
{
    [Description("指定单位")]
    Specific,
    [Description("全体单位")]
    All,
    [Description("自身")]
    Self,
    Count
}

public enum BattleActionResult
{
    /// <summary>
    /// None, Null and Default share the value zero, so all three name the empty result.
    /// </summary>
    None = 0,
    Null = None,
    Default = None,
    [Description("闪避")]
    Dodge = 1 << 0,	// 闪避
    [Description("命中")]
    Hit = 1 << 1,     // 命中
    [Description("破招")]
    PoZhao = 1 << 2,   // 破招
    [Description("招架")]
    Parry = 1 << 3,            // 招架
    [Description("破气")]
    ForceEffect = 1 << 4,   // 破气
    [Description("御气")]
    ForceResist = 1 << 5,      // 御气
    [Description("暴击")]
    Critical = 1 << 6,  // 暴击
}
