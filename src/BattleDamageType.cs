/*
 * Lists the battle damage kinds, each labelled by a Description attribute; Count is 7, one past
 * RedirectionDamage.
 */
using System.ComponentModel;

public enum BattleDamageType
{
    [Description("外功伤害")]
    WaiGong,

    [Description("内功伤害")]
    NeiGong,

    [Description("真实伤害")]
    Special,

    [Description("反弹伤害")]
    Return,

    [Description("反震")]
    Fanzhen,

    [Description("毒性伤害")]
    Poison,

    [Description("转移伤害")]
    RedirectionDamage,

    Count
}
