using System.ComponentModel;

/// <summary>
/// 性格需求
/// </summary>
public enum NatureRequirement
{
    /// <summary>
    /// 光明磊落
    /// </summary>
    [Description("光明磊落")]
    Frank = 1 << 0,

    /// <summary>
    /// 阴险狡诈
    /// </summary>
    [Description("阴险狡诈")]
    Sinister = 1 << 1,

    /// <summary>
    /// 狡黠多变
    /// </summary>
    [Description("狡黠多变")]
    Cunning = 1 << 2,

    /// <summary>
    /// 心狠手辣
    /// </summary>
    [Description("心狠手辣")]
    Cruel = 1 << 3,

    /// <summary>
    /// 忠厚正直
    /// </summary>
    [Description("忠厚正直")]
    Honest = 1 << 4,
}
