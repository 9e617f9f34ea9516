/*
 * Declares avatar animation kinds and timing properties, with a Description label on each named
 * member; each Count member equals the number of members before it.
 */
using System.ComponentModel;

public enum AvatarAnimType
{
    [Description("空闲")]
    Idle,
    [Description("前进")]
    Forward,
    [Description("后退")]
    Leave,
    [Description("闪避")]
    Dodge,
    [Description("招架")]
    Parry,
    [Description("倒下")]
    Fall,
    [Description("受伤_上")]
    Hurt_Up,
    [Description("受伤_中")]
    Hurt_Middle,
    [Description("受伤_下")]
    Hurt_Down,
    Count
}

public enum AvatarAnimProperty
{
    [Description("攻击前摇")]
    [ToolTip("此项设置攻击前摇的持续时间，单位是毫秒，时间结束后招式正式产生效果\n·应与动画中实际打出攻击的时间点一致\n·此项只对招式的动画有效")]
    PreAtkDuration,
    /// <summary>
    /// Per the tooltips, PreAtkDuration plus PostAtkDuration should equal the animation's total
    /// length, both in milliseconds.
    /// </summary>
    [Description("攻击后摇")]
    [ToolTip("此项设置攻击后摇的持续时间，单位是毫秒，时间结束后招式结束\n·<indent=1em>攻击前摇时间与后摇时间的和应与动画的总时长一致</indent>\n·此项只对招式的动画有效")]
    PostAtkDuration,
    Count
}
