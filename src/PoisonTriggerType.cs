using System.ComponentModel;

/// <summary>
/// 毒性发作类型
/// </summary>
public enum PoisonTriggerType
{
    /// <summary>
    /// 休眠
    /// </summary>
    [Description("无")]
    [ToolTip("战斗中不会主动发作")]
    None,

    /// <summary>
    /// 回合开始
    /// </summary>
    [Description("回合开始")]
    [ToolTip("战斗中每回合开始时发作")]
    OnTurnStart,

    /// <summary>
    /// 内力减少
    /// </summary>
    [Description("内力减少")]
    [ToolTip("战斗中每次内力减少时发作，与“减少内力”的效果冲突")]
    OnCostMP,

    /// <summary>
    /// 回复内力
    /// </summary>
    [Description("内力恢复")]
    [ToolTip("战斗中每次内力恢复时发作")]
    OnRecoverMP,

    /// <summary>
    /// 回复气血
    /// </summary>
    [Description("气血恢复")]
    [ToolTip("战斗中每次气血恢复时发作")]
    OnRecoverHP,
}
