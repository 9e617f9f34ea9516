using System.ComponentModel;

/// <summary>
/// 前置条件类型
/// </summary>
public enum PrerequisiteType
{
    /// <summary>
    /// 武功制约
    /// </summary>
    [Description("武功制约")] 
    [CustomFlag("martial")]
    [ToolTip("武功等级受设置的制约武功限制，例如此项设置为“基本剑法”，则修炼武功的等级不能超过基本剑法的等级；此项无需设置等级")]
    MartialLimit,

    /// <summary>
    /// 前置武功
    /// 习得武功需要前置武功
    /// </summary>
    [Description("前置武功")] 
    [CustomFlag("martial")]
    [ToolTip("武功学习需要的前置武功等级条件")]
    MartialLevel,

    /// <summary>
    /// 知识制约
    /// </summary>
    [Description("技能制约")] 
    [CustomFlag("knowledge")]
    [ToolTip("等级提升受设置的知识限制，例如此项设置为“读书写字”，则技能等级不能超过读书写字的等级；此项无需设置等级")]
    KnowledgeLimit,

    /// <summary>
    /// 前置知识
    /// 习得知识需要前置知识
    /// </summary>
    [Description("前置知识")]
    [CustomFlag("all")]
    [ToolTip("技能学习需要的前置知识等级条件")]
    KnowledgeLevel,

    /// <summary>
    /// Count stays last and equals the number of prerequisite types.
    /// </summary>
    Count,
}
