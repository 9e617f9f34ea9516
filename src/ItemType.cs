/*
 * Lists item categories with implicit values 0 through 9 in declaration order, each with a display
 * label in its Description attribute.
 */
using System.ComponentModel;

public enum ItemType
{
    [Description("材料")]
    ProduceMaterial,
    [Description("杂项")]
    Other,
    [Description("装备")]
    Equipment,
    [Description("药品")]
    Medicine,
    [Description("食物")]
    CookedFood,
    [Description("任务")]
    Task,
    [Description("书籍")]
    Book,
    [Description("设施")]
    Decoration,
    [Description("载具")]
    Vehicle,
    [Description("商品")]
    Merchandise
}
