/*
 * Names martial features with Chinese labels; None is 0 and the six features run from 1 to 6.
 */
using System.ComponentModel;

public enum MartialFeatureType
{
    [Description("无")]
    None,
    [Description("刚")]
    Gang,
    [Description("巧")]
    Qiao,
    [Description("柔")]
    Rou,
    [Description("拙")]
    Zhuo,
    [Description("快")]
    Kuai,
    [Description("险")]
    Xian
}
