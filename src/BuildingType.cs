using System.ComponentModel;

/// <summary>
/// Values are fixed, with 13 and 24 left unused; Count is 27, one past Garden, not the number
/// of members (25).
/// </summary>
public enum BuildingType
{
    [Description("农庄")]
    Farm,
    [Description("矿场")]
    Stope,
    [Description("天工堂")]
    Smithy,
    [Description("书房")]
    ClassRoom,
    [Description("演武堂")]
    TrainingRoom,
    [Description("镖局")]
    EscortAgency,
    [Description("药房")]
    Dispensary,
    [Description("大殿")]
    MainHall,
    [Description("厢房")]
    House,
    [Description("仓库")]
    Storage,
    [Description("庖屋")]
    Kitchen,
    [Description("医馆")]
    Clinic,
    [Description("马厩")]
    Stable,
    /// <summary>
    /// Explicit 14 keeps this and later values fixed; 13 has no member.
    /// </summary>
    [Description("静室")]
    QuietRoom = 14,
    [Description("森林")]
    Forest,
    /// <summary>
    /// Named by BuildingModel.UpdateExtraProperties (no neighbour effects reach it); it takes the
    /// free value 16.
    /// </summary>
    [Description("墓园")]
    Cemetery = 16,
    /// <summary>
    /// Explicit 17 keeps this and later values fixed.
    /// </summary>
    [Description("织造堂")]
    TailorRoom = 17,
    [Description("百巧堂")]
    HandworkRoom,
    [Description("工坊")]
    Workshop,
    [Description("店铺")]
    SchoolShop,
    [Description("青楼")]
    SchoolTheatre,
    [Description("炼毒房")]
    PoisonRoom,
    [Description("酒坊")]
    WineWorkshop,
    /// <summary>
    /// 25 skips 24, after WineWorkshop (23).
    /// </summary>
    [Description("思过室")]
    PenaltyRoom = 25,
    [Description("百木园")]
    Garden,
    Count
}
