/*
 * Sequential indices 0–10 for eleven properties named like EntityProperty flags; they are not bit
 * values, so SkipFaint is 6 here but 1 << 10 there.
 */
using System.ComponentModel;

public enum EntityPropertyForTrigger
{
    [Description("可移动")] Moveable,
    [Description("不可给予")] NoAcceptItem,
    [Description("不主动攻击")] NoActiveAttack,
    [Description("禁止交际")] NoContact,
    [Description("不可攻击")] NoAttack,
    [Description("不可切磋")] NoCompete,
    [Description("跳过昏迷")] SkipFaint,
    [Description("不可偷窃")] NoStealing,
    [Description("不可劫持")] NoKidnap,
    [Description("不可唤醒")] NoAwake,
    [Description("不会死亡")] NoDeath
}
