using System.ComponentModel;

/// <summary>
/// 玩家触发事件
/// </summary>
public enum PlayerEvent
{
    /// <summary>
    /// 赢得决斗
    /// </summary>
    [Description("决斗胜利")]
    WinDuel,

    /// <summary>
    /// 赢得切磋
    /// </summary>
    [Description("切磋胜利")]
    WinCompete,

    /// <summary>
    /// 输掉切磋
    /// </summary>
    [Description("切磋失败")]
    LoseCompete,

    /// <summary>
    /// 开始决斗
    /// </summary>
    [Description("开始决斗")]
    StartDuel,
}
