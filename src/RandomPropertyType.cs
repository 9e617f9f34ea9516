/*
 * Groups of random properties that equipment can roll; Count is 5, the number of groups.
 */
using System.ComponentModel;

/// <summary>
/// 装备可投放的随机属性类型组
/// </summary>
public enum RandomPropertyType
{
    [Description("一般属性")] Simple,
    [Description("武功加成")] Martial,
    [Description("攻击效果")] AttackEffect,
    [Description("防御效果")] DefenceEffect,
    [Description("特殊属性")] Special,

    Count,
}
