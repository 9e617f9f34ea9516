using System.ComponentModel;

/// <summary>
/// 毒性效果类型
/// </summary>
public enum PoisonEffectType
{
    /// <summary>
    /// 数值影响
    /// </summary>
    [Description("数值影响")]
    None,

    /// <summary>
    /// 造成伤害
    /// </summary>
    [Description("造成伤害")]
    [ToolTip("战斗中每次发作造成(X)点毒性伤害，X为设置的数值")]
    Damage,

    /// <summary>
    /// 减少内力
    /// </summary>
    [Description("减少内力")]
    [ToolTip("战斗中每次发作减少(X)点内力，X为设置的数值；若发作时机为“内力减少”，效果不会生效")]
    ReduceMP,

    /// <summary>
    /// 减少气势
    /// </summary>
    [Description("减少气势")]
    [ToolTip("战斗中每次发作减少(X)点气势，X为设置的数值")]
    ReduceSP,
}
