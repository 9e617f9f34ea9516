/// <summary>
/// 按钮的按下状态
/// </summary>
public enum PromptButton
{
    /// <summary>
    /// 是
    /// </summary>
    Yes = 1 << 0,

    /// <summary>
    /// 否
    /// </summary>
    No = 1 << 1,

    /// <summary>
    /// 取消
    /// </summary>
    Cancel = 1 << 2,
}
