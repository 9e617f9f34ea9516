using System.ComponentModel;

/// <summary>
/// 武功类别
/// </summary>
public enum MartialSkillType
{
    /// <summary>
    /// Declared order gives the values 0 to 7, so inserting a member shifts every later value.
    /// </summary>
    [Description("内功")] Force,
    [Description("轻功")] Dodge,
    [Description("招架")] Parry,
    [Description("拳脚")] Fist,
    [Description("剑法")] Sword,
    [Description("刀法")] Blade,
    [Description("长兵")] Staff,
    [Description("暗器")] Hidden,
    /// <summary>
    /// Count stays last so it equals the number of skill types.
    /// </summary>
    Count,
    /// <summary>
    /// A skill type that is not one of the equip slots counted by Count.
    /// </summary>
    FreeStyle,
}
