/*
 * Common region kinds from Forest (0) to Clinic (5), labelled by Description attributes; Count is
 * 6.
 */
using System.ComponentModel;

public enum CommonRegionType {
    [Description("森林")]
    Forest,
    [Description("矿场")]
    Stope,
    [Description("店铺")]
    Shop,
    [Description("马厩")]
    Stable,
    [Description("青楼")]
    Theatre,
    [Description("医馆")]
    Clinic,
    Count
}
