/*
 * Lists item attribute switches with editor labels and tooltips. Every value is a distinct power
 * of two, so several combine into one integer mask; for example, Useable | Salable is 12.
 */
using System.ComponentModel;

public enum ItemInfoAttributes
{
    /// <summary>
    /// Values 1 and 128 belong to no member, so those bits never appear in a mask built from these
    /// names.
    /// </summary>
    [Description("不可磨损")]
    [ToolTip("不会在战斗中损失耐久")]
    NoDamaged = 2,
    [Description("可使用")]
    [ToolTip("勾选后物品可被使用")]
    Useable = 4,
    [Description("可出售")]
    [ToolTip("勾选后物品可被出售")]
    Salable = 8,
    /// <summary>
    /// Collectable, AllianceDemand and IsMoney carry HideInEditor instead of a tooltip.
    /// </summary>
    [Description("可收集")]
    [HideInEditor]
    Collectable = 16,
    [Description("门派需求物品")]
    [HideInEditor]
    AllianceDemand = 32,
    [Description("货币")]
    [HideInEditor]
    IsMoney = 64,
    [Description("使用后不消耗")]
    [ToolTip("使用后不消耗物品，亦不会消耗物品的可用次数")]
    NonConsumable = 256,
    [Description("精炼材料")]
    [ToolTip("勾选后物品可作为精炼材料")]
    Enchase = 512,
    [Description("无随机属性")]
    [ToolTip("生成物品时不会生成随机属性词条")]
    NoRandomProperty = 1024,
    [Description("仅掌门可用")]
    [ToolTip("只能由掌门使用")]
    OnlyLeaderUse = 2048,
    [Description("丢弃时销毁")]
    [ToolTip("丢弃物品时直接销毁而不是丢在地图里")]
    DestroyOnDrop = 4096,
    [Description("不能作为礼物")]
    [ToolTip("勾选后给予时对方不会收下物品（给予时依然会触发给予物品的事件）")]
    UnableToGive = 8192,
    /// <summary>
    /// The tooltip restricts batch use to medicine items; nothing in this enum enforces that
    /// restriction.
    /// </summary>
    [Description("可批量使用")]
    [ToolTip("勾选后物品可批量使用，只有药品可勾选此项")]
    BatchUse = 16384,
    [Description("不可丢弃")]
    [ToolTip("勾选后物品不能丢弃")]
    NotDisposable = 32768
}
