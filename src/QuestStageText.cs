/// <summary>
/// 任务某阶段的文本
/// </summary>
public enum QuestStageText
{
    /// <summary>
    /// 描述
    /// </summary>
    Desc,

    /// <summary>
    /// 触发实体的描述
    /// </summary>
    TriggerEntityText,

    /// <summary>
    /// 交互
    /// </summary>
    Interaction,
}
