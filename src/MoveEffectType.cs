/*
 * Bit flags for what a move does; Special is true damage that skips bonuses, defence and crits.
 */
using System.ComponentModel;

public enum MoveEffectType
{
    [Description("普通伤害")]
    [ToolTip("普通伤害为常用类型，攻击类型的招式无特殊情况下皆选择此项")]
    Common = 1 << 0,            //普通伤害

    [Description("真实伤害")]
    [ToolTip("真实伤害忽略伤害加成和防御减伤，且不会暴击")]
    Special = 1 << 1,           //真实伤害

    [Description("治疗")]
    [ToolTip("勾选此项后，招式为治疗招式，治疗效果与招式的【内功系数】有关；对普通攻击设置无效")]
    Heal = 1 << 2,            //治疗
}
