/*
 * Bit flags for when a modifier updates; they combine, e.g. TurnStart | HPChanged is 3.
 */
using System.ComponentModel;

/// <summary>
/// 效果的更新时刻
/// </summary>
public enum ModifierRefreshType
{
    [Description("回合开始")]
    [ToolTip("每回合开始时更新")]
    TurnStart = 1 << 0,

    [Description("气血变化")]
    [ToolTip("当前气血数值发生变化时更新")]
    HPChanged = 1 << 1,

    [Description("内力变化")]
    [ToolTip("当前内力数值发生变化时更新")]
    MPChanged = 1 << 2,
}
