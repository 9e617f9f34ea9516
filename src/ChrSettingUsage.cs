/*
 * Setting usages with bit values: Begining 1, Family 2 (implicitly following 1), Jiazu 4 and Other
 * 8.
 */
using System.ComponentModel;

public enum ChrSettingUsage {
    [Description("开局弟子")]
    Begining = 1,
    [Description("门派NPC")]
    Family,
    [Description("家族NPC")]
    Jiazu = 4,
    [Description("其他NPC")]
    Other = 8
}
