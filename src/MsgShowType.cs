/// <summary>
/// 消息显示方式
/// </summary>
/// <remarks>
/// 不是游戏内的消息框而是泛指游戏内的文本显示
/// </remarks>
public enum MsgShowType
{
    /// <summary>
    /// 不显示
    /// </summary>
    None = 0,

    /// <summary>
    /// 显示在记录框
    /// </summary>
    Record = 1 << 0,

    /// <summary>
    /// 浮动大字显示
    /// </summary>
    FloatText = 1 << 1,

    /// <summary>
    /// Combination of both show modes, value 3.
    /// </summary>
    All = Record | FloatText,

    // The other names the callers use: no message, the usual message, a message queued in the record.
    NoMsg = None,
    Normal = All,
    InQueue = Record,
}
