using System.ComponentModel;

/// <summary>
/// 随机任务配置
/// </summary>
/// <remarks>
/// *每个任务必有原始角色、起止地点共三个配置
/// 其他均为选择配置
/// </remarks>
public enum RandomQuestAttribute
{
    /// <summary>
    /// 可以打听
    /// </summary>
    [Description("允许打听")]
    [ToolTip("允许在江湖传闻面板显示")]
    Ask = 1 << 0,

    /// <summary>
    /// 对话框提示
    /// </summary>
    [Description("弹窗提示")]
    [ToolTip("创建任务时弹窗显示创建消息")]
    MsgBox = 1 << 1,

    /// <summary>
    /// public消息提示
    /// </summary>
    [Description("消息提示")]
    [ToolTip("创建任务时在消息框显示创建消息")]
    Message = 1 << 2,

    /// <summary>
    /// 禁止移动
    /// </summary>
    [Description("禁止移动")]
    [ToolTip("禁止任务角色自由移动")]
    ForbidMove = 1 << 3,

    /// <summary>
    /// 自动开始
    /// </summary>
    [Description("自动开始")]
    [ToolTip("创建任务后自动跳转到阶段0")]
    AutoStart = 1 << 5,

    /// <summary>
    /// 唯一
    /// </summary>
    [Description("唯一任务")]
    [ToolTip("同一时间只会存在一个相同任务")]
    Unique = 1 << 6,
}
