/*
 * Lists building properties, each labelled by a Description attribute. Comfort and Beauty come
 * first, followed by rates for farming, growth, injury recovery, cooking, alchemy, processing,
 * tailoring, handwork, meditation and fermentation. Count is 12.
 */
using System.ComponentModel;

public enum BuildingProperty
{
    [Description("舒适度")]
    Comfort,
    [Description("美观度")]
    Beauty,
    [Description("种植速度")]
    FarmSpeed,
    [Description("生长速度")]
    GrowSpeed,
    [Description("伤势恢复")]
    InjuryRecover,
    [Description("烹饪速度")]
    CookSpeed,
    [Description("炼药速度")]
    AlchemySpeed,
    [Description("加工速度")]
    ProcessSpeed,
    [Description("缝纫速度")]
    TailorSpeed,
    [Description("手工速度")]
    HandworkSpeed,
    [Description("吐纳速度")]
    ZazenSpeed,
    [Description("发酵速度")]
    FermentationSpeed,
    Count
}
