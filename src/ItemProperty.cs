/*
 * Numbers item properties with display labels, editor tooltips and ItemPropertyType bits that say
 * which groups a property belongs to. Most values are explicit and leave gaps, so each number
 * stays fixed even when members move.
 */
using System.ComponentModel;

public enum ItemProperty
{
    /// <summary>
    /// No member uses 0, 1 or 5; ItemUnit starts the list at 2.
    /// </summary>
    [HideInEditor]
    [ItemProperty(ItemPropertyType.Base)]
    ItemUnit = 2,
    [Description("价值")]
    [ItemProperty(ItemPropertyType.Base)]
    Value = 3,
    /// <summary>
    /// Base | Material | Optional combines the bits 1, 2 and 4 into 7.
    /// </summary>
    [Description("重量")]
    [ToolTip("武器的重量影响装备要求的膂力，每10点重量要求1点膂力")]
    [ItemProperty(ItemPropertyType.Base | ItemPropertyType.Material | ItemPropertyType.Optional)]
    Weight = 4,
    [Description("硬度")]
    [ToolTip("装备的硬度影响战斗时降低敌人装备耐久的几率，非装备物品设置此项无效")]
    [ItemProperty(ItemPropertyType.Material | ItemPropertyType.Optional)]
    Hardness = 6,
    [Description("韧性")]
    [ToolTip("装备的韧性影响物品的耐久，同时影响战斗时耐久降低的几率，非装备物品设置此项无效")]
    [ItemProperty(ItemPropertyType.Material | ItemPropertyType.Optional)]
    Tenacity = 7,
    /// <summary>
    /// MaxDurability, Durability and Quality carry no ItemProperty attribute, so they belong to no
    /// group.
    /// </summary>
    [Description("耐久上限")]
    MaxDurability = 8,
    [Description("当前耐久")]
    Durability = 9,
    [HideInEditor]
    WearerID = 10,
    [Description("品质")]
    Quality = 11,
    /// <summary>
    /// Retired properties that only old saves carry; ArchiveModel.Fix2026 removes them. They take
    /// free numbers after Quality.
    /// </summary>
    [HideInEditor]
    ForgeSchool = 12,
    /// <summary>
    /// Grade is declared before PaperMartialType but holds the larger number, so declaration order
    /// does not follow value order.
    /// </summary>
    [HideInEditor]
    Grade = 14,
    [HideInEditor]
    PaperMartialType = 13,
    [HideInEditor]
    PaperMaxGrade = 15,
    [HideInEditor]
    PaperExp = 16,
    [HideInEditor]
    ResourceType = 17,
    /// <summary>
    /// UseLimitCount jumps to 20, leaving 18 and 19 unassigned.
    /// </summary>
    [HideInEditor]
    [ItemProperty(ItemPropertyType.Optional)]
    [ToolTip("每个角色可以使用的最大次数")]
    UseLimitCount = 20,
    [HideInEditor]
    Potential = 21,
    [HideInEditor]
    Zhenqi = 22,
    /// <summary>
    /// RestLevel takes 23 implicitly after Zhenqi's 22, and AvailableTimes takes 24; a member
    /// inserted between them would shift both values.
    /// </summary>
    [HideInEditor]
    [ItemProperty(ItemPropertyType.Optional)]
    [ToolTip("设置了该值的物品，只能在游历时的非休息区域使用，使用后会创建一个对应休息效果的休息区域，并将玩家移入区域")]
    RestLevel,
    [HideInEditor]
    [ItemProperty(ItemPropertyType.Optional)]
    [ToolTip("物品可以使用的次数，次数用完物品消失")]
    AvailableTimes
}
