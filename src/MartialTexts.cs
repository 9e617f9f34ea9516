using System.ComponentModel;

/// <summary>
/// 武功文本类型
/// </summary>
public enum MartialTexts
{
    /// <summary>
    /// 武功名称
    /// </summary>
    [Description("武功名称")]
    Name,

    /// <summary>
    /// 武功描述
    /// </summary>
    [Description("武功描述")]
    Desc,

    /// <summary>
    /// Count stays last so it equals the number of text kinds and can size per-text arrays.
    /// </summary>
    Count,
}


/// <summary>
/// 武学记录类型
/// </summary>
public enum MartialWriteType
{
    Record,
    Summary,
}
