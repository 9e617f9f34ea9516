/// <summary>
/// 提示结果
/// </summary>
public enum PromptResult
{
    /// <summary>
    /// One value per outcome, 0 to 2, unlike PromptButton whose values are bits.
    /// </summary>
    Yes,
    No,
    Cancel,
}
