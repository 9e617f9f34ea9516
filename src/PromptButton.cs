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

    // The other names the callers use for the same three buttons and their pairs.
    OK = Yes, Ok = Yes, YES = Yes, Confirm = Yes, ConfirmYes = Yes, Approve = Yes,
    NO = No, Deny = No, ConfirmNo = No,
    ConfirmCancel = Cancel,
    YesNo = Yes | No,
    Confirm_Cancel = Yes | Cancel,
    OkayCancel = Yes | Cancel,
}
