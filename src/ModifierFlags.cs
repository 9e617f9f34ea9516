/*
 * Bit flags for how a modifier behaves. Each member is a distinct power of two, so values combine
 * with OR and are tested with AND; bits 0, 10 and 11 are unused. The enum has no [Flags]
 * attribute, so ToString on a combined value prints a number rather than member names.
 */
using System.ComponentModel;

/// <summary>
/// 效果的标志
/// </summary>
public enum ModifierFlags
{
    [Description("可叠加")]
    [ToolTip("若勾选，效果可以叠加")]
    Stackable = 1 << 1,

    [Description("正面效果")]
    [ToolTip("若勾选，效果为正面效果，否则为负面效果")]
    IsBuff = 1 << 2,

    [Description("隐藏浮动信息")]
    [ToolTip("此项决定战斗中效果被附加时是否隐藏浮动信息")]
    HideFloatingMsg = 1 << 3,

    [Description("仅用于战斗")]
    [ToolTip("若勾选，效果在战斗结束后移除，持续时间单位为回合而非分钟")]
    UseInBattle = 1 << 4,

    [Description("不同施法者并存")]
    [ToolTip("若勾选，不同实体附加的效果可同时存在，否则一个人身上的同种类效果只能存在一个")]
    AllowDifferentCaster = 1 << 5,

    [Description("时间叠加")]
    [ToolTip("若勾选，效果在刷新的时候，持续时间会进行叠加而不是刷新")]
    DurationStack = 1 << 6,

    /// <summary>
    /// Per its tooltip, a martial active effect must not also be Purgeable.
    /// </summary>
    [Description("激发效果")]
    [ToolTip("作为武功的激发效果时，此项必须勾选；激发效果不能同时勾选“可被解除”")]
    MartialActive = 1 << 7,

    [Description("战斗隐藏")]
    [ToolTip("若勾选，效果在战斗界面不会显示，并且它的攻击效果、防御效果和战斗中状态有关的触发器事件（例如“指定状态效果回合开始”）都不会触发")]
    HideInBattle = 1 << 8,

    [Description("可被解除")]
    [ToolTip("若勾选，效果可被解除")]
    Purgeable = 1 << 9,

    /// <summary>
    /// Per the tooltips, Poison excludes IsBuff, and CounteractDebuff works only together with
    /// ModifierState.AvoidDebuff.
    /// </summary>
    [Description("毒性效果")]
    [ToolTip("若勾选，效果为毒性效果，附加的属性和回合影响的数值会受毒性抵抗影响；毒性效果不能为正面效果，不受【免疫负面效果】影响。")]
    Poison = 1 << 12,

    [Description("无法免疫")]
    [ToolTip("若勾选，效果不会被免疫")]
    CannotAvoid = 1 << 13,

    [Description("施法者死亡移除")]
    [ToolTip("若勾选，战斗中效果的施法者死亡时会被移除")]
    RemoveOnCasterDie = 1 << 14,

    [Description("不可刷新")]
    [ToolTip("若勾选，战斗中效果将不会被刷新")]
    NotRefreshable = 1 << 15,

    [Description("抵消负面效果")]
    [ToolTip("若勾选，免疫负面效果时自身层数减一，此项生效需要同时勾选【免疫负面效果】。")]
    CounteractDebuff = 1 << 16,
}
