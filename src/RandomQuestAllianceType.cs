/// <summary>
/// 迁入迁出的帮派类型
/// </summary>
public enum RandomQuestAllianceType
{
    /// <summary>
    /// 任意帮派
    /// </summary>
    Any,

    /// <summary>
    /// 指定帮派
    /// </summary>
    Specify,

    /// <summary>
    /// Count stays last and equals the number of choices.
    /// </summary>
    Count,
}
