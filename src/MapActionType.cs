/*
 * Names five map actions with Chinese labels, numbered 0 to 4.
 */
using System.ComponentModel;

public enum MapActionType
{
    [Description("跳")]
    Jump,
    [Description("爬")]
    Climb,
    [Description("演练")]
    Practice,
    [Description("挖掘")]
    Dig,
    [Description("演奏")]
    Play
}
